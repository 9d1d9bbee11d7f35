/*
 * Structure is one placed building: it keeps its own construction-turn count and label, and
 * forwards its other values to the StructureType it was created with.
 */
using UnityEngine;

public class Structure {
	//---------------------------PROPERTIES-------------------------------

	public GameObject go { get; set; }

	public string Name {
		get {
			return StructureType.Name;
		}
	}

	public int ID {
		get {
			return StructureType.ID;
		}
	}

	public string PrefabPath {
		get {
			return StructureType.PrefabPath;
		}
	}

	public string SpriteMaterialPath {
		get {
			return StructureType.SpriteMaterialPath;
		}
	}

	public int ConstructionTurns { get; set; }

	public int ExtraCommands {
		get {
			return StructureType.ExtraCommands;
		}
	}

	public int ExtraRedraws {
		get {
			return StructureType.ExtraRedraws;
		}
	}

	//---Harvest---
	public int MaterialYield {
		get {
			// Yield counts only once building is done: with ConstructionTurns at 2 this returns 0,
			// and at 0 or below it returns the type's MaterialYield.
			return ((ConstructionTurns <= 0) ? StructureType.MaterialYield : 0);
		}
	}

	public bool ShowBordersWhenSelected {
		get {
			return StructureType.ShowBordersWhenSelected;
		}
	}

	public bool DestroyWhenLandTurnsDesolate {
		get {
			return StructureType.DestroyWhenLandTurnsDesolate;
		}
	}

	public int AmountUnitsToDamage {
		get {
			return StructureType.AmountUnitsToDamage;
		}
	}

	public UITextInstance label;
	public bool UsedAndReadyToDestroy { get; set; }

	/// <summary>
	/// This is private, so callers reach the type's values only through the forwarding properties
	/// above.
	/// </summary>
	private StructureType StructureType { get; set; }

	public Structure (StructureType structureType, int constructionTurns) {
		StructureType = structureType;
		ConstructionTurns = constructionTurns;
	}
	
}
