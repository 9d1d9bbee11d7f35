/*
 * Runs the pause window, editor debugging aids and the heal card effect for the combat state, and
 * holds the small Casualty record and the DamageLabel helper. ShowPauseWindow builds every window
 * element and wires four buttons, and each button first calls ClosePauseWindow, which destroys
 * those same elements and restores the tutorial. DebugUpdate polls single key presses through
 * Input.GetKeyDown, which reports a key only on the frame it goes down, so it must be called every
 * frame to react. The debug and card methods share lastPlayerSelectedUnit, lastPlayerSelectedTile
 * and debugSelectedUnitForInfo with the selection coroutines, and read those fields only after the
 * selection has been awaited.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public partial class CombatState : GameState
{
    /// <summary>
    /// Records the unit type that fell and the tile it fell on; the C debug key fills
    /// playerCasualties with these, and the static predicates at the end of this class take one as
    /// input.
    /// </summary>
    public class Casualty
    {
        public Unit.Type type;
        public Tile tile;
        public Casualty(Unit.Type type, Tile tile)
        {
            this.type = type;
            this.tile = tile;
        }
    }

    enum Mode
    {
        Player_Cards,
        Enemy_Cards,
        Move_Player_Units,
        Move_Enemy_Units,
        Player_Attack,
        Enemy_Attack,
        battleDone,
        /// <summary>
        /// Count comes right after the seven phase values, so (int)Mode.Count is 7; Initial follows
        /// Count.
        /// </summary>
        Count,
        Initial
    }

    /// <summary>
    /// Builds the pause window from scratch on each call, and ClosePauseWindow destroys every piece
    /// again. Returns early when the window is already up or a message panel is not CLOSED, so the
    /// elements are never created twice.
    /// </summary>
    void ShowPauseWindow(UIButton obj)
    {        
        if (windowVisible || MessageManager.Instance().panelState != MessageManager.PanelState.CLOSED) return;

        // Pause the tutorial
        if (Tutorial.messageOpened)
        {
            // The dialogue is paused and hidden so it does not show over the window;
            // ClosePauseWindow undoes this with PlayDialogue and SetHiddenMessage(false), so the
            // two blocks must stay paired.
            Tutorial.PauseDialogue();
            Tutorial.SetHiddenMessage(true);
        }

        if (Tutorial.arrowStarted)
        {
            Tutorial.SetArrowHidden(true);
        }

        ToggleActionButtons(true);

        //enlarged card goes into hand
        if (CardManager.Instance().GetEnlargedCard() != null)
        {
            // The shrink runs as a coroutine on master, so the card is still animating back to the
            // hand while the window below is being built.
            master.StartCoroutine(CardManager.Instance().GetEnlargedCard().ShrinkCardToHand());
            CardManager.Instance().DisableActionBtns();
        }

        // Cards stay disabled under the window; only the Resume handler calls EnableVisibleCards
        // again, while Main Menu, Options and Help leave them disabled.
        CardManager.Instance().DisableVisibleCards(); 

        windowVisible = true;
        // The offset from the top is 0.2 of the screen, or 0.05 when the aspect is exactly 1.0;
        // the comparison is exact, so only a precisely square screen such as 1024x1024 takes the
        // smaller value.
        float height = 0.2f;
        if (Camera.main.aspect == 1f)
        {
            height = 0.05f;
        }

        // Depth values fall from 10 for the background to 9 for the banner, 8 for the header and 7
        // for the buttons.
        windowBG = ((UISpriteManager)Master.UI_ATLAS2).addSprite("panel2.png", 0, 0, 10);
        windowBG.setSize(windowBG.width * Master.uiScale2, windowBG.height * Master.uiScale2);
        windowBG.positionFromTop(height);
        
		nameBanner = ((UISpriteManager)Master.UI_ATLAS2).addSprite("NameFlagMid.png", 0, 0, 9);
		nameBanner.setSize(nameBanner.width * 1.2f * Master.uiScale2, nameBanner.height * Master.uiScale2);
		// With windowBG as parent, the banner's offset of -0.04 is measured against the window
		// rather than the whole screen.
		nameBanner.parentUIObject = windowBG;
		nameBanner.positionFromTop(-0.04f);
		
        windowHeader = Master.FONT1.addTextInstance("Paused", 0, 0, 0.6f * Master.uiScale2, 8, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
		windowHeader.parentUIObject = nameBanner;
		windowHeader.positionFromCenter(0.028f);
        
        resumeBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 7);
        resumeBtn.addText(Master.FONT2, "Resume", 1f * Master.uiScale2, Color.white);
        resumeBtn.setSize(resumeBtn.width * 1.5f * Master.uiScale2, resumeBtn.height * 1.3f * Master.uiScale2);
        resumeBtn.parentUIObject = windowBG;
        // The four buttons sit at 0.20, 0.39, 0.58 and 0.77 from the window's top, 0.19 apart.
        resumeBtn.positionFromTop(0.20f);

        // Each handler calls ClosePauseWindow first, which destroys the very button being tapped;
        // the rest of the lambda then touches only card, tutorial and state objects.
        resumeBtn.onTouchUpInside += (a) =>
	    {
		    ClosePauseWindow();
            CardManager.Instance().EnableVisibleCards();
	    };

        returnToMenuBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 7);
        returnToMenuBtn.addText(Master.FONT2, "Main Menu", 1f * Master.uiScale2, Color.white);
        returnToMenuBtn.setSize(returnToMenuBtn.width * 1.5f * Master.uiScale2, returnToMenuBtn.height * 1.3f * Master.uiScale2);
        returnToMenuBtn.parentUIObject = windowBG;
        returnToMenuBtn.positionFromTop(0.39f);
        returnToMenuBtn.onTouchUpInside += (a) =>
        {
            ClosePauseWindow();
            // Leaving during a tutorial sets the tutorial state to NONE, closes its message, hint
            // and arrow at once, and clears the save data through Profile.
            if (Tutorial.state != Tutorial.State.NONE)
            {
                Tutorial.state = Tutorial.State.NONE;
                Tutorial.CloseMessageInstant();
                Tutorial.CloseHintInstant();
                Tutorial.HideArrow();
                Tutorial.CheckForMessageCLosedAndReset();
                Profile.ClearSaveData();
            }
            // CleanUI runs before ChangeState, so the combat UI is torn down before the main menu
            // state takes over.
            CleanUI();
            master.ChangeState(Master.State.MainMenuState);
        };

        optionsBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 7);
        optionsBtn.addText(Master.FONT2, "Options", 1f * Master.uiScale2, Color.white);
        optionsBtn.setSize(optionsBtn.width * 1.5f * Master.uiScale2, optionsBtn.height * 1.3f * Master.uiScale2);
        optionsBtn.parentUIObject = windowBG;
        optionsBtn.positionFromTop(0.58f);
        optionsBtn.onTouchUpInside += (a) =>
        {
            ClosePauseWindow();
            optionPanel = new OptionsPanel();
        };

        helpBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 7);
        helpBtn.addText(Master.FONT2, "Help", 1f * Master.uiScale2, Color.white);
        helpBtn.setSize(helpBtn.width * 1.5f * Master.uiScale2, helpBtn.height * 1.3f * Master.uiScale2);
        helpBtn.parentUIObject = windowBG;
        helpBtn.positionFromTop(0.77f);
        helpBtn.onTouchUpInside += (a) =>
        {
            ClosePauseWindow();
            helpPanel = new HelpPanel();
        };
    }
    
	/// <summary>
	/// Expects the elements made by ShowPauseWindow to exist; it does not check windowVisible, so
	/// it must only be called while the window is open.
	/// </summary>
	void ClosePauseWindow()
    {
        if (Tutorial.messageOpened)
        {
            Tutorial.PlayDialogue();
            Tutorial.SetHiddenMessage(false);
        }

        if (Tutorial.arrowStarted)
        {
            Tutorial.SetArrowHidden(false);
        }

        windowVisible = false;
        // These seven destroy calls match the seven elements created in ShowPauseWindow; adding an
        // element there means adding its destroy here.
        windowBG.destroy();
		nameBanner.destroy();
		windowHeader.destroy();
        resumeBtn.destroy();
        returnToMenuBtn.destroy();
        optionsBtn.destroy();
        helpBtn.destroy();
    }

    /// <summary>
    /// Each key is checked on its own, so pressing several in the same frame runs all of their
    /// actions in the order listed.
    /// </summary>
    private void DebugUpdate()
    {
        if (Input.GetKeyDown(KeyCode.K))
        {
            DebugKillEnemy();
        }
        
        if (Input.GetKeyDown(KeyCode.D))
        {
            DebugDamageUnit();
        }

        if (Input.GetKeyDown(KeyCode.H))
        {
            DebugHealUnit();
        }

        if (Input.GetKeyDown(KeyCode.W))
        {
            DebugKillAllEnemies();
            // Besides killing every enemy, W moves a running tutorial straight to STEP_20.
            if(Tutorial.state != Tutorial.State.NONE)
            {
                ChangeTutorialState(Tutorial.State.STEP_20);
            }
        }

        if(Input.GetKeyDown(KeyCode.L))
        {
            DebugPlayerLoseBaseHealth();
        }

        if(Input.GetKeyDown(KeyCode.B))
        {
            DebugEnemyLoseBaseHealth();
        }

        if(Input.GetKeyDown(KeyCode.C))
        {
            DebugAddCasualties();
        }

        if(Input.GetKeyDown(KeyCode.M))
        {
            DebugMoveUnit();
        }
    }
	
	/// <summary>
	/// Reacts to the right mouse button (button 1) and logs the properties of the Tile under the
	/// cursor.
	/// </summary>
	public void SelectObject()
    {
        if (Input.GetMouseButtonDown(1))
        {
            if(Input.mousePosition.y >= Screen.height * 0.2f)//combat HUD stops at 20% height and browse button starts at 90%, anything on HUD is ignored for clicking purposes
            {
                // With a 1000-pixel-tall screen, only clicks with y from 200 up to 899 reach the
                // raycast.
                if (Input.mousePosition.y < Screen.height * 0.9f)
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

                    // Physics.Raycast is evaluated before the editor check, so the hit field is
                    // written even outside the editor, but the log only happens in the editor.
                    if (Physics.Raycast(ray, out hit) && Application.isEditor == true)
                    {
                        // The serialized tile is split on '+' and needs at least 15 fields, since
                        // index 14 is read; fields 5, 6, 8, 9 and 10 are not logged.
                        string[] info = SaveAndLoad.TurnClassToStringOfProperties(hit.transform.gameObject.GetComponent<Tile>()).Split('+');
                        Debug.Log("Current Type: " + info[0] + ", Explored: " + info[1] + ", Selectable: " + info[2] +
                            ", Is Anticipating Desolation: " + info[3] + ", Is Desolate: " + info[4] +
							", Is a combat area: " + info[7] + " Desolate Texture Seed: " + info[11] + ", Rotation for the upper layers: " + info[12] +
                            "???, Texture for Forest: " + info[13] + ", Coordinates of the square: " + info[14]);
                    }
                }
            }
        }
    }

    public void DebugAddCasualties()
    {
        Debug.Log("Used Debug Log key C to add Casualties");

        // Uses fixed tiles at x 5, 3 and 4 on row 3, so combatTiles must be at least 6 by 4; the
        // three casualties are added whatever stands on those tiles.
        playerCasualties.Add(new Casualty(Unit.Type.Swordsman,           combatTiles[5, 3]));
        playerCasualties.Add(new Casualty(Unit.Type.Archer,              combatTiles[3, 3]));
        playerCasualties.Add(new Casualty(Unit.Type.Cavalry,             combatTiles[4, 3]));
    }

    public void DebugKillAllEnemies()
    {
        Debug.Log("Pressed debug key to kill all enemies");

        // Iterates backwards because killing a unit may remove it from enemyUnits while the loop
        // is still running. 10 damage is enough to kill any unit defined in UnitTypes.cs.
        for (int i = enemyUnits.Count - 1; i >= 0; i--)
        {
            Unit u = enemyUnits[i];
            // Each LowerHP runs as its own coroutine on master, so every enemy is damaged at the
            // same time instead of one after another.
            master.StartCoroutine(LowerHP(u, 10, 0, 0, false));
        }
        
    }
    
    public void DebugKillEnemy()
    {
        if (debugSelectedUnitForInfo != null)
        {
            // K deals the same 10 points that W deals to every enemy, but only to the unit in
            // debugSelectedUnitForInfo; nothing happens when no unit is selected.
            master.StartCoroutine(LowerHP(debugSelectedUnitForInfo, 10, 0, 0, false));
        }
    }

    public void DebugDamageUnit()
    {
        Debug.Log("Pressed debug key to damage a unit");
        if (debugSelectedUnitForInfo != null)
        {
            // One point per key press, routed through LowerHP like a real hit.
            master.StartCoroutine(LowerHP(debugSelectedUnitForInfo, 1, 0, 0, false));
        }
    }

    public void DebugHealUnit()
    {
        Debug.Log("Pressed debug key to heal a unit");

        if (debugSelectedUnitForInfo != null)
        {
            // Heal has no upper limit, so repeated presses push hitPoints past startHP, and the
            // extra dots then show in the blue material.
            debugSelectedUnitForInfo.Heal(1);
        }
    }

    public void DebugPlayerLoseBaseHealth()
    {
        Debug.Log("Pressed debug key to lose player base health");

        // Writes the end zone value straight to 0 instead of subtracting damage.
        PlayerEndZoneHitPoints = 0;
    }

    public void DebugEnemyLoseBaseHealth()
    {
        Debug.Log("Pressed debug key to lose enemy base health");

        EnemyEndZoneHitPoints = 0;
    }   

    public void DebugMoveUnit()
    {
        Debug.Log("Pressed debug key to move a unit around");

        master.StartCoroutine(DebugMoveUnitEnum());
    }

    /// <summary>
    /// Lets the user pick any unit from either side, then an empty tile, and teleports the unit
    /// there without a walk animation or setting isMoving.
    /// </summary>
    public IEnumerator DebugMoveUnitEnum()
    {
		List<Unit> allUnits = new List<Unit>();
		allUnits.AddRange(playerUnits);
		allUnits.AddRange(enemyUnits);
        // PlayerSelectUnit is awaited with no filter (null), and its result is read from
        // lastPlayerSelectedUnit after it finishes.
        yield return master.StartCoroutine(PlayerSelectUnit(allUnits, null, "Debug.\nSelect a unit to move."));

        Unit u = lastPlayerSelectedUnit;
        if (u != null) {
            // The predicate only offers tiles with no unit on them, so two units can never end up
            // on one tile.
            yield return master.StartCoroutine(PlayerSelectTile(
                delegate(Tile tile) { return tile.unitOnThisTile == null; },
                "Debug.\nSelect a tile to move to."));

            Tile t = lastPlayerSelectedTile;
            if (t != null) {
                // The old tile is cleared before the links are moved, so no tile still points to
                // the unit after the move.
                u.currentTile.unitOnThisTile = null;
                u.currentTile = t;
                t.unitOnThisTile = u;
                // Only x and y are copied from the tile; the unit keeps its own z.
                u.transform.position = new Vector3(t.transform.position.x, t.transform.position.y, u.transform.position.z);
            }
        }
    }

    /// <summary>
    /// A player card lets the player choose from playerUnits that pass CanUnitBeHealed, while an
    /// enemy card picks an enemy at random, weighted by missing HP; cardEffectSuccess reports
    /// whether any unit was healed.
    /// </summary>
    private IEnumerator PlayerHealCard(bool playerCard)
   {
        if (playerCard) { 
            yield return master.StartCoroutine(PlayerSelectUnit(playerUnits, CanUnitBeHealed, "Select a unit to bless"));
        }

        // The weight is startHP - hitPoints, for example 2 for a unit at 1 of 3 HP and 0 for a
        // unit at full health.
        Unit u = playerCard ? lastPlayerSelectedUnit : SelectRandomUnitWithWeight(enemyUnits, CanUnitBeHealed, delegate(Unit ugh) { return ugh.startHP - ugh.hitPoints; });
        
        if(u != null)
		{

            // The particle is spawned 50 units lower on z than the unit's position.
            GameObject.Instantiate(Resources.Load("Prefabs/Particles/CombatState/Inspire"), u.transform.position + new Vector3(0,0,-50), Quaternion.identity);

			int healAmount = TuningParameters.INSPIRE_HEAL;
			u.Heal(healAmount);


            SoundManager.Instance().PlayDelayedSoundClip("Healing", true, 0f);
			// The 1.5 second wait holds any caller that yields on this coroutine until the effect
			// has played; when no unit is found, it finishes at once.
			yield return new WaitForSeconds(1.5f);

		}

        cardEffectSuccess = u != null;
    }

    /// <summary>
    /// True for any casualty whose TuningParameters unit count is exactly 1, whatever its type.
    /// </summary>
    private static bool IsHumanSwordsman(Casualty c) {
        return TuningParameters.GetUnitCount(c.type) == 1;
    }

    private static float UnitCount(Casualty c) {
        return TuningParameters.GetUnitCount(c.type);
    }

    /// <summary>
    /// The same count as UnitCount, negated.
    /// </summary>
    private static float NegUnitCount(Casualty c) {
        return -TuningParameters.GetUnitCount(c.type);
    }

    private static bool IsSuperSwordsman(Casualty c) {
        return c.type == Unit.Type.Monster_SuperSwordsman;
    }
}

/// <summary>
/// Pairs an on-screen damage text with a float time value.
/// </summary>
public class DamageLabel
{
	public UITextInstance damageLabel;
 	public float time;
	
	public DamageLabel(UITextInstance text, float time)
	{
		damageLabel = text;
		this.time = time;
	}
	
	/// <summary>
	/// Destroys the text and clears the reference, so it must be called only once per label.
	/// </summary>
	public void DestroyDmgLabels()
	{
		damageLabel.destroy();
		damageLabel = null;
	}
}
