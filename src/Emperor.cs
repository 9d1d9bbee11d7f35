/*
 * Builds the playable leaders and serves the active one's tuned values to the rest of the game.
 * EmperorManager is a lazily created singleton whose first Instance call fills in the War Chief,
 * Wizard and Senator profiles plus a separate tutorial leader, and makes the tutorial current. A
 * saved name can later switch current to a matching profile. Most getters return a fixed base
 * number plus the current leader's matching added field, so a leader only sets the fields it
 * changes. Emperor holds one leader's stats, starting deck and army, and a cached portrait object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Not a MonoBehaviour, so it lives outside any scene and keeps its state for as long as the static
/// instance exists.
/// </summary>
public class EmperorManager {

	public Emperor tutorial;
	public Emperor warchief;
	public Emperor wizard;
	public Emperor senator;
	
	public List<Emperor> emperorProfiles = new List<Emperor>();
	public List<Card> emperorDeck = new List<Card>();
	
	/// <summary>
	/// Placeholder leader whose added fields are all zero; InitEmperors replaces it with the
	/// tutorial before Instance returns.
	/// </summary>
	public Emperor current = new Emperor(string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,1,null);
	public List<Card> currentDeck = new List<Card>();
	
	private static EmperorManager emperorManager = null;
	
	/// <summary>
	/// Each leader gets the same card mix apart from its unique card, except the tutorial's
	/// four-card deck. AddToStartingArmy with amount 0 adds nothing, so each of the three main
	/// leaders starts with two swordsmen only.
	/// </summary>
	private void InitEmperors(){
		warchief = new Emperor(
				string.Empty,
				"the War Chief",
				"WARCHIEF_PORTRAIT_ROUNDED",
				"Extra tactical card to choose from after combat.\nWarriors have 2 extra hitpoints.\nUnique Card: Blessing.\n\n ",
				"WarChief",
				1,null
			);
		
		warchief.AddToStartingDeck(Card.Type.Valor,4);
		warchief.AddToStartingDeck(Card.Type.Grit,4);
		warchief.AddToStartingDeck(Card.Type.Strife,3);
		warchief.AddToStartingDeck(Card.Type.Swap_Places,1);
		warchief.AddToStartingDeck(Card.Type.Savage_Blows,1);
		warchief.AddToStartingDeck(Card.Type.Soldier_Back_Up,1);
		warchief.AddToStartingDeck(Card.Type.Mounted_move,1);
		warchief.AddToStartingDeck(Card.Type.All_Retreat,1);
		warchief.AddToStartingDeck(Card.Type.Move_Any,1);
		warchief.AddToStartingDeck(Card.Type.Paralyze,1);
		warchief.AddToStartingDeck(Card.Type.Inspire,1);
		
		warchief.AddToStartingArmy(Unit.Type.Swordsman,2);
		warchief.AddToStartingArmy(Unit.Type.Cavalry,0);
		warchief.AddToStartingArmy(Unit.Type.Archer,0);
		
		warchief.maxCommand = 2;
		warchief.maxRedraws = 2;
		warchief.addedWarriorHP = 2;
		warchief.addedSpoilActionChoice = 1;
		// Level comes from the player's profile, so the target score from GetTargetScore grows as
		// this leader is played up.
		warchief.Level = Profile.GetEmperorLevel(warchief);
		
		emperorProfiles.Add(warchief);
		
		wizard = new Emperor(
				"Johan",
				"the Wizard",
				"WIZARD_PORTRAIT_ROUNDED",
				"Killing a unit gives him 1 redraw.\n+1 Max Redraw in combat.\nUnique Card: Meteor.\n\n ",
				"Wizard",
				1,null
			);
		
		wizard.AddToStartingDeck(Card.Type.Valor,4);
		wizard.AddToStartingDeck(Card.Type.Grit,4);
		wizard.AddToStartingDeck(Card.Type.Strife,3);
		wizard.AddToStartingDeck(Card.Type.Swap_Places,1);
		wizard.AddToStartingDeck(Card.Type.Savage_Blows,1);
		wizard.AddToStartingDeck(Card.Type.Soldier_Back_Up,1);
		wizard.AddToStartingDeck(Card.Type.Mounted_move,1);
		wizard.AddToStartingDeck(Card.Type.All_Retreat,1);
		wizard.AddToStartingDeck(Card.Type.Move_Any,1);
		wizard.AddToStartingDeck(Card.Type.Paralyze,1);
		wizard.AddToStartingDeck(Card.Type.Meteor,1);
		
		wizard.AddToStartingArmy(Unit.Type.Swordsman,2);
		wizard.AddToStartingArmy(Unit.Type.Cavalry,0);
		wizard.AddToStartingArmy(Unit.Type.Archer,0);
		
		wizard.maxCommand = 2;
		wizard.maxRedraws = 3;
		wizard.addedRedrawsForKill = 1;
		wizard.Level = Profile.GetEmperorLevel(wizard);
		
		emperorProfiles.Add(wizard);
		
		senator = new Emperor(
				"Markus",
				"the Senator",
				"SENATOR_PORTRAIT_ROUNDED",
				"Keeps destroy an additional strife card.\nUnits regain +1 Health after every battle.\nUnique Card: Bounty.\n\n ",
				"Senator",
				1,null
			);
		
		senator.AddToStartingDeck(Card.Type.Valor,4);
		senator.AddToStartingDeck(Card.Type.Grit,4);
		senator.AddToStartingDeck(Card.Type.Strife,3);
		senator.AddToStartingDeck(Card.Type.Swap_Places,1);
		senator.AddToStartingDeck(Card.Type.Savage_Blows,1);
		senator.AddToStartingDeck(Card.Type.Soldier_Back_Up,1);
		senator.AddToStartingDeck(Card.Type.Mounted_move,1);
		senator.AddToStartingDeck(Card.Type.All_Retreat,1);
		senator.AddToStartingDeck(Card.Type.Move_Any,1);
		senator.AddToStartingDeck(Card.Type.Paralyze,1);
		senator.AddToStartingDeck(Card.Type.Bounty,1);
		
		senator.AddToStartingArmy(Unit.Type.Swordsman,2);
		senator.AddToStartingArmy(Unit.Type.Cavalry,0);
		senator.AddToStartingArmy(Unit.Type.Archer,0);
		
		senator.maxCommand = 2;
		senator.maxRedraws = 2;
		senator.addedKeepStrifeRemoved = 1;
		senator.addedHealingAfterCombat = 1;
		senator.Level = Profile.GetEmperorLevel(senator);
		
		emperorProfiles.Add(senator);
		
		// The tutorial leader is kept out of emperorProfiles, so LoadEmperorFromSave can never
		// select it and ClearPortraits has to destroy its portrait on its own.
		tutorial = new Emperor(
						"Roger",
						"the Tutorial",
						"WARCHIEF_PORTRAIT",
						"Tutorial Emperor",
						string.Empty,
						1,null
					);
		
		tutorial.AddToStartingDeck(Card.Type.Bounty,1);
		tutorial.AddToStartingDeck(Card.Type.Mounted_move,1);
		tutorial.AddToStartingDeck(Card.Type.Grit,1);
		tutorial.AddToStartingDeck(Card.Type.Strife,1);
		
		tutorial.AddToStartingArmy(Unit.Type.Archer,1);
		tutorial.AddToStartingArmy(Unit.Type.Cavalry,1);
		
		tutorial.maxCommand = 6;
		tutorial.maxRedraws = 6;
		// With the base of 125 in CavalryCost, cavalry costs 85 while the tutorial is current.
		tutorial.addedCavalryCost = -40;
		
		current = tutorial;
		
	}
	
	public void ClearPortraits(){
		foreach(Emperor profile in emperorProfiles){
			profile.DestroyPortrait();
		}
		tutorial.DestroyPortrait();
	}
	
	/// <summary>
	/// The first call creates the manager and runs InitEmperors. Every later call returns that same
	/// object.
	/// </summary>
	public static EmperorManager Instance(){
		if(emperorManager == null){
			emperorManager = new EmperorManager();
			emperorManager.InitEmperors();
		}
		return emperorManager;
	}
	
	
	/// <summary>
	/// Compares against each profile's name. If nothing matches, current is left as it was, which
	/// after start-up is the tutorial.
	/// </summary>
	public void LoadEmperorFromSave(string key){
		foreach(Emperor profile in Instance().emperorProfiles){
			if(profile.EmperorName() == key){
				current = profile;
				break;
			}
		}
		
	}
	
	public string Title(){
		return current.EmperorTitle();
	}
	public string Name(){
		return current.EmperorName();
	}
	
	public string LeaderboardID(){
		return current.leaderboardID;
	}
	public int HealthGainAfterCombat(){
		return current.addedHealingAfterCombat;
	}
	public int StartingSettlers(){
		return current.startingSettlers;
	}
	public int MineDurationReduction(){
		return current.mineDurationReduction;
	}
	/// <summary>
	/// The leader's own limit plus a global combat bonus; for example, 2 from a main leader plus
	/// whatever CombatState.EXTRA_COMMAND_LIMITS holds.
	/// </summary>
	public int MaxCommand(){
		return current.maxCommand + CombatState.EXTRA_COMMAND_LIMITS;
	}
	public int MaxRedraws(){
		return current.maxRedraws + CombatState.EXTRA_REDRAW_LIMITS;
	}
	public int SpoilsActionCards(){
		// The War Chief's addedSpoilActionChoice of 1 gives 4 action cards to pick from after
		// combat; the others get 3.
		return 3+current.addedSpoilActionChoice;
	}
	public int SpoilsSpellCards(){
		return 0; //Spell card choice disabled.
	}
	public int SwordsmanHP(){
		// The War Chief's addedWarriorHP of 2 gives swordsmen 6 hit points instead of 4.
		return 4 + current.addedWarriorHP;
	}
	public int CommandRewardForKill(){
		return current.addedCommandForKill;
	}
	public int RedrawRewardForKill(){
		return current.addedRedrawsForKill;
	}
	public int MaxMaterials(){
		return 200 + current.addedMaxMaterials;
	}
	public int SpellCardGemCost(){
		return 2+current.addedSpellCardGemCost;
	}
	public int CavalryCost(){
		return 125+current.addedCavalryCost;
	}
	public int WarriorCost(){
		return 60+current.addedWarriorCost;
	}
	public int ForestLifetime(){
		return 8+current.addedForestLifetime;
	}
	public int ForestLifetimeVariance(){
		return 6+current.addedForestLifeVariation;
	}
	public int KeepStrifeCardsRemoved(){
		// Returns the global tuning value plus the leader's addedKeepStrifeRemoved.
		return TuningParameters.KEEP_STRIFES_REMOVED + current.addedKeepStrifeRemoved;
	}
	public int FeastVP(){
		return 2+current.addedVPforFeasts;
	}
	public int StartingCommand(){
		return 0+current.addedStartingCommand;
	}

}

/// <summary>
/// One leader's static data. The added fields are offsets that EmperorManager applies to base
/// values, so they default to zero and can be negative, as with the tutorial's cavalry discount.
/// </summary>
public class Emperor {
    private string name;
    private string title;
    private string portraitFileName;
    private string description;
    private GameObject portraitObject;
    private List<Card.Type> startingDeck = new List<Card.Type>();
    public string leaderboardID = string.Empty;
    private List<Unit.Type> startingArmy = new List<Unit.Type>();
    private Card.Type uniqueCard = Card.Type.Initial;

    public int maxCommand;
    public int maxRedraws;
    public int addedCommandForKill;
    public int addedRedrawsForKill;
    public int addedMaxMaterials;
    public int addedSpellCardGemCost;
    public int addedSpoilActionChoice;
    public int addedCavalryCost;
    public int addedWarriorCost;
    public int addedWarriorHP;
    public int addedHealingAfterCombat;
    public int addedForestLifetime;
    public int addedForestLifeVariation;
    public int addedVPforFeasts;
    public int addedStartingCommand;
    public int addedKeepStrifeRemoved;
    public int startingSettlers;
    public int mineDurationReduction;

    /// <summary>
    /// Passing a starting deck list makes the emperor use that exact list object; with null it
    /// keeps its own empty list, which AddToStartingDeck then fills.
    /// </summary>
    public Emperor(string name, string title, string portraitFileName, string description, string leaderboardID, int level = 1, List<Card.Type> startingDeck = null) {
        this.name = name;
        this.portraitFileName = portraitFileName;
        this.description = description;
        this.leaderboardID = leaderboardID;
        this.title = title;
        Level = level;
        if (startingDeck != null) {
            this.startingDeck = startingDeck;
        }
        this.Level = level;
    }

    public Card.Type UniqueCard {
        get {
            return uniqueCard;
        }
        set {
            this.uniqueCard = value;
        }
    }

    public int Level {
        get; set;
    }

    public List<Card.Type> StartingDeck() {
        return startingDeck;
    }

    public List<Unit.Type> StartingArmy() {
        return startingArmy;
    }

    public string EmperorName() {
        return name;
    }

    public string EmperorTitle() {
        return title;
    }

    public string EmperorDescription() {
        return description;
    }

    /// <summary>
    /// Destroying the portrait lets Unity's overloaded null check treat the field as null
    /// afterwards, so the next EmperorPortrait call builds a new one.
    /// </summary>
    public void DestroyPortrait() {
        if (portraitObject != null) {
            GameObject.Destroy(portraitObject);
        }
    }

    /// <summary>
    /// Created on first request from the card prefab, then cached. The collider is removed so the
    /// portrait cannot catch clicks meant for real cards.
    /// </summary>
    public GameObject EmperorPortrait() {
        if (portraitObject == null) {
            GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Card"), Vector3.zero, Quaternion.Euler(90, 180, 0));
            obj.transform.localScale = new Vector3(TuningParameters.CARD_SIZE.x * 10, 1, TuningParameters.CARD_SIZE.z * 10);
            GameObject.Destroy(obj.GetComponent<Collider>());
            obj.name = "emperor_" + portraitFileName;
            obj.renderer.material = (Material)Resources.Load("Materials/UI/CardBase1");
            string assetpath = "SD/";
            // Screens at least 1000 pixels wide load the HD texture folder; narrower ones use SD.
            if (Screen.width >= 1000)
                assetpath = "HD/";
            obj.renderer.material.mainTexture = (Texture)Resources.Load("Textures/Emperors/" + assetpath + portraitFileName);
            portraitObject = obj;
        }
        return portraitObject;
    }

    /// <summary>
    /// Appends the card type amount times; an amount of 0 or less adds nothing.
    /// </summary>
    public void AddToStartingDeck(Card.Type cardType, int amount = 1) {
        for (int i = 0; i < amount; i++) {
            startingDeck.Add(cardType);
        }
    }

    public void AddToStartingArmy(Unit.Type unitType, int amount = 1) {
        for (int i = 0; i < amount; i++) {
            startingArmy.Add(unitType);
        }
    }

    public override string ToString() {
        return "Emperor " + title;
    }

    public int GetTargetScore() {
        // Level 1 needs 80 points and each level adds 25, so level 3 needs 80 + 2 × 25 = 130.
        return 80 + (this.Level - 1) * 25;
    }
}
