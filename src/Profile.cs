/*
 * Keeps the player's profile and game progress in static fields, and moves them to and from
 * AdvancedPlayerPrefs as string and number keys, along with map, city, army, attack, card, combat
 * and achievement data. The static constructor runs once, on first use. If a timestamp key is
 * stored, it loads the profile; if not, it resets to a starting state and writes it out, so later
 * starts take the load path. Collections are flattened into delimited strings, and several Load
 * methods only return the raw string, leaving parsing to their callers. The Save methods write
 * without flushing; only the constructor, ClearSaveData and Flush call AdvancedPlayerPrefs.Flush.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using PreviewLabs;

public static class Profile {
  /// <summary>
  /// SaveSettings writes this as saveVersion, and HasValidSaveGame rejects any stored save whose
  /// version string differs.
  /// </summary>
  public const string SAVE_VERSION = "4";

  /// <summary>
  /// Defaults to the current time; the constructor replaces it with the stored stamp only when that
  /// stamp parses.
  /// </summary>
  public static DateTime LastDateTime = DateTime.Now;

  public static bool MusicOn = true;
  public static bool SoundOn = true;
  public static float timeElapsed;
  public static bool tutorialPlayed = false;
  
  public static int settlers = 0;
  public static int trashes = 0;
  public static int Turns;
  public static bool battleCameraZoomIn = true;
  /// <summary>
  /// Backing field for victoryPoints; assign through the property so the achievement thresholds are
  /// checked.
  /// </summary>
  private static int victoryPointsValue = 0;
  public static int armySpawnCounter = 0;
  public static int monsterDensDestroyed;
  private static int cardsTrashedValue = 0;
  public static int townsCreated;
  public static int townsLost;
  public static bool exploredArea;
  public static bool playerAttackedMonster;

  /// <summary>
  /// Raw, unclamped material; the material getter clamps it on every read, and this starting value
  /// matches the 110 that Reset assigns.
  /// </summary>
  private static int _material = 110;
  public static int gems = 0;
  
  /// <summary>
  /// The player's army between battles; Reset rebuilds it from the emperor's starting army, and
  /// LoadPlayerUnits appends to it.
  /// </summary>
  public static List<UnitOutOfCombat> playerUnits = new List<UnitOutOfCombat>();
  public static List<UnitOutOfCombat> enemyMonsters = new List<UnitOutOfCombat>();

  public static City.PlayerType ActiveEnemyType = City.PlayerType.Initial;
  public static bool[] empireIsAtacking = new bool[4];
  public static bool selectingRequiresConfirmation = false;
  /// <summary>
  /// Counts launches: the load path reads the stored count and adds one, while a fresh profile
  /// keeps 1; SaveBasics writes it back.
  /// </summary>
  public static int timesAppStarted = 1;

  static Profile() {
    // Every SaveSettings call writes the timestamp key, so its presence marks an existing profile.
    if(AdvancedPlayerPrefs.HasKey("LastDateTime")) {
      var timeStampParsed = DateTime.Now;
      if(DateTime.TryParse(AdvancedPlayerPrefs.GetString("LastDateTime"), out timeStampParsed)) {
        LastDateTime = timeStampParsed;
      }
      if(AdvancedPlayerPrefs.HasKey("timesAppStarted")) {
        timesAppStarted = AdvancedPlayerPrefs.GetInt("timesAppStarted");
      }
      // The incremented count stays in memory only until the next SaveBasics.
      timesAppStarted++;
      Load();
    } else {
      // Fresh profile: build the starting state and persist it at once, including the LastDateTime
      // key, so the next launch takes the load branch.
      Reset();
      SavePlayerUnits();
      SaveBasics();
      AdvancedPlayerPrefs.Flush();
    }
  }

  /// <summary>
  /// One assignment unlocks only the highest tier the new value reaches: setting 160 unlocks the
  /// 150 achievement, not the 75 or 25 ones, and values below 25 unlock nothing.
  /// </summary>
  public static int victoryPoints {
    get { return victoryPointsValue; }
    set {
      victoryPointsValue = value;
      if (value >= 300) {
        AchievementManager.Instance().UnlockAchievement(AchievementManager.AchievementType.achievement_300_victory_points);
      } else if (value >= 150) {
        AchievementManager.Instance().UnlockAchievement(AchievementManager.AchievementType.achievement_150_victory_points);
      } else if (value >= 75) {
        AchievementManager.Instance().UnlockAchievement(AchievementManager.AchievementType.achievement_75_victory_points);
      } else if (value >= 25) {
        AchievementManager.Instance().UnlockAchievement(AchievementManager.AchievementType.achievement_25_victory_points);
      }
    }
  }

  /// <summary>
  /// Same tier rule as victoryPoints: setting 25 unlocks only the 20-card achievement, and values
  /// under 10 unlock nothing.
  /// </summary>
  public static int cardsTrashed {
    get { return cardsTrashedValue; }
    set {
      cardsTrashedValue = value;
      if (value >= 20) {
        AchievementManager.Instance().UnlockAchievement(AchievementManager.AchievementType.achievement_purge_more_than_20_cards);
      } else if (value >= 10) {
        AchievementManager.Instance().UnlockAchievement(AchievementManager.AchievementType.achievement_purge_more_than_10_cards);
      }
    }
  }

  /// <summary>
  /// Reads clamp to 0..MaxMaterials() of the current emperor, but writes store any value. With 500
  /// stored and a cap of 300 the getter returns 300, and SaveBasics saves 300 because it reads
  /// through the getter.
  /// </summary>
  public static int material {
    get {
      return Mathf.Clamp(_material, 0, EmperorManager.Instance().MaxMaterials());
    }
    set {
      _material = value;
    }
  }

  /// <summary>
  /// A save counts as resumable only if its version matches and at least one turn has passed (Reset
  /// sets Turns to 0). A stored combat, if present, must also be matched by cards for its spoils.
  /// </summary>
  public static bool HasValidSaveGame() {
    if(!AdvancedPlayerPrefs.HasKey("saveVersion") || AdvancedPlayerPrefs.GetString("saveVersion") != Profile.SAVE_VERSION) {
      return false;
    }

    if (Turns <= 0) {
      return false;
    }

    if (SavedCombatExists() && !CardManager.Instance().HasCardsForSpoils()) {
      return false;
    }


    return true;
  }

  /// <summary>
  /// Each key is applied only when present, so a missing key keeps the field's current value.
  /// victoryPoints and cardsTrashed go through their setters and can unlock achievements while
  /// loading, and units are appended last.
  /// </summary>
  public static void Load() {
    if (AdvancedPlayerPrefs.HasKey("MusicOn")) {
      MusicOn = AdvancedPlayerPrefs.GetBool("MusicOn");
    }

    if (AdvancedPlayerPrefs.HasKey("SoundOn")) {
      SoundOn = AdvancedPlayerPrefs.GetBool("SoundOn");
      
      // Only the off case calls the sound manager; a stored true leaves it as it is.
      if(!SoundOn) {
        SoundManager.Instance().MuteEffectSounds();
      }
    }

    if(AdvancedPlayerPrefs.HasKey("battleZoom")) {
      battleCameraZoomIn = AdvancedPlayerPrefs.GetBool("battleZoom");
    }

    if(AdvancedPlayerPrefs.HasKey("tutorialPlayed")) {
      Profile.tutorialPlayed = AdvancedPlayerPrefs.GetBool("tutorialPlayed");
    }

    if(AdvancedPlayerPrefs.HasKey("settlers")) {
      settlers = AdvancedPlayerPrefs.GetInt("settlers");
    }

    if(AdvancedPlayerPrefs.HasKey("trashes")) {
      trashes = AdvancedPlayerPrefs.GetInt("trashes");
    }

    if(AdvancedPlayerPrefs.HasKey("Turns")) {
      Turns = AdvancedPlayerPrefs.GetInt("Turns");
    }

    if(AdvancedPlayerPrefs.HasKey("monsterDensDestroyed")) {
      monsterDensDestroyed = AdvancedPlayerPrefs.GetInt("monsterDensDestroyed");
    }

    if(AdvancedPlayerPrefs.HasKey("cardsTrashed")) {
      cardsTrashed = AdvancedPlayerPrefs.GetInt("cardsTrashed");
    }

    if(AdvancedPlayerPrefs.HasKey("townsCreated")) {
      townsCreated = AdvancedPlayerPrefs.GetInt("townsCreated");
    }

    if(AdvancedPlayerPrefs.HasKey("townsLost")) {
      townsLost = AdvancedPlayerPrefs.GetInt("townsLost");
    }

    if(AdvancedPlayerPrefs.HasKey("exploredArea")) {
      exploredArea = AdvancedPlayerPrefs.GetBool("exploredArea");
    }

    if(AdvancedPlayerPrefs.HasKey("playerAttackedMonster")) {
      playerAttackedMonster = AdvancedPlayerPrefs.GetBool("playerAttackedMonster");
    }

    if(AdvancedPlayerPrefs.HasKey("victoryPoints")) {
      victoryPoints = AdvancedPlayerPrefs.GetInt("victoryPoints");
    }

    if(AdvancedPlayerPrefs.HasKey("material")) {
      material = AdvancedPlayerPrefs.GetInt("material");
    }

    if(AdvancedPlayerPrefs.HasKey("gems")) {
      gems = AdvancedPlayerPrefs.GetInt("gems");
    }
    
    if(AdvancedPlayerPrefs.HasKey("Quality")) {
      // Stored as the enum's integer, so reordering QualityType or Tutorial.State would change
      // what old saves load to.
      Quality.LEVEL = (Quality.QualityType) AdvancedPlayerPrefs.GetInt("Quality");
    }

    if(AdvancedPlayerPrefs.HasKey("SelectRequiresConfirmation")) {
      selectingRequiresConfirmation = AdvancedPlayerPrefs.GetBool("SelectRequiresConfirmation");
    }

    if(AdvancedPlayerPrefs.HasKey("emperor")) {
      EmperorManager.Instance().LoadEmperorFromSave(AdvancedPlayerPrefs.GetString("emperor"));
    }
    
    if(AdvancedPlayerPrefs.HasKey("tutorialState")) {
      Tutorial.state = (Tutorial.State)AdvancedPlayerPrefs.GetInt("tutorialState");
    }

    LoadPlayerUnits();
  }

  /// <summary>
  /// Puts progress into a new-game state, leaving audio, quality, tutorial and confirmation
  /// settings and the launch count untouched. playerUnits is cleared before refilling, so the
  /// starting army is not added to leftover units.
  /// </summary>
  private static void Reset() {
    playerUnits.Clear();
    var startingArmy = EmperorManager.Instance().current.StartingArmy();
    foreach (var unitType in startingArmy) {
      playerUnits.Add(new UnitOutOfCombat(unitType));
    }
    
    timeElapsed = 0f;
    trashes = 0;
    // One settler plus the emperor's bonus: with a bonus of 2, a new game starts with 3.
    settlers = 1 + EmperorManager.Instance().StartingSettlers();
    Turns = 0;
    monsterDensDestroyed = 0;
    cardsTrashed = 0;
    townsCreated = 0;
    townsLost = 0;
    exploredArea = false;
    playerAttackedMonster = false;
    victoryPoints = 0;
    material = 110;
    gems = 0;
    armySpawnCounter = 0;

    // The card list is emptied in memory only; stored card keys are not touched here.
    CardManager.Instance().cards.Clear();
  }

  /// <summary>
  /// Writes the settings, the achievements and the levels of all three emperors. The timestamp and
  /// version written here are what the constructor and HasValidSaveGame check.
  /// </summary>
  public static void SaveSettings() {
    AdvancedPlayerPrefs.SetString("saveVersion", Profile.SAVE_VERSION);
    AdvancedPlayerPrefs.SetString("LastDateTime", DateTime.Now.ToString());
    AdvancedPlayerPrefs.SetBool("MusicOn", MusicOn);
    AdvancedPlayerPrefs.SetBool("SoundOn", SoundOn);
    AdvancedPlayerPrefs.SetInt("Quality", (int)Quality.LEVEL);
    AdvancedPlayerPrefs.SetBool("SelectRequiresConfirmation", selectingRequiresConfirmation);
    AdvancedPlayerPrefs.SetBool("tutorialPlayed", Profile.tutorialPlayed);
    SaveBattleSettings();
    SaveAchievements();
    SaveEmperorLevel(EmperorManager.Instance().senator);
    SaveEmperorLevel(EmperorManager.Instance().warchief);
    SaveEmperorLevel(EmperorManager.Instance().wizard);
  }

  public static void SaveBattleSettings() {
    AdvancedPlayerPrefs.SetBool("battleZoom", battleCameraZoomIn);
  }

  /// <summary>
  /// Full progress save: rewrites the settings first, then the counters, the current emperor's name
  /// and the units. Map, cities, armies, attacks, cards and combat have their own Save methods.
  /// </summary>
  public static void SaveBasics() {
    SaveSettings();
    AdvancedPlayerPrefs.SetInt("settlers", settlers);
    AdvancedPlayerPrefs.SetInt("trashes", trashes);
    AdvancedPlayerPrefs.SetInt("Turns", Turns);
    AdvancedPlayerPrefs.SetInt("monsterDensDestroyed", monsterDensDestroyed);
    AdvancedPlayerPrefs.SetInt("cardsTrashed", cardsTrashed);
    AdvancedPlayerPrefs.SetInt("townsCreated", townsCreated);
    AdvancedPlayerPrefs.SetInt("townsLost", townsLost);
    AdvancedPlayerPrefs.SetBool("exploredArea", exploredArea);
    AdvancedPlayerPrefs.SetBool("playerAttackedMonster", playerAttackedMonster);
    AdvancedPlayerPrefs.SetInt("victoryPoints", victoryPoints);
    AdvancedPlayerPrefs.SetInt("material", material);
    AdvancedPlayerPrefs.SetInt("gems", gems);
    AdvancedPlayerPrefs.SetInt("tutorialState", (int)Tutorial.state);
    AdvancedPlayerPrefs.SetInt("timesAppStarted", timesAppStarted);

    AdvancedPlayerPrefs.SetString("emperor", EmperorManager.Instance().current.EmperorName());
    SavePlayerUnits();
  }

  /// <summary>
  /// A null tile writes nothing, so the last stored position stays.
  /// </summary>
  public static void SaveCameraPosition(Tile selected) {
    if(selected != null) {
      AdvancedPlayerPrefs.SetString("Selected_Position", selected.tileArrayCoordinates.ToCompactString());
    }
  }

  /// <summary>
  /// Returns Vector3.zero when no position was ever saved.
  /// </summary>
  public static Vector3 LoadCameraPosition() {
    if(AdvancedPlayerPrefs.HasKey("Selected_Position")) {
      return SaveAndLoad.ConvertStringToVector3(AdvancedPlayerPrefs.GetString("Selected_Position"));
    } else {
      return Vector3.zero;
    }
  }

  /// <summary>
  /// Tiles are visited x-major and joined by '|': a 2 by 2 map is written as
  /// [0,0]|[0,1]|[1,0]|[1,1]. An empty array stores an empty string, and a null cell throws when
  /// its save method is called.
  /// </summary>
  public static void SaveMap(Tile[,] mapTiles) {
    bool first = true;
    StringBuilder mapBuilder = new StringBuilder();
    
    int xLen=mapTiles.GetLength(0);
    int zLen=mapTiles.GetLength(1);
    
    for(int x=0;x<xLen;++x) {
      for(int z=0;z<zLen;++z) {
        Tile tile = mapTiles[x,z];
        if(!first) {
          mapBuilder.Append("|");
        } else {
          first = false;
        }
        tile.SaveVariablesToStringBuilder(mapBuilder);
      }
    }

    AdvancedPlayerPrefs.SetString("Tiles", mapBuilder.ToString());
  }

  public static void SaveRuins(List<Ruin> ruins) {
    // An empty list stores an empty ruins string and returns early.
    if (ruins.Count == 0) {
      AdvancedPlayerPrefs.SetString("Ruins", string.Empty);
      return;
    }

    // Each entry is followed by '|' unless it is the list's last element, so three ruins give
    // A|B|C.
    string savedRuinStrings = string.Empty;
    foreach(var ruin in ruins) {
      savedRuinStrings += ruin.TurnClassToStringOfProperties();
      if(ruin != ruins.Last()) {
        savedRuinStrings += "|";
      } 
    }
    AdvancedPlayerPrefs.SetString("Ruins", savedRuinStrings.Trim());
  }


  /// <summary>
  /// Returns the raw string, empty when nothing was saved; splitting is left to the caller.
  /// </summary>
  public static string LoadRuins() {
    string loadedData = string.Empty;
    if(AdvancedPlayerPrefs.HasKey("Ruins")) {
      loadedData = AdvancedPlayerPrefs.GetString("Ruins");
    }
    return loadedData;
  }

  /// <summary>
  /// Joins nests the same way as SaveRuins; an empty list stores an empty string because the loop
  /// adds nothing.
  /// </summary>
  public static void SaveMonsterNest(List<MonsterNest> nests) {
    if (nests.Count < 0) {
      return;
    }

    string savedNestStrings = string.Empty;
    foreach(var nest in nests) {
      savedNestStrings += nest.TurnClassToStringOfProperties();
      if(nest != nests.Last()) {
        savedNestStrings += "|";
      } 
    }
    AdvancedPlayerPrefs.SetString("Nests", savedNestStrings.Trim());
  }


  public static string LoadMonsterNest() {
    string loadedData = string.Empty;
    if(AdvancedPlayerPrefs.HasKey("Nests")) {
      loadedData = AdvancedPlayerPrefs.GetString("Nests");
    }

    return loadedData;
  }


  public static void SaveEnemyCities(List<City> cities) {
    // As with ruins, an empty list stores an empty "EnemyCities" value.
    if (cities.Count == 0) {
      AdvancedPlayerPrefs.SetString("EnemyCities", string.Empty);
      return;
    }

    string saveCityString = string.Empty;
    foreach(var city in cities) {
      saveCityString += city.TurnClassToStringOfProperties();
      if (city != cities.Last()) {
        saveCityString += "|";
      } 
    }
    AdvancedPlayerPrefs.SetString("EnemyCities", saveCityString.Trim());
  }


  public static string LoadEnemyCities() {
    string loadedData = string.Empty;
    if(AdvancedPlayerPrefs.HasKey("EnemyCities")) {
      loadedData = AdvancedPlayerPrefs.GetString("EnemyCities");
    }
    return loadedData;
  }


  /// <summary>
  /// Same joining as SaveEnemyCities, but under the Cities key, which SavedCitiesExist and
  /// LoadCitiesAndStartingPositions read.
  /// </summary>
  public static void SaveCitiesAndStartingPositions(List<City> cities) {
    if (cities.Count < 0) {
      return;
    }

    string saveCityString = string.Empty;
    foreach(var city in cities) {
      saveCityString += city.TurnClassToStringOfProperties();
      if (city != cities.Last()) {
        saveCityString += "|";
      } 
    }
    AdvancedPlayerPrefs.SetString("Cities", saveCityString.Trim());
  }


  public static string LoadTiles() {
    string loadedData = string.Empty;
    if(AdvancedPlayerPrefs.HasKey("Tiles")) {
      loadedData = AdvancedPlayerPrefs.GetString("Tiles");
    }
    return loadedData;
  }


  public static string LoadCitiesAndStartingPositions() {
    string loadedData = string.Empty;
    if(AdvancedPlayerPrefs.HasKey("Cities")) {
      loadedData = AdvancedPlayerPrefs.GetString("Cities");
    }
    return loadedData;
  }


  /// <summary>
  /// False when the key is missing or holds an empty string, as after an empty city list was saved.
  /// </summary>
  public static bool SavedCitiesExist() {
    bool hasData = false;
    if(AdvancedPlayerPrefs.HasKey("Cities") && AdvancedPlayerPrefs.GetString("Cities") != string.Empty) {
      hasData = true;
    }
    return hasData;
  }


  /// <summary>
  /// False when the key is missing or empty, as after a zero-sized map was saved.
  /// </summary>
  public static bool SavedTilesExist() {
    bool hasData = false;
    if(AdvancedPlayerPrefs.HasKey("Tiles") && AdvancedPlayerPrefs.GetString("Tiles") != string.Empty) {
      hasData = true;
    }
    return hasData;
  }


  /// <summary>
  /// Each unit is written as type followed by hit points; LoadPlayerUnits reads these back as two
  /// single-digit numbers per unit.
  /// </summary>
  public static void SavePlayerUnits() {
    string data = string.Empty;
    foreach (var unit in playerUnits) {
      data += SaveAndLoad.IntToFixedLengthString( (int)unit.UnitType, 1);
      data += SaveAndLoad.IntToFixedLengthString( unit.HitPoints, 1);
    }
    AdvancedPlayerPrefs.SetString("PlayerUnits", data);
  }


  /// <summary>
  /// Splits the stored string into two-character pairs and parses each pair as type and hit points,
  /// so "35" gives type 3 with 5 hit points. Pairs with a non-digit, a type outside 0..6, or a
  /// shorter trailing piece are skipped. Units are appended to playerUnits without clearing it
  /// first.
  /// </summary>
  public static void LoadPlayerUnits() {
    if (AdvancedPlayerPrefs.HasKey("PlayerUnits")) {
      var playerUnitsSaveString = AdvancedPlayerPrefs.GetString("PlayerUnits");
      var splitUnitStrings = SaveAndLoad.SplitInFixedLengths(playerUnitsSaveString, 2);
      foreach (string s in splitUnitStrings) {
        if (s.Length >= 2) {
          string stuff = s.Substring(0, 1);
          string stuff2 = s.Substring(1, 1);
          int typeNum; 
          int hpNum;
          var parsedType = int.TryParse(stuff, out typeNum);
          var parsedHp = int.TryParse(stuff2, out hpNum);
          if (parsedType && typeNum >= 0 && typeNum < 7 && parsedHp) {
            var type = (Unit.Type)typeNum;
            playerUnits.Add(new UnitOutOfCombat( type, hpNum));

          }
        }
      }
    }
  }

  /// <summary>
  /// Stored as an int; LoadCardsToDraw returns 0 when nothing was saved.
  /// </summary>
  public static void SaveCardsToDraw(int amount) {
    AdvancedPlayerPrefs.SetInt("CardsToDraw", amount);
  }

  public static int LoadCardsToDraw() {
    if(AdvancedPlayerPrefs.HasKey("CardsToDraw")) {
      return AdvancedPlayerPrefs.GetInt("CardsToDraw");
    }
    return 0;
  }

  public static void SaveSpoilsCards(List<Card> cards) {
    SaveCards(cards, "SpoilsCards");
  }

  public static void SaveCards(List<Card> cards) {
    SaveCards(cards, "Cards");
  }

  /// <summary>
  /// Cards are joined by '|'; an empty list stores an empty string, which LoadCards turns into an
  /// empty array.
  /// </summary>
  private static void SaveCards(List<Card> cards, string key) {
    var result = new StringBuilder();
    var first = true;
    foreach(var card in cards) {
      if(!first) {
        result.Append("|");
      } else {
        first = false;
      }
      card.SaveToStringBuilder(result);
    }
    AdvancedPlayerPrefs.SetString(key, result.ToString());
  }

  public static Card[] LoadSpoilsCards() {
    return LoadCards("SpoilsCards");
  }

  public static Card[] LoadCards() {
    return LoadCards("Cards");
  }

  /// <summary>
  /// Callers must tell three outcomes apart. Null means the key is missing or something threw. An
  /// empty array means an empty string was stored. Otherwise every card that parsed is returned,
  /// and entries for which Card.LoadFromString returns null are dropped.
  /// </summary>
  private static Card[] LoadCards(string key) {
    try {
      if (AdvancedPlayerPrefs.HasKey(key)) {
        var savedCards = AdvancedPlayerPrefs.GetString(key);
        if (savedCards == string.Empty) {
          return new Card[0];
        }
        string[] cardStrings = savedCards.Split('|');
        List<Card> cards = new List<Card>(cardStrings.Length);
        for (int i = 0; i < cardStrings.Length; ++i) {
          var card = Card.LoadFromString(cardStrings[i]);
          if (card != null) {
            cards.Add(card);
          }  
        }
        return cards.ToArray();
      }
    } catch(Exception) {}
    return null;
  }


  public static void ClearSaveData() {
    // Reset runs before DeleteAll, so the in-memory state is reset as well. The settings are then
    // written again, so audio and quality choices survive the wipe; the saved achievements, which
    // are written with them, are read before it.
    AchievementManager.Instance();
    Reset();
    AdvancedPlayerPrefs.DeleteAll();
    SaveSettings();
    AdvancedPlayerPrefs.Flush();
  }

  // serialized list of
  // [attackerIsArmy]=[attackerCityOrArmyArrayCoordinates]=[defenderIsArmy]=[defenderCityOrArmyArrayCoordinates]=[turns]=[beingFought]+
  public static void SaveAttacks() {
    string savedAttackStrings = string.Empty;
    foreach(var attack in AttackManager.Instance().attackList) {
      // A non-null army reference decides each side's type; for an army the coordinates of its
      // current tile are stored, otherwise those of the city.
      var defenderIsArmy = attack.targetArmy != null;
      var attackerIsArmy = attack.sourceArmy != null;
      var defenderArrayCoordinates = defenderIsArmy ? attack.targetArmy.currentTile.tileArrayCoordinates : attack.targetCity.cityArrayCoordinates;
      var attackerArrayCoordinates = attackerIsArmy ? attack.sourceArmy.currentTile.tileArrayCoordinates : attack.sourceCity.cityArrayCoordinates;

      savedAttackStrings += attackerIsArmy.ToCompactString() + "=" + attackerArrayCoordinates.ToCompactString() + "=" + defenderIsArmy.ToCompactString()
          + "=" + defenderArrayCoordinates.ToCompactString() + "=" + attack.turns + "=" + attack.BeingFought.ToCompactString();
      // The attack's list position is compared with the last index so that '+' goes only between
      // entries.
      if (AttackManager.Instance().attackList.IndexOf(attack) < AttackManager.Instance().attackList.Count - 1) {
        savedAttackStrings += "+";
      } 
    }
    AdvancedPlayerPrefs.SetString("attacks", savedAttackStrings.Trim());
  }

  /// <summary>
  /// Returns null when no attacks were ever saved; an empty stored string splits into one empty
  /// entry, not an empty array.
  /// </summary>
  public static string[] LoadAttacks() {
    string[] result = null;

    if (AdvancedPlayerPrefs.HasKey("attacks")) {
      var savedData = AdvancedPlayerPrefs.GetString("attacks");
      result = savedData.Split('+');
    }

    return result;
  }

  // serialized list of
  // [waitTurnsBeforeMove]|[currentTile]|[targetTile]|[baseCity.cityArrayCoordinates]|[monsters]+
  public static void SaveArmies() {
    var savedArmyStrings = new StringBuilder();
    foreach(var army in AttackManager.Instance().monsterArmies) {
      // An army without a target stores its current tile in both tile fields.
      var targetTile = army.currentTile.tileArrayCoordinates;
      if(army.targetTile != null) {
        targetTile = army.targetTile.tileArrayCoordinates;
      }
      savedArmyStrings.Append(army.WaitTurnsBeforeMove + "|" + army.currentTile.tileArrayCoordinates + "|" + targetTile+ "|" + army.baseCity.cityArrayCoordinates);
      savedArmyStrings.Append("|");
      // Monster entries are appended back to back with no separator between them.
      foreach(UnitOutOfCombat unit in army.monsters) {
        savedArmyStrings.Append(unit.ToCompactString());
      }
      if(army != AttackManager.Instance().monsterArmies.Last()) {
        savedArmyStrings.Append("+");
      }
    }

    AdvancedPlayerPrefs.SetString("Armies", savedArmyStrings.ToString());
    // The spawn counter is saved with the armies so that LoadArmies can restore it.
    AdvancedPlayerPrefs.SetInt("ArmySpawnCounter", armySpawnCounter);
  }

  /// <summary>
  /// Returns the raw army string. When the stored counter parses as an integer, armySpawnCounter
  /// becomes the larger of the two values, so loading never lowers it: 5 in memory and 3 stored
  /// stays 5.
  /// </summary>
  public static string LoadArmies() {
    var savedArmyStrings = string.Empty;

    if(AdvancedPlayerPrefs.HasKey("Armies")) {
      savedArmyStrings = AdvancedPlayerPrefs.GetString("Armies");
    }

    int spawnCounter;
    if(AdvancedPlayerPrefs.HasKey("ArmySpawnCounter") && int.TryParse(AdvancedPlayerPrefs.GetString("ArmySpawnCounter"), out spawnCounter)) {
      armySpawnCounter = Mathf.Max(armySpawnCounter, spawnCounter);
    }

    return savedArmyStrings;
  }

  /// <summary>
  /// An empty combat string, as written by SaveCombat(null), counts as no combat.
  /// </summary>
  public static bool SavedCombatExists() {
    return AdvancedPlayerPrefs.HasKey("combat") && !String.IsNullOrEmpty(AdvancedPlayerPrefs.GetString("combat"));
  }

  // may be null
  // does NOT flush prefs
  public static void SaveCombatBasics(CombatState combatState) {
    AdvancedPlayerPrefs.SetString("combatBasics", combatState == null ? string.Empty : combatState.SaveBasicsToString());
  }

  // may be null
  // does NOT flush prefs
  public static void SaveCombat(CombatState combatState) {
    // Basics are written first; for a null state both keys get empty strings, which the Load
    // methods report as null.
    SaveCombatBasics(combatState);
    AdvancedPlayerPrefs.SetString("combat", combatState == null ? string.Empty : combatState.SaveToString());
  }

  // may be null
  // does NOT flush prefs
  public static string LoadCombatBasics() {
    if (AdvancedPlayerPrefs.HasKey("combatBasics")) {
      var result = AdvancedPlayerPrefs.GetString("combatBasics");
      if (!string.IsNullOrEmpty(result)) {
        return result;
      }
    }
    return null;
  }

  // may be null
  // does NOT flush prefs
  public static string LoadCombat() {
    if (AdvancedPlayerPrefs.HasKey("combat")) {
      var result = AdvancedPlayerPrefs.GetString("combat");
      if (!string.IsNullOrEmpty(result)) {
        return result;
      }
    }
    return null;
  }

  // does NOT flush prefs
  public static void SaveCombatResult() {
    // The result text comes from static CombatState data, not from an instance.
    AdvancedPlayerPrefs.SetString("combatResult", CombatState.SaveCombatResultToString());
  }

  // does NOT flush prefs
  public static void DeleteSavedCombatResult() {
    AdvancedPlayerPrefs.DeleteKey("combatResult");
  }

  // may be null
  // does NOT flush prefs
  public static string LoadCombatResult() {
    if (AdvancedPlayerPrefs.HasKey("combatResult")) {
      var result = AdvancedPlayerPrefs.GetString("combatResult");
      if (!string.IsNullOrEmpty(result)) {
        return result;
      }
    }
    return null;
  }

  /// <summary>
  /// Persists the writes of the Save methods, none of which flush on their own.
  /// </summary>
  public static void Flush() {
    AdvancedPlayerPrefs.Flush();
  }


  /// <summary>
  /// Entries are id=completed=receivedByServer joined by '+', and the booleans are written with
  /// bool.ToString as True or False.
  /// </summary>
  public static void SaveAchievements() {
    string savedAchievementStrings = string.Empty;
    foreach(var achievement in AchievementManager.Instance().Achievements) {
      savedAchievementStrings += achievement.id + "=" +achievement.completed + "=" +  achievement.receivedByServer;
      if (AchievementManager.Instance().Achievements.IndexOf(achievement) < AchievementManager.Instance().Achievements.Count - 1) {
        savedAchievementStrings += "+";
      } 
    }
    AdvancedPlayerPrefs.SetString("achievements", savedAchievementStrings.Trim());
  }

  /// <summary>
  /// Entries with fewer than three '='-separated parts are skipped; an empty stored string gives
  /// one empty entry and so an empty list.
  /// </summary>
  public static List<AchievementData> LoadAchievements() {
    var loaded = new List<AchievementData>();

    if (AdvancedPlayerPrefs.HasKey("achievements")) {
      var savedAchievements = AdvancedPlayerPrefs.GetString("achievements");
      string[] achievementStrings = savedAchievements.Split('+');
      foreach (string achievementString in achievementStrings) {
        var props = achievementString.Split('=');
        if(props.Length > 2) {
          loaded.Add(new AchievementData( props[0], SaveAndLoad.ConvertStringToBoolean(props[1]), SaveAndLoad.ConvertStringToBoolean(props[2])));
        }
      }
    }

    return loaded;
  }

  /// <summary>
  /// Returns 1 when the level key is missing or empty, or when Convert.ToInt16 throws, as for
  /// non-digits or a value like 40000 beyond the Int16 range; the failure is only logged.
  /// </summary>
  public static int GetEmperorLevel(Emperor emperor) {
    try {
      if(AdvancedPlayerPrefs.HasKey(emperor.EmperorName() + "_level")) {
        var level = AdvancedPlayerPrefs.GetString(emperor.EmperorName() + "_level");
        if(level.Length > 0) {
          return Convert.ToInt16(level);
        }
      }
    } catch(Exception) {
      Debug.Log("ISSUE");
    }

    return 1;
  }

  /// <summary>
  /// Stored as a string under the emperor's name plus "_level", the key GetEmperorLevel reads.
  /// </summary>
  public static void SaveEmperorLevel(Emperor emperor) {
    AdvancedPlayerPrefs.SetString(emperor.EmperorName() + "_level", emperor.Level.ToString());
  }
  
}
