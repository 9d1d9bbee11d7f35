/*
 * Runs the main menu as a game state. Init builds the button layout, fills a 20 by 20 overworld
 * grid in LevelState.mapTiles with three cities, three monster nests and thirty clouded forest
 * tiles, and starts the theme music. Update drifts the camera toward random points, animates
 * nearby clouds, watches for Escape and polls the options and help panels until they report ready.
 * Every popup and panel goes through DisableBtns, which hides the menu and background while open
 * and restores them on close. Exit tears down the UI, the spawned cities and nests, every tile
 * object and the grid.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Driven by Master through Init, Update and Exit. The map lives in the shared LevelState.mapTiles,
/// so entering this state replaces whatever grid was there, and Exit destroys it.
/// </summary>
public class MenuState : GameState {
	
	// buttons
	private UIButton newGameButton;
	private UIButton continueButton;
	private UIButton optionsBtn;
	private UIButton leaderBoardBtn;
	private UIButton achievementsBtn;
	private UIButton fbBtn;
	private UIButton twitBtn;
	/// <summary>
	/// These popup widgets, along with windowBG and confLabel, are shared by all four confirmation
	/// popups. Each Show method overwrites them and the matching Close method destroys them, so
	/// only one popup may be open at a time.
	/// </summary>
	private UIButton confBtnOk;
	private UIButton confBtnCancel;
	private UIButton backBtn;
	private UIButton playTutBtn;
	private UIButton helpBtn;
	private UIButton quitBtn;

	//windows
	private UISprite windowBG;
	private UISprite nameBanner;
	private UITextInstance confLabel;


	/// <summary>
	/// Vector3.zero means no target is set. MoveCamera draws a new random target whenever it sees
	/// this value.
	/// </summary>
	private Vector3 targetCameraPosition = Vector3.zero;
	private List<City> cities = new List<City> ();
	private UITextInstance versionLbl;
	private List<MonsterNest> monsterNests = new List<MonsterNest> ();
	/// <summary>
	/// Either +1 or -1, passed to each tile's cloud movement. Update negates it after about 12
	/// accumulated seconds.
	/// </summary>
	private int cloudDirectionMultiplier = 1;
	private GameObject background;
	/// <summary>
	/// True while a confirmation popup is open. Together with null panel references, it gates the
	/// Escape shortcut.
	/// </summary>
	private bool windowVisible = false;
	/// <summary>
	/// Non-null only while the panel is open. Update drops the reference once the panel reports
	/// ready.
	/// </summary>
	private OptionsPanel optionPanel = null;
	private HelpPanel helpPanel = null;
	/// <summary>
	/// Adds Time.deltaTime only on every third frame. At a steady frame rate, the 12 second
	/// threshold therefore takes about three times as long in real time, roughly 36 seconds.
	/// </summary>
	private float timeFlipIndicator = 0;

	// constructor
	public MenuState(Master master) {
		// Only stores master; all building happens in Init.
		this.master = master;
	}

	public override void Init()
	{
		Camera.main.backgroundColor = new Color(161 / 255f, 161 / 255f, 161 / 255f);
		GameObject.Find("Color Light").light.color = new Color (198 / 255f, 226 / 255f, 255 / 255f);
		GameObject.Find("Color Light").light.range = 750;
		SoundManager.Instance().FadeInBackgroundMusic("Theme", 1);
		CreateMainMenuUI();
		GenerateWorld();
		Screen.fullScreen = false;
		Scene.LerpGrid(false);
		// Reset only after CreateMainMenuUI has run, so the Continue check there still sees the
		// tutorial state left by the previous state.
		Tutorial.state = Tutorial.State.NONE;
	}

	public override void Update()
	{
		// Escape opens the quit prompt only when no popup or panel is open. A destroyed background
		// compares equal to null in Unity, so after the menu UI has been torn down Escape is
		// ignored.
		if(!windowVisible && optionPanel == null && helpPanel == null && background != null && Input.GetKeyUp(KeyCode.Escape)) {
			ShowQuitConfirmation();
		}
		// Panels are updated before their ready flags are checked further down.
		if(optionPanel != null) optionPanel.Update();
		if(helpPanel != null) helpPanel.Update();
		MoveCamera();
		// Cloud work is throttled to every third frame.
		if(Time.frameCount % 3 == 0) {
			timeFlipIndicator += Time.deltaTime;
			if(timeFlipIndicator > 12f) {
				cloudDirectionMultiplier = -cloudDirectionMultiplier;
				timeFlipIndicator = 0f;
			}
			// Casting to Vector2 drops z, so the camera's depth of -500 does not count toward the
			// distance.
			Vector2 screenPos = Camera.main.transform.position;
			// Only tiles within 700 units of the camera move their clouds. The comparison uses
			// squared lengths (490000), which avoids a square root.
			float sqrdDistNeeded = Mathf.Pow(700f, 2);
			Tile tile;
			Tile[,] mapTiles = LevelState.mapTiles;
			int length = mapTiles.GetLength(0);
			int length2 = mapTiles.GetLength(1);
			for (int i = 0; i < length; i++) {
				for (int j = 0; j < length2; j++) {
					tile = mapTiles[i, j];
					if(tile.cloudsAreMoving && ((Vector2)tile.transform.position - screenPos).sqrMagnitude < sqrdDistNeeded) {
						tile.MoveCloudsAround(cloudDirectionMultiplier);
					}
				}
			}
		}
		// When a panel finishes, restore the menu and forget the panel so that Escape works again.
		if(optionPanel != null && optionPanel.ready) {
			DisableBtns(false);
			optionPanel = null;
			optionsBtn.hidden = false;
		}
		if(helpPanel != null && helpPanel.ready) {
			DisableBtns(false);
			helpPanel = null;
			optionsBtn.hidden = false;
		}
	}

	public override void Exit(bool exitingGame)
	{
		// Menu UI goes first, then the spawned nests and cities, then every tile GameObject, and
		// finally the grid helper.
		CleanMainMenuUI();
		foreach(MonsterNest nest in monsterNests) {
			Object.Destroy(nest.transform.gameObject);
		}
		monsterNests.Clear();
		foreach(City city in cities) {
			city.Destroy();
		}
		cities.Clear();
		Tile tile;
		Tile[,] mapTiles = LevelState.mapTiles;
		int length = mapTiles.GetLength(0);
		int length2 = mapTiles.GetLength(1);
		for (int i = 0; i < length; i++) {
			for (int j = 0; j < length2; j++) {
				tile = mapTiles[i, j];
				Object.Destroy(tile.transform.gameObject);
			}
		}
		Scene.DestroyGridOnWorld();
	}

	private void GenerateWorld() {
		// Integer division: a 1080-pixel screen gives 540, and an odd height such as 1081 also
		// gives 540.
		Camera.main.orthographicSize = (float)(Screen.height / 2);
		// The global ocean border is set to 2 only while the grid and land mass are built, then
		// restored to the saved value right after GenerateLandMass.
		int tiles = TuningParameters.OCEAN_BORDER;
		TuningParameters.OCEAN_BORDER = 2;
		float cameraPixelRatio = Scene.SetCameraPixelRatio(Camera.main);
		int size = 20;
		LevelState.mapTiles = new Tile[size, size];
		LevelState.mapTiles = Scene.CreateGrid(LevelState.mapTiles, cameraPixelRatio, TuningParameters.TileUsage.Overworld);
		Scene.SetCameraOnStart(Camera.main, LevelState.mapTiles, TuningParameters.TileUsage.Overworld, cameraPixelRatio);
		Scene.GenerateLandMass(LevelState.mapTiles, true);
		TuningParameters.OCEAN_BORDER = tiles;
		// Reveals terrain around the centre tile [10,10] with a radius of 1 + (10 - 2) = 9.
		LevelState.DiscoverTerrain(LevelState.mapTiles[size / 2,size / 2], 1 + (size / 2 - 2), true, false);
		// Same centre tile as above. The camera is placed on it at z -500 and then clamped.
		Tile t = LevelState.mapTiles[LevelState.mapTiles.GetLength(0) / 2, LevelState.mapTiles.GetLength(1) / 2];
		Camera.main.transform.position = new Vector3(t.transform.position.x, t.transform.position.y, -500);
		Scene.ClampCamera();
		Scene.ApplyMaterials(LevelState.mapTiles);
		// Created only to use its city and nest factory methods on the shared grid.
		LevelState levelState = new LevelState(master);
		// Random.Range with ints excludes the upper bound, so candidates run from 4 to 15 on each
		// axis. A rejected pick simply loops again until three cities exist.
		do{
			Vector2 pos = new Vector2(Random.Range(4, 16), Random.Range(4, 16));
			if(LevelState.mapTiles[(int)pos.x, (int)pos.y].currentType == TuningParameters.Type.Plains && !(LevelState.mapTiles[(int)pos.x, (int)pos.y].beingWorked)) {
				string name = TuningParameters.CITY_NAMES_G1[Random.Range(0, TuningParameters.CITY_NAMES_G1.Length)];
				cities.Add(levelState.CreateCityInstantly(LevelState.mapTiles[(int)pos.x, (int)pos.y], name, true, string.Empty, false));
				// Scales the city just added to 185 times the camera pixel ratio on x and z.
				cities.Last().transform.localScale = new Vector3(cameraPixelRatio * 185f, 1f, cameraPixelRatio * 185f);
			}
		} while(cities.Count < 3);
		do{
			Vector2 pos = new Vector2(Random.Range(4, 16), Random.Range(4, 16));
			if(LevelState.mapTiles[(int)pos.x, (int)pos.y].currentType == TuningParameters.Type.Plains && !(LevelState.mapTiles[(int)pos.x, (int)pos.y].beingWorked)) {
				// A nest must lie at least 3 tiles (straight-line) from every city. For a city at
				// (6,6), a pick at (8,8) is about 2.83 away and is rejected, while (9,8) is about
				// 3.61 away and is accepted.
				bool dontSpawnNest = false;
				foreach(City city in cities) {
					if(((Vector2)city.cityArrayCoordinates - pos).magnitude < 3f) {
						dontSpawnNest = true;
					}
				}
				if(!dontSpawnNest) {
					monsterNests.Add(levelState.CreateMonsterNest (LevelState.mapTiles [(int)pos.x, (int)pos.y], "0"));
					monsterNests.Last().transform.localScale = new Vector3(cameraPixelRatio * 185f, 1f, cameraPixelRatio * 185f);
				}
			}
		} while(monsterNests.Count < 3);
		// Adds thirty clouds on forest tiles in the range 2 to 17, skipping tiles that are worked,
		// hold a nest, are desolate or are about to become desolate.
		int count = 0;
		do {
			Vector2 pos = new Vector2(Random.Range(2, 18), Random.Range(2, 18));
			if(LevelState.mapTiles[(int)pos.x, (int)pos.y].currentType == TuningParameters.Type.Forest && 
				!(LevelState.mapTiles[(int)pos.x, (int)pos.y].beingWorked) &&
				LevelState.mapTiles[(int)pos.x, (int)pos.y].monsterNest == null &&
				!LevelState.mapTiles[(int)pos.x, (int)pos.y].desolate &&
			    !LevelState.mapTiles[(int)pos.x, (int)pos.y].anticipateDesolation) {
				LevelState.mapTiles[(int)pos.x, (int)pos.y].EnableCloud();
				count++;
			}
		} while(count < 30);
	}

	private void MoveCamera() {
		// A fresh target is drawn between the world positions of tiles [8,8] and [13,13] (20 - 7).
		// This keeps the drift near the middle of the map; int Range excludes the maximum.
		if(targetCameraPosition == Vector3.zero) {
			int xPos = UnityEngine.Random.Range((int)LevelState.mapTiles[8, 8].transform.position.x, 
			                                    (int)LevelState.mapTiles[LevelState.mapTiles.GetLength(0) - 7, LevelState.mapTiles.GetLength(1) - 7].transform.position.x);
			int yPos = UnityEngine.Random.Range((int)LevelState.mapTiles[8, 8].transform.position.y, 
			                                    (int)LevelState.mapTiles[LevelState.mapTiles.GetLength(0) - 7, LevelState.mapTiles.GetLength(1) - 7].transform.position.y);
			targetCameraPosition = new Vector3(xPos, yPos, Camera.main.transform.position.z);
		}
		float scrollSpeed = 10f;
		Vector3 distance = targetCameraPosition - Camera.main.transform.position;
		// Moves at 10 units per second toward the target. Within 1 unit the target is cleared, so
		// the next frame picks another.
		Camera.main.transform.Translate(distance.normalized * Time.deltaTime * scrollSpeed);
		if(distance.magnitude <= 1f) {
			targetCameraPosition = Vector3.zero;
		}
	}

	private void CreateMainMenuUI() {

		// Vertical positions are fractions of screen height from the top. An aspect of exactly 1
		// uses tighter values.
		float yPos = 0.45f;
		if(Camera.main.aspect == 1) {
			yPos = 0.34f;
		}
		continueButton = UIButton.create(Master.UI_ATLAS3, "ContinueBtn.png", "ContinueBtn.png", 0, 0, 8);
		continueButton.setSize(continueButton.width * Master.uiScale2, 
		                          continueButton.height * Master.uiScale2);
		continueButton.positionFromTop(yPos, 0f);
		// Continue resumes combat if a saved combat exists, otherwise it goes to the level map.
		continueButton.onTouchUpInside += (UIButton obj) => {
			if(Profile.SavedCombatExists()) {
				master.ChangeState(Master.State.CombatState);
			}
			else {
				master.ChangeState(Master.State.LevelState);
			}
		};

		// The save is wiped and Continue hidden when no turns have been played, a tutorial is in
		// progress, or the save is not valid.
		if((Profile.Turns == 0 || Tutorial.state != Tutorial.State.NONE)
			|| !Profile.HasValidSaveGame()) {
			Profile.ClearSaveData();
			continueButton.hidden = true;
		}
		yPos = 0.58f;
		if(Camera.main.aspect == 1) {
			yPos = 0.5f;
		}
		newGameButton = UIButton.create(Master.UI_ATLAS3, "NewGameBtn.png", "NewGameBtn.png", 0, 0, 8);
		newGameButton.setSize(newGameButton.width * Master.uiScale2, 
		                          newGameButton.height * Master.uiScale2);
		newGameButton.positionFromTop(yPos, 0f);
		// New Game has three paths. First-time players with no turns get the tutorial
		// recommendation, players with progress get the overwrite confirmation, and anyone else
		// starts fresh directly.
		newGameButton.onTouchUpInside += (UIButton obj) => {
			Tutorial.state = Tutorial.State.NONE;
			if(!Profile.tutorialPlayed && Profile.Turns == 0) {
				ShowTutorialPopupBeforeNewGame();
			}
			else if(Profile.Turns > 0) {
				ShowConfirmationPopupBeforeNewGame();
			}
			else {
				Profile.ClearSaveData();
				CleanMainMenuUI();
				CardManager.Instance().OpenEmperorScroll(false);
			}
		};

		yPos = 0.71f;
		if(Camera.main.aspect == 1) {
			yPos = 0.66f;
		}
		playTutBtn = UIButton.create(Master.UI_ATLAS3, "PlayTutBtn.png", "PlayTutBtn.png", 0, 0, 8);
		playTutBtn.setSize(playTutBtn.width * Master.uiScale2, 
		                   playTutBtn.height * Master.uiScale2);
		playTutBtn.positionFromTop(yPos, 0f);
		// With progress, the tutorial asks first. Otherwise the tutorial emperor and a freshly
		// saved initial card set are prepared, and the tutorial starts at STEP_0.
		playTutBtn.onTouchUpInside += (UIButton obj) => {
			if(Profile.Turns > 0) {
				ShowConfirmationPopupBeforeNewTutorial();
			}
			else {
				EmperorManager.Instance().current = EmperorManager.Instance().tutorial;
				Profile.ClearSaveData();
				CardManager.Instance().CleanDeck();
				CardManager.Instance().RemoveAllCards();
				CardManager.Instance().LoadInitialCards();
				CardManager.Instance().SaveCards();
				Tutorial.state = Tutorial.State.STEP_0;
				master.ChangeState(Master.State.LevelState);
			}
		};

		string codeBtn;
		codeBtn = "OptionsBtn.png";
		optionsBtn = UIButton.create(Master.UI_ATLAS3, codeBtn, codeBtn, 0, 0, 8);
		optionsBtn.setSize(optionsBtn.width * Master.uiScale, 
		                      optionsBtn.height * Master.uiScale);
		optionsBtn.positionFromBottom(0.01f,-0.078f);
		optionsBtn.onTouchUpInside += (UIButton obj) => {
			// Opening a panel hides the menu. Update restores it when the panel reports ready.
			optionPanel = new OptionsPanel();
			DisableBtns(true);
		};

		codeBtn = "HelpBtn.png";
		helpBtn = UIButton.create(Master.UI_ATLAS3, codeBtn, codeBtn, 0, 0, 8);
		helpBtn.setSize(helpBtn.width * Master.uiScale, 
		                  helpBtn.height * Master.uiScale);
		helpBtn.positionFromBottom(0.01f,0.078f);
		helpBtn.onTouchUpInside += (UIButton obj) => {
			helpPanel = new HelpPanel();
			DisableBtns(true);
		};

		codeBtn = "QuitBtn.png";
		quitBtn = UIButton.create(Master.UI_ATLAS3, codeBtn, codeBtn, 0, 0, 8);
		quitBtn.setSize(quitBtn.width * Master.uiScale, 
		                   quitBtn.height * Master.uiScale);
		quitBtn.positionFromBottom(0.01f,0f);
		quitBtn.onTouchUpInside += (UIButton obj) => {
			ShowQuitConfirmation();
		};
		// Quit is created but kept hidden, and DisableBtns re-hides it too, so the quit prompt is
		// reached through Escape.
		quitBtn.hidden = true;

		codeBtn = "AchiBtn2.png";
		achievementsBtn = UIButton.create(Master.UI_ATLAS3, codeBtn, codeBtn, 0, 0, 7);
		achievementsBtn.setSize(achievementsBtn.width * Master.uiScale, 
		                        achievementsBtn.height * Master.uiScale);
		achievementsBtn.positionFromBottom(0.01f, -0.38f);
		achievementsBtn.onTouchUpInside += (UIButton obj) => {
			// Uses whichever store service is enabled, Amazon or Google Play. On Google Play a
			// signed-out user is sent to sign-in instead of the overlay.
			if(Master.AMAZON_STORE_ENABLED) 
				AGSAchievementsClient.ShowAchievementsOverlay();
			else if(Master.GOOGLEPLAY_STORE_ENABLED)
				if(PlayGameServices.isSignedIn())
					PlayGameServices.showAchievements();
				else
					PlayGameServices.authenticate();
		};

		leaderBoardBtn = UIButton.create(Master.UI_ATLAS3, "LeaderBBtn.png", "LeaderBBtn.png", 0, 0, 7);
		leaderBoardBtn.setSize(leaderBoardBtn.width * Master.uiScale, 
		                        leaderBoardBtn.height * Master.uiScale);
		leaderBoardBtn.positionFromBottom(0.01f, -0.228f);
		leaderBoardBtn.onTouchUpInside += (UIButton obj) => {
			if(Master.AMAZON_STORE_ENABLED) {
				AGSLeaderboardsClient.ShowLeaderboardsOverlay();
			}
			else if(Master.GOOGLEPLAY_STORE_ENABLED) {
				if(PlayGameServices.isSignedIn()) {
					PlayGameServices.showLeaderboard("YOUR_LEADERBOARD_ID");
				}
				else
					PlayGameServices.authenticate();
			}
		};
		// Both score buttons are hidden when leaderboards are off; DisableBtns reapplies this
		// rule.
		if(!Master.LEADERBOARD_ENABLED) {
			achievementsBtn.hidden = true;
			leaderBoardBtn.hidden = true;
		}

		twitBtn = UIButton.create(Master.UI_ATLAS3, "TwitBtn.png", "TwitBtn.png", 0, 0, 7);
		twitBtn.setSize(twitBtn.width * Master.uiScale, 
		                   twitBtn.height * Master.uiScale);
		twitBtn.positionFromBottom(0.01f, 0.38f);
		// Opens a fixed page in an in-app web view; the Facebook button below does the same.
		twitBtn.onTouchUpInside += (UIButton obj) => {
			string url = "https://twitter.com/ExampleGameStudio";
			EtceteraAndroid.showWebView(url);
		};
		fbBtn = UIButton.create(Master.UI_ATLAS3, "FBBtn.png", "FBBtn.png", 0, 0, 7);
		fbBtn.setSize(fbBtn.width * Master.uiScale, 
		                 fbBtn.height * Master.uiScale);
		fbBtn.positionFromBottom(0.01f, 0.228f);
		fbBtn.onTouchUpInside += (UIButton obj) => {
			string url = "https://www.facebook.com/pages/Example-Game-Studio/000000000000000";
			EtceteraAndroid.showWebView(url);
		};

		string path = "Prefabs/UI/menuBackgroundSD";
		// Screens wider than 1024 pixels load the full background prefab; others load the SD one.
		if(Screen.width > 1024) {
			path = "Prefabs/UI/menuBackground";
		}
		float posY = -Screen.height * .25f;
		if(Camera.main.aspect == 1) {
			posY += (Screen.height * .04f);
		}
		// Scaled to the full screen width and 0.3271 of the screen height, and lowered slightly
		// less on square screens.
		background = (GameObject) Object.Instantiate(Resources.Load(path), new Vector3(Screen.width * 0.5f, posY, 15), Quaternion.Euler(90, 180, 0));
		background.transform.name = "background";
		background.transform.localScale = new Vector3(Screen.width, 0, Screen.height * 0.3271f);

		versionLbl = Master.FONT1.addTextInstance(TuningParameters.CURRENT_VERSION, 0, 0, 0.4f * Master.uiScale2, 5, Color.white, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
		// The version label is pinned to the top-right corner.
		versionLbl.positionFromTopRight(0f, 0.01f);
	}
	/// <summary>
	/// Destroys every menu button, the version label and the background. Popup widgets are not
	/// touched here, so each popup path closes itself before calling this.
	/// </summary>
	private void CleanMainMenuUI() {
		newGameButton.destroy();
		playTutBtn.destroy();
		continueButton.destroy();
		optionsBtn.destroy();
		helpBtn.destroy();
		achievementsBtn.destroy();
		quitBtn.destroy();
		leaderBoardBtn.destroy();
		twitBtn.destroy();
		fbBtn.destroy();
		versionLbl.destroy();
		Object.Destroy(background);
	}
	/// <summary>
	/// Yes closes the popup before wiping the save and tearing down the menu, so DisableBtns still
	/// finds live buttons. It then opens the emperor selection.
	/// </summary>
	private void ShowConfirmationPopupBeforeNewGame() {
		DisableBtns(true);
		windowVisible = true;
		windowBG = Master.UI_ATLAS2.addSprite("panel2.png", 0, 0, 9);
		windowBG.setSize(windowBG.width * 1.3f * Master.uiScale2, windowBG.height * 0.6f * Master.uiScale2);
		windowBG.positionFromTop(0.2f);
		confLabel = Master.FONT1.addTextInstance("Do you really want to \n delete your previous save \n and start a new game?", 0, 0, 0.8f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		confLabel.parentUIObject = windowBG;
		confLabel.positionFromTop(0.25f);
		confBtnOk = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
		confBtnOk.addText(Master.FONT2, "Yes", 0.8f * Master.uiScale2, Color.white);
		confBtnOk.setSize(confBtnOk.width * Master.uiScale2, confBtnOk.height * Master.uiScale2);
		confBtnOk.parentUIObject = windowBG;
		confBtnOk.positionFromTop(0.85f, -0.25f);
		confBtnOk.onTouchUpInside += (UIButton obj) => {
			CloseConfirmationPopupNewGame();
			Profile.ClearSaveData();
			CleanMainMenuUI();
			CardManager.Instance().OpenEmperorScroll(false);
		};
		confBtnCancel = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
		confBtnCancel.addText(Master.FONT2, "Cancel", 0.8f * Master.uiScale2, Color.white);
		confBtnCancel.setSize(confBtnCancel.width * Master.uiScale2, confBtnCancel.height * Master.uiScale2);
		confBtnCancel.parentUIObject = windowBG;
		confBtnCancel.positionFromTop(0.85f, 0.25f);
		confBtnCancel.onTouchUpInside += (UIButton obj) => {
			CloseConfirmationPopupNewGame();
		};
	}
	/// <summary>
	/// Quit prompt reached from Escape. Yes quits the application and Cancel restores the menu.
	/// </summary>
	private void ShowQuitConfirmation() {
		DisableBtns(true);
		windowVisible = true;
		windowBG = Master.UI_ATLAS2.addSprite("panel2.png", 0, 0, 9);
		windowBG.setSize(windowBG.width * 1.3f * Master.uiScale2, windowBG.height * 0.6f * Master.uiScale2);
		windowBG.positionFromTop(0.2f);
		confLabel = Master.FONT1.addTextInstance("Do you really want to\nquit the game?", 0, 0, 0.8f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		confLabel.parentUIObject = windowBG;
		confLabel.positionFromTop(0.25f);
		confBtnOk = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
		confBtnOk.addText(Master.FONT2, "Yes", 0.8f * Master.uiScale2, Color.white);
		confBtnOk.setSize(confBtnOk.width * Master.uiScale2, confBtnOk.height * Master.uiScale2);
		confBtnOk.parentUIObject = windowBG;
		confBtnOk.positionFromTop(0.85f, -0.25f);
		confBtnOk.onTouchUpInside += (UIButton obj) => {
			Application.Quit();
		};
		confBtnCancel = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
		confBtnCancel.addText(Master.FONT2, "Cancel", 0.8f * Master.uiScale2, Color.white);
		confBtnCancel.setSize(confBtnCancel.width * Master.uiScale2, confBtnCancel.height * Master.uiScale2);
		confBtnCancel.parentUIObject = windowBG;
		confBtnCancel.positionFromTop(0.85f, 0.25f);
		confBtnCancel.onTouchUpInside += (UIButton obj) => {
			CLoseQuitConformation();
		};
	}
	/// <summary>
	/// Same teardown as CloseConfirmationPopupNewGame, used by the quit prompt.
	/// </summary>
	private void CLoseQuitConformation() {
		windowVisible = false;
		windowBG.destroy();
		confBtnOk.destroy();
		confBtnCancel.destroy();
		confLabel.destroy();
		DisableBtns(false);
	}
	/// <summary>
	/// Yes resets the save and cards exactly as the direct tutorial path does, then switches to
	/// LevelState.
	/// </summary>
	private void ShowConfirmationPopupBeforeNewTutorial() {
		DisableBtns(true);
		windowVisible = true;
		windowBG = Master.UI_ATLAS2.addSprite("panel2.png", 0, 0, 9);
		windowBG.setSize(windowBG.width * 1.3f * Master.uiScale2, windowBG.height * 0.6f * Master.uiScale2);
		windowBG.positionFromTop(0.2f);
		confLabel = Master.FONT1.addTextInstance("Do you really want to\n start a new game\nwith the tutorial?", 0, 0, 0.8f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		confLabel.parentUIObject = windowBG;
		confLabel.positionFromTop(0.25f);
		confBtnOk = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
		confBtnOk.addText(Master.FONT2, "Yes", 0.8f * Master.uiScale2, Color.white);
		confBtnOk.setSize(confBtnOk.width * Master.uiScale2, confBtnOk.height * Master.uiScale2);
		confBtnOk.parentUIObject = windowBG;
		confBtnOk.positionFromTop(0.85f, -0.25f);
		confBtnOk.onTouchUpInside += (UIButton obj) => {
			CloseConfirmationPopupNewGame();
			EmperorManager.Instance().current = EmperorManager.Instance().tutorial;
			Profile.ClearSaveData();
			CardManager.Instance().CleanDeck();
			CardManager.Instance().RemoveAllCards();
			CardManager.Instance().LoadInitialCards();
			CardManager.Instance().SaveCards();
			Tutorial.state = Tutorial.State.STEP_0;
			master.ChangeState(Master.State.LevelState);
		};
		confBtnCancel = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
		confBtnCancel.addText(Master.FONT2, "Cancel", 0.8f * Master.uiScale2, Color.white);
		confBtnCancel.setSize(confBtnCancel.width * Master.uiScale2, confBtnCancel.height * Master.uiScale2);
		confBtnCancel.parentUIObject = windowBG;
		confBtnCancel.positionFromTop(0.85f, 0.25f);
		confBtnCancel.onTouchUpInside += (UIButton obj) => {
			CloseConfirmationPopupNewGame();
		};
	}
	/// <summary>
	/// Destroys the shared popup widgets and restores the menu. Used by the new-game, tutorial and
	/// tutorial-recommendation popups.
	/// </summary>
	private void CloseConfirmationPopupNewGame() {
		windowVisible = false;
		windowBG.destroy();
		confBtnOk.destroy();
		confBtnCancel.destroy();
		confLabel.destroy();
		DisableBtns(false);
	}
	/// <summary>
	/// Shown to first-time players. Yes starts a new game without the tutorial; the wider second
	/// button starts the tutorial instead.
	/// </summary>
	private void ShowTutorialPopupBeforeNewGame() {
		DisableBtns(true);
		windowVisible = true;
		windowBG = Master.UI_ATLAS2.addSprite("panel2.png", 0, 0, 9);
		windowBG.setSize(windowBG.width * 1.3f * Master.uiScale2, windowBG.height * 0.6f * Master.uiScale2);
		windowBG.positionFromTop(0.2f);
		confLabel = Master.FONT1.addTextInstance("We strongly recommend you\nplay through the entire tutorial\nbefore diving into a new game.\nAre you sure?", 0, 0, 0.8f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		confLabel.parentUIObject = windowBG;
		confLabel.positionFromTop(0.25f);
		confBtnOk = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
		confBtnOk.addText(Master.FONT2, "Yes", 0.8f * Master.uiScale2, Color.white);
		confBtnOk.setSize(confBtnOk.width * Master.uiScale2, confBtnOk.height * Master.uiScale2);
		confBtnOk.parentUIObject = windowBG;
		confBtnOk.positionFromTop(0.85f, -0.25f);
		confBtnOk.onTouchUpInside += (UIButton obj) => {
			// Set first, so later New Game presses skip this prompt.
			Profile.tutorialPlayed = true;
			CloseConfirmationPopupNewGame();
			Profile.ClearSaveData();
			CleanMainMenuUI();
			CardManager.Instance().OpenEmperorScroll(false);
		};
		confBtnCancel = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
		confBtnCancel.addText(Master.FONT2, "Play Tutorial", 0.8f * Master.uiScale2, Color.white);
		confBtnCancel.setSize(confBtnCancel.width * 1.2f * Master.uiScale2, confBtnCancel.height * Master.uiScale2);
		confBtnCancel.parentUIObject = windowBG;
		confBtnCancel.positionFromTop(0.85f, 0.24f);
		confBtnCancel.onTouchUpInside += (UIButton obj) => {
			CloseConfirmationPopupNewGame();
			EmperorManager.Instance().current = EmperorManager.Instance().tutorial;
			Profile.ClearSaveData();
			CardManager.Instance().CleanDeck();
			CardManager.Instance().RemoveAllCards();
			CardManager.Instance().LoadInitialCards();
			CardManager.Instance().SaveCards();
			Tutorial.state = Tutorial.State.STEP_0;
			master.ChangeState(Master.State.LevelState);
		};
	}
	/// <summary>
	/// true hides and disables all menu buttons plus the background renderer. false shows them
	/// again but then reapplies the standing rules: Continue stays hidden with zero turns or an
	/// active tutorial, score buttons follow LEADERBOARD_ENABLED, and Quit is always hidden.
	/// </summary>
	private void DisableBtns(bool state) {
		if(state) {
			background.transform.renderer.enabled = false;
		}
		else {
			background.transform.renderer.enabled = true;
		}
		continueButton.disabled = state;
		newGameButton.disabled = state;
		optionsBtn.disabled = state;
		playTutBtn.disabled = state;
		twitBtn.disabled = state;
		quitBtn.disabled = state;
		fbBtn.disabled = state;
		leaderBoardBtn.disabled = state;
		achievementsBtn.disabled = state;
		helpBtn.disabled = state;

		continueButton.hidden = state;
		newGameButton.hidden = state;
		playTutBtn.hidden = state;
		optionsBtn.hidden = state;
		quitBtn.hidden = state;
		achievementsBtn.hidden = state;
		leaderBoardBtn.hidden = state;
		twitBtn.hidden = state;
		fbBtn.hidden = state;
		helpBtn.hidden = state;
		// Unlike the check in CreateMainMenuUI, this one does not consult the save's validity or
		// clear data.
		if(Profile.Turns == 0 || Tutorial.state != Tutorial.State.NONE) {
			continueButton.hidden = true;
		}
		if(!Master.LEADERBOARD_ENABLED) {
			achievementsBtn.hidden = true;
			leaderBoardBtn.hidden = true;
		}
		quitBtn.hidden = true;
	}
}
