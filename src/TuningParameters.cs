using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Game-wide tuning values, names and asset enums. Enum member names under Resources double as
/// asset names, and Type and City_Upgrade are saved by number, so their order must not change.
/// </summary>
public static class TuningParameters {

	//---------------------------ENUMS-------------------------------

	// Saved as one digit (Tile.SaveVariablesToStringBuilder), so at most ten values.
	public enum Type { Plains, Forest, Mountains, Gems, Water, battlefield, Default }

	public enum TileUsage { Overworld, Combat }

	public enum Shape { none, cross, field, largeCross, farmsCross }

	// Pairs per tier: a city with N upgrades is offered 2N and 2N+1. Names are the sprite names
	// ("<name>.png", "Icon_<name>.png").
	public enum City_Upgrade { Grounds, Hut, Farm, Tower, Longhouse, Keep }

	public enum FOG_MATERIALS { Initial, MapEdge1, MapEdgeCenter, MapEdgeCornerIn1, MapEdgeCornerOut1, MapEdgeCornerAcross1 }

	// Indexed by (int)City_Upgrade.
	public enum Upgrade_Materials { Grounds, Hut, Farm, Tower, Longhouse, Keep }

	// Indexed by nest tier 0..2.
	public enum Nest_Upgrade_Materials { Cave_Tier1, Cave_Tier2, Cave_Tier3 }

	public enum CLOUD_TEXTURES { Cloud1, Cloud2, Cloud3 }
	public enum MATERIALS_FOR_TOWERS { Tower1, Tower2, Tower3 }
	public enum MATERIALS_FOR_WATER { Water1, Water2, Water3 }
	public enum MATERIALS_FOR_LOWER_PLAINS { PlainsLower1, PlainsLower2, PlainsLower3 }
	public enum MATERIALS_FOR_UPPER_PLAINS { PlainsUpper1, PlainsUpper2, PlainsUpper3 }
	public enum MATERIALS_FOR_UPPER_FORESTS { ForestUpper1, ForestUpper2, ForestUpper3 }
	public enum MATERIALS_FOR_UPPER_MOUNTAINS { MountainUpper1, MountainUpper2, MountainUpper3 }
	public enum MATERIALS_FOR_UPPER_MOUNTAINS_GEM { GemUpper1, GemUpper2, GemUpper3 }
	public enum MATERIALS_FOR_LOWER_BATTLEFIELD { BattlefieldLower1, BattlefieldLower2, BattlefieldLower3 }

	// Cast from desolateTexture (0..2).
	public enum MATERIALS_FOR_DESOLATION { Desolation1, Desolation2, Desolation3 }
	public enum MATERIALS_FOR_DESOLATION_SPECULAR { DesolationSpecular1, DesolationSpecular2, DesolationSpecular3 }
	public enum MATERIALS_FOR_CITY_AREA_DESOLATION { CityDesolation1, CityDesolation2, CityDesolation3 }
	public enum MATERIALS_FOR_ANTICIPATED_DESOLATION { SoonDesolation1, SoonDesolation2, SoonDesolation3 }

	// Cast from textureId (0..2).
	public enum MATERIALS_FOR_PLAINS_WORKED_TILE { PlainsWorked1, PlainsWorked2, PlainsWorked3 }
	public enum MATERIALS_FOR_FOREST_WORKED_TILE { ForestWorked1, ForestWorked2, ForestWorked3 }
	public enum MATERIALS_FOR_LOWER_FORESTS { ForestLower1, ForestLower2, ForestLower3 }
	public enum MATERIALS_FOR_LOWER_MOUNTAINS { MountainLower1, MountainLower2, MountainLower3 }
	public enum MATERIALS_FOR_MOUNTAIN_WORKED_TILE { MountainWorked1, MountainWorked2, MountainWorked3 }
	public enum MATERIALS_FOR_LOWER_MOUNTAINS_GEM { GemLower1, GemLower2, GemLower3 }
	public enum MATERIALS_FOR_MOUNTAIN_IN_FOG { MountainFog1, MountainFog2, MountainFog3 }
	public enum MATERIALS_FOR_ANIMATED_FORESTS { ForestFalling1, ForestFalling2, ForestFalling3 }

	// Cast from a battlefield textureId (0..1).
	public enum MATERIALS_FOR_UPPER_BATTLEFIELD { BattlefieldUpper1, BattlefieldUpper2 }
	public enum MATERIALS_FOR_UPPER_BATTLEFIELD_D { BattlefieldUpperDark1, BattlefieldUpperDark2 }
	public enum MATERIALS_FOR_SPECULAR_BATTLEFIELD { BattlefieldSpecular1, BattlefieldSpecular2 }
	public enum MATERIALS_FOR_SPECULAR_BATTLEFIELD_D { BattlefieldSpecularDark1, BattlefieldSpecularDark2 }

	//---------------------------VALUES-------------------------------

	public static string CURRENT_VERSION = "v1.0";

	// Water border width; MenuState sets it to 2 for its small map and restores it.
	public static int OCEAN_BORDER = 4;

	// Indexed by (int)City_Upgrade.
	public static int[] BUILDINGCOST = new int[] { 20, 10, 30, 20, 50, 40 };
	public static int[] BUILDING_GEM_COST = new int[] { 0, 1, 0, 1, 0, 2 };
	public static string[] City_Upgrade_Names = new string[] { "Training Grounds", "Shaman's Hut", "Farms", "Tower", "Longhouse", "Keep" };
	public static string[] City_Upgrade_Description = new string[] {
		"Train 1 warrior.",
		"Choose a spell card\nto be used in combat.",
		"The city works four more\ntiles around it.",
		"Train 1 archer. Reveals\nnests within 8 tiles.",
		"Train 1 cavalry.",
		"Removes up to two Strife\ncards from your deck."
	};
	public static int KEEP_STRIFES_REMOVED = 2;

	// Indexed by (int)Unit.Type: warrior, archer, cavalry.
	public static string[] Unit_Description = new string[] {
		"Strikes one space away\nin four directions.",
		"Shoots two diagonal spaces\naway, punches adjacent foes.",
		"Strikes diagonally; weaker\nstraight ahead or behind."
	};

	public static int BOUNTY_BONUS = 25;
	public static int INSPIRE_HEAL = 2;
	public static int METEOR_DAMAGE = 2;
	public static int ZAP_DAMAGE = 3;
	public static int PARALYZE_DURATION = 2;
	public static int SAVAGE_BLOWS_DURATION = 2;

	public static int INCREASED_MONSTER_NEST_SPAWN_RATE_TURN = 100;
	// Indexed by nest level 0..3.
	public static int[] MONSTER_NEST_TROOPS_PER_UPGRADE = new int[] { 6, 8, 10, 12 };
	public static int[] MONSTER_NEST_DRAIN_RATES = new int[] { 1, 1, 2, 3 };

	// Tower ring radii: [0]/[2] largeCross even/odd, [1]/[3] field, [4]/[5] farmsCross.
	public static float[] TOWER_ROTATIONS = new float[] { 230f, 150f, 200f, 210f, 240f, 240f };
	public static Vector2 TOWER_SIZE = new Vector2(50f, 50f);

	public static readonly Vector3 CARD_SIZE = new Vector3(15f, 1f, 21f);
	public static float CARD_ENLARGE_SCALE = 2f;
	public static float CARD_OFFSET = 10f;
	public static float CARD_HEIGHT = -400f;

	// No '+' or '|' (save separators); at most 12 characters.
	public static string[] CITY_NAMES_G1 = new string[] {
		"Aldermoor", "Brightwater", "Caer Dunmor", "Dunhallow", "Eastmarch", "Fenwick", "Greywatch",
		"Hollowmere", "Ironhold", "Juniper Vale", "Kestrel Keep", "Larkspur", "Mistford", "Northwold",
		"Oakhaven", "Pinecrest", "Queensbury", "Ravenhold", "Stonebridge", "Thornbury",
		"Umberdale", "Valewood", "Westreach", "Yarrowfield", "Ashford", "Emberfall"
	};

	public static string[] MESSAGES = new string[] {
		"Farmers report strange roots in their fields.",
		"A traveling bard sings of your victories.",
		"Scouts spot smoke beyond the hills.",
		"The harvest festival draws a merry crowd.",
		"Miners claim to hear drums deep below.",
		"A merchant caravan arrives with fine cloth.",
		"The elders speak of the old calamity.",
		"Wolves howl at the edge of the Desolation.",
		"Smiths work day and night on new blades.",
		"A child is named after your majesty."
	};

	//---------------------------STRUCTURES-------------------------------

	// IDs are single digits 1..9, saved in one character with 0 for none.
	public static readonly StructureType MineStructureType = new StructureType("Mine", 1, "Prefabs/Structure", "Materials/Structures/Mine", 3, 40, 3, 0, 0, 0, 0, true, false);
	public static readonly StructureType GemMineStructureType = new StructureType("Gem Mine", 2, "Prefabs/Structure", "Materials/Structures/GemMine", 4, 60, 0, 0, 1, 0, 0, true, false);
	public static readonly StructureType TownStructureType = new StructureType("Town", 3, "Prefabs/Structure", "Materials/Structures/Town", 2, 30, 2, 0, 0, 0, 0, true, false);
	public static readonly StructureType TowerStructureType = new StructureType("Tower", 4, "Prefabs/Structure", "Materials/Structures/Tower", 2, 30, 0, 0, 0, 0, 0, true, true, 2);

	//---------------------------FUNCTIONS-------------------------------

	public static T GetRandomEnum<T>() {
		System.Array values = System.Enum.GetValues(typeof(T));
		return (T)values.GetValue(UnityEngine.Random.Range(0, values.Length));
	}

	/// <summary>
	/// Reads the saved number (or name) of a Type; anything else gives Default.
	/// </summary>
	public static Type ConvertToType(string s) {
		Type type;
		return System.Enum.TryParse<Type>(s, out type) ? type : Type.Default;
	}

	/// <summary>
	/// Null for 0 (no structure) or an unknown ID.
	/// </summary>
	public static StructureType GetStructureViaID(int id) {
		foreach (StructureType structureType in new StructureType[] { MineStructureType, GemMineStructureType, TownStructureType, TowerStructureType }) {
			if (structureType.ID == id)
				return structureType;
		}
		return null;
	}

	/// <summary>
	/// A super swordsman counts as two units, every other type as one.
	/// </summary>
	public static int GetUnitCount(Unit.Type type) {
		return type == Unit.Type.Monster_SuperSwordsman ? 2 : 1;
	}

	public static int GetUnitCount(List<UnitOutOfCombat> units) {
		int count = 0;
		foreach (UnitOutOfCombat u in units)
			count += GetUnitCount(u.UnitType);
		return count;
	}

	public static int GetUnitCount(List<Unit> units) {
		int count = 0;
		foreach (Unit u in units)
			count += GetUnitCount(u.type);
		return count;
	}

	public static int GetUnitCount(List<CombatState.Casualty> casualties) {
		int count = 0;
		foreach (CombatState.Casualty c in casualties)
			count += GetUnitCount(c.type);
		return count;
	}

	/// <summary>
	/// Monsters advance toward column 0, the player's walls; the further a monster got, the higher
	/// its weight (1 on the monster edge, 11 at the walls).
	/// </summary>
	public static float GetMonsterProfileCount(Tile tile) {
		return 11f - tile.tileArrayCoordinates.x;
	}
}
