/*
 * Resolves the result of a world-map attack that is due or was just fought, and builds, refreshes
 * and tears down the level's bottom HUD. ContinueUpdatingCurrentAttacks scans the shared attack
 * list for the first such attack. It applies the combat outcome, removes attacks tied to a city or
 * army that is about to go, resets monster lists and saves, then hands the index to
 * UpdateCurrentAttacks. CreateBaseUI builds the buttons, panels and labels in one pass, and
 * UpdateUI later rewrites their text through the GetVisible helpers, which hold back amounts still
 * pending in gatheredResources. CleanBaseUI destroys the HUD objects, and CalculateIconPositions
 * reads bgPanelLeft, so it runs at the end of CreateBaseUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;

public partial class LevelState : GameState
{
    /// <summary>
    /// Coroutine that handles at most one attack per run: the first in list order whose turns have
    /// run out or which is being fought. After dealing with it and waiting for any open window, it
    /// starts UpdateCurrentAttacks with that attack's index and ends. endTurnBehaviourBusy is
    /// cleared only when no attack qualifies, and it stays set when leaving for the main menu.
    /// </summary>
    private IEnumerator ContinueUpdatingCurrentAttacks()
    {
        // Removals below go through AttackManager, and the loop indices are adjusted as though
        // each removal shifts the later entries of this list down by one.
        List<Attack> attackList = AttackManager.Instance().attackList;

        for (int attackIndex = 0; attackIndex < attackList.Count; ++attackIndex)
        {
            Attack attack = attackList[attackIndex];

            // An attack that is due, with turns at or below zero, but is not being fought skips
            // the combat block and goes straight to the level-up check and hand-off below.
            if (attack.turns <= 0 || attack.BeingFought)
            {
                if (attack.BeingFought)
                {
                    // This flag is raised for the whole result-handling block and lowered at its
                    // end.
                    specialMonsterNestDestroyCaseInProgress = true;
                    bool playerWon = CombatState.playerWon;
                    bool playerAttacked = attack.SourceIsPlayer;
                    // The attacker won when the player's result matches the player's role. For
                    // example, the enemy attacked (playerAttacked false) and the player lost
                    // (playerWon false), which gives true, so the enemy attacker won.
                    bool attackerWon = (playerWon == playerAttacked);

                    // Only a win by the attacker, on an attack that has a target city, leads to a
                    // city being destroyed; a successful defence never destroys a city here.
                    bool losingCityWillGetDestroyed = attackerWon && attack.targetCity != null;

                    // The army involved is the attacking army if there is one, else the targeted
                    // army. With neither, no army is removed below.
                    Army enemyArmy =  (attack.sourceArmy != null) ? attack.sourceArmy : attack.targetArmy;
                    bool fightingArmy = (enemyArmy != null);
                    // An army is removed only when the player won, so the object removed is always
                    // the enemy's army.
                    bool armyWillGetDestroyed = playerWon && fightingArmy;

                    if (playerAttacked && !playerWon)
                    {
                        // When the player's own attack failed and no units remain, a single-button
                        // warning is shown. The coroutine waits for it to close before resolving
                        // anything else.
                        if (Profile.playerUnits.Count == 0)
                        {
                            confirmationType = 4; // information-only, a single "Ok"
                            ShowConfirmationPopup("Your army was defeated!\n\nTrain more units soon, or you\nwill be unable to defend your cities!",
                                0);

                            while (windowVisible)
                            {
                                yield return null;
                            }
                        }
                    }

                    City playerCity = null;
                    City enemyCity = null;

                    // The attack's source and target base cities are mapped to the player and
                    // enemy sides according to who attacked.
                    if (playerAttacked)
                    {
                        playerCity = attack.SourceBaseCity;
                        enemyCity = attack.TargetBaseCity;
                    }
                    else
                    {
                        playerCity = attack.TargetBaseCity;
                        enemyCity = attack.SourceBaseCity;
                    }

                    // The loser is the enemy's base city when the player won, otherwise the
                    // player's. For example, when the enemy attacked and won, cityThatLost is the
                    // player's city, which was the target.
                    City cityThatLost = playerWon ? enemyCity : playerCity;
                    City cityThatWon = playerWon ? playerCity : enemyCity;

                    // If losing City will be destroyed, remove every other attack whose target or source city will be vanished.
                    if (losingCityWillGetDestroyed)
                    {
                        // Only attacks before the current one are checked. Each removal decrements
                        // otherAttackIndex, so the entry that slides into that slot is examined
                        // next. It also decrements attackIndex, so it keeps pointing at the attack
                        // being resolved; e.g. with the current attack at 3, removing index 1
                        // moves it to 2.
                        for (int otherAttackIndex = 0; otherAttackIndex < attackIndex; ++otherAttackIndex)
                        {
                            Attack otherAttack = attackList[otherAttackIndex];

                            if (otherAttack.TargetBaseCity == cityThatLost || otherAttack.SourceBaseCity == cityThatLost)
                            {
                                AttackManager.Instance().RemoveAttack(otherAttackIndex);
                                --otherAttackIndex;
                                --attackIndex;
                            }
                        }
                    }

                    if (armyWillGetDestroyed)
                    {
                        // Same removal pattern as above, applied to earlier attacks whose source
                        // or target is the army about to be removed.
                        for (int otherAttackIndex = 0; otherAttackIndex < attackIndex; ++otherAttackIndex)
                        {
                            Attack otherAttack = attackList[otherAttackIndex];

                            if (otherAttack.targetArmy == enemyArmy || otherAttack.sourceArmy == enemyArmy)
                            {                                
                                AttackManager.Instance().RemoveAttack(otherAttackIndex);
                                --otherAttackIndex;
                                --attackIndex;
                            }
                        }
                    }

                    // Reset this army in case it gets removed or we move to another level
                    bool enemyIsMonster = (enemyCity == null || enemyCity.playerType == City.PlayerType.Monster);

                    // enemyCity is dereferenced here only when it is set, since enemyIsMonster
                    // on the line above allows a null value.
                    Tile enemyTile = (enemyCity != null) ? mapTiles[(int)enemyCity.cityArrayCoordinates.x, (int)enemyCity.cityArrayCoordinates.y] : null;
                    // The nest is looked up on the enemy city's map tile; with no enemy city, both
                    // the tile and the nest are null.
                    MonsterNest monsterNest = (enemyTile != null) ? enemyTile.monsterNest : null;

                    // For a monster enemy, the monster list is replaced with the contents of
                    // Profile.enemyMonsters. This is the army's list when an army fought, and the
                    // nest's list otherwise.
                    if (enemyIsMonster)
                    {
                        if (fightingArmy)
                        {
                            enemyArmy.monsters.Clear();
                            enemyArmy.monsters.AddRange(Profile.enemyMonsters);
                        }
                        else
                        {
                            monsterNest.monsters.Clear();
                            monsterNest.monsters.AddRange(Profile.enemyMonsters);
                        }
                    }

                    // When the losing city is destroyed, the coroutine waits for the destroyed
                    // popup, except in tutorial STEP_20c, where no popup is shown. This branch
                    // does not remove the current attack itself.
                    if (losingCityWillGetDestroyed)
                    {
                        if(Tutorial.state != Tutorial.State.STEP_20c)
                            yield return master.StartCoroutine(ShowDestroyedPopup(cityThatLost, cityThatWon, battleHappened: true));
                    }
                    else
                    {
                        // Otherwise the battle award display is hidden, the combat's gathered
                        // resources are queued from the target tile, and this attack is removed.
                        // attackIndex is left unchanged, so afterwards it names the entry that
                        // followed the removed attack.
                        Tile targetTile = attack.TargetTile;
                        HideBattleAwardedResources();
                        QueueCombatGatheredResources(targetTile);
                        AttackManager.Instance().RemoveAttack(attackIndex);
                    }

                    if (armyWillGetDestroyed)
                    {
                        // The army's transform is read before RemoveArmy. The vanish effect is
                        // spawned at its x and y, with z fixed at -75.
                        Vector3 killPos = enemyArmy.transform.position;
                        killPos.z = -75f;

                        UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/WorldMap/ArmyVanishEffect"), killPos, Quaternion.identity);

                        AttackManager.Instance().RemoveArmy(enemyArmy);
                    }

                    // Progress is saved, SaveBasics then Flush, only when no tutorial is running.
                    if (Tutorial.state == Tutorial.State.NONE)
                    {
                        Profile.SaveBasics();
                        Profile.Flush();
                    }
                    
                    specialMonsterNestDestroyCaseInProgress = false;
                }

                // Reached by both due and fought attacks. The pseudovictory window opens when
                // CanLevelUp holds, and the wait below covers it along with any window opened
                // earlier.
                if (CanLevelUp)
                {
                    ShowPseudovictoryWindow();
                }

                while (windowVisible)
                {
                    yield return null;
                }

                // Leaving for the main menu ends the coroutine without starting the next step and
                // without clearing endTurnBehaviourBusy.
                if (goingToMainMenu)
                {
                    yield break;
                }

                // The continuation is started as a separate coroutine on master rather than
                // awaited, and this coroutine ends at once.
                master.StartCoroutine(UpdateCurrentAttacks(attackIndex, attack.BeingFought));

                yield break;
            }
        }

        // Reached only when no attack in the list was due or being fought.
        endTurnBehaviourBusy = false;
    }

    /// <summary>
    /// Places the four resource icon anchors relative to bgPanelLeft, scaling offsets laid out for
    /// a 778 by 528 panel. For example, a panel 389 wide and 264 high gives factors of 0.5, so the
    /// material icon sits 4 to the right of and 215 below the panel's position.
    /// </summary>
    private void CalculateIconPositions()
    {
        Vector3 pos = bgPanelLeft.position;
        float width = bgPanelLeft.width;
        float height = bgPanelLeft.height;
        float scxf = width / 778f;
        float scyf = height / 528f;

        // All four anchors share the same x offset and differ only in the y offset subtracted from
        // the panel's y: 143 for settlers, 242 for victory, 337 for gems and 430 for material.
        materialIconPosition = new Vector3(pos.x + 8f * scxf, pos.y - 430f * scyf, 0);
        gemIconPosition = new Vector3(pos.x + 8f * scxf, pos.y - 337f * scyf, 0);
        settlersIconPosition = new Vector3(pos.x + 8f * scxf, pos.y - 143f * scyf, 0);
        victoryIconPosition = new Vector3(pos.x + 8f * scxf, pos.y - 242f * scyf, 0);
    }

    /// <summary>
    /// Builds the bottom HUD and the corner buttons. Labels start with placeholder text or initial
    /// counts, and UpdateUI refreshes them later.
    /// </summary>
    private void CreateBaseUI()
    {
        // Pause button in the top-right corner. It is scaled by uiScale2 like the emperor icon,
        // while the panels and most other widgets use uiScale.
        mainMenuBtn = UIButton.create(Master.UI_ATLAS1, "panelBG.png", "panelBG.png", 0, 0, 10);
        mainMenuBtn.setSize(mainMenuBtn.width*Master.uiScale2, mainMenuBtn.height*Master.uiScale2);
        mainMenuBtn.positionFromTopRight(0.01f, 0.01f);
        mainMenuBtn.onTouchUpInside += ShowPauseWindow;

        // The portrait defaults to EmperorIcon3 and switches for the warchief or the wizard
        // emperor.
        string emperorPicName = "EmperorIcon3.png";

        if (EmperorManager.Instance().current == EmperorManager.Instance().warchief)
        {
            emperorPicName = "EmperorIcon2.png";
        }
        else if (EmperorManager.Instance().current == EmperorManager.Instance().wizard)
        {
            emperorPicName = "EmperorIcon1.png";
        }

        emperorIconBtn = UIButton.create(Master.UI_ATLAS3, emperorPicName, emperorPicName, 0, 0, 10);
        emperorIconBtn.setSize(emperorIconBtn.width * Master.uiScale2, emperorIconBtn.height * Master.uiScale2);
        emperorIconBtn.positionFromTopRight(0.083f, 0.000f);
        emperorIconBtn.onTouchUpInside += ((UIButton a) => { ShowCurrentEmperor(); });

        // The emperor button is hidden in any tutorial state other than NONE.
        if (Tutorial.state != Tutorial.State.NONE)
        {
            emperorIconBtn.hidden = true;
        }

        bgPanelLeft = Master.UI_ATLAS1.addSprite("LowerBG_Left.png", 0, 0, 10);
        bgPanelLeft.setSize(bgPanelLeft.width * Master.uiScale, bgPanelLeft.height * Master.uiScale);
        bgPanelLeft.positionFromBottomLeft(0, 0);

        bgPanelRight = Master.UI_ATLAS1.addSprite("LowerBG_Right.png", 0, 0, 10);
        bgPanelRight.setSize(bgPanelRight.width * Master.uiScale, bgPanelRight.height * Master.uiScale);
        bgPanelRight.positionFromBottomRight(0, 0);

        // create button bars (green bar one)
        for (int i = 0; i < cityBars.Length; ++i)
        {
            // Each slot gets a CityBar built with its own index.
            cityBars[i] = new CityBar(master, i);
        }

        monsterNestBar = new MonsterNestBar(master, OnViewNextMonsterNestButton);

        foreach (City city in playerCities)
        {
            // button numbers are offset by 1 from the index
            if (city.buttonNumber > 0)
            {
                // A buttonNumber of 1 maps to cityBars[0]; cities with a buttonNumber of 0 or less
                // get no bar.
                cityBars[city.buttonNumber - 1].LinkToCity(city, GetFocusOnCityDelegate(city));
            }
        }

        monsterNestBar.AddMonsterNests(monsterNests);

        // bottom left panel buttons
        actionBtnL = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 4);
        // All three action buttons start hidden, with hidden text, and share
        // HandleActionBtnonTouchUpInside. They differ in their tags L, R and R2.
        actionBtnL.setSize(actionBtnL.width * Master.uiScale * 1.13f, actionBtnL.height * Master.uiScale * 1.2f);
        actionBtnL.positionFromBottom(0.05f, 0.025f);
        actionBtnL.addText(Master.FONT2, "Next Week", 0.85f * Master.uiScale, Color.white);
        actionBtnL.hidden = true;
        actionBtnL.text.hidden = true;
        actionBtnL.onTouchUpInside += HandleActionBtnonTouchUpInside;
        actionBtnL.tag = "L";

        actionBtnR = UIButton.create(Master.UI_ATLAS1b, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 4);
        actionBtnR.setSize(actionBtnR.width * Master.uiScale * 1.13f, actionBtnR.height * Master.uiScale * 1.2f);
        actionBtnR.positionFromBottom(-0.015f, 0.03f);
        actionBtnR.addText(Master.FONT2b, "???", 0.85f * Master.uiScale, Color.white);
        actionBtnR.hidden = true;
        actionBtnR.text.hidden = true;
        actionBtnR.onTouchUpInside += HandleActionBtnonTouchUpInside;
        actionBtnR.tag = "R";

        // The small action icons are parented to actionBtnR or actionBtnR2, so positionFromCenter
        // places them relative to that button. All of them start hidden.
        actionIconMaterial = Master.UI_ATLAS1b.addSprite("MaterialIconSmall.png", 0, 0, 11);
        actionIconMaterial.setSize(actionIconMaterial.width * Master.uiScale, actionIconMaterial.height * Master.uiScale);
        actionIconMaterial.parentUIObject = actionBtnR;
        actionIconMaterial.positionFromCenter(0.21f, 0.28f);
        actionIconMaterial.hidden = true;

        actionIconMaterialTown = Master.UI_ATLAS1b.addSprite("MaterialIconSmall.png", 0, 0, 11);
        actionIconMaterialTown.setSize(actionIconMaterialTown.width * Master.uiScale * 0.8f, actionIconMaterialTown.height * Master.uiScale * 0.8f);
        actionIconMaterialTown.parentUIObject = actionBtnR;
        actionIconMaterialTown.positionFromCenter(0.21f, 0.28f);
        actionIconMaterialTown.hidden = true;

        actionBtnR2 = UIButton.create(Master.UI_ATLAS1b, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 4);
        actionBtnR2.setSize(actionBtnR2.width * Master.uiScale * 1.13f, actionBtnR2.height * Master.uiScale * 1.2f);
        actionBtnR2.positionFromBottom(-0.015f, 0.03f);
        actionBtnR2.addText(Master.FONT2b, "???", 0.85f * Master.uiScale, Color.white);
        actionBtnR2.hidden = true;
        actionBtnR2.text.hidden = true;
        actionBtnR2.onTouchUpInside += HandleActionBtnonTouchUpInside;
        actionBtnR2.tag = "R2";

        actionIconMaterial2 = Master.UI_ATLAS1b.addSprite("MaterialIconSmall.png", 0, 0, 11);
        actionIconMaterial2.setSize(actionIconMaterial2.width * Master.uiScale, actionIconMaterial2.height * Master.uiScale);
        actionIconMaterial2.parentUIObject = actionBtnR2;
        actionIconMaterial2.positionFromCenter(0.21f, 0.28f);
        actionIconMaterial2.hidden = true;

        actionIconGem = Master.UI_ATLAS1b.addSprite("MediumGemIcon.png", 0, 0, 11);
        actionIconGem.setSize(actionIconGem.width * Master.uiScale, actionIconGem.height * Master.uiScale);
        actionIconGem.parentUIObject = actionBtnR;
        actionIconGem.positionFromCenter(0.21f, 0.28f);
        actionIconGem.hidden = true;

        actionIconSettler = Master.UI_ATLAS1b.addSprite("SettlerIconSmall.png", 0, 0, 11);
        actionIconSettler.setSize(actionIconSettler.width * Master.uiScale, actionIconSettler.height * Master.uiScale);
        actionIconSettler.parentUIObject = actionBtnR;
        actionIconSettler.positionFromCenter(0.20f, 0);
        actionIconSettler.hidden = true;

        deckBtn = UIButton.create(Master.UI_ATLAS1, "DeckBtn.png", "DeckBtn.png", 0, 0, 4);
        deckBtn.setSize(deckBtn.width * Master.uiScale, deckBtn.height * Master.uiScale);
        deckBtn.parentUIObject = bgPanelRight;
        deckBtn.positionFromBottomRight(0.41f, 0.31f);
        // With no window open, this opens the deck window and moves the tutorial from STEP_23 to
        // STEP_24. With a window open, it moves STEP_24 to STEP_25 and toggles: an open deck
        // window closes, while an open troops or unit purchase window is swapped for the deck
        // window. Nothing happens while the deck window is disabled or a tutorial message is open.
        deckBtn.onTouchUpInside += ((UIButton a) =>
        {
            if (!windowVisible && deckWindowEnabled && !Tutorial.messageOpened)
            {
                ShowDeckWindow();
                if (Tutorial.state == Tutorial.State.STEP_23)
                {
                    ChangeTutorialState(Tutorial.State.STEP_24);
                }
            }
            else if (deckWindowEnabled && !Tutorial.messageOpened)
            {
                if (Tutorial.state == Tutorial.State.STEP_24)
                {
                    ChangeTutorialState(Tutorial.State.STEP_25);
                }
                if (deckWindowOpen)
                {
                    CloseDeckWindow();
                }
                if (troopsWindowOpen)
                {
                    CloseTroopsWindow();
                    ShowDeckWindow();
                }
                if (unitPurchaseWindowOpen)
                {
                    CloseUnitPurchaseWindow(false);
                    ShowDeckWindow();
                }
            }
        });

        // Shows Profile.Turns, except that a value of 0, a new game, is shown as 1.
        turnsLabel2 = Master.FONT1.addTextInstance(Profile.Turns.ToString(), 0f, 0f, 0.65f * Master.uiScale, 4, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
        turnsLabel2.parentUIObject = bgPanelRight;
        turnsLabel2.positionFromBottom(0, 0.03f);

        // Number of turns passed == 0, when starting a new game.
        if (Profile.Turns == 0)
        {
            turnsLabel2.text = "1";
        }

        // Computing the starting count can already collect pending gathered settlers, through
        // GetVisibleGatheredResources.
        settlersLabel = Master.FONT1.addTextInstance(GetVisibleSettlerCount().ToString(), 0f, 0f, 0.65f * Master.uiScale, 4, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
        settlersLabel.parentUIObject = bgPanelLeft;
        settlersLabel.positionFromBottomLeft(0.54f, 0.14f);

        // small deck size label
        deckSizeLabel = Master.FONT1.addTextInstance(".", 0f, 0f, 0.65f * Master.uiScale, 4, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
        // Keeps its placeholder until UpdateUI writes the visible card count.
        deckSizeLabel.parentUIObject = deckBtn;
        deckSizeLabel.positionFromCenter(0.174f, 0.19f);
        
        Color desolationColor = Color.black;

        // Desolation above 20 percent is drawn dark magenta, so 20 stays black and 21 turns
        // magenta. UpdateUI uses the same threshold.
        if (desolationPercentage > 20)
        {
            //dark magenta
            desolationLabel = Master.FONT1.addTextInstance(desolationPercentage + "%", 0f, 0f, 0.55f * Master.uiScale, 4, new Color(0.619f, 0f, 0.274f), UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
        }
        else
        {
            desolationLabel = Master.FONT1.addTextInstance(desolationPercentage + "%", 0f, 0f, 0.55f * Master.uiScale, 4, desolationColor, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
        }

        desolationLabel.parentUIObject = bgPanelRight;
        desolationLabel.positionFromBottomLeft(-1.3f, 0.06f);

        //right bottom corner
        materialIcon3 = Master.UI_ATLAS1.addSprite("MediumMaterialIcon.png", 0, 0, 2);
        materialIcon3.setSize(materialIcon3.width * Master.uiScale, materialIcon3.height * Master.uiScale);
        materialIcon3.parentUIObject = bgPanelRight;
        materialIcon3.positionFromRight(0.390f, 0.231f);

        //middle bottom two icons
        Color labelColor = new Color(0.619f, 0f, 0.274f);

        // The material and gem labels are dark magenta only when material income is 0 or less and
        // stored material has reached the emperor's MaxMaterials. For example, income 0 with
        // material equal to the maximum gives magenta, while income 1 gives black at any amount.
        if (materialIncome > 0 || Profile.material < EmperorManager.Instance().MaxMaterials())
        {
            labelColor = Color.black;
        }

        // Both resource labels start as "-" until UpdateUI fills in the counts.
        materialLabel = Master.FONT1.addTextInstance("-", 0f, 0f, 0.65f * Master.uiScale, 4, labelColor, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
        materialLabel.parentUIObject = bgPanelLeft;
        materialLabel.positionFromBottomLeft(0f, 0.14f);

        gemLabel = Master.FONT1.addTextInstance("-", 0f, 0f, 0.65f * Master.uiScale, 4, labelColor, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
        gemLabel.parentUIObject = bgPanelLeft;
        gemLabel.positionFromBottomLeft(0.18f, 0.14f);

        victoryPointsLabel = Master.FONT1.addTextInstance(GetVisibleVictoryPointCount().ToString(), 0f, 0f, 0.65f * Master.uiScale, 4, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
        victoryPointsLabel.parentUIObject = bgPanelLeft;
        victoryPointsLabel.positionFromBottomLeft(0.36f, 0.14f);

        //food quantity label
        focusedTileFoodLabel = Master.FONT1.addTextInstance("2/week", 0f, 0f, 0.65f * Master.uiScale, 4, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
        // The focused tile's weekly food and material labels start with placeholder text and are
        // rewritten by UpdateUI while a tile is selected.
        focusedTileFoodLabel.parentUIObject = bgPanelRight;
        focusedTileFoodLabel.positionFromBottom(0.22f, 0.37825f);

        focusedTileMaterialLabel = Master.FONT1.addTextInstance("1/week", 0f, 0f, 0.65f * Master.uiScale, 4, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
        focusedTileMaterialLabel.parentUIObject = bgPanelRight;
        focusedTileMaterialLabel.positionFromBottom(0.006f, 0.37825f);

        troopsBtn = UIButton.create(Master.UI_ATLAS1, "ArmyBtn.png", "ArmyBtn.png", 0, 0, 6);
        troopsBtn.setSize(troopsBtn.width * Master.uiScale, troopsBtn.height * Master.uiScale);
        troopsBtn.parentUIObject = bgPanelLeft;
        troopsBtn.positionFromBottom(0.13f, 0.08f);
        // Opens the troops window when none is open. Otherwise it closes an open unit purchase or
        // troops window, or swaps an open deck window for troops. In tutorial STEP_8 that closing
        // branch is skipped, and the block below hides the close button, removes the arrow,
        // re-enables the camera and shows a hint, whichever branch ran.
        troopsBtn.onTouchUpInside += ((UIButton a) =>
        {
            if (!windowVisible && !Tutorial.messageOpened && troopsWindowEnabled)
            {
                ShowTroopsWindow();
            }
            else if (troopsWindowEnabled && !Tutorial.messageOpened && Tutorial.state != Tutorial.State.STEP_8)
            {
                if (unitPurchaseWindowOpen)
                {
                    CloseUnitPurchaseWindow(false);
                }
                if (troopsWindowOpen)
                {
                    CloseTroopsWindow();
                }
                if (deckWindowOpen)
                {
                    CloseDeckWindow();
                    ShowTroopsWindow();
                }
            }

            if (Tutorial.state == Tutorial.State.STEP_8)
            {
                closeBtn.hidden = true; closeBtn.text.hidden = true;
                Tutorial.HideArrow();
                cameraDisabled = false;
                const string hintText = "Tap Train Unit";
                Tutorial.ShowHint(hintText, 0f);
            }
        });

        // Army size is shown against a fixed limit of 6.
        armySizeLabel = Master.FONT1.addTextInstance(Profile.playerUnits.Count.ToString() + "/6", 0f, 0f, 0.65f * Master.uiScale, 4, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
        armySizeLabel.parentUIObject = troopsBtn;
        armySizeLabel.positionFromCenter(0.085f, 0.24f);

        terrainGlass = Master.UI_ATLAS1.addSprite("Glass_Grass.png", 0, 0, 5);
        terrainGlass.setSize(terrainGlass.width * Master.uiScale, terrainGlass.height * Master.uiScale);
        terrainGlass.parentUIObject = bgPanelRight;
        terrainGlass.positionFromBottomRight(0.51f, 0f);

        // Called last because it reads bgPanelLeft's final position and size.
        CalculateIconPositions();
    }

    /// <summary>
    /// Returns how much of a resource the player should see now: the actual amount minus the part
    /// still pending display. When that is negative, matching gatheredResources entries are asked
    /// to collect the shortfall until it is covered or the list ends. Each collected amount comes
    /// off the pending count through the ref parameter. For example, an actual 10 with 15 pending
    /// gives -5, and an entry returning 5 from Collect(5) leaves 10 pending and shows 0. A
    /// non-negative difference collects nothing, and a shortfall the entries cannot cover is
    /// returned as a negative value.
    /// </summary>
    private int GetVisibleGatheredResources(int actualResources, ref int resourcesNotYetVisible, GatheredResource.ResourceType resourceType)
    {
        int visibleResources = actualResources - resourcesNotYetVisible;

        for (int i = 0; visibleResources < 0 && i < gatheredResources.Count; ++i)
        {
            GatheredResource gr = gatheredResources[i];

            if (gr.resourceType == resourceType)
            {
                int count = gr.Collect(-visibleResources);
                resourcesNotYetVisible -= count;
                visibleResources += count;
            }
        }

        return visibleResources;
    }

    private int GetVisibleSettlerCount()
    {
        // Each wrapper pairs a total with its own pending field and resource type, so a call can
        // change that field and the matching gathered entries.
        return GetVisibleGatheredResources(Profile.settlers, ref settlersNotYetVisible, GatheredResource.ResourceType.SETTLERS);
    }

    private int GetVisibleVictoryPointCount()
    {
        return GetVisibleGatheredResources(Profile.victoryPoints, ref victoryPointsNotYetVisible, GatheredResource.ResourceType.VICTORY_POINTS);
    }

    private int GetVisibleTrashCount()
    {
        return GetVisibleGatheredResources(Profile.trashes, ref trashesNotYetVisible, GatheredResource.ResourceType.TRASHES);
    }

    private int GetVisibleMaterialCount()
    {
        return GetVisibleGatheredResources(Profile.material, ref materialsNotYetVisible, GatheredResource.ResourceType.MATERIAL);
    }

    private int GetVisibleGemCount()
    {
        return GetVisibleGatheredResources(Profile.gems, ref gemsNotYetVisible, GatheredResource.ResourceType.GEMS);
    }

    private int GetVisibleCardCount()
    {
        // The card count is the size of CardManager's card list, paired with the STRIFES resource
        // type.
        return GetVisibleGatheredResources(CardManager.Instance().cards.Count, ref cardsNotYetVisible, GatheredResource.ResourceType.STRIFES);
    }

    /// <summary>
    /// Refreshes the resource labels that CreateBaseUI fills only once, with the counts the player
    /// should see and the same colours, and the selected tile's yields.
    /// </summary>
    private void UpdateUI()
    {
        Color darkMagenta = new Color(0.619f, 0f, 0.274f);
        // Same colour rule as in CreateBaseUI: magenta only when there is no income and material
        // is at or above the cap.
        Color labelColor = (materialIncome > 0 || Profile.material < EmperorManager.Instance().MaxMaterials()) ? Color.black : darkMagenta;

        materialLabel.text = GetVisibleMaterialCount().ToString();
        materialLabel.color = labelColor;
        gemLabel.text = GetVisibleGemCount().ToString();
        gemLabel.color = labelColor;
        settlersLabel.text = GetVisibleSettlerCount().ToString();
        victoryPointsLabel.text = GetVisibleVictoryPointCount().ToString();
        deckSizeLabel.text = GetVisibleCardCount().ToString();
        armySizeLabel.text = Profile.playerUnits.Count + "/6";
        desolationLabel.text = desolationPercentage + "%";
        desolationLabel.color = (desolationPercentage > 20) ? darkMagenta : Color.black;
        // With no selected tile, the weekly labels keep their previous text.
        if (selectedTile != null)
        {
            focusedTileFoodLabel.text = selectedTile.food + "/week";
            focusedTileMaterialLabel.text = selectedTile.material + "/week";
        }
    }

    /// <summary>
    /// Destroys the HUD objects listed below, including each CityBar. turnsLabel2 and
    /// desolationLabel are also set to null after they are destroyed.
    /// </summary>
    private void CleanBaseUI()
    {
        mainMenuBtn.destroy();
        bgPanelRight.destroy();
        bgPanelLeft.destroy();

        foreach (CityBar cityBar in cityBars)
        {
            cityBar.Destroy();
        }

        terrainGlass.destroy();

        emperorIconBtn.destroy();
        actionBtnL.destroy();
        actionBtnR.destroy();
        actionIconMaterial.destroy();
        actionIconSettler.destroy();
        actionIconGem.destroy();
        troopsBtn.destroy();
        deckBtn.destroy();
        turnsLabel2.destroy();
        turnsLabel2 = null;
        deckSizeLabel.destroy();
        materialIcon3.destroy();
        materialLabel.destroy();
        gemLabel.destroy();
        settlersLabel.destroy();
        armySizeLabel.destroy();
        victoryPointsLabel.destroy();
        desolationLabel.destroy();
        desolationLabel = null;
        focusedTileFoodLabel.destroy();
        focusedTileMaterialLabel.destroy();
    }
}
