/*
 * Keeps a monster nest's state and visuals: its upgrade tier, active turns, grid position and
 * monster roster. The roster grows through random unit rolls, and each added batch calls
 * CheckForNestUpgrade, which raises the tier as the unit count passes thresholds in
 * TuningParameters. SetUpgrade and SetVisible share nestIsVisible and nestUpgrades to decide which
 * Tier_1 to Tier_3 child models are drawn. SetVariablesFromString rebuilds a nest from a
 * '+'-separated save string and finishes with a silent SetUpgrade.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MonsterNest : City
{
    public GameObject creationParticle;
	public int nestUpgrades { get; set; }
	public int TurnsActive { get; set; }
	public Vector3 nestArrayCoordinates { get; set; }
	public List<UnitOutOfCombat> monsters { get; set; }
	/// <summary>
	/// Set only by SetVisible. While false, SetUpgrade leaves tier renderers hidden and plays no
	/// sound or grow effect.
	/// </summary>
	private bool nestIsVisible = false;
	
    /// <summary>
    /// Hides all three tier models, then shows tiers 1 to nestUpgrades, capped at 3, each with a
    /// material picked by its index. It queues one delayed flag-material change per tier. Unless
    /// instant is true, a visible nest plays a sound and regrows the highest tier.
    /// </summary>
    public void SetUpgrade(bool instant)
    {
		gameObject.transform.Find("Tier_1").renderer.enabled = false;
		gameObject.transform.Find("Tier_2").renderer.enabled = false;
		gameObject.transform.Find("Tier_3").renderer.enabled = false;
		
		if(nestUpgrades > 3)
			nestUpgrades = 3;
		
		Transform tierTransform = null;
		
		for(int i = 0; i < nestUpgrades; i++)
		{
			tierTransform = gameObject.transform.Find("Tier_" + (i+1));
			gameObject.transform.Find("Tier_" + (i + 1)).gameObject.SetActive(true);
            gameObject.transform.Find("Tier_" + (i + 1)).renderer.enabled = nestIsVisible;
			int whichTier = i;
			gameObject.transform.Find("Tier_" + (i+1)).renderer.material = (Material)Resources.Load("Materials/Cave/" + (TuningParameters.Nest_Upgrade_Materials)whichTier);
			StartCoroutine(DelayedSpecularChange(i+2));
		}
				
		
		if(instant == false && nestIsVisible)
		{
            SoundManager.Instance().PlayStationary3DSoundClip(gameObject.transform.position, "Monster Upgrade", false, 1f);
            StartCoroutine(GrowEffect(tierTransform, 1.5f));
		}
    }
	
	/// <summary>
	/// Starts a fresh roster of 8 to 11 units, since Random.Range excludes its upper bound.
	/// </summary>
	public void SetStartingUnits()
	{
		monsters = new List<UnitOutOfCombat>();
		AddRandomUnit (Random.Range(8, 12));
	}
	
	public bool HasReachedMaximumTroops()
	{
		// The cap is 10 plus ExtraMonsters, so it rises as the game goes on.
		return GetMonsterCount () >= 10 + ExtraMonsters ();
	}

	public int GetMonsterCount()
	{
		return TuningParameters.GetUnitCount (monsters);
	}
	
	/// <summary>
	/// Integer arithmetic on turns: one extra monster per 29 turns up to the threshold turn, then
	/// one per 20 turns after it. For example, at turn 58 with a threshold of 58 or more, 58/29 = 2
	/// and the second term is 0, giving 2.
	/// </summary>
	public static int ExtraMonsters()
	{
		return (int) (Mathf.Min (Profile.Turns, TuningParameters.INCREASED_MONSTER_NEST_SPAWN_RATE_TURN) / 29
				+ Mathf.Max (0, Profile.Turns - TuningParameters.INCREASED_MONSTER_NEST_SPAWN_RATE_TURN) / 20);
	}
	
	private void AddRandomUnit (int numberOfUnits)
	{
		// The first super swordsman takes the place of two units in the count, and only one is
		// added while the roster has none.
		if(numberOfUnits >= 2)
		{
			if(monsters.Count(u => u.UnitType == Unit.Type.Monster_SuperSwordsman) <= 0)
			{
				monsters.Add(new UnitOutOfCombat(Unit.Type.Monster_SuperSwordsman));
				numberOfUnits -= 2;
			}
		}
		
		for(int x = 0; x < numberOfUnits; x++)
		{
			// Roughly 33% swordsman, 30% archer and 37% cavalry.
			float swordsman_test = Random.value;
			Unit.Type unitType;
			if(swordsman_test < .33f)
				unitType = Unit.Type.Monster_Swordsman;
			else if(swordsman_test < .33f + .30f)
				unitType = Unit.Type.Monster_Archer;
			else 
				unitType = Unit.Type.Monster_Cavalry;
			
			monsters.Add(new UnitOutOfCombat(unitType));
		}

		CheckForNestUpgrade();
	}
	
	/// <summary>
	/// Loops, so one large batch can raise several tiers at once, and SetUpgrade(false) plays its
	/// effect for each tier. The loop stops at the last threshold index or when the count falls
	/// short.
	/// </summary>
	public void CheckForNestUpgrade()
	{
		while(nestUpgrades + 1 < TuningParameters.MONSTER_NEST_TROOPS_PER_UPGRADE.Length
			&& GetMonsterCount () >= TuningParameters.MONSTER_NEST_TROOPS_PER_UPGRADE[nestUpgrades + 1] 
			+ ExtraMonsters ())
		{
			nestUpgrades++;
			SetUpgrade(false);
		}
	}
	
	/// <summary>
	/// Field order is upgrades + turns active + coordinates + units + army spawn counter. With
	/// fewer than three fields nothing changes. Fields that fail to parse keep their current
	/// values.
	/// </summary>
	public void SetVariablesFromString(string input)
	{
		string[] split = input.Split(new char[]{'+'});
		
		if(split.Length < 3)
			return;

		int variableCounter = 0;
		
		if(variableCounter < split.Length)
		{
			int num;
			if(int.TryParse(split[variableCounter++], out num))
				nestUpgrades = num;
		}
		
		if(variableCounter < split.Length)
		{
			int num;
			if(int.TryParse(split[variableCounter++], out num))
				TurnsActive = num;
		}
		
		if(variableCounter < split.Length)
			nestArrayCoordinates = SaveAndLoad.ConvertStringToVector3(split[variableCounter++]);
		
		monsters = new List<UnitOutOfCombat>();
		// When exactly three fields are present, there is no unit field and the list stays empty.
		string unitString = variableCounter < split.Length ? split[variableCounter++] : "";
		if(unitString.Length > 0)
		{
			// Units are '/'-separated, and each uses only its first two characters: a type digit
			// from 0 to 6 and a level digit. For example, "31/52" gives type 3 at level 1 and type
			// 5 at level 2. Entries that are too short or out of range are skipped.
			string[] unitSplit = unitString.Split(new char[]{'/'});
			foreach(var unit in unitSplit)
			{
				if(unit.Length >= 2)
				{
					string unitId = unit.Substring(0, 1);
					string unitLevel = unit.Substring(1, 1);
					int intUnitId, intUnitLevel;
					if(int.TryParse(unitId, out intUnitId) && intUnitId >= 0 && intUnitId < 7
						&& int.TryParse(unitLevel, out intUnitLevel))
					{
						Unit.Type unitType = (Unit.Type)intUnitId;
						monsters.Add(new UnitOutOfCombat(unitType, intUnitLevel));
					}
				}
			}
		}

		if(variableCounter < split.Length)
		{
			int intArmySpawnCounter;
			if(int.TryParse(split[variableCounter++], out intArmySpawnCounter))
				Profile.armySpawnCounter = Mathf.Max(intArmySpawnCounter, Profile.armySpawnCounter);
		}
		
		SetUpgrade(true);
	}
	
	/// <summary>
	/// Tier children are shown only when the digit at the end of their name is at most
	/// nestUpgrades. Other children follow the visible flag, and particle emission is switched
	/// along with the renderers.
	/// </summary>
	public void SetVisible(bool visible)
	{
		nestIsVisible = visible;
		renderer.enabled = visible;
		
		foreach(Transform t in transform)
		{
			bool b;
			if(visible)
			{
				if(t.name.StartsWith("Tier_"))
				{
					var c = t.name[t.name.Length-1];
					b = int.Parse(c.ToString()) <= nestUpgrades;
				}
				else
					b = true;
			}
			else
				b = false;
			
			if(t.renderer != null)
				t.renderer.enabled = b;
			if(t.particleSystem != null)
			{
				t.particleSystem.enableEmission = b;
				t.particleSystem.renderer.enabled = b;
			}
		}
		// Below High quality the flag's ColorCycle component is turned off.
		if (Quality.LEVEL != Quality.QualityType.High)
			gameObject.transform.Find ("Flag").GetComponent <ColorCycle>().enabled = false;
	}
	
    public void DestroyThisObject()
    {
        if (creationParticle != null)
        {
            Destroy(creationParticle);
        }
        DestroyImmediate(gameObject);
    }

	/// <summary>
	/// Scales from zero back to the transform's starting scale over about 1/speed seconds; speed
	/// 1.5 takes about 0.67 s. Vector3.Lerp clamps t, so the last frame lands exactly on the target
	/// scale.
	/// </summary>
	public IEnumerator GrowEffect(Transform go, float speed)
	{
		float counter = 0f;
		Vector3 startScale = Vector3.zero, targetScale = go.transform.localScale;
		go.transform.localScale = startScale;
		
		do
		{
			counter += Time.deltaTime * speed;
			Mathf.Clamp01(counter);
            if (go != null)
			    go.transform.localScale = Vector3.Lerp(startScale, targetScale, counter);
			yield return null;
		}while(counter < 1);
	}

	/// <summary>
	/// The reverse of GrowEffect: scales down to zero and does not restore the original scale.
	/// </summary>
	public IEnumerator ShrinkEffect(Transform go, float speed)
	{
		float counter = 0f;
		Vector3 startScale = go.transform.localScale, targetScale = Vector3.zero;
				
		do
		{
			counter += Time.deltaTime * speed;
			Mathf.Clamp01(counter);
			if(go != null)
			go.transform.localScale = Vector3.Lerp(startScale, targetScale, counter);
			yield return null;
		}while(counter < 1);
	}
	
	/// <summary>
	/// After 0.8 seconds, swaps the flag material to Cave_Flag_ followed by the given number.
	/// SetUpgrade passes the tier index plus 2.
	/// </summary>
	public IEnumerator DelayedSpecularChange(int i)
	{
		yield return new WaitForSeconds(0.8f);
		
gameObject.transform.Find("Flag").renderer.material = (Material)Resources.Load("Materials/Cave/Cave_Flag_"+i);
	}

}
