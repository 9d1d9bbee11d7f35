/*
 * UnitOutOfCombat keeps a unit's type and hit points outside battle; the one-argument constructor
 * starts the unit at full health from GetMaxHP.
 */
using UnityEngine;

public class UnitOutOfCombat : System.Object {

	public int HitPoints { get; set; }
	public Unit.Type UnitType { get; set; }

	public UnitOutOfCombat (Unit.Type unitType) {
		UnitType = unitType;
		HitPoints = GetMaxHP (unitType);
	}

	public UnitOutOfCombat (Unit.Type unitType, int hitPoints)
	{
		UnitType = unitType;
		HitPoints = hitPoints;
	}

	//---------------------------------PUBLIC METHODS--------------------------------
	public static int GetMaxHP (Unit.Type unitType) {
		switch (unitType) {
		case Unit.Type.Swordsman: 
			// Swordsman health is read from EmperorManager on each call, so it can vary; every
			// other type has a fixed value, and types not listed get 1.
			return EmperorManager.Instance().SwordsmanHP();
		case Unit.Type.Archer:
			return 3;
		case Unit.Type.Cavalry:
			return 6;
		case Unit.Type.Monster_Swordsman:
			return 3;
		case Unit.Type.Monster_Archer:
			return 1;
		case Unit.Type.Monster_Cavalry:
			return 2;
		case Unit.Type.Monster_SuperSwordsman:
			return 6;
		default:
			return 1;
		}
	}

}
