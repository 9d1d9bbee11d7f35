/*
 * Builds, shows and tears down the level's modal popups: the emperor scroll, the pause menu, the
 * battle prompt, the cancelled-attack notice and the city or nest destroyed notice. It also holds
 * helpers that frame the camera, rebuild saved attacks and spawn ruins. The popups share the
 * windowVisible flag and one set of widget fields (windowBG, nameBanner, smallHeader, confLabel,
 * confBtnOk and others), so only one popup can be built at a time. Each Close method destroys the
 * widgets its Show method created. Tutorial message and arrow are hidden when a popup opens and
 * restored when it closes. The battle prompt fills static CombatState and Profile fields before
 * switching to the combat state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class LevelState : GameState {
  
  // EMPEROR
  void ShowCurrentEmperor () {
    // Returns early when another popup is already up or a message panel is not closed. Without
    // this the shared widget fields would be overwritten and the first popup's widgets could never
    // be destroyed.
    if (windowVisible || MessageManager.Instance().panelState != MessageManager.PanelState.CLOSED) {
      return;
    }
    // A running tutorial dialogue is paused and hidden while the scroll covers the screen.
    // CloseCurrentEmperor reverses exactly these steps.
    if (Tutorial.messageOpened) {
      Tutorial.PauseDialogue();
      Tutorial.SetHiddenMessage(true);
    }
    if (Tutorial.arrowStarted) {
      Tutorial.SetArrowHidden(true);
    }
    HideBaseUI(true);
    windowVisible = true;
    // No widgets are stored here, because CardManager builds the scroll itself. Closing therefore
    // only has to restore flags, tutorial visibility and the base UI.
    CardManager.Instance().OpenEmperorScroll(true);
  }
  
  /// <summary>
  /// Undoes the tutorial, flag and base-UI changes made by ShowCurrentEmperor in the same order. It
  /// does not touch the scroll, which CardManager handles.
  /// </summary>
  public void CloseCurrentEmperor () {
    if (Tutorial.messageOpened) {
      Tutorial.PlayDialogue();
      Tutorial.SetHiddenMessage(false);
    }
    if (Tutorial.arrowStarted) {
      Tutorial.SetArrowHidden(false);
    }
    windowVisible = false;
    HideBaseUI(false);
  }
  
  
  
  //PAUSE
  void ShowPauseWindow (UIButton obj) {
    // The same guard as the emperor scroll, so the pause menu cannot open on top of another popup
    // or an open message panel.
    if (windowVisible || MessageManager.Instance().panelState != MessageManager.PanelState.CLOSED) {
      return;
    }
    if (Tutorial.messageOpened) {
      Tutorial.PauseDialogue();
      Tutorial.SetHiddenMessage(true);
    }
    if (Tutorial.arrowStarted) {
      Tutorial.SetArrowHidden(true);
    }
    windowVisible = true;
    // startPos is the panel's offset from the top of the screen as a fraction. When the aspect
    // ratio is exactly 1, the panel is moved up to 0.05 so it fits.
    float startPos = 0.2f;
    if (Camera.main.aspect == 1) {
      startPos = 0.05f;
    }
    
    windowBG = Master.UI_ATLAS2.addSprite("panel2.png",0,0,10);
    windowBG.setSize(windowBG.width * Master.uiScale2, windowBG.height * Master.uiScale2);
    windowBG.positionFromTop(startPos);
    
    nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0,0,9);
    nameBanner.setSize(nameBanner.width * 1.2f * Master.uiScale2, nameBanner.height * Master.uiScale2);
    nameBanner.parentUIObject = windowBG;
    // A negative top offset lifts the banner above the panel's top edge so it overlaps the border.
    nameBanner.positionFromTop(-0.04f, 0);
    
    windowHeader = Master.FONT1.addTextInstance("Paused", 0, 0, 0.6f * Master.uiScale2, 8, Color.black, UITextAlignMode.CENTER, UITextVerticalAlignMode.BOTTOM);
    windowHeader.parentUIObject = nameBanner;
    windowHeader.positionFromCenter(0.028f, 0);
    
    
    resumeBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png",0,0,7);
    resumeBtn.addText(Master.FONT2, "Resume", 1 * Master.uiScale2, Color.white);
    resumeBtn.setSize(resumeBtn.width * 1.5f * Master.uiScale2, resumeBtn.height * 1.3f * Master.uiScale2);
    resumeBtn.parentUIObject = windowBG;
    // The four buttons sit at 0.2, 0.39, 0.58 and 0.77 of the panel height, evenly spaced 0.19
    // apart.
    resumeBtn.positionFromTop(0.2f, 0);
    resumeBtn.onTouchUpInside += delegate(UIButton obj2) {
      ClosePauseWindow();
    };
    
    returnToMenuBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png",0,0,7);
    returnToMenuBtn.addText(Master.FONT2, "Main Menu", 1 * Master.uiScale2, Color.white);
    returnToMenuBtn.setSize(returnToMenuBtn.width * 1.5f * Master.uiScale2, returnToMenuBtn.height * 1.3f * Master.uiScale2);
    returnToMenuBtn.parentUIObject = windowBG;
    returnToMenuBtn.positionFromTop(0.39f, 0);
    returnToMenuBtn.onTouchUpInside += delegate(UIButton buttonObj) {
      // ClosePauseWindow runs first and restores the tutorial message, and the block below then
      // closes it instantly when a tutorial is in progress.
      ClosePauseWindow();
      if (Tutorial.state != Tutorial.State.NONE) {
        Tutorial.state = Tutorial.State.NONE;
        Tutorial.CloseMessageInstant();
        Tutorial.CloseHintInstant();
        Tutorial.HideArrow();
        Tutorial.CheckForMessageCLosedAndReset();
        // Save data is wiped only when leaving during a tutorial. A normal exit to the main menu
        // keeps the save.
        Profile.ClearSaveData();
      }
      master.ChangeState(Master.State.MainMenuState);
    };
    
    optionsBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png",0,0,7);
    optionsBtn.addText(Master.FONT2, "Options", 1 * Master.uiScale2, Color.white);
    optionsBtn.setSize(optionsBtn.width * 1.5f * Master.uiScale2, optionsBtn.height * 1.3f * Master.uiScale2);
    optionsBtn.parentUIObject = windowBG;
    optionsBtn.positionFromTop(0.58f, 0);
    optionsBtn.onTouchUpInside += delegate(UIButton obj2) {
      // The pause window is destroyed and windowVisible is cleared before the options panel is
      // created, so the two never coexist.
      ClosePauseWindow();
      optionPanel = new OptionsPanel();
    };
    
    helpBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png",0,0,7);
    helpBtn.addText(Master.FONT2, "Help", 1 * Master.uiScale2, Color.white);
    helpBtn.setSize(helpBtn.width * 1.5f * Master.uiScale2, helpBtn.height * 1.3f * Master.uiScale2);
    helpBtn.parentUIObject = windowBG;
    helpBtn.positionFromTop(0.77f, 0);
    helpBtn.onTouchUpInside += delegate(UIButton obj2) {
      ClosePauseWindow();
      helpPanel = new HelpPanel();
    };
  }
  
  /// <summary>
  /// Destroys all seven widgets built by ShowPauseWindow without null checks. It must only run
  /// after ShowPauseWindow has built them.
  /// </summary>
  void ClosePauseWindow () {
    if (Tutorial.messageOpened) {
      Tutorial.PlayDialogue();
      Tutorial.SetHiddenMessage(false);
    }
    if (Tutorial.arrowStarted) {
      Tutorial.SetArrowHidden(false);
    }
    windowVisible = false;
    windowBG.destroy();
    nameBanner.destroy();
    windowHeader.destroy();
    resumeBtn.destroy();
    returnToMenuBtn.destroy();
    optionsBtn.destroy();
    helpBtn.destroy();
  }
  
  
  
  
  // ENTER COMBAT
  void ShowEnterCombatWindow (Attack attack) {
    Tutorial.CloseHint();
    
    SoundManager.Instance().PlayDelayedSoundClip("Attack Appear", false, 0);
      
    City sourceCity = attack.sourceCity;
    City targetCity = attack.targetCity;
    bool playerIsAttacking = attack.SourceIsPlayer;
    
    // Sums AmountUnitsToDamage from finished structures (ConstructionTurns at or below 0) in the
    // 3x3 square around the target tile. Tiles outside the map are skipped: for a target at (0,5),
    // x runs from -1 to 1 and the -1 column is dropped, leaving 6 tiles.
    int unitsToDamage = 0;
    int rangeOfatk = 1;
    Tile targetTile = attack.TargetTile;
    int targetPosX = (int) targetTile.tileArrayCoordinates.x;
    int targetPosY = (int) targetTile.tileArrayCoordinates.y;
    for (int x = targetPosX - rangeOfatk; x <= targetPosX + rangeOfatk; x++) {
      for (int y = targetPosY - rangeOfatk; y <= targetPosY + rangeOfatk; y++) {
        if (x>= 0 && x < mapTiles.GetLength(0) && y >= 0 && y < mapTiles.GetLength(1)) {
          Structure structure = mapTiles[x,y].structure;
          if (structure != null && structure.ConstructionTurns <= 0 && structure.AmountUnitsToDamage > 0) {
            unitsToDamage += structure.AmountUnitsToDamage;
            // Structures are flagged as used as soon as the prompt opens, before the player
            // presses To Battle.
            structure.UsedAndReadyToDestroy = true;
          }
        }
      }      
    }
    // Static handoff of the damage total to the combat state.
    CombatState.UNITS_TO_DAMAGE = unitsToDamage;
    
    
    
    
    // Extra command and redraw points count only when the defending city belongs to the player;
    // otherwise they are zero. When the target is an army (targetCity null), these statics are not
    // written here and keep their earlier values.
    if (targetCity != null) {
      CombatState.GUARD_TOWER_PLAYER = false;
      CombatState.EXTRA_COMMAND_LIMITS = (targetCity.playerType == City.PlayerType.Player) ? targetCity.TotalExtraCommandPoints() : 0;
      CombatState.EXTRA_REDRAW_LIMITS = (targetCity.playerType == City.PlayerType.Player)  ? targetCity.TotalExtraRedrawPoints() : 0;
    }
    // Unlike the pause menu, this popup has no early-return guard. focusWindowVisible is set as
    // well and is cleared again in CloseEnterCombatWindow.
    windowVisible = true;
    focusWindowVisible = true;
    float startPos = 0.2f;
    if (Camera.main.aspect == 1) {
      startPos = 0.04f;
    }
    
    windowBG = Master.UI_ATLAS2.addSprite("panel3.png",0,0,10);
    windowBG.setSize(windowBG.width * Master.uiScale2, windowBG.height * Master.uiScale2);
    windowBG.positionFromTop(startPos);
    
    nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0,0,5);
    nameBanner.setSize(nameBanner.width * 1.1f * Master.uiScale2, nameBanner.height * Master.uiScale2);
    nameBanner.parentUIObject = windowBG;
    nameBanner.positionFromTopLeft(-0.05f, 0.505f);
    
    windowHeaderBattle = Master.FONT1.addTextInstance("Battle", 0, 0, 0.6f * Master.uiScale2, 4, Color.black, UITextAlignMode.CENTER, UITextVerticalAlignMode.BOTTOM);
    windowHeaderBattle.parentUIObject = nameBanner;
    windowHeaderBattle.positionFromCenter(0.026f, 0);
    
    // A null city on either side is shown as the monster army. For example, an army attacking a
    // city named X reads "An attack from / the monster army / has reached / X!".
    string contentString = "An attack from\n" + ((sourceCity != null) ? sourceCity.cityName : "the monster army" ) + "\nhas reached\n" + ((targetCity != null) ? targetCity.cityName : "the monster army" ) + "!";
    smallHeader = Master.FONT1.addTextInstance(contentString, 0, 0, 0.75f * Master.uiScale2, 8, Color.black, UITextAlignMode.CENTER, UITextVerticalAlignMode.TOP);
    smallHeader.parentUIObject = windowBG;
    smallHeader.positionFromTop(0.38f);
    
    
    
    
    toBattleBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png",0,0,7);
    toBattleBtn.addText(Master.FONT2, "To Battle", 0.99f * Master.uiScale2, Color.white);
    toBattleBtn.setSize(toBattleBtn.width * 1.2f * Master.uiScale2, toBattleBtn.height * 1.2f * Master.uiScale2);
    toBattleBtn.parentUIObject = windowBG;
    toBattleBtn.positionFromTop(0.8f, 0);
    toBattleBtn.onTouchUpInside += delegate(UIButton obj2) {
      
      // enemy is the side that is not the player. ActiveEnemyType becomes Monster when that city
      // is a monster city or when either side is an army. Otherwise it keeps its previous value.
      City enemy = playerIsAttacking ? targetCity : sourceCity;
      if ((enemy != null && enemy.playerType == City.PlayerType.Monster) || attack.sourceArmy != null || attack.targetArmy != null) {
        Profile.ActiveEnemyType = City.PlayerType.Monster;
      } 
      CombatState.PLAYER_IS_ATTACKING = playerIsAttacking;
      
      // The enemy list is cleared and refilled on every battle. A source army takes priority over
      // a target army, and army battles always use nest level 1.
      Profile.enemyMonsters.Clear();
      if (attack.sourceArmy != null) {
        CombatState.FIGHTING_ARMY = true;
        Profile.enemyMonsters.AddRange(attack.sourceArmy.monsters);
        CombatState.MONSTER_NEST_LEVEL = 1;
      } else if (attack.targetArmy != null) {
        CombatState.FIGHTING_ARMY = true;
        Profile.enemyMonsters.AddRange(attack.targetArmy.monsters);
        CombatState.MONSTER_NEST_LEVEL = 1;
      } else {
        CombatState.FIGHTING_ARMY = false;
        MonsterNest monsterNest = (MonsterNest) enemy;
        CombatState.MONSTER_NEST_LEVEL = monsterNest.nestUpgrades;
        Profile.enemyMonsters.AddRange(monsterNest.monsters);
      }
      // The attack is marked as fought and the prompt widgets are destroyed before the state
      // change leaves the level.
      attack.BeingFought = true;
      CloseEnterCombatWindow();
      master.ChangeState(Master.State.CombatState);
    };
    
    
    // The camera frames the target city by its array coordinates, or a target army by its current
    // tile. When there is neither, the camera stays where it is.
    if (targetCity != null) {
      MoveCameraDownForCircle(targetCity.cityArrayCoordinates);
    } else if (attack.targetArmy != null) {
      MoveCameraDownForCircle(attack.targetArmy.currentTile.tileArrayCoordinates);
    }
    
    
  }
  
  /// <summary>
  /// The null checks let this run even when some battle widgets were never created. The fields
  /// still point at the destroyed objects afterwards.
  /// </summary>
  void CloseEnterCombatWindow () {
    windowVisible = false;
    focusWindowVisible = false;
    if (windowBG != null)
      windowBG.destroy();
    if (smallHeader != null)
      smallHeader.destroy();
    if (nameBanner != null)
      nameBanner.destroy();
    if (windowHeaderBattle != null)
      windowHeaderBattle.destroy();
    if (toBattleBtn != null) 
      toBattleBtn.destroy();
  }
  
  
  
  
  
  

  /// <summary>
  /// Coroutine that shows the notice and yields once per frame until OK is pressed or windowVisible
  /// is cleared elsewhere. It builds the same five widgets as ShowDestroyedPopup, so it reuses
  /// CloseDestroyedPopup to remove them.
  /// </summary>
  IEnumerator ShowBattleCancelled (City defendingCity, City attackingCity) {
    bool closedWindow = false;
    windowVisible = true;
    
    windowBG = Master.UI_ATLAS2.addSprite("panel2.png",0,0,9);
    // The panel is stretched to 1.2 times its width and squashed to half its height, giving a
    // short notice box.
    windowBG.setSize(windowBG.width * 1.2f * Master.uiScale2, windowBG.height * 0.5f * Master.uiScale2);
    windowBG.positionFromTop(0.3f);
    
    nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0,0,5);
    nameBanner.setSize(nameBanner.width * 1.5f * Master.uiScale2, nameBanner.height * Master.uiScale2);
    nameBanner.parentUIObject = windowBG;
    nameBanner.positionFromTop(-0.25f, 0);
    
    smallHeader = Master.FONT1.addTextInstance("Attack cancelled", 0, 0, 0.6f * Master.uiScale2, 4, Color.black, UITextAlignMode.CENTER, UITextVerticalAlignMode.BOTTOM);
    smallHeader.parentUIObject = nameBanner;
    smallHeader.positionFromCenter(0.02f, 0);

    // The label and OK button are not parented to the panel, so their top offsets are relative to
    // the screen.
    confLabel = Master.FONT1.addTextInstance("The attack from\n" + attackingCity.cityName + "\nhas been cancelled due\nto a lack of units.", 0, 0, 0.75f * Master.uiScale2, 5, Color.black, UITextAlignMode.CENTER, UITextVerticalAlignMode.TOP);
    confLabel.positionFromTop(0.36f);
    
    confBtnOk = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png",0,0,8);
    confBtnOk.addText(Master.FONT2, "Ok", 0.8f * Master.uiScale2, Color.white);
    confBtnOk.setSize(confBtnOk.width * Master.uiScale2, confBtnOk.height * Master.uiScale2);
    confBtnOk.positionFromTop(0.54f, 0);
    confBtnOk.onTouchUpInside += delegate(UIButton obj) {
      closedWindow = true;
      CloseDestroyedPopup();
    };
    
    // The camera moves toward the defending city while the notice is shown, with
    // cameraTargetPositionBeforeEndTurn passed as the first argument.
    MoveCameraToTarget(cameraTargetPositionBeforeEndTurn, defendingCity.transform.position);
    while (!closedWindow && windowVisible) {
      yield return null;
    }
  }
  
  /// <summary>
  /// Adds the last battle's gains to the NotYetVisible counters. Gems are added only when
  /// Profile.gems is at least gemsGained, the same condition used in QueueCombatGatheredResources.
  /// The card counter takes the sum of all five card types.
  /// </summary>
  void HideBattleAwardedResources() {
    victoryPointsNotYetVisible += CombatState.victoryPointsGained;
    materialsNotYetVisible += CombatState.materialsGained;
    if (Profile.gems >= CombatState.gemsGained) {
      gemsNotYetVisible += CombatState.gemsGained;
    }
    cardsNotYetVisible += CombatState.strifeCardsGained + CombatState.gritCardsGained + CombatState.valorCardsGained + CombatState.spellCardsGained + CombatState.actionCardsGained;
  }
  
  /// <summary>
  /// Queues one entry per reward type at the tile. For victory points, the fourth argument is
  /// Mathf.Max(1, (points-1)/5): 12 points give 11/5 = 2, while 1 point gives 0 and 0 points give
  /// -1/5 = 0 under integer truncation, both raised to 1.
  /// </summary>
  void QueueCombatGatheredResources(Tile tile) {
    QueueGatheredResources(tile, GatheredResource.ResourceType.VICTORY_POINTS, CombatState.victoryPointsGained, Mathf.Max(1, (CombatState.victoryPointsGained-1)/5), LevelState.GatheredResourceQueueElement.MoveType.SHOW_AND_MOVE);
    // Materials use TuningParameters.BOUNTY_BONUS as the fourth argument, and the card types use
    // 1.
    QueueGatheredResources(tile, GatheredResource.ResourceType.MATERIAL, CombatState.materialsGained, TuningParameters.BOUNTY_BONUS, LevelState.GatheredResourceQueueElement.MoveType.SHOW_AND_MOVE);
    if (Profile.gems >= CombatState.gemsGained) {
      QueueGatheredResources(tile, GatheredResource.ResourceType.GEMS, CombatState.gemsGained, 1, LevelState.GatheredResourceQueueElement.MoveType.SHOW_AND_MOVE);
    }
    QueueGatheredResources(tile, GatheredResource.ResourceType.GRITS, CombatState.gritCardsGained, 1, LevelState.GatheredResourceQueueElement.MoveType.SHOW_AND_MOVE);
    QueueGatheredResources(tile, GatheredResource.ResourceType.VALORS, CombatState.valorCardsGained, 1, LevelState.GatheredResourceQueueElement.MoveType.SHOW_AND_MOVE);
    QueueGatheredResources(tile, GatheredResource.ResourceType.ACTIONS, CombatState.actionCardsGained, 1, LevelState.GatheredResourceQueueElement.MoveType.SHOW_AND_MOVE);
    QueueGatheredResources(tile, GatheredResource.ResourceType.SPELLS, CombatState.spellCardsGained, 1, LevelState.GatheredResourceQueueElement.MoveType.SHOW_AND_MOVE);
    QueueGatheredResources(tile, GatheredResource.ResourceType.STRIFES, CombatState.strifeCardsGained, 1, LevelState.GatheredResourceQueueElement.MoveType.SHOW_AND_MOVE);
  }

  /// <summary>
  /// Coroutine: it moves the camera to the destroyed city, waits 0.5 s and then branches on who was
  /// destroyed. The type checks compare exact types, so only an object whose runtime type is
  /// MonsterNest counts as a nest. Rewards are hidden only when a nest falls after a real battle.
  /// </summary>
  IEnumerator ShowDestroyedPopup (City destroyedCity, City perpetrator, bool battleHappened) {
    bool closedWindow = false;
    string headerText = "City lost";
    bool destroyedCityIsMonsterNest = destroyedCity.GetType() == typeof(MonsterNest);
    bool perpetratorIsMonsterNest = perpetrator.GetType() == typeof(MonsterNest);
    MonsterNest destroyedMonsterNest = (destroyedCityIsMonsterNest) ? (MonsterNest) destroyedCity : null;
    if (destroyedCityIsMonsterNest && battleHappened) {
      HideBattleAwardedResources();
    }

    MoveCameraToTarget(destroyedCity.transform.position);
    yield return new WaitForSeconds(0.5f);
    // windowVisible is set before the nest destruction plays, so other popups stay blocked during
    // the animation and the 2.2 s pause.
    windowVisible = true;
    string bodyText;
    if (destroyedCityIsMonsterNest) {
      headerText = "Enemy destroyed";
      bodyText = "You destroyed the monster nest,\npartially healing the surrounding\nlands of Desolation.";
      SoundManager.Instance().PlayDelayedSoundClip("Monster Nest Destroyed", false, 1);
      // The nest-destruction coroutine runs to completion before the extra wait and before the
      // popup is built.
      yield return master.StartCoroutine(DestroyMonsterNest(destroyedMonsterNest, battleHappened));
      yield return new WaitForSeconds(2.2f);
    } else if (perpetratorIsMonsterNest) {
      SoundManager.Instance().PlayDelayedSoundClip("City Destroyed", false, 0);
      // When the player has no units left, the text also reports that the army was defeated.
      bodyText = destroyedCity.cityName + "\nwas destroyed by" + (Profile.playerUnits.Count == 0 ? " a monster\nnest and your army was defeated!" : "\n a monster nest.");
      DestroyCity(destroyedCity);
    } else {
      bodyText = destroyedCity.cityName + "\nhas been destroyed by\n" + perpetrator.cityName;
      DestroyCity(destroyedCity);
    }
    windowBG = Master.UI_ATLAS2.addSprite("panel2.png",0,0,9);
    windowBG.setSize(windowBG.width * 1.2f * Master.uiScale2, windowBG.height * 0.5f * Master.uiScale2);
    windowBG.positionFromTop(0.3f);
    
    nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0,0,5);
    nameBanner.setSize(nameBanner.width * 1.5f * Master.uiScale2, nameBanner.height * Master.uiScale2);
    nameBanner.parentUIObject = windowBG;
    nameBanner.positionFromTop(-0.25f, 0);
    
    smallHeader = Master.FONT1.addTextInstance(headerText, 0, 0, 0.6f * Master.uiScale2, 4, Color.black, UITextAlignMode.CENTER, UITextVerticalAlignMode.BOTTOM);
    smallHeader.parentUIObject = nameBanner;
    smallHeader.positionFromCenter(0.02f, 0);

    confLabel = Master.FONT1.addTextInstance(bodyText, 0, 0, 0.75f * Master.uiScale2, 5, Color.black, UITextAlignMode.CENTER, UITextVerticalAlignMode.TOP);
    confLabel.positionFromTop(0.36f);
    
    confBtnOk = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png",0,0,8);
    confBtnOk.addText(Master.FONT2, "Ok", 0.8f*Master.uiScale2, Color.white);
    confBtnOk.setSize(confBtnOk.width*Master.uiScale2, confBtnOk.height*Master.uiScale2);
    // The OK button sits lower when the aspect ratio is exactly 1.
    if (Camera.main.aspect == 1) {
      confBtnOk.positionFromTop(0.6f, 0);
    } else {
      confBtnOk.positionFromTop(0.5f, 0);
    }
    
    confBtnOk.onTouchUpInside += delegate(UIButton obj) {
      closedWindow = true;
      CloseDestroyedPopup();
    };
    while (!closedWindow && windowVisible) {
      yield return null;
    }
    // After the popup closes, the camera returns to the position stored before the end of the
    // turn.
    MoveCameraToTarget(cameraTargetPositionBeforeEndTurn);
  }
  
  /// <summary>
  /// Shared by both notice popups. There are no null checks, so all five widgets must exist when
  /// this runs.
  /// </summary>
  void CloseDestroyedPopup() {
    windowVisible = false;
    nameBanner.destroy();
    smallHeader.destroy();
    windowBG.destroy();
    confBtnOk.destroy();
    confLabel.destroy();

  }
  
  
  
  /// <summary>
  /// Builds a throwaway panel3 sprite placed like the battle panel (0.2 from the top) only to read
  /// its geometry, then destroys it. Two points on it are converted to world space: one at 27.2% of
  /// the width on the top edge, and one at 49% of the width and 53% of the height. The camera then
  /// targets the tile position shifted by their difference, with y negated again.
  /// </summary>
  private void MoveCameraDownForCircle(Vector3 coordinates) {
    UISprite tempSprite = Master.UI_ATLAS2.addSprite("panel3.png",0,0,10);
    tempSprite.setSize(tempSprite.width * 1 * Master.uiScale2, tempSprite.height*1 * Master.uiScale2);
    tempSprite.positionFromTop(0.2f);
    Vector3 point1 = new Vector3 (tempSprite.position.x, -tempSprite.position.y, 0) + new Vector3(tempSprite.width*0.272f, tempSprite.height*0, 0);
    Vector3 point2 = new Vector3 (tempSprite.position.x, -tempSprite.position.y, 0) + new Vector3(tempSprite.width*0.490f, tempSprite.height*0.53f, 0);
    tempSprite.destroy();
    Vector3 adjustmentPoint1 = Camera.main.ScreenToWorldPoint(point1);
    Vector3 adjustmentPoint2 = Camera.main.ScreenToWorldPoint(point2);
    Vector3 offset = adjustmentPoint2 - adjustmentPoint1;
    Vector3 targetPosition = LevelState.mapTiles[(int) coordinates.x, (int) coordinates.y].transform.position;
    MoveCameraToTarget(targetPosition + new Vector3(offset.x,-offset.y,0));
  }
    
  
  
  /// <summary>
  /// Clears all current attacks, then rebuilds them from saved strings. Each entry holds
  /// '='-separated fields in this order: source flag, source position, target flag, target
  /// position, timer and defense flag.
  /// </summary>
  private void LoadAttacksFromProfile() {
    AttackManager.Instance().RemoveAllAttacks();    
    string[] attacks = Profile.LoadAttacks();
    if (attacks != null && attacks.Length > 0) {
      foreach (string atk in attacks) {
        // Entries of length 0 or 1 are skipped, as are entries with fewer than six fields. Because
        // at least six fields are required, each of the per-field length checks below always
        // passes.
        if (atk.Length <= 1) {
          continue;
        }
        string[] attackProperties = atk.Split(new char[]{'='});
        if (attackProperties.Length >= 6) {
          int i = 0;
          bool playerIsSrc = false;
          Vector3 srcPos = Vector3.zero;
          bool playerIsTarget = false;
          Vector3 targetPos = Vector3.zero;
          int attTimer = -1;
          bool defenseUp = false;
          
          if (attackProperties.Length > i) {
            playerIsSrc = SaveAndLoad.ConvertStringToBoolean(attackProperties[i++]);
          }          
          if (attackProperties.Length > i) {
            srcPos = SaveAndLoad.ConvertStringToVector3(attackProperties[i++]);
          }          
          if (attackProperties.Length > i) {
            playerIsTarget =SaveAndLoad.ConvertStringToBoolean(attackProperties[i++]);
          }          
          if (attackProperties.Length > i) {
            targetPos = SaveAndLoad.ConvertStringToVector3(attackProperties[i++]);
          }          
          if (attackProperties.Length > i) {
            // If parsing fails, TryParse sets attTimer to 0, so the -1 default survives only when
            // the field is missing.
            int.TryParse(attackProperties[i++], out attTimer);
          }          
          if (attackProperties.Length > i) {
            defenseUp = SaveAndLoad.ConvertStringToBoolean(attackProperties[i++]);
          }
          // Entries whose source or target position lies outside the map are dropped.
          if (srcPos.x >= 0 && srcPos.x < mapTiles.GetLength(0) && srcPos.y >= 0 && srcPos.y < mapTiles.GetLength(1) &&
            targetPos.x >= 0 && targetPos.x < mapTiles.GetLength(0) && targetPos.y >= 0 && targetPos.y < mapTiles.GetLength(1)) {
            Tile srcTile = mapTiles[(int) srcPos.x, (int) srcPos.y];
            Tile targetTile = mapTiles[(int) targetPos.x, (int) targetPos.y];
            
            
            Army srcArmy = null;
            City srcCity = null;
            Army destArmy = null;
            City destCity = null;
            
            // When a flag is true, that side is looked up as the army on its tile; otherwise it is
            // the city on the tile. If either lookup finds nothing, the whole entry is skipped.
            if (playerIsSrc) {
              srcArmy = GetArmyOnTile(srcTile);
              if (srcArmy == null) {
                continue;
              }
            } else {
              srcCity = srcTile.cityOnThisTile;
              if (srcCity == null) {
                continue;
              }
            }
            
            if (playerIsTarget) {
              destArmy = GetArmyOnTile(targetTile);
              if (destArmy == null) {
                continue;
              }
            } else {
              destCity = targetTile.cityOnThisTile;
              if (destCity == null) {
                continue;
              }
            }
            AttackManager.Instance().AddAttack(srcCity, srcArmy, destCity, destArmy, attTimer, defenseUp);
          }
        }
      }
    }
  }

  /// <summary>
  /// Spawns prefabs/MonsterRuin or prefabs/Ruin at the tile's x and y with z -20, scaled by
  /// pixelRatio * 185 in x and z. It links the ruin to the tile and adds it to ruins. The ruin
  /// starts active only if the tile is already explored.
  /// </summary>
  Ruin CreateRuin(Vector3 coordinates, bool isMonster) {
    Tile tile = mapTiles[(int) coordinates.x, (int) coordinates.y];
    
    GameObject ruinPrefab = Object.Instantiate(Resources.Load("prefabs/" + (isMonster ? "MonsterRuin" : "Ruin"))
                      , new Vector3(mapTiles[(int) coordinates.x, (int) coordinates.y].transform.position.x
                      ,mapTiles[(int) coordinates.x, (int) coordinates.y].transform.position.y, -20), Quaternion.Euler(90, 180, 0)) as GameObject;
    Ruin ruin = ruinPrefab.GetComponent< Ruin >();
    ruin.transform.localScale = new Vector3(pixelRatio * 185, 1, pixelRatio * 185);
    ruin.isMonster = isMonster;
    tile.ruinOnThisTile = ruin;
    ruinPrefab.SetActive(tile.explored);
    ruin.ruinArrayCoordinates = coordinates;
    ruins.Add (ruin);
    return ruin;
  }
}
