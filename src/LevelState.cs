/*
 * Builds the overworld level in Init and holds the map and UI state the rest of the partial
 * LevelState class shares, much of it static so it outlives a single Init call. Init resets
 * per-session flags, sets audio levels by tutorial state, builds the base UI and the 35 by 35 tile
 * grid, then branches. A new game, detected when neither saved cities nor saved tiles exist,
 * generates land, explores around a start tile, founds the first city and seeds the map. Otherwise
 * tiles, cities, ruins, nests, enemy cities and enemy armies are parsed from delimited profile
 * strings. Both paths then apply materials, load attacks, check for defeat and finish tutorial and
 * resource setup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class LevelState : GameState
{
    /// <summary>
    /// Init assigns the prefab asset returned by Resources.Load here without instantiating it.
    /// </summary>
    private static GameObject explorePreviewIcon;
    public static Tile selectedTile;
    private Vector3 unitStartPos;
    private static int exploreTileCount = 0;
    /// <summary>
    /// Starts as INITIAL, and Init switches it to EXPLORE before calling CreateBaseUI.
    /// </summary>
    private static LevelState.ActionBtnMode actionBtnMode = ActionBtnMode.INITIAL;
    public static bool windowVisible = false;
    public static bool focusWindowVisible = false;
    /// <summary>
    /// Indexed as [x, y]. Init replaces it with a fresh 35 by 35 array each time and then lets
    /// Scene.CreateGrid fill it, so tiles from an earlier session are not reused.
    /// </summary>
    public static Tile[,] mapTiles = new Tile[35, 35];
    public static int longhouseCount = 0;
    public static int desolationPercentage = 0;
    /// <summary>
    /// World positions are derived as grid coordinate * 100 * pixelRatio. For example, coordinate
    /// (4, 7) with a ratio of 1 gives (400, 700). Init recomputes it from the camera after the tile
    /// selector has already been scaled and after SetCameraOnStart has received the previous value.
    /// </summary>
    public static float pixelRatio = 1f;
    private static List<ColorFader> explorePreviewColorFaders = new List<ColorFader>();
    private int materialIncome = 0;
    private int cityThatNeedsAnUpgrade;
    private List<City> playerCities = new List<City>();
    private List<City> enemyCities = new List<City>();
    private List<MonsterNest> monsterNests = new List<MonsterNest>();
    private List<Ruin> ruins = new List<Ruin>();
    public bool troopsWindowEnabled = true;
    public bool deckWindowEnabled = true;
    public bool nextWeekEnabled = true;
    public bool launchAttackEnabled = true;
    public bool exploreEnabled = true;
    public bool viewCityEnabled = true;
    private int confirmationType;//cancel upgrade, abandon city, abandon setlers, upgadeexploration
    private int cloudDirectionMultiplier = 1;
    private float unitOffsetX;
    private float unitOffsetY;
    private float timeFlipIndicator = 0f;
    private float cameraMoveTimer = 0f;
    private bool cameraDisabled = false;
    private bool dayLightCycleEnabled = false;
    private float spawnCounter = 1f;
    private bool cyclingDaylight = false;
    private bool initialized = false;
    private bool endTurnBehaviourBusy = false;
    /// <summary>
    /// Init passes this to CreateCityInstantly right after ShowFirstCityCreationWindow, so the
    /// first city gets whatever value it holds at that moment, string.Empty unless something has
    /// set it.
    /// </summary>
    private string newCityName = string.Empty;
    private bool troopsWindowOpen = false;
    private bool deckWindowOpen = false;
    private bool unitPurchaseWindowOpen = false;
    private UISprite bgPanelLeft;
    private UISprite bgPanelRight;
    private UISprite popupPanel;
    private UISprite windowBG;
    private UISprite upgradeIcon1;
    private UISprite upgradeIcon2;
    private UISprite upgradeIcon3;
    private UISprite costLabel1;
    private UISprite costLabel2;
    private UISprite costLabel3;
    private UISprite costLabel4;
    private UISprite foodIcon;
    private UISprite attackTurnsIcon;
    private UISprite materialIcon;
    private UISprite materialIcon2;
    private UISprite materialIcon3;
    private UISprite gemIcon;
    private UISprite foodIcon2;
    private UISprite terrainGlass;
    private UISprite nameBanner;
    private UISprite actionIconMaterial;
    private UISprite actionIconMaterialTown;
    private UISprite actionIconGem;
    private UISprite actionIconMaterial2;
    private UISprite actionIconSettler;
    private UISprite cityBuildingUpgradeIcon1;
    private UISprite cityBuildingUpgradeIcon2;
    private UISprite cityBuildingUpgradeIcon3;
    private UISprite attackDiagramW;
    private UISprite attackDiagramA;
    private UISprite attackDiagramC;
    private UISprite noneBtnIcon;
    private UISprite noneBtnIcon2;
    private UISprite vicPointsIcon1;
    private UISprite upgradeCostPanel1;
    private UISprite upgradeCostPanel2;
    private UISprite gemMaterialIcon1;
    private UITextInstance turnsLabel2;
    private UITextInstance turnsLabel3;
    private UITextInstance desolationLabel;
    private UITextInstance foodLabel;
    private UITextInstance materialLabel;
    private UITextInstance gemLabel;
    private UITextInstance victoryPointsLabel;
    private UITextInstance settlersLabel;
    private UITextInstance armySizeLabel;
    private UITextInstance focusedTileFoodLabel;
    private UITextInstance focusedTileMaterialLabel;
    private UITextInstance pseudoVictoryLabel;
    private UITextInstance costLabelText1a;
    private UITextInstance costLabelText1b;
    private UITextInstance costLabelText2a;
    private UITextInstance costLabelText2b;
    private UITextInstance costLabelText3a;
    private UITextInstance costLabelText4;
    private UITextInstance costLabelText3b; 
    private UITextInstance deckSizeLabel;
    private UITextInstance windowHeader;
    private UITextInstance windowHeaderBattle;
    private UITextInstance foodLbl;
    private UITextInstance foodLbl1;
    private UITextInstance foodLbl3;
    private UITextInstance upgradesLbl1;
    private UITextInstance upgradesLblNr1;
    private UITextInstance upgradesLblNr2;
    private UITextInstance upgradesLblNr3;
    private UITextInstance confLabel;
    private UITextInstance cityNameLbl;
    private UITextInstance smallHeader;
    private UITextInstance buttonLabel1;
    private UITextInstance buttonLabel2;
    private UITextInstance buttonLabel3;
    private UITextInstance buttonDescription1;
    private UITextInstance buttonDescription2;
    private UITextInstance buttonDescription3;
    private UITextInstance costLabelText1;
    private UITextInstance costLabelText2;
    private UITextInstance costLabelText3;
    private UITextInstance cardType1Lbl;
    private UITextInstance cardType2Lbl;
    private UITextInstance cardType3Lbl;
    private UITextInstance cardType4Lbl;
    private UITextInstance cardType5Lbl;
    private UITextInstance upgradeGemCostLbl1;
    private UITextInstance upgradeGemCostLbl2;
    private static MonsterNestBar monsterNestBar;
    private UIButton upgrade1Btn;
    private UIButton upgrade2Btn;
    private UIButton unit1Btn;
    private UIButton unit2Btn;
    private UIButton unit3Btn;
    private UIButton upgradeCityBtn;
    private UIButton exploreUpgradeBtn;
    private UIButton upgradeSetlersBtn;
    private UIButton closeBtn;
    private UIButton abandonBtn;
    private UIButton confBtnOk;
    private UIButton confBtnCancel;
    private UIButton troopsBtn;
    private UIButton mainMenuBtn;
    private UIButton actionBtnL;
    private UIButton actionBtnR;
    private UIButton actionBtnR2;
    private UIButton deckBtn;
    private UIButton chooseNoneBtn;
    private UIButton purchaseUnits;
    private UIButton resumeBtn;
    private UIButton returnToMenuBtn;
    private UIButton optionsBtn;
    private UIButton helpBtn;
    private UIButton toBattleBtn;
    private UIButton emperorIconBtn;
    private TouchScreenKeyboard keyboard;
    private OptionsPanel optionPanel;
    private HelpPanel helpPanel;
    /// <summary>
    /// Fixed at three slots.
    /// </summary>
    private CityBar[] cityBars = new CityBar[3];
    private List<UIButton> troopBtns = new List<UIButton>();
    private List<UISprite[]> hitPointSprites = new List<UISprite[]>();
    private List<int> unitsForDisposal = new List<int>();
    private City firstCity = null;
    private static bool goingToBattle = false;
    private bool goingToMainMenu = false;
    /// <summary>
    /// These not-yet-visible counters are all set back to zero at the start of every Init.
    /// </summary>
    private int materialsNotYetVisible = 0;
    private int gemsNotYetVisible = 0;
    private int settlersNotYetVisible = 0;
    private int trashesNotYetVisible = 0;
    private int victoryPointsNotYetVisible = 0;
    private int cardsNotYetVisible = 0;
    private Vector3 materialIconPosition;
    private Vector3 gemIconPosition;
    private Vector3 settlersIconPosition;
    private Vector3 victoryIconPosition;
    private List<LevelState.GatheredResourceQueueElement> gatheredResourceQueue = new List<LevelState.GatheredResourceQueueElement>();
    private List<LevelState.GatheredCardFadeQueueElement> gatheredCardFadeQueue = new List<LevelState.GatheredCardFadeQueueElement>();
    private List<GatheredResource> gatheredResources = new List<GatheredResource>();
    private bool specialMonsterNestDestroyCaseInProgress = false;
    private Vector3 cameraStartPosition = Vector3.zero;
    private Vector3 cameraTargetPosition = Vector3.zero;
    private Vector3 oldCameraTargetPosition;
    /// <summary>
    /// On load, this ends up holding the coordinates of the last city parsed. Ruins only claim it
    /// while it is still Vector3.zero. Init never resets it.
    /// </summary>
    private Vector3 oldGridLocation;
    /// <summary>
    /// Set only on the load path, to the world position of the tile matching the saved camera
    /// position.
    /// </summary>
    private Vector3 cameraTargetPositionBeforeEndTurn;
    /// <summary>
    /// Static, so the selector object is created once and kept across Init calls.
    /// </summary>
    private static GameObject tileSelector;
    private static GameObject towerBorders;
    private int turnTutorialStep5Ended = 0;

    /// <summary>
    /// True once the profile's victory points reach the current emperor's target. For example, 120
    /// points against a target of 120 returns true, and 119 returns false.
    /// </summary>
    private bool CanLevelUp
    {
        get
        {
            return Profile.victoryPoints >= EmperorManager.Instance().current.GetTargetScore(); 
        }
    }

    /// <summary>
    /// Keeps the Master reference because Init starts its coroutines through it.
    /// </summary>
    public LevelState(Master master)
        : base()
    {
        this.master = master;
    }

    /// <summary>
    /// Order matters here. Flags are reset and Scene.Reset runs before the grid is rebuilt. The
    /// grid must exist before either the generation or the load branch indexes mapTiles, and
    /// materials, attacks and map edges are only handled after every tile has its final type.
    /// </summary>
    public override void Init()
    {
        Camera.main.backgroundColor = new Color(0.6313726f, 0.6313726f, 0.6313726f, 1f);
        // Unity's bool conversion is false for a destroyed GameObject as well as null, so the
        // selector is recreated if it has been destroyed.
        if (!tileSelector)
        {
            tileSelector = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/UI/TileSelector"), Vector3.zero, Quaternion.Euler(270f, 0f, 0f));
            // Scaled to 1.3 tiles. With a pixelRatio of 1, X and Z become 130.
            tileSelector.transform.localScale = new Vector3(LevelState.pixelRatio * 100f * 1.3f, 1f, LevelState.pixelRatio * 100f * 1.3f);
        }
        tileSelector.SetActive(false);
        endTurnBehaviourBusy = false;
        troopsWindowEnabled = true;
        deckWindowEnabled = true;
        nextWeekEnabled = true;
        launchAttackEnabled = true;
        exploreEnabled = true;
        viewCityEnabled = true;
        goingToBattle = false;
        cameraStartPosition = Vector3.zero;
        cameraTargetPosition = Vector3.zero;
        materialsNotYetVisible = 0;
        gemsNotYetVisible = 0;
        settlersNotYetVisible = 0;
        trashesNotYetVisible = 0;
        victoryPointsNotYetVisible = 0;
        cardsNotYetVisible = 0;
        Scene.cameraCanMove = true;
        specialMonsterNestDestroyCaseInProgress = false;
        goingToMainMenu = false;

        Scene.Reset();

        // Only when both saves are absent is a new world generated. If either one exists, the load
        // branch runs.
        bool newGame = (!Profile.SavedCitiesExist()
                     && !Profile.SavedTilesExist());

        mapTiles = new Tile[35, 35];


        if (Tutorial.state != Tutorial.State.NONE)
        {
            // Adds 65 material each time Init runs while a tutorial is active, and also lowers the
            // music and effect volumes.
            Profile.material += 65;
            SoundManager.MAX_MUSIC_VOLUME = 0.1f;
            SoundManager.SFX_VOLUME = 0.4f;
        }
        else
        {
            SoundManager.MAX_MUSIC_VOLUME = 0.5f;
            SoundManager.SFX_VOLUME = 0.6f;
        }

        string ambientKey = "Ambient1";
        // The integer Random.Range excludes its upper bound, so it returns 0 or 1 and each ambient
        // track is chosen half the time.
        if (UnityEngine.Random.Range(0, 2) == 0)
            ambientKey = "Ambient2";
        SoundManager.Instance().FadeInBackgroundMusic(ambientKey, 1f);

        actionBtnMode = ActionBtnMode.EXPLORE;
        CreateBaseUI();
        explorePreviewIcon = (GameObject)Resources.Load("prefabs/UI/explorePreviewPlane");
        // The camera is placed using the old pixelRatio, and the new ratio is then computed from
        // the camera. CreateGrid's returned array replaces mapTiles.
        Scene.SetCameraOnStart(Camera.main, mapTiles, TuningParameters.TileUsage.Overworld, pixelRatio);
        pixelRatio = Scene.SetCameraPixelRatio(Camera.main);
        mapTiles = Scene.CreateGrid(mapTiles, pixelRatio, TuningParameters.TileUsage.Overworld);
        if (newGame)
        {
            //generate world
            Scene.GenerateLandMass(mapTiles, false);
            Vector3 scravlingPos = Scene.GetStartingPosition();
            // Start coordinates are truncated to integers so they can index the grid.
            int x = (int)scravlingPos.x;
            int y = (int)scravlingPos.y;
            Tile scravlingStartTile = mapTiles[x, y];

            DiscoverTerrain(scravlingStartTile, 2, true, false);

            // StartCoroutine runs ExploreOutwards up to its first yield before returning, so the
            // explored flags checked just below depend on how far it has run by then.
            master.StartCoroutine(ExploreOutwards(scravlingStartTile.tileArrayCoordinates, 20));

            foreach (Tile tile in mapTiles)
            {
                // Tiles already explored at this point lose their desolation.
                if (tile.explored)
                    tile.desolate = false;
            }

            // The start tile is given 30 remaining turns and turned into Plains before the first
            // city is placed on it.
            scravlingStartTile.remainingTurns = 30;
            scravlingStartTile.ChangeToType(TuningParameters.Type.Plains, mapTiles);

            // The twelve offsets are every tile at Manhattan distance 1 or 2 from the start,
            // excluding the start itself. A start at (10, 12) yields (9, 13), (10, 13), (10, 14),
            // (11, 13), (11, 12), (12, 12), (11, 11), (10, 11), (10, 10), (9, 11), (9, 12) and (8,
            // 12).
            List<Vector3> palaceHiddenFineExploreInMainExploreList = new List<Vector3>();
            palaceHiddenFineExploreInMainExploreList.Add(new Vector3(x - 1, y + 1));//1
            palaceHiddenFineExploreInMainExploreList.Add(new Vector3(x + 0, y + 1));//2
            palaceHiddenFineExploreInMainExploreList.Add(new Vector3(x + 0, y + 2));//3
            palaceHiddenFineExploreInMainExploreList.Add(new Vector3(x + 1, y + 1));//4
            palaceHiddenFineExploreInMainExploreList.Add(new Vector3(x + 1, y + 0));//5
            palaceHiddenFineExploreInMainExploreList.Add(new Vector3(x + 2, y + 0));//6
            palaceHiddenFineExploreInMainExploreList.Add(new Vector3(x + 1, y - 1));//7
            palaceHiddenFineExploreInMainExploreList.Add(new Vector3(x + 0, y - 1));//8
            palaceHiddenFineExploreInMainExploreList.Add(new Vector3(x + 0, y - 2));//9
            palaceHiddenFineExploreInMainExploreList.Add(new Vector3(x - 1, y - 1));//10
            palaceHiddenFineExploreInMainExploreList.Add(new Vector3(x - 1, y + 0));//11
            palaceHiddenFineExploreInMainExploreList.Add(new Vector3(x - 2, y + 0));//12

            AssignStartResources(palaceHiddenFineExploreInMainExploreList);

            ShowFirstCityCreationWindow();
            Camera.main.transform.position = new Vector3(scravlingStartTile.transform.position.x, scravlingStartTile.transform.position.y, -500);

            firstCity = CreateCityInstantly(mapTiles[x, y], newCityName, false, string.Empty);
            Profile.material = Profile.material;
            // Selects the tile three rows below the first city. A city at (17, 17) selects (17,
            // 14).
            SetSelectedTile((Vector2)firstCity.cityArrayCoordinates + new Vector2(0, -3f));

            if (Tutorial.state == Tutorial.State.NONE)
            {
                GenerateStartDesolation();
                GenerateGemMountains();

                // Six nests are propagated, and only the first call passes true as its second
                // argument.
                for (int i = 0; i < 6; ++i)
                {
                    PropagateMonsterNest(true, i == 0);
                }
            }
            else
            {
                GenerateGemMountains();
                // Reads x-5 through x+5 and y-5 through y+5 directly, so the start must lie at
                // least five tiles from every grid edge or the array access throws. Unexplored gem
                // tiles in this 11 by 11 square become Mountains with 22 remaining turns.
                for (int i = -5; i <= 5; ++i)
                {
                    for (int k = -5; k <= 5; ++k)
                    {
                        Tile tileAt = mapTiles[x + i, y + k];
                        if (!tileAt.explored && tileAt.currentType == TuningParameters.Type.Gems)
                        {
                            tileAt.remainingTurns = 22;
                            tileAt.ChangeToType(TuningParameters.Type.Mountains, mapTiles);
                        }
                    }
                }

                // The tile two columns left and three rows up from the start is forced to Plains
                // unless it is already Plains or Forest.
                Tile forbidden = mapTiles[x - 2, y + 3];
                if (forbidden.currentType != TuningParameters.Type.Plains &&
                    forbidden.currentType != TuningParameters.Type.Forest)
                {
                    forbidden.ChangeToType(TuningParameters.Type.Plains, mapTiles);
                }

            }
        }
        else
        {
            string terrainSave = Profile.LoadTiles();
            string[] terrainParameters = terrainSave.Split('|');

            // A save without '+' holds one entry per tile in row-major order, at index i * 35 + j.
            // For example, tile (2, 5) reads entry 75. Entries past the end of a short save are
            // skipped, leaving those tiles as the grid created them. A save with '+' prefixes each
            // entry with its coordinate before the first '+'.
            if (!terrainSave.Contains('+'))
            {
                for (int i = 0; i < 35; i++)
                {
                    for (int j = 0; j < 35; j++)
                    {
                        int index = i * 35 + j;
                        if (terrainParameters.Length > index)
                        {
                            mapTiles[i, j].SetVariablesFromString(terrainParameters[index], i, j);
                        }
                    }
                }
            }
            else
            {
                foreach (string param in terrainParameters)
                {
                    Vector3 coord = SaveAndLoad.ConvertStringToVector3(param.Substring(0, param.IndexOf('+')));
                    Tile tile = mapTiles[(int)coord.x, (int)coord.y];
                    tile.SetVariablesFromStringOld(param);
                }
            }
            // Every tile recomputes its selectable flag and reapplies its own type, so its visuals
            // match the data just loaded.
            foreach (Tile tile in mapTiles)
            {
                tile.selectable = IsTileSelectable(tile);
                tile.ChangeToType(tile.currentType, mapTiles);
            }

            //load cities
            string[] cityParameters = Profile.LoadCitiesAndStartingPositions().Split(new char[] { '|' });
            playerCities.Clear();
            for (int i = 0; i < cityParameters.Length; i++)
            {
                // Entries of three characters or fewer, such as the empty piece after a trailing
                // '|', are skipped.
                if (cityParameters[i].Length > 3)
                {
                    // The city is built at tile (0, 0) from its save string and then moved to its
                    // own coordinates at depth -20. For example, coordinates (4, 7) with a ratio
                    // of 1 give (400, 700, -20). After that it is linked to the tile it sits on.
                    City newCity = CreateCityInstantly(mapTiles[0, 0], string.Empty, false, cityParameters[i]);
                    newCity.transform.position = new Vector3(newCity.cityArrayCoordinates.x * 100 * LevelState.pixelRatio, newCity.cityArrayCoordinates.y * 100 * LevelState.pixelRatio, -20);
                    newCity.pixelRatio = LevelState.pixelRatio;
                    newCity.SetUpgrade(true);
                    newCity.UpdateTowersAround();
                    mapTiles[(int)newCity.cityArrayCoordinates.x, (int)newCity.cityArrayCoordinates.y].cityOnThisTile = newCity;
                    oldGridLocation = newCity.cityArrayCoordinates;
                }
            }

            string ruinParameters = Profile.LoadRuins();
            if (ruinParameters.Length > 3)
            {//last ruin is "X|" thus length 2
                // Trimming and RemoveEmptyEntries drop blank pieces, so only real ruin entries are
                // parsed.
                string[] ruinData = ruinParameters.Trim().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < ruinData.Length; i++)
                {
                    Vector3 arrayCoords;
                    bool treasureCollected;
                    Ruin.GetParametersFromString(ruinData[i], out arrayCoords, out treasureCollected);
                    Ruin ruinFromProfile = CreateRuin(arrayCoords, treasureCollected);
                    ruinFromProfile.transform.position = new Vector3(ruinFromProfile.ruinArrayCoordinates.x * 100 * LevelState.pixelRatio, ruinFromProfile.ruinArrayCoordinates.y * 100 * LevelState.pixelRatio, -20);

                    // A ruin position is used for the camera only if no city has set
                    // oldGridLocation.
                    if (oldGridLocation == Vector3.zero)
                    {
                        oldGridLocation = ruinFromProfile.ruinArrayCoordinates;
                    }
                }
            }

            //load nests
            string[] nestSave = Profile.LoadMonsterNest().Split(new char[] { '|' });
            for (int i = 0; i < nestSave.Length; i++)
            {
                if (nestSave[i].Length > 0)
                {
                    // Each non-empty nest entry is created at tile (0, 0) from its string and then
                    // moved to its own coordinates.
                    MonsterNest newNest = CreateMonsterNest(mapTiles[0, 0], nestSave[i]);
                    newNest.transform.position = new Vector3(newNest.nestArrayCoordinates.x * 100 * LevelState.pixelRatio, newNest.nestArrayCoordinates.y * 100 * LevelState.pixelRatio, -20);
                }
            }

            LoadAndCreateEnemyCities();

            //load enemy armies
            string enemyArmySave = Profile.LoadArmies();
            // Armies are separated by '+' and their fields by '|'. The fields are, in order, an
            // integer (left at -1 if it fails to parse), the start tile, the destination tile, the
            // tile whose nest sent the army, and a unit string. Fields that are absent stay
            // Vector3.zero and so index tile (0, 0).
            string[] enemyArmies = enemyArmySave.Split(new char[] { '+' });
            if (enemyArmies != null && enemyArmies.Length > 0)
            {
                foreach (string s in enemyArmies)
                {
                    if (s.Length > 1)
                    {
                        string[] enemyArmyParameters = s.Split(new char[] { '|' });
                        if (enemyArmyParameters.Length >= 3)
                        {
                            int index = 0;
                            int parsed = -1;
                            Vector3 coord1 = Vector3.zero;
                            Vector3 coord2 = Vector3.zero;
                            Vector3 coord3 = Vector3.zero;
                            List<UnitOutOfCombat> newArmy = new List<UnitOutOfCombat>();
                            if (enemyArmyParameters.Length > index)
                            {
                                int.TryParse(enemyArmyParameters[index++], out parsed);
                            }
                            if (enemyArmyParameters.Length > index)
                            {
                                coord1 = SaveAndLoad.ConvertStringToVector3(enemyArmyParameters[index++]);
                            }
                            if (enemyArmyParameters.Length > index)
                            {
                                coord2 = SaveAndLoad.ConvertStringToVector3(enemyArmyParameters[index++]);
                            }
                            if (enemyArmyParameters.Length > index)
                            {
                                coord3 = SaveAndLoad.ConvertStringToVector3(enemyArmyParameters[index++]);
                            }
                            if (enemyArmyParameters.Length > index)
                            {
                                // Units are two-character chunks made of a type digit and a level
                                // digit. For example, "31" becomes type 3 at level 1. Chunks whose
                                // type is outside 0 to 6, or whose characters are not digits, are
                                // dropped.
                                string[] unitSaveString = SaveAndLoad.SplitInFixedLengths(enemyArmyParameters[index], 2);
                                index++;
                                foreach (string u in unitSaveString)
                                {
                                    if (u.Length >= 2)
                                    {
                                        string type = u.Substring(0, 1);
                                        string level = u.Substring(1, 1);
                                        int typeInt;
                                        int levelInt;
                                        if (int.TryParse(type, out typeInt) && typeInt >= 0 && typeInt < 7 &&
                                            int.TryParse(level, out levelInt))
                                        {
                                            Unit.Type unitType = (Unit.Type)typeInt;
                                            newArmy.Add(new UnitOutOfCombat(unitType, levelInt));
                                        }
                                    }
                                }
                            }
                            Tile startTile = mapTiles[(int)coord1.x, (int)coord1.y];
                            Tile destinationTile = mapTiles[(int)coord2.x, (int)coord2.y];
                            MonsterNest srcNest = mapTiles[(int)coord3.x, (int)coord3.y].monsterNest;
                            AttackManager.Instance().AddArmy(srcNest, newArmy, startTile, destinationTile, parsed);
                        }
                    }
                }
            }

            // The camera first centres on oldGridLocation, and the tile two rows below it is
            // selected.
            Tile desiredPosition = mapTiles[(int)oldGridLocation.x, (int)oldGridLocation.y];
            Camera.main.transform.position = new Vector3(desiredPosition.transform.position.x, desiredPosition.transform.position.y, -500);
            SetSelectedTile((Vector2)desiredPosition.tileArrayCoordinates + new Vector2(0, -2f));

            // The saved camera position is compared for exact equality with each tile's array
            // coordinates. The first match moves the camera instantly and records the pre-end-turn
            // target. If nothing matches, the view stays on oldGridLocation.
            Vector3 m_Scroll = Profile.LoadCameraPosition();
            foreach (Tile tile in mapTiles)
            {
                if (tile.tileArrayCoordinates == m_Scroll)
                {
                    SetSelectedTile(tile.tileArrayCoordinates);

                    MoveCameraInstantly(tile.transform.position);
                    cameraTargetPositionBeforeEndTurn = tile.transform.position;
                    SetSelectedTile(tile.tileArrayCoordinates);
                    break;
                }
            }

            // The stored combat result is restored last on the load path, after all map objects
            // exist.
            CombatState.LoadCombatResultFromString(Profile.LoadCombatResult());
        }

        //load attacks

        Scene.ApplyMaterials(mapTiles);
        GameObject.Find("Color Light").light.range = 1000;
        // Attacks are loaded on both paths, after materials have been applied to the finished map.
        LoadAttacksFromProfile();


        // On defeat, the defeat window is shown and the game-over track replaces the ambient music
        // chosen earlier.
        if (CheckGameOver())
        {
            ShowDefeatedWindow();
            SoundManager.Instance().FadeInBackgroundMusic("GameOver", 1f);
        }

        adjustLightColor();
        // From here on the level counts as initialized. The camera is then clamped to the map
        // bounds.
        initialized = true;
        Scene.ClampCamera();

        // Only a loaded game runs the continuation coroutine, because a fresh world has no earlier
        // turn to finish.
        if (!newGame)
        {
            master.StartCoroutine(ContinueEndLogic());//for updating map after battle and stuff
        }



        // Edges are drawn only around tiles that are selectable but still unexplored, once every
        // tile's state is final.
        foreach (Tile tile in mapTiles)
        {
            if (tile.selectable && !tile.explored)
                tile.CreateMapEdges(mapTiles);
        }

        // Passing false here, as opposed to true, is the only difference from other calls that can
        // be seen in this code.
        GatherResourcesFromWorkedTiles(false);

        // The tutorial is initialized at most once, and only when a tutorial state is active.
        if (!Tutorial.initialized && Tutorial.state != Tutorial.State.NONE)
        {
            Tutorial.Initialize();
        }
        // Update runs once immediately, so the UI and map reflect the new state before the first
        // frame.
        Update();

        // Reaching the end of Init while in STEP_20c advances the tutorial to STEP_21.
        if (Tutorial.state == Tutorial.State.STEP_20c)
        {
            ChangeTutorialState(Tutorial.State.STEP_21);
        }
    }
}
