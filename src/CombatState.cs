/*
 * Sets up, runs and saves one battle between the player's units and an enemy force, as the combat
 * game state. Init resets the static battle counters and rewards, restores them from a combat save
 * if one exists, builds the tile grid, bases and UI, then places units fresh or from the save.
 * Update is called each frame: it advances the current mode, hands played cards to coroutines,
 * updates the camera and UI, and lets the player click units to inspect them. The static reward
 * and setup fields outlive the state object, so other states can set them before Init and read
 * them after the battle. The save methods write fields in a fixed order, and their loaders read
 * them back in that same order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public partial class CombatState : GameState
{
	#region static data

	/// <summary>
	/// Read with the reward counters below by SaveCombatResultToString, so the outcome can still be
	/// read after this state is left.
	/// </summary>
	public static bool playerWon = false;

	//battle rewards
	public static int victoryPointsGained;
	/// <summary>
	/// Init zeroes every reward counter below at the start of each battle, and
	/// LoadCombatResultFromString restores them from a saved result.
	/// </summary>
	public static int strifeCardsGained;
	public static int actionCardsGained;
	public static int spellCardsGained;
	public static int gritCardsGained;
	public static int valorCardsGained;
	public static int materialsGained;
	public static int gemsGained; 

	/// <summary>
	/// Only FIGHTING_MONSTER is derived from the enemy type when basics are loaded; FIGHTING_ARMY
	/// is saved and loaded as its own value.
	/// </summary>
	public static bool FIGHTING_MONSTER = true;
	public static bool FIGHTING_ARMY = false;

	public static int MONSTER_NEST_LEVEL = 0;
	public static bool GUARD_TOWER_PLAYER = false;

	/// <summary>
	/// When above zero, Init enables the left base's first child renderer and starts
	/// FireArrowsToUnits with this count.
	/// </summary>
	public static int UNITS_TO_DAMAGE = 0;

	public static int EXTRA_COMMAND_LIMITS = 0;

	public static int EXTRA_REDRAW_LIMITS = 0;

	public static bool PLAYER_IS_ATTACKING = false;
	/// <summary>
	/// Counts only go down, and never below zero, in this part: Update takes one off each time
	/// CardManager reports a discard.
	/// </summary>
	public static int remainingPlayerDiscardActions = 0;
	public static int remainingEnemyDiscardActions = 0;

	public static int remainingPlayerActions;
	public static int remainingEnemyActions;
	public static int additionalPlayerActions;
	public static int additionalEnemyActions = 0;

	public static int playerDoubleDamage = 0;

	public static int playerSelectCardsAmount;

	/// <summary>
	/// Counts running card effects; while above zero, Update keeps unit information closed and
	/// ignores unit clicks.
	/// </summary>
	private static int cardEffectsBusy = 0;
	public static bool cardEffectSuccess = false;
	public static bool enemyPlayingCards = false;

	/// <summary>
	/// Static and cleared in Init, unlike enemyUnits, which is an instance list.
	/// </summary>
	public static List<Unit> playerUnits = new List<Unit>();

	private static Color damageBonusColor = new Color(217f/255f, 53f/255f, 52f/255f, 1f);
	private static Color defenseBonusColor = new Color(0.5f, 1f, 0.5f, 1f);

	/// <summary>
	/// Each group joins a player unit type with its monster variants, so one membership test covers
	/// both sides.
	/// </summary>
	private static readonly Unit.Type[] cavalryTypes = new Unit.Type[] { Unit.Type.Cavalry, Unit.Type.Monster_Cavalry };
	private static readonly Unit.Type[] swordsmanTypes = new Unit.Type[] { Unit.Type.Swordsman, Unit.Type.Monster_Swordsman, Unit.Type.Monster_SuperSwordsman };
	private static readonly Unit.Type[] archerTypes = new Unit.Type[] { Unit.Type.Archer, Unit.Type.Monster_Archer };

	#endregion static data

	/// <summary>
	/// Instance fields from here on are rebuilt for each CombatState; statics above keep their
	/// values between battles until Init resets them.
	/// </summary>
	private Vector3 strifeResourceTargetPosition;

	/// <summary>
	/// Saved with the battle basics, and restored from them before the UI is built.
	/// </summary>
	private int additionalPlayerAttacks = 0;
	private int additionalEnemyAttacks = 0;
	private int additionalPlayerForwardMovements = 0;
	private int additionalEnemyForwardMovements = 0;

	private bool playerTacticsEffectEnabled = false; //indicates whenever the effect of tactics have been already applied

	/// <summary>
	/// Zeroed in Init for each battle.
	/// </summary>
	private int strifeCardsNotYetVisible = 0;

	#region tooltip

	/// <summary>
	/// Cleared of nothing in this part; UpdateGatheredResources is called every frame to move or
	/// retire these entries.
	/// </summary>
	private List<GatheredResource> gatheredResources = new List<GatheredResource>();

	//units attack area during  attack preparation phase
	private List<Tile> unitAttackAreaTiles = new List<Tile>();

	//holds all units attack indicator GO's in the list so that it can be easily disabled/destroyed
	private List<GameObject> unitTooltipAttackIndicators = new List<GameObject>();
	
	#endregion tooltip

    #region end zone

    /// <summary>
    /// Both end-zone hit point values are written by SaveToString, player first, then enemy.
    /// </summary>
    private GameObject endZoneHP;

	private GameObject leftEndZoneHP;
	private GameObject rightEndZoneHP;
	
	private List<GameObject> endZoneHPdots = new List<GameObject>();
	
	private List<Vector3> highlightedTiles = new List<Vector3>();

	private int EnemyEndZoneHitPoints;
	private int PlayerEndZoneHitPoints;

    #endregion end zone

    #region battle fields

    /// <summary>
    /// Initial means no unit type has been picked yet.
    /// </summary>
    private Unit.Type lastPlayerSelectedUnitType = Unit.Type.Initial;

	private Unit debugSelectedUnitForInfo = null; // selected unit

	//combat arrays
	private Tile[,] combatTiles = new Tile[11, 9];

	//shield shield effects
	private List<GameObject> shieldEffects = new List<GameObject>();

	//units
	private List<Unit> enemyUnits = new List<Unit>();
	//battle resources
	private List<Casualty> playerCasualties = new List<Casualty>();
	/// <summary>
	/// Every casualty is saved, with no filter, unlike units.
	/// </summary>
	private List<Casualty> enemyCasualties = new List<Casualty>();

	/// <summary>
	/// Updated every frame by UpdateDamageLabels at the top of Update.
	/// </summary>
	private List<DamageLabel> damageLabels = new List<DamageLabel>();

	/// <summary>
	/// Static and null until a card selection fills it.
	/// </summary>
	public static List<Card> lastPlayerSelectedCards = null;

	/// <summary>
	/// Init sets this to Initial and later moves to Player_Cards; Update checks it every frame to
	/// choose what to advance.
	/// </summary>
	private Mode currentMode = Mode.Initial;

	/// <summary>
	/// pixelRatio is re-read in Init after the camera update, while initialPixelRatio keeps the
	/// first value read.
	/// </summary>
	private float pixelRatio;
	private float initialPixelRatio;
	private Vector3 screenPosition;
	private bool giveValor;
	private bool giveGrit;
	private int longhouseBonus;
	private GameObject baseLeft;
	private GameObject baseRight;
	private RaycastHit hit;
	private bool meteorStriking;
	private int enemiesHitByMeteor;
	private bool windowVisible;
	/// <summary>
	/// Compared with the unit picked on the next click, so that clicking the same unit again
	/// toggles its information panel.
	/// </summary>
	private Unit lastPlayerSelectedUnit;
	private bool stopPlayerSelectingUnit;
	private Tile lastPlayerSelectedTile;
	private bool stopPlayerSelectingTile;
	private int playerBountyCardsPlayed;
	private bool unitsAttacking;
	private int enemyBountyBonus;
	private bool actionBtnsHidden;
	private bool startedBattleWith1Unit;
	private bool unitsLostHealth;

    #endregion battle fields

	#region ui

	private UIButton endTurnBtn;
	private UIButton confBtnOk;
	private UIButton confBtnCancel;
	private UIButton unitInformationCloseBtn;
	private UIButton zoomBtn;
	private UIButton pauseBtn;
	private UIButton returnToMenuBtn;
	private UIButton resumeBtn;
	private UIButton optionsBtn;
	private UIButton helpBtn;

	private UISprite popupPanel;
	private UISprite leftHpBar;
	private UISprite rightHpBar;
	private UISprite windowBG;
	private UISprite nameBanner;
	private UISprite topInfoBar;
	private UISprite smallValorIcon;
	private UISprite smallGritIcon;
	private UISprite sideLeftDeck;
	private UISprite sideRightDiscard;
	private UISprite strifeMeter;
	private UISprite materialIcon;
	private UISprite gemsIcon;
	private UISprite vicPointsIcon1;
	private UISprite unitAttackPattern;
	private UISprite unitWindowBG;
	private UISprite unitNameBanner;
	private UISprite unitInformationPic;
	private UISprite[] strifeIcons;
	private UISprite[] unitsPics;

	private UITextInstance windowHeader;
	private UITextInstance smallHeader;
	private UITextInstance confLabel;
	private UITextInstance subTitle;
	private UITextInstance subTitle2;
	private UITextInstance subTitle3;
	private UITextInstance confLabelSub;
	private UITextInstance hitDamage;
	private UITextInstance endTurnBtnLbl;
	private UITextInstance deckLbn;
	private UITextInstance discardLbl;
	private UITextInstance valorInfo1;
	private UITextInstance valorInfo2;
	private UITextInstance gritInfo1;
	private UITextInstance gritInfo2;
	private UITextInstance cardBonusLbl;
	private UITextInstance deckNumber;
	private UITextInstance discardNumber;
	private UITextInstance strifeNumber;
	private UITextInstance remainingActionsLbl;
	private UITextInstance remainingDiscardsLbl;
	private UITextInstance vicPointsLbl;
	private UITextInstance totalVicPointsLbl;
	private UITextInstance unitInformation1;
	private UITextInstance unitInformation2;
	private UITextInstance unitInformation3;
	private UITextInstance unitCloseBtnTxt;

	/// <summary>
	/// Starting Y positions of the hit point bars, kept so the bars can be placed from a fixed
	/// origin.
	/// </summary>
	private float leftHpBarStartY;
	private float rightHpBarStartY;

	private OptionsPanel optionPanel;
	private HelpPanel helpPanel;

	#endregion ui

	#region camera

	/// <summary>
	/// Target position and bounds for the camera; Init fills the bounds by calling
	/// CalculateCameraBounds as its last step.
	/// </summary>
	private float targetOrthoSize;

	private Vector3 mostLeftPos = Vector3.zero;
	private Vector3 mostRightPos = Vector3.zero;
	private Vector3 mostBottomPos = Vector3.zero;
	private Vector3 mostUpPos = Vector3.zero;
	private Vector3 targetPos = Vector3.zero;

	#endregion camera
	
	/// <summary>
	/// Only stores the owner; all battle setup is left to Init, which the game calls when it enters
	/// this state.
	/// </summary>
	public CombatState(Master master){
		this.master = master;
	}

	public override void Init()
	{
		// Runs the whole setup in one frame; steps that read saved basics must come after
		// LoadBasicsFromString, which is why the save is checked early.
		Camera.main.backgroundColor = new Color(13f/255f, 20f/255f, 22f/255f, 1f);

		//if we are at step 11, and we have to wait for attack to finish
		if (Tutorial.state == Tutorial.State.STEP_11)
		{
			// Moves the tutorial on from waiting for the attack that led into this battle.
			ChangeTutorialState(Tutorial.State.STEP_11b);
		}

        // Looked up once and reused, so every later branch in Init agrees on whether this is a
        // restored battle.
        bool combatSaveExists = Profile.SavedCombatExists();

		longhouseBonus = LevelState.longhouseCount;
		
		// Rewards start at zero; a restored battle then gets strifeCardsGained back from its
		// battle data.
		victoryPointsGained = 0;
		strifeCardsGained = 0;
		actionCardsGained = 0;
		spellCardsGained = 0;
		gritCardsGained = 0;
		valorCardsGained = 0;
		materialsGained = 0;
		gemsGained = 0;
		
		playerBountyCardsPlayed = 0;
		
		// Both sides begin with the same command count; a saved battle overwrites these a few
		// lines later.
		remainingPlayerActions = EmperorManager.Instance().StartingCommand();
		remainingEnemyActions = remainingPlayerActions;
		additionalPlayerActions = 0;

		// Copies the value just set to zero, so both sides start with no extra actions, attacks or
		// forward moves.
		additionalEnemyActions = additionalPlayerActions;

		additionalPlayerAttacks = 0;
		additionalEnemyAttacks = additionalPlayerAttacks;

		additionalPlayerForwardMovements = 0;
		additionalEnemyForwardMovements = additionalPlayerForwardMovements;

		playerTacticsEffectEnabled = false;


        remainingPlayerDiscardActions = 0;
        
        playerDoubleDamage = 0;
		
		// Cleared before loading or placing units, so units from an earlier battle are not carried
		// into this one.
		playerUnits.Clear();
		enemyUnits.Clear();
		
		currentMode = Mode.Initial;

		strifeCardsNotYetVisible = 0;

		if (combatSaveExists)
		{
            // Basics are loaded before InitUI and before the base prefabs are picked, because
            // PLAYER_IS_ATTACKING and the action counters come from them.
            string[] data = Profile.LoadCombatBasics().Split('+');
            LoadBasicsFromString(data);
		}

        // Reset after the load, so a restored battle gets this flag back from its battle data
        // later.
        unitsLostHealth = false;

        InitUI();

        // start one of the two battle tracks at random
        if (UnityEngine.Random.Range(0,2) == 0)
        {
            // Both tracks fade in over the same time; Random.Range with int bounds excludes 2, so
            // each track has an even chance.
            SoundManager.Instance().FadeInBackgroundMusic("Battle", 1f);
        }
        else
        {
            SoundManager.Instance().FadeInBackgroundMusic("Battle2", 1f);
        }

		Color lightColor = new Color(198f/255f, 226f/255f, 1f, 1f);

		// Tints the light toward red as desolation grows: at 40 percent, t is 40 × 1.5 / 100 =
		// 0.6; Color.Lerp clamps t, so from about 67 percent the light is fully red.
		GameObject.Find ("Color Light").light.color = Color.Lerp(lightColor, new Color(1f, 1f/255f, 1f/255f, 1f), LevelState.desolationPercentage * 1.5f /100);

        // An orthographic size of half the screen height makes one world unit match one screen
        // pixel, so 1080 pixels gives 540.
        Camera.main.orthographicSize = Screen.height / 2.0f;
		pixelRatio = Scene.SetCameraPixelRatio(Camera.main);
		initialPixelRatio = pixelRatio;

		//create the battlefield tiles
		Scene.CreateGrid(combatTiles, pixelRatio, TuningParameters.TileUsage.Combat);
		
		Scene.CreateBattleGround(combatTiles, TuningParameters.Type.Plains, pixelRatio);
		
		Scene.ExpandCombatMap(pixelRatio);
		
		//discover all tiles
		foreach (Tile t in combatTiles)
		{
			t.Discover(combatTiles);
		}

        // The grid must exist before units are restored or placed, since they stand on its tiles.
        if (combatSaveExists)
        {
            string[] data = Profile.LoadCombat().Split('+');
            LoadBattleFromString(data);
        }
        else
        {
            //to create and place the battling units for battle beginning
            StartBattle(Profile.playerUnits, Profile.enemyMonsters);
        }

		//set the camera position on game start to give nice overview
		Scene.SetCameraOnStart(Camera.main, combatTiles, TuningParameters.TileUsage.Combat, pixelRatio);
		
		
		if (combatSaveExists)
		{
			// A restored battle goes straight to the card phase by setting the mode, without the
			// mode change a new battle makes through ChangeMode.
			currentMode = Mode.Player_Cards;
		}
		else
		{
            ChangeMode(Mode.Player_Cards);
		}

		//drop the grid visible from sky on to ground
		Scene.DropGridOnWorld(combatTiles, pixelRatio, 100);

        // Restarts the grid fade parameter from zero for the drop animation.
        Scene.gridVisible = true;
        Scene.gridLerpParam = 0.0f;

		//place the base for players
		baseLeft = (GameObject)Object.Instantiate(Resources.Load(PLAYER_IS_ATTACKING ? "Prefabs/Combat_Side" : "Prefabs/Combat_Side_City"),
												new Vector3(-50, 400, -20),
												Quaternion.Euler(90, 180, 0));
		// A negative X scale mirrors the left base when the player defends; the same scale also
		// uses the defending city prefab.
		baseLeft.gameObject.transform.localScale = new Vector3((PLAYER_IS_ATTACKING ? 1 : -1) * 300 * pixelRatio, 1, 900 * pixelRatio);
		baseLeft.name = "baseLeft";

        if (UNITS_TO_DAMAGE > 0)
        {
            //do visual details for prefarrowed units
            baseLeft.transform.GetChild(0).renderer.enabled = true;
            // Runs as a coroutine on the master, so the arrows land over later frames while Init
            // finishes.
            master.StartCoroutine(FireArrowsToUnits(UNITS_TO_DAMAGE));
        }

		//do the guard tower effect
        if (GUARD_TOWER_PLAYER)
        {
			//add additional discard action
			baseLeft.transform.GetChild(0).renderer.enabled = true;
			// The guard tower gives one extra discard action to a new battle. A restored battle's
			// saved counter already holds it.
			if (!combatSaveExists)
			{
				remainingPlayerDiscardActions++;
			}
        }

		string enemyBaseType = "Prefabs/Combat_Side";
		// Monster enemies get their own base prefab; all other enemy types share the plain side
		// base.
		if (Profile.ActiveEnemyType == City.PlayerType.Monster)
		{
			enemyBaseType = "Prefabs/Combat_Side_Monster";
		}

		baseRight = (GameObject)Object.Instantiate(Resources.Load(enemyBaseType),
		                                           new Vector3(1050, 400, -20),
		                                           Quaternion.Euler(90, 180, 0));
		// Quality settings are applied to the enemy base only.
		Quality.UpdateQualitySettings(baseRight);
		baseRight.gameObject.transform.localScale = new Vector3(300 * pixelRatio, 1, 900 * pixelRatio);
		baseRight.name = "baseRight";
		
		// A negative value is passed here, while Update passes 5 each frame.
		UpdateCamera(-1f);
		
		// Read again after the camera update, so the hit point bars built below use the camera's
		// current ratio.
		pixelRatio = Scene.SetCameraPixelRatio(Camera.main);
		
		// HP bars are built only after both sides are placed, which is true for new and restored
		// battles.
		for (int i = 0; i < playerUnits.Count; i++)
		{
			playerUnits[i].CreateHPBar();
			playerUnits[i].RefreshHPBarScale();
		}
		for (int i = 0; i < enemyUnits.Count; i++)
		{
			enemyUnits[i].CreateHPBar();
			enemyUnits[i].RefreshHPBarScale();
		}

        if (!combatSaveExists)
        {
            // These are set only for a new battle; a restored one gets them back from its battle
            // data.
            startedBattleWith1Unit = Profile.playerUnits.Count == 1;
            
            unitsLostHealth = false;
            
            // Called for a new battle only.
            LockSpoils();
        }

        //hide all attacks
		foreach (Attack a in AttackManager.Instance().attackList)
		{
			// Hides every attack by making its frame and label transparent rather than removing
			// them.
			a.frame.color = Color.clear;
			a.label.color = Color.clear;
		}

		//see if we are already in battle done phase (otherwise card system will show before cards fade in)
		if(CheckIfBattleIsOver() == false)
		{
			// Skipped when the battle is already over, so the cards do not appear over the end of
			// the battle.
			master.StartCoroutine(InitCardManager(combatSaveExists));
		}

        // Runs last, after units, bases and camera start position are set.
        CalculateCameraBounds();

	}//Init

    public override void Update()
    {
		// Runs every frame; order matters, since EndAttack and mode changes here shape what
		// UpdateUI and the click handling see later in the same frame.
		UpdateDamageLabels();
		
		//blink text to get attention if we are at step 20
		if (Tutorial.state == Tutorial.State.STEP_20)
		{
			if (cardBonusLbl != null && materialIcon != null)
			{
				// PingPong over 0.6 gives t from 0.4 to 1.0, so the label and icons pulse between
				// 40 and 100 percent opacity.
				Color labelColor = Color.Lerp(Color.clear, Color.black, 0.4f + Mathf.PingPong(Time.time, 0.6f));
				Color iconColor = Color.Lerp(Color.clear, Color.white, 0.4f + Mathf.PingPong(Time.time, 0.6f));
				
				cardBonusLbl.color = labelColor;
				materialIcon.color = iconColor;
				gemsIcon.color = iconColor;
			}
		}

        // Tutorial handling runs only while a tutorial step is active.
        if (Tutorial.state != Tutorial.State.NONE)
        {
			TutorialBehaviour();
        }
		
		// An attack mode ends on the first frame in which no unit is attacking any more.
		if (!unitsAttacking)
		{			
			if (currentMode == Mode.Enemy_Attack  || currentMode == Mode.Player_Attack)
			{
				EndAttack();
			}			
		}
		
		// if we're currently moving the units backwards or forwards, move them more
		if (currentMode == Mode.Move_Player_Units || currentMode == Mode.Move_Enemy_Units)
		{
			// Movement is spread over frames: each call moves the units one step on while the mode
			// stays a move mode.
			MoveUnitsForwardOneFrame();
		}
		else if (currentMode == Mode.Enemy_Cards && !enemyPlayingCards)
		{
			// Once the enemy stops playing cards, the state tries to move to enemy movement;
			// ChangeModeIfPossible may refuse, and then this repeats next frame.
			ChangeModeIfPossible(Mode.Move_Enemy_Units);
		}
		
		// Runs every frame whatever the mode.
		UpdateGatheredResources();
		
		// if a card was played...
		if (CardManager.Instance().cardAction != null)
		{
			// At step 14 the player plays the prompted card; all cards are then disabled, so no
			// other card can be played while the tutorial moves on.
			if (Tutorial.state == Tutorial.State.STEP_14)
			{
				//disable all other cards by setting flag
				foreach (Card c in CardManager.Instance().cards)
				{
					c.TutorialDisabled = true;
				}

				ChangeTutorialState(Tutorial.State.STEP_15);
			}
			
			if (Tutorial.state == Tutorial.State.STEP_19)
			{
				ChangeTutorialState(Tutorial.State.STEP_19b);
			}

			// The card effect runs as a coroutine, and cardAction is cleared right after, so each
			// played card starts its effect only once.
			master.StartCoroutine(PlayerCardBehaviour(CardManager.Instance().cardAction));
			CardManager.Instance().cardAction = null;
		}
		if (CardManager.Instance().aCardWasDiscarded)
		{
			CardManager.Instance().aCardWasDiscarded = false;
			
			// A discard beyond the remaining count leaves the counter at zero rather than making
			// it negative.
			remainingPlayerDiscardActions = Mathf.Max(remainingPlayerDiscardActions - 1, 0);
		}
		
		// the camera may need updating if we're picking someone for the player to attack
		if (playerUnits.Count > 0 && enemyUnits.Count > 0)
		{
			// Skipped once either side has no units left.
			UpdateCamera(5.0f);
		}
		
		// The UI stays frozen while a window is open or after the battle is done.
		if (currentMode != Mode.battleDone && windowVisible == false)
	    {
			UpdateUI();
	    }
        
		// check if the player just won the prize card
		if (CardManager.Instance().selectedRandomCard != Card.Type.Initial)
        {
			// remove the prize card
	        CardManager.Instance().CloseRandomCardScroll();
	        // Winning the prize card closes the card scroll and leaves combat for the level state
	        // in the same frame.
	        master.ChangeState(Master.State.LevelState);
        }
		
		// Any open window, enlarged card or running card effect closes the unit panel; the two
		// tutorial steps advance when the prompted card is enlarged.
		if (windowVisible || CardManager.Instance().CardEnlarged || cardEffectsBusy > 0)
        {
            if (Tutorial.state == Tutorial.State.STEP_13b)
            {
				if (CardManager.Instance().GetEnlargedCard() != null && CardManager.Instance().GetEnlargedCard().CardType == Card.Type.Mounted_move)
				{
					ChangeTutorialState(Tutorial.State.STEP_14);
				}
			}
			
			if (Tutorial.state == Tutorial.State.STEP_18)
			{
				if (CardManager.Instance().GetEnlargedCard() != null && CardManager.Instance().GetEnlargedCard().CardType == Card.Type.Bounty)
				{
					ChangeTutorialState(Tutorial.State.STEP_19);
				}				
			}
            
            CloseUnitInformation();
        }

		// Unit clicks count only on mouse release, and only while no window, help panel or options
		// panel is open.
		if (Input.GetMouseButtonUp(0) && windowVisible == false && helpPanel == null && optionPanel == null)
		{
            // Units can be inspected in the card phase and between player actions, once the
            // tutorial has reached STEP_19c (inspect the archer).
            if(currentMode == Mode.battleDone
                || currentMode == Mode.Player_Cards
                || currentMode == Mode.Move_Enemy_Units
                || currentMode == Mode.Enemy_Attack)
            {
                // Further checks block a pick while a card is enlarged, a card effect is running
                // or the pointer is over a clickable UI object.
                if(CardManager.Instance().CardEnlarged == false
                    && cardEffectsBusy <= 0
                    && UIHelp.IsHoveringOverClickableUIObject() == false
                    && Tutorial.state >= Tutorial.State.STEP_19c )
                {
				    // Tracks whether this click opened a panel, so a click on empty ground closes
				    // the panel.
				    bool selectedSomething = false;
                    float shortestDistance = -1f;
                    bool first = true;

                    // Distances are compared squared to avoid square roots: at 1280 pixels wide
                    // the pick radius is 128 pixels, so the limit is 16384.
                    float maxMouseDistance = Screen.width * 0.1f;
                    maxMouseDistance *= maxMouseDistance;
                    // Kept before the loop, because lastPlayerSelectedUnit changes as closer units
                    // are found.
                    Unit lastSelected = lastPlayerSelectedUnit;
                    List<Unit> allCombatUnits = new List<Unit>();
                    // Enemies come first; with equal distances the strict comparison keeps the
                    // earlier unit, so an enemy wins a tie.
                    allCombatUnits = enemyUnits.Concat(playerUnits).ToList();
                    foreach (Unit us in allCombatUnits)
                    {                     
                        // Distance is between the unit's screen position and the mouse, in pixels.
                        float dist = (us.ScreenPosition() - (Vector2)Input.mousePosition).sqrMagnitude;
                        if (dist <= maxMouseDistance)
                        {
                            // Each closer unit replaces the one found before it, and its panel is
                            // shown at once, so the nearest unit in range ends up shown.
                            if(first || shortestDistance > dist)
                            {
                                lastPlayerSelectedUnit = us;
                                shortestDistance = dist;
                                first = false;

                                // Clicking the unit already picked toggles its panel: it closes
                                // when smallHeader shows it is open, and opens again otherwise.
                                if (lastSelected == lastPlayerSelectedUnit)
                                {
                                    if(smallHeader != null)
                                    {
                                        CloseUnitInformation();
                                    }
                                    else
                                    {
                                        selectedSomething = true;
                                        ShowUnitInformation(us);
                                    }
                                }
                                else
                                {
                                    // Closes the previous unit's panel before the new one is
                                    // shown.
                                    CloseUnitInformation();
                                    ShowUnitInformation(us);
                                    selectedSomething = true;
                                }
                            }
                        }
                    }
				    // A click with no unit in range closes any open panel.
				    if (selectedSomething == false)
                    {
                        CloseUnitInformation();
				    }
                }
			}
        }
    }

	#region save and load

	/// <summary>
	/// Static so the outcome can be saved after this state is gone; LoadCombatResultFromString
	/// reads the fields back in this order.
	/// </summary>
	public static string SaveCombatResultToString()
	{
		StringBuilder sb = new StringBuilder();
		SaveAndLoad.StartSavingClass(sb);

		// The outcome flag comes first, then the eight reward counters.
		SaveAndLoad.SaveClassObject(SaveAndLoad.ToCompactString(playerWon));
		SaveAndLoad.SaveClassObject(SaveAndLoad.ToCompactString(victoryPointsGained));
		SaveAndLoad.SaveClassObject(SaveAndLoad.ToCompactString(strifeCardsGained));
		SaveAndLoad.SaveClassObject(SaveAndLoad.ToCompactString(actionCardsGained));
		SaveAndLoad.SaveClassObject(SaveAndLoad.ToCompactString(spellCardsGained));
		SaveAndLoad.SaveClassObject(SaveAndLoad.ToCompactString(gritCardsGained));
		SaveAndLoad.SaveClassObject(SaveAndLoad.ToCompactString(valorCardsGained));
		SaveAndLoad.SaveClassObject(SaveAndLoad.ToCompactString(materialsGained));
		SaveAndLoad.SaveClassObject(SaveAndLoad.ToCompactString(gemsGained));

		// The result is whatever StartSavingClass and SaveClassObject wrote into sb.
		SaveAndLoad.FinishSavingClass();
		return sb.ToString();
	}

	public static void LoadCombatResultFromString(string s)
	{
		// A null or empty string leaves every outcome field as it was.
		if (string.IsNullOrEmpty(s))
		{
			return;
		}

		// Fields are read in the order SaveCombatResultToString wrote them; a shorter string
		// leaves the later fields unchanged.
		string[] data = s.Split('+');
		int index = 0;

		if (data.Length > index)
		{
			playerWon = SaveAndLoad.ConvertStringToBoolean(data[index++]);
		}
		if (data.Length > index)
		{
			// int.TryParse sets the field to zero when the text is not a number.
			int.TryParse(data[index++], out victoryPointsGained);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out strifeCardsGained);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out actionCardsGained);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out spellCardsGained);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out gritCardsGained);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out valorCardsGained);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out materialsGained);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out gemsGained);
		}
	}

	/// <summary>
	/// Written before SaveToString's data, and read back by LoadBasicsFromString early in Init; the
	/// field order here is the format.
	/// </summary>
	public string SaveBasicsToString()
	{
		StringBuilder sb = new StringBuilder();
		SaveAndLoad.StartSavingClass(sb);

		// The enemy type is written as its enum number, so its value must stay stable between
		// saving and loading.
		SaveAndLoad.SaveClassObject((int)Profile.ActiveEnemyType);
		SaveAndLoad.SaveClassObject(SaveAndLoad.ToCompactString(MONSTER_NEST_LEVEL));
		SaveAndLoad.SaveClassObject(SaveAndLoad.ToCompactString(longhouseBonus));
		SaveAndLoad.SaveClassObject(SaveAndLoad.ToCompactString(PLAYER_IS_ATTACKING));
		SaveAndLoad.SaveClassObject(SaveAndLoad.ToCompactString(GUARD_TOWER_PLAYER));
		SaveAndLoad.SaveClassObject(SaveAndLoad.ToCompactString(FIGHTING_ARMY));
		// The counters are written without the compact conversion used for the fields above.
		SaveAndLoad.SaveClassObject(remainingPlayerActions);
		SaveAndLoad.SaveClassObject(remainingEnemyActions);
		SaveAndLoad.SaveClassObject(remainingPlayerDiscardActions);
		SaveAndLoad.SaveClassObject(remainingEnemyDiscardActions);
		SaveAndLoad.SaveClassObject(additionalPlayerActions);
		SaveAndLoad.SaveClassObject(additionalEnemyActions);
		SaveAndLoad.SaveClassObject(additionalPlayerForwardMovements);
		SaveAndLoad.SaveClassObject(additionalEnemyForwardMovements);
		SaveAndLoad.SaveClassObject(additionalPlayerAttacks);
		SaveAndLoad.SaveClassObject(additionalEnemyAttacks);
		SaveAndLoad.SaveClassObject(EXTRA_COMMAND_LIMITS);
		SaveAndLoad.SaveClassObject(EXTRA_REDRAW_LIMITS);

		return sb.ToString();
	}

	/// <summary>
	/// Holds the battlefield itself: units, casualties, end-zone hit points and battle flags, each
	/// written as one field in turn.
	/// </summary>
	public string SaveToString()
	{
		StringBuilder sb = new StringBuilder();
		SaveAndLoad.StartSavingClass(sb);

		//only units that survive the pending damage are stored
		StringBuilder playerUnitsData = new StringBuilder();
		// A unit whose pending damage will kill it is left out, so a restored battle starts
		// without units that were about to die.
		foreach (Unit u in playerUnits)
		{
			// For example, 5 hit points with 5 pending damage gives 0 and the unit is skipped,
			// while 5 with 3 pending saves it with 2.
			if (u.hitPoints - u.futureDamage > 0)
			{
				SaveUnitToStringBuilder(u, playerUnitsData);
			}
		}
		SaveAndLoad.SaveClassObject(playerUnitsData.ToString());

		StringBuilder enemyUnitsData = new StringBuilder();
		foreach (Unit u in enemyUnits)
		{
			if (u.hitPoints - u.futureDamage > 0)
			{
				SaveUnitToStringBuilder(u, enemyUnitsData);
			}
		}
		SaveAndLoad.SaveClassObject(enemyUnitsData.ToString());

		// Casualties are all saved, with no filter; each one is six characters.
		StringBuilder playerCasualtiesData = new StringBuilder();
		foreach (Casualty c in playerCasualties)
		{
			playerCasualtiesData.Append(SaveCasualtyToString(c));
		}
		SaveAndLoad.SaveClassObject(playerCasualtiesData.ToString());

		StringBuilder enemyCasualtiesData = new StringBuilder();
		foreach (Casualty c in enemyCasualties)
		{
			enemyCasualtiesData.Append(SaveCasualtyToString(c));
		}
		SaveAndLoad.SaveClassObject(enemyCasualtiesData.ToString());

		// Player end-zone hit points go first, then the enemy's, then the battle flags and
		// counters.
		SaveAndLoad.SaveClassObject(PlayerEndZoneHitPoints);
		SaveAndLoad.SaveClassObject(EnemyEndZoneHitPoints);
		SaveAndLoad.SaveClassObject(strifeCardsGained);
		SaveAndLoad.SaveClassObject(playerTacticsEffectEnabled);
		SaveAndLoad.SaveClassObject(startedBattleWith1Unit);
		SaveAndLoad.SaveClassObject(unitsLostHealth);
		SaveAndLoad.SaveClassObject(playerBountyCardsPlayed);
		SaveAndLoad.SaveClassObject(playerDoubleDamage);

		SaveAndLoad.FinishSavingClass();
		return sb.ToString();
	}

	/// <summary>
	/// Units are appended back to back with no separator, so fixed field widths mark where each
	/// record ends.
	/// </summary>
	public void SaveUnitToStringBuilder(Unit u, StringBuilder s)
	{
		// Type takes one character, side flag follows, then hit points in one character.
		s.Append(SaveAndLoad.IntToFixedLengthString((int)u.type, 1));
		s.Append(SaveAndLoad.ToCompactString(u.playerUnit));
		// Stores hit points after pending damage, clamped at zero, matching the survival filter in
		// SaveToString.
		s.Append(SaveAndLoad.IntToFixedLengthString(Mathf.Max(0, u.hitPoints - u.futureDamage), 1));

		// Grid coordinates take two characters each, enough for the 11 by 9 combat grid.
		int x = (int)u.currentTile.tileArrayCoordinates.x;
		int y = (int)u.currentTile.tileArrayCoordinates.y;
		s.Append(SaveAndLoad.IntToFixedLengthString(x, 2));
		s.Append(SaveAndLoad.IntToFixedLengthString(y, 2));

		//status flags: 1 = invulnerable, 2 = healed
		int flags = 0;
		// Both flags pack into one digit: invulnerable alone is 1, healed alone is 2, and both
		// give 3.
		if (u.isInvulnerable)
		{
			flags++;
		}
		if (u.hasBeenHealed)
		{
			flags += 2;
		}
		s.Append(SaveAndLoad.IntToFixedLengthString(flags, 1));
		// Clamped to 0 through 9, so the paralysis count always fits one digit; a count of 12 is
		// saved as 9.
		s.Append(SaveAndLoad.IntToFixedLengthString(Mathf.Clamp(u.paralyzedForTurns, 0, 9), 1));
	}

	/// <summary>
	/// Two characters for the casualty type and two for each coordinate, six characters in all.
	/// </summary>
	public string SaveCasualtyToString(Casualty c)
	{
		int x = (int)c.tile.tileArrayCoordinates.x;
		int y = (int)c.tile.tileArrayCoordinates.y;

		return SaveAndLoad.IntToFixedLengthString((int)c.type, 2)
			+ SaveAndLoad.IntToFixedLengthString(x, 2)
			+ SaveAndLoad.IntToFixedLengthString(y, 2);
	}

	/// <summary>
	/// Reads fields in the order SaveBasicsToString writes them; each is read only if present, so a
	/// short array leaves later fields as Init set them.
	/// </summary>
	private void LoadBasicsFromString(string[] data)
	{
		int index = 0;

		if (data.Length > index)
		{
			// Defaults to Monster, so text that is not a number still leaves a valid enemy type.
			Profile.ActiveEnemyType = City.PlayerType.Monster;
			int enemyType;
			if (int.TryParse(data[index++], out enemyType))
			{
				Profile.ActiveEnemyType = (City.PlayerType)enemyType;
			}
			// Derived from the loaded enemy type rather than stored.
			FIGHTING_MONSTER = Profile.ActiveEnemyType == City.PlayerType.Monster;
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out MONSTER_NEST_LEVEL);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out longhouseBonus);
		}
		if (data.Length > index)
		{
			PLAYER_IS_ATTACKING = SaveAndLoad.ConvertStringToBoolean(data[index++]);
		}
		if (data.Length > index)
		{
			GUARD_TOWER_PLAYER = SaveAndLoad.ConvertStringToBoolean(data[index++]);
		}
		if (data.Length > index)
		{
			FIGHTING_ARMY = SaveAndLoad.ConvertStringToBoolean(data[index++]);
		}
		// A failed parse sets the counter to zero.
		if (data.Length > index)
		{
			int.TryParse(data[index++], out remainingPlayerActions);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out remainingEnemyActions);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out remainingPlayerDiscardActions);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out remainingEnemyDiscardActions);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out additionalPlayerActions);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out additionalEnemyActions);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out additionalPlayerForwardMovements);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out additionalEnemyForwardMovements);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out additionalPlayerAttacks);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out additionalEnemyAttacks);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out EXTRA_COMMAND_LIMITS);
		}
		if (data.Length > index)
		{
			int.TryParse(data[index++], out EXTRA_REDRAW_LIMITS);
		}
	}

	#endregion save and load
}
