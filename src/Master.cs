using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// This is the root game component -- the top level manager of the game.
/// </summary>
public class Master : MonoBehaviour
{
    public static bool GAMECENTER_ENABLED;
    public static bool LEADERBOARD_ENABLED = true;
    public static bool GOOGLEPLAY_STORE_ENABLED = true;
    public static bool AMAZON_STORE_ENABLED;
    public static bool DISABLED = false;

    public static UIText FONT1;
    public static UIText FONT2;
    public static UIText FONT1b;
    public static UIText FONT2b;

    public static UIToolkit UI_ATLAS1;
    public static UIToolkit UI_ATLAS2;
    public static UIToolkit UI_ATLAS3;
    public static UIToolkit UI_ATLAS4;
    public static UIToolkit UI_ATLAS1b;
    public static UIToolkit UI_ATLAS2b;

    public static float uiScale;
    public static float uiScale2;

    public static AudioSource buttonClick;

    public static Master master;

	public enum CursorType {
		ARROW,
		HAND_OPEN,
		HAND_CLOSED
	};
	
    public enum State
    {
        MainMenuState,
        LevelState,
        CombatState,
		Count,
		Initial,
    }

    private GameState[] gameStates;

	private State pendingGameState = State.Initial;
    private bool loading = false;
    private GameObject loadingPlane;
	
	public static State activeGameState = State.Initial;

	public static CursorType cursorType = CursorType.ARROW;
	private Texture[] cursors = new Texture[3];
	
    /// <summary>
    /// Triggers a change to a new game state, starting the transition of the last game state to the new game state.
    /// </summary>
    public void ChangeState(State nextState)
    {
        if (this.pendingGameState == State.Initial) // only allow one pending game state change at a time
        {
            this.loading = true;
            this.loadingPlane.transform.position = GameObject.Find("UICamera").transform.position + new Vector3(0, 0, 1);
            this.loadingPlane.transform.localScale = new Vector3(Screen.width / 5 * 0.6f, 1, Screen.width / 5);
            this.loadingPlane.SetActive(true);
            this.pendingGameState = nextState;

            this.StartCoroutine(this.ChangeStateNow());
        }
        else
        {
            Debug.LogError("already in state: " + nextState);
        }
    }

    /// <summary>
    /// Get the state with the specified enum index.
    /// </summary>
    public GameState GetGameState(State state)
    {
        return this.gameStates[(int)state];
    }
	
	public static Vector2 InvertedPosition(Vector3 pos)	{
		Vector2 result = new Vector2(pos.x, Screen.height - pos.y);
		return result;
	}
	
	public void FadeButton(UIButton btn, bool fadeIn)
	{
		StartCoroutine(FadeButtonEffect(btn, fadeIn));			
	}
	
	IEnumerator FadeSpriteDelay(UISprite sprite, bool fadeIn, float delayedBySeconds)
	{
		yield return new WaitForSeconds(delayedBySeconds);
		FadeSprite(sprite, fadeIn);
	}
	
	public void FadeSprite(UISprite sprite, bool fadeIn, float delaySeconds = 0)
	{
		if (delaySeconds > 0)
		{
			sprite.color = Color.clear;
			StartCoroutine(FadeSpriteDelay(sprite, fadeIn, delaySeconds));
		}
		else
		{
			StartCoroutine(FadeSpriteEffect(sprite, fadeIn));	
		}
	}
	
	public void FadeText(UITextInstance textlabel, bool fadeIn)
	{
		StartCoroutine(FadeTextEffect(textlabel, fadeIn));	
	}
	
	public static void NullrefCrash()
	{
	    object o = null;
	    o.GetHashCode();
	}
	
    public static void DivideByZeroCrash()
	{
	    int x = 0;
        int y = 5;
        y = y / x;
	}
	
	public void ExceptionReceived (string name, string stack, LogType type) {
		if(type == LogType.Exception || type == LogType.Assert)	{
			DISABLED = true;
			Application.RegisterLogCallback(null);
			CrittercismAndroid._OnDebugLogCallbackHandler(name, stack, type);
			StartCoroutine(DelayedAplicationQuit());
		}
	}
	
	private static IEnumerator DelayedAplicationQuit() {
		yield return new WaitForSeconds(2.0f);
		
		Application.Quit();
	}
		
        void Awake()
        {
            try {
		master = this;

		this.cursors[0] = (Texture) Resources.Load("Textures/cursor1");
		this.cursors[1] = (Texture) Resources.Load("Textures/cursor2");
		this.cursors[2] = (Texture) Resources.Load("Textures/cursor3");
		
        
		this.loadingPlane = GameObject.Find("LoadingPlane");
        CreateGameStateMap();

        // We want a 1:1 mapping between pixels and world units, so the
        // ortho size is set to half the screen height.
        Camera.main.orthographicSize = Screen.height / 2;

            } catch(Exception e)
            {
                Debug.LogWarning(e);
            }
    }

    void Start()
    {
        try
        {
            Application.RegisterLogCallback(ExceptionReceived);
		      
        // Limit our frame rate to 30
        Application.targetFrameRate = 30;

        FONT1 = new UIText(
            GameObject.Find("Font1").GetComponent<UIToolkit>(),
            "euphor_",
            "euphor_.png");

        FONT2 = new UIText(
            GameObject.Find("Font2").GetComponent<UIToolkit>(),
            "dominica_",
            "dominica_.png");

        FONT1b = new UIText(
            GameObject.Find("Font1b").GetComponent<UIToolkit>(),
            "euphor_",
            "euphor_.png");

        FONT2b = new UIText(
            GameObject.Find("Font2b").GetComponent<UIToolkit>(),
            "dominica_",
            "dominica_.png");
            
        UI_ATLAS1 = GameObject.Find("Atlas1").GetComponent<UIToolkit>();
        UI_ATLAS2 = GameObject.Find("Atlas2").GetComponent<UIToolkit>();
        UI_ATLAS3 = GameObject.Find("Atlas3").GetComponent<UIToolkit>();
        UI_ATLAS4 = GameObject.Find("Atlas4").GetComponent<UIToolkit>();

        UI_ATLAS1b = GameObject.Find("Atlas1b").GetComponent<UIToolkit>();
        UI_ATLAS2b = GameObject.Find("Atlas2b").GetComponent<UIToolkit>();

        StartCoroutine(SetUIScaleFactor());

		InitPlugins();


		Camera cameraUI = GameObject.Find("UICamera").camera;
        cameraUI.nearClipPlane = -50.0f;
        cameraUI.farClipPlane = 1000;

        }
        catch (Exception ex)
        {
            Debug.LogWarning(ex);
        }
    }

	private void InitPlugins() {
		
		FlurryAndroid.onStartSession("YOUR_FLURRY_API_KEY", false, false);

        if (GOOGLEPLAY_STORE_ENABLED || AMAZON_STORE_ENABLED)
        {
            EtceteraAndroid.askForReview(3, 1, 2, "Enjoying Empire?", "Please rate Empire", AMAZON_STORE_ENABLED);
        }

        if (GOOGLEPLAY_STORE_ENABLED)
        {
            PlayGameServices.init("YOUR_PLAY_GAMES_APP_ID", false, true, true);
            PlayGameServices.setWelcomeBackToastSettings(GPGToastPlacement.Top, 0);
            PlayGameServices.setAchievementToastSettings(GPGToastPlacement.Top, 0);

            if (Profile.timesAppStarted == 1)
            {
                PlayGameServices.authenticate();
            }
        }
		
			if(AMAZON_STORE_ENABLED && Application.platform == RuntimePlatform.Android)
			{
				GameObject go = (Instantiate(Resources.Load("Prefabs/GameCircleManager")) as GameObject);
				go.name = "GameCircleManager";
			
				if (AGSClient.IsServiceReady())
		        {
					// Initialize GameCircle with popups, achievements and GameCircle enabled.
		             bool alwaysSendPopUps = true;
		             bool enableGameCircleAchievements = true;
		             bool enableGameCircle = true;
		             AGSClient.Init(alwaysSendPopUps, enableGameCircleAchievements, enableGameCircle);
		        }
			}
	}

    // Update is called once per frame
    void Update()
    {
		if (Master.DISABLED)  {
			return;
		}

		if (Master.buttonClick == null)
        {
			buttonClick = GameObject.Find("UI").audio;
			if (Master.buttonClick != null)			{
				SoundManager.Instance().AddExternalSFXAudioSource(buttonClick);
				if (Profile.SoundOn == false)				{
					Master.buttonClick.mute = true;
				}
			}
        }
		
		if (this.loading)
        {
            return;
        }

		Tutorial.Update();
		CardManager.Instance().Update();
		SoundManager.Instance().Update();
		
        UIHelp.Update();

        if (activeGameState != State.Initial) 	{
			this.gameStates[(int)activeGameState].Update();
		}
    }

		/// <summary>
    /// Implement a state machine and put each possible game state in the array.
    /// </summary>
    private void CreateGameStateMap() {
        this.gameStates = new GameState[(int)State.Count];

        // Add custom states here
        this.gameStates[(int)State.MainMenuState] = new MenuState(this);
        this.gameStates[(int)State.LevelState] = new LevelState(this);
        this.gameStates[(int)State.CombatState] = new CombatState(this);
        
    }
	
	void OnApplicationQuit()
	{
			if (activeGameState != State.Initial) 	{
			this.gameStates[(int)Master.activeGameState].Exit(true);
		}
	}
	
	void OnApplicationPause(bool paused)
	{
		if(paused)
		{
			if (Master.activeGameState != State.Initial) {
				gameStates[(int)Master.activeGameState].Save();
			}
		}
	}
        
    IEnumerator SetUIScaleFactor()
    {

        float atlasWidth = 1536;
        if (UI.scaleFactor == 2)
        {
            atlasWidth = 768;
        }
        else if (UI.scaleFactor == 1)
        {
            atlasWidth = 384;

        }
        float x = (float)Screen.width / atlasWidth;

        Master.uiScale = x;
        Master.uiScale2 = Master.uiScale;
        if (Master.uiScale2 < 0.9f)
        {
            Master.uiScale2 += 0.1f;
        }
        Debug.Log("uiScale: " + Master.uiScale + " - uiScale2: " + Master.uiScale2 + " scaleFactor:" + UI.scaleFactor);

        this.ChangeState(Master.State.MainMenuState);

        yield return null;
    }

    IEnumerator ChangeStateNow()
    {
        // Wait for the loading dialog to be displayed.
        yield return null;

        if (Master.activeGameState != State.Initial)
        {
            this.gameStates[(int)Master.activeGameState].Exit(false);
        }

        Master.activeGameState = this.pendingGameState;
        this.gameStates[(int)Master.activeGameState].Init();
        this.pendingGameState = State.Initial;
        this.loading = false;
        this.loadingPlane.SetActive(false);
    }
	
	IEnumerator FadeSpriteEffect(UISprite sprite, bool fadeIn)
	{
		if (fadeIn)
		{
			sprite.hidden = false;	
		}
		
		Color start = Color.white;
		Color target = Color.clear;
		if (fadeIn)
		{
			start = Color.clear;
			target = Color.white;
		}
		float counter = 0.0f;
		while (counter < 1.0f) {
			counter += Time.deltaTime * 5;
			counter = Mathf.Clamp01(counter);
			
			sprite.color = Color.Lerp(start, target, counter);
			yield return null;
		}
	}
	
	IEnumerator FadeTextEffect(UITextInstance textlabel, bool fadeIn)
	{
		if (fadeIn)
		{
			textlabel.hidden = false;	
		}
		
		Color start = Color.white;
		Color target = Color.clear;
		if (fadeIn)
		{
			start = Color.clear;
			target = Color.white;
		}
		float counter = 0.0f;
		while (counter < 1.0f) {
			counter += Time.deltaTime * 5;
			counter = Mathf.Clamp01(counter);
			
			textlabel.color = Color.Lerp(start, target, counter);
			yield return null;
		}
	}
	
	IEnumerator FadeButtonEffect(UIButton btn, bool fadeIn)
	{
		if (fadeIn)
		{
			btn.hidden = false;	
		}
		if (btn.text != null)
		{
			btn.text.hidden = false;
		}
		
						
		Color start = Color.white;
		Color target = Color.clear;
		if (fadeIn)
		{
			start = Color.clear;
			target = Color.white;
		}
		float counter = 0.0f;
		while (counter < 1.0f) {
			counter += Time.deltaTime * 5;
			counter = Mathf.Clamp01(counter);
			
			btn.color = Color.Lerp(start, target, counter);
			if (btn.text != null)
			{
				btn.text.color = Color.Lerp(start, target, counter);
			}
			yield return null;
		}

		if (fadeIn == false)
		{
			btn.disabled = true;	
		}
		else
		{
			btn.disabled = false;	
		}
	}
	
	private void submitScoreSucceeded(string leaderboardId)
	{
		Debug.Log("submitScoreSucceeded!!!!!!!!!!!!!!!!!!!!!!!!: " + leaderboardId);
	}
	
	private void submitScoreFailed(string leaderboardId, string error)
	{
		Debug.Log("submitScoreFailed!!!!!!!!!!!!!!!!!!!!!!!!!: " + leaderboardId + " " + error);
	}
	
	
	private void serviceNotReadyHandler(string error)
	{
		Debug.Log("Service is not ready!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!: " + error);
	}
	
	private void serviceReadyHandler()
	{
		Debug.Log("Service is ready !!!!!!!!!!!!!!!!!!!!!!!!!!");
	}

#if DEBUG

    private void DebugUpdate()
    {
        // DEBUG: Switch to combat state when 1 is pressed.
        if (Input.GetKeyUp(KeyCode.Alpha1))
        {
            Tutorial.state = Tutorial.State.STEP_11;
		
            Debug.Log("Pressed debug key to switch to combat state");
			
	        CardManager.Instance().RemoveAllCards();
		
	        Profile.playerUnits.Clear();
	        Profile.enemyMonsters.Clear();

            Profile.playerUnits.Clear();
            Profile.playerUnits.Add(new UnitOutOfCombat(Unit.Type.Archer));
            Profile.playerUnits.Add(new UnitOutOfCombat(Unit.Type.Cavalry));
            Profile.playerUnits.Add(new UnitOutOfCombat(Unit.Type.Cavalry));
            Profile.playerUnits.Add(new UnitOutOfCombat(Unit.Type.Swordsman));
            Profile.enemyMonsters.Add(new UnitOutOfCombat(Unit.Type.Monster_Archer));
            Profile.enemyMonsters.Add(new UnitOutOfCombat(Unit.Type.Monster_Cavalry));
            Profile.enemyMonsters.Add(new UnitOutOfCombat(Unit.Type.Monster_Swordsman));
            Profile.ActiveEnemyType = City.PlayerType.Monster;
            CombatState.FIGHTING_MONSTER = true;
            CombatState.MONSTER_NEST_LEVEL = 1;

            bool playerIsAttacking = true;
            CombatState.PLAYER_IS_ATTACKING = playerIsAttacking;
            CombatState.GUARD_TOWER_PLAYER = false;


            Master.master.ChangeState(Master.State.CombatState);
			
			
			StartCoroutine(DebugDelayAddCasualties());
        }
		
        // DEBUG: Switch to combat state when 0 is pressed.
        if (Input.GetKeyUp(KeyCode.Alpha0) || Input.GetKeyUp(KeyCode.Keypad0))
        {
            DebugSwitchToCombat();
        }

			
		// DEBUG: Gain 5 Trash cards.  9
		else if (Input.GetKeyUp(KeyCode.Alpha9))
		{
			DebugAddTrashCards();
		}
			
		// DEBUG: Gain 5 cards.  8
		else if (Input.GetKeyUp(KeyCode.Alpha8))
		{
			DebugAddCards();
		}
			
        // DEBUG: Add 100 materials in LevelState.
        else if (Input.GetKeyUp(KeyCode.M))
        {
            this.DebugAddMaterial();
        }


        // DEBUG: Explore entire map in LevelState.
        else if (Input.GetKeyUp(KeyCode.E))
        {
            DebugExploreTerrain();
        }

        // DEBUG: Explore tile only in LevelState.
        else if (Input.GetKeyUp(KeyCode.X))
        {
            DebugExploreTile();
        }

        // DEBUG: Remove all strife cards.
        else if (Input.GetKeyUp(KeyCode.T))
        {
            DebugAddTrashes();
        }

        // DEBUG: Slow-mo mode.
        else if (Input.GetKeyUp(KeyCode.S))
        {
            DebugToggleSlowDown();
        }

        // DEBUG: Removing monster nest.
        else if (Input.GetKeyUp(KeyCode.N))
        {
            DebugRemoveMonsterNest();
        }
        // DEBUG: Showing victory window
        else if (Input.GetKeyUp(KeyCode.P))
        {
            DebugShowLevelStateVictoryWindow();
        }

        // DEBUG: Setting victory points
        else if (Input.GetKeyUp(KeyCode.V))
        {
            DebugGiveVictoryPoints();
        }
        else if (Input.GetKeyUp(KeyCode.Alpha5))
        {
            DebugPrintCards();
        }
        else if (Input.GetKeyUp(KeyCode.D))
        {
            DebugFixBugHelper();
        }
		else if (Input.GetKeyUp(KeyCode.G))
        {
            DebugGiveGems();
        }
		else if (Input.GetKeyUp(KeyCode.C))
        {
            DebugGiveSettler();
        }
		else if (Input.GetKeyUp(KeyCode.A))
        {
            DebugAddArmy();
        }

    }
    
    private void DebugSwitchToCombat()
    {
        Debug.Log("Pressed debug key to switch to combat state");
        CardManager.Instance().RemoveAllCards();

        for (int i = 0; i < 20; i++)
        {
            CardManager.Instance().AddCard((Card.Type)i);
        }
		
		for (int i = 0; i < 1; i++)
        {
            CardManager.Instance().AddCard(Card.Type.Resurrect);
        }
		
		for (int i = 0; i < 1; i++)
        {
            CardManager.Instance().AddCard(Card.Type.Double_Action);
        }
		
		for (int i = 0; i < 1; i++)
        {
            CardManager.Instance().AddCard(Card.Type.Savage_Blows);
        }
		
		for (int i = 0; i < 0; i++)
        {
            CardManager.Instance().AddCard(Card.Type.Improvisation);
        }
		
				for (int i = 0; i < 0; i++)
        {
            CardManager.Instance().AddCard(Card.Type.Inspire);
        }
		
				for (int i = 0; i < 0; i++)
        {
            CardManager.Instance().AddCard(Card.Type.Shift);
        }

        
        CombatState.remainingPlayerActions = 3;
        CombatState.remainingPlayerDiscardActions = 3;
        CombatState.UNITS_TO_DAMAGE = 2;

        Profile.playerUnits.Clear();
        Profile.enemyMonsters.Clear();

        Profile.playerUnits.Add(new UnitOutOfCombat(Unit.Type.Archer));
        Profile.playerUnits.Add(new UnitOutOfCombat(Unit.Type.Archer));
        Profile.playerUnits.Add(new UnitOutOfCombat(Unit.Type.Swordsman));
        Profile.playerUnits.Add(new UnitOutOfCombat(Unit.Type.Swordsman));
        Profile.playerUnits.Add(new UnitOutOfCombat(Unit.Type.Swordsman));
        Profile.playerUnits.Add(new UnitOutOfCombat(Unit.Type.Cavalry));

        Profile.enemyMonsters.Add(new UnitOutOfCombat(Unit.Type.Monster_SuperSwordsman));
        Profile.enemyMonsters.Add(new UnitOutOfCombat(Unit.Type.Monster_Swordsman));
		Profile.enemyMonsters.Add(new UnitOutOfCombat(Unit.Type.Monster_Swordsman));
		Profile.enemyMonsters.Add(new UnitOutOfCombat(Unit.Type.Monster_Swordsman));
		Profile.enemyMonsters.Add(new UnitOutOfCombat(Unit.Type.Monster_Swordsman));
		Profile.enemyMonsters.Add(new UnitOutOfCombat(Unit.Type.Monster_Swordsman));
		Profile.enemyMonsters.Add(new UnitOutOfCombat(Unit.Type.Monster_Cavalry));
		Profile.enemyMonsters.Add(new UnitOutOfCombat(Unit.Type.Monster_Archer));
 
        Profile.ActiveEnemyType = City.PlayerType.Monster;
        CombatState.FIGHTING_MONSTER = true;
        CombatState.MONSTER_NEST_LEVEL = 1;

		bool playerIsAttacking = true;
        CombatState.PLAYER_IS_ATTACKING = playerIsAttacking;
        CombatState.GUARD_TOWER_PLAYER = false;


        Master.master.ChangeState(Master.State.CombatState);
	
		StartCoroutine(DebugDelayAddCasualties());
    }
	
	IEnumerator DebugDelayAddCasualties()
	{
		// Waiting for two frames solves a bug with losing cards during the casualty window and the battle simultaneously
		yield return null;
		yield return null;
		
		CombatState state = (CombatState)this.gameStates[(int)Master.State.CombatState];
		state.DebugAddCasualties();
	}

	private void DebugAddTrashCards()
	{
		Debug.Log("Pressed debug key to gain purge cards");
        for (int i = 0; i < 5; i++)
        {
            CardManager.Instance().AddCard(Card.Type.Trash);
        }
	}
	
	private void DebugAddCards()
	{
		Debug.Log("Pressed debug key to gain cards");
        for (int i = 0; i < 5; i++)
        {
            CardManager.Instance().AddCard(Card.Type.Bounty);
        }
	}

    private void DebugAddMaterial()
    {
        LevelState levelState = this.gameStates[(int)Master.activeGameState] as LevelState;
        if (levelState != null)
        {
            Debug.Log("Pressed debug key to add materials");
            Profile.material += 100;
        }
    }

    private void DebugExploreTerrain()
    {
        Debug.Log("Pressed debug key to explore the entire terrain");

        Tile[,] tiles = LevelState.mapTiles;
        int rows = tiles.GetLength(0);
        int cols = tiles.GetLength(1);

        Tile tile = tiles[rows / 2, cols / 2];
        LevelState.DiscoverTerrain(tile, Mathf.Min(rows, cols) / 2, false, false);
    }

    private void DebugExploreTile()
    {
        Debug.Log("Pressed debug key to explore the selected tile");
        LevelState.DiscoverTerrain(LevelState.selectedTile, 0, false, false);
    }

    private void DebugAddTrashes()
    {
        Debug.Log("Pressed debug key to trash all strife cards");
        CardManager.Instance().cards.RemoveAll(c => c.CardType == Card.Type.Strife);
    }

    private void DebugToggleSlowDown()
    {
        Debug.Log("Pressed debug key to slow down the game");
        if (Time.timeScale == 1.0f)
        {
            Time.timeScale = 0.3f;
        }
        else
        {
            Time.timeScale = 1.0f;
        }
    }

    private void DebugRemoveMonsterNest()
    {
        LevelState state = this.gameStates[(int)Master.activeGameState] as LevelState;
        if (state != null)
        {
            Debug.Log("Pressed debug key to destroy monster nest");
            state.DebugRemoveMonsterNest();
        }
    }

    private void DebugShowLevelStateVictoryWindow()
    {
        LevelState state = this.gameStates[(int)Master.activeGameState] as LevelState;
        if (state != null)
        {
            Debug.Log("Pressed debug key to show the victory window");
            Profile.victoryPoints = 200;
            state.DebugVictoryWindow();
        }
    }

    private void DebugGiveVictoryPoints()
    {
        Debug.Log("Pressed debug key to set victory points");
        Profile.victoryPoints += 200;
    }

    private void DebugPrintCards()
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < 23; i++)
        {
            Card.Type type = (Card.Type)i;
            CardManager.ICardTypeData data = CardManager.GetCardTypeData(type);

            sb.AppendLine(data.Name);
            sb.AppendLine(data.Description);
            sb.AppendLine(data.Description2);
            sb.AppendLine();
        }
        Debug.Log(sb.ToString());
    }

    private void DebugFixBugHelper()
    {
        LevelState state = this.gameStates[(int)Master.activeGameState] as LevelState;
        if (state != null)
        {
            Debug.Log("Pressed debug key to do random stuff that will help to understand bugs better.");
            state.DebugBugFixStuff();
        }
    }

    private void DebugGiveGems()
    {
        Debug.Log("Pressed debug key to give gems.");
        ++Profile.gems;
    }

    private void DebugGiveSettler()
    {
        Debug.Log("Pressed debug key to give a settler.");
        ++Profile.settlers;
    }

    private void DebugAddArmy()
    {
        LevelState state = this.gameStates[(int)Master.activeGameState] as LevelState;
        if (state != null)
        {
            Debug.Log("Pressed debug key to add an army.");
            state.DebugAddArmy();
        }
    }

#endif
}
