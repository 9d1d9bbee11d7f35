using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the attacks and the monster armies of the world map. A plain singleton, so both lists
/// survive state changes; the scene objects (arrows, armies) are rebuilt by LevelState on load.
/// </summary>
public class AttackManager
{
	private static AttackManager instance;
	
	public List<Attack> attackList = new List<Attack>();
	
	public List<Army> monsterArmies = new List<Army>();
	
	// The tile each army steps to this week, planned by UpdateArmies and walked by MoveArmies.
	private Dictionary<Army, Tile> plannedSteps = new Dictionary<Army, Tile>();
	
	// Set when this week's steps start to be walked, so they are walked once.
	private bool stepsWalked;
	
	// Weeks a new army waits on its nest before it starts to march.
	private const int SPAWN_WAIT_TURNS = 1;
	
	// Seconds an army takes for one step.
	private const float STEP_SECONDS = 1f;
	
	public static AttackManager Instance()
	{
		if (instance == null)
		{
			instance = new AttackManager();
		}
		return instance;
	}
	
	public void Update()
	{
		foreach (Attack a in this.attackList)
		{
			if (a.arrow != null)
			{
				a.arrow.Update();
			}
		}
	}
	
	/// <summary>
	/// Weeks an attack takes: one tile a week, diagonals included, and at least 1.
	/// </summary>
	public static int TurnsBetween(Tile from, Tile to)
	{
		Vector3 d = to.tileArrayCoordinates - from.tileArrayCoordinates;
		return Mathf.Max(1, (int)Mathf.Max(Mathf.Abs(d.x), Mathf.Abs(d.y)));
	}
	
	public Attack AddAttack(City source, City target)
	{
		return this.AddAttack(source, null, target, null, TurnsBetween(TileOf(source), TileOf(target)), false);
	}
	
	public Attack AddAttack(City source, Army target)
	{
		return this.AddAttack(source, null, null, target, TurnsBetween(TileOf(source), target.currentTile), false);
	}
	
	public Attack AddAttack(City sourceCity, Army sourceArmy, City targetCity, Army targetArmy, int turns, bool beingFought)
	{
		Attack attack = new Attack();
		attack.sourceCity = sourceCity;
		attack.sourceArmy = sourceArmy;
		attack.targetCity = targetCity;
		attack.targetArmy = targetArmy;
		attack.turns = turns;
		attack.BeingFought = beingFought;
		// An army attacks only when its step brings it to its target, so its attack (a loaded one too)
		// means this week's steps were walked.
		if (sourceArmy != null)
		{
			this.stepsWalked = true;
		}
		
		GameObject arrowObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/AttackArrow"), attack.SourcePosition(), Quaternion.identity);
		attack.arrow = new AttackArrow(arrowObject, attack.SourcePosition(), attack.TargetPosition());
		
		// Marker and weeks label as in the attack notice popup; LevelState places and shows them.
		attack.frame = Master.UI_ATLAS2b.addSprite("AttackIndicator.png", 0, 0, 13);
		attack.frame.setSize(attack.frame.width * Master.uiScale2, attack.frame.height * Master.uiScale2);
		attack.frame.hidden = true;
		attack.label = Master.FONT1b.addTextInstance(turns.ToString(), 0, 0, 0.9f * Master.uiScale2, 15, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
		attack.label.parentUIObject = attack.frame;
		attack.label.positionFromTop(0.3f);
		attack.label.hidden = true;
		
		this.attackList.Add(attack);
		return attack;
	}
	
	public void RemoveAttack(int index)
	{
		Attack a = this.attackList[index];
		if (a.arrow != null)
		{
			UnityEngine.Object.Destroy(a.arrow.arrow);
		}
		a.label.destroy();
		a.frame.destroy();
		this.attackList.RemoveAt(index);
	}
	
	/// <summary>
	/// Cancels the orders against this city.
	/// </summary>
	public void RemoveAttack(City target)
	{
		for (int i = this.attackList.Count - 1; i >= 0; i--)
		{
			if (this.attackList[i].targetCity == target)
			{
				this.RemoveAttack(i);
			}
		}
	}
	
	/// <summary>
	/// Cancels the orders against this army.
	/// </summary>
	public void RemoveAttack(Army target)
	{
		for (int i = this.attackList.Count - 1; i >= 0; i--)
		{
			if (this.attackList[i].targetArmy == target)
			{
				this.RemoveAttack(i);
			}
		}
	}
	
	public void RemoveAllAttacks()
	{
		for (int i = this.attackList.Count - 1; i >= 0; i--)
		{
			this.RemoveAttack(i);
		}
	}
	
	public void RemoveAttacksWithCity(City c)
	{
		for (int i = this.attackList.Count - 1; i >= 0; i--)
		{
			if (this.attackList[i].sourceCity == c || this.attackList[i].targetCity == c)
			{
				this.RemoveAttack(i);
			}
		}
	}
	
	public void RemoveAttacksWithArmy(Army a)
	{
		for (int i = this.attackList.Count - 1; i >= 0; i--)
		{
			if (this.attackList[i].sourceArmy == a || this.attackList[i].targetArmy == a)
			{
				this.RemoveAttack(i);
			}
		}
	}
	
	public bool IsTileGettingAttacked(Tile t)
	{
		return this.attackList.Exists(a => a.TargetTile == t);
	}
	
	public bool IsCityGettingAttacked(City c)
	{
		return this.attackList.Exists(a => a.targetCity == c);
	}
	
	public bool IsCityAtWar(City c)
	{
		return this.attackList.Exists(a => a.targetCity == c || a.sourceCity == c);
	}
	
	public bool IsArmyGettingAttacked(Tile armyTile)
	{
		return this.attackList.Exists(a => a.targetArmy != null && a.targetArmy.currentTile == armyTile);
	}
	
	/// <summary>
	/// Called when leaving the map: the arrows go with the scene and are rebuilt when the attacks
	/// load again; the markers are hidden until the map shows them again.
	/// </summary>
	public void HideArrows()
	{
		foreach (Attack a in this.attackList)
		{
			if (a.arrow != null)
			{
				UnityEngine.Object.Destroy(a.arrow.arrow);
				a.arrow = null;
			}
			a.frame.hidden = true;
			a.label.hidden = true;
		}
	}
	
	public void OnTilesDiscovered(Tile center, int radius)
	{
		foreach (Army army in this.monsterArmies)
		{
			army.MakeVisible(army.currentTile.explored);
		}
	}
	
	/// <summary>
	/// A new army at the nest; a new spawn counts up armySpawnCounter, which sizes the next one.
	/// </summary>
	public Army AddArmy(MonsterNest nest, int size, bool newSpawn)
	{
		Army army = this.AddArmy(nest, null, TileOf(nest), null, SPAWN_WAIT_TURNS, size);
		if (newSpawn)
		{
			Profile.armySpawnCounter++;
		}
		return army;
	}
	
	public Army AddArmy(MonsterNest nest, List<UnitOutOfCombat> units, Tile start, Tile target, int waitTurns)
	{
		return this.AddArmy(nest, units, start, target, waitTurns, 0);
	}
	
	private Army AddArmy(MonsterNest nest, List<UnitOutOfCombat> units, Tile start, Tile target, int waitTurns, int extraUnits)
	{
		GameObject armyObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Army"), TilePosition(start), Quaternion.identity);
		Army army = armyObject.GetComponent<Army>();
		army.Init(nest, start, units, extraUnits);
		army.targetTile = target;
		army.WaitTurnsBeforeMove = waitTurns;
		this.monsterArmies.Add(army);
		return army;
	}
	
	public void RemoveArmy(Army a)
	{
		this.RemoveAttacksWithArmy(a);
		this.monsterArmies.Remove(a);
		this.plannedSteps.Remove(a);
		a.Destroy();
	}
	
	/// <summary>
	/// Once a week: waiting armies count down; the others aim at the nearest player city and plan
	/// one step towards it. An army already attacking stays where it is.
	/// </summary>
	public void UpdateArmies(List<City> playerCities)
	{
		this.plannedSteps.Clear();
		this.stepsWalked = false;
		foreach (Army army in this.monsterArmies)
		{
			if (army.WaitTurnsBeforeMove > 0)
			{
				army.WaitTurnsBeforeMove--;
				continue;
			}
			if (playerCities.Count == 0 || this.attackList.Exists(a => a.sourceArmy == army))
			{
				continue;
			}
			City targetCity = (army.targetTile != null) ? army.targetTile.cityOnThisTile : null;
			if (targetCity == null || targetCity.playerType != City.PlayerType.Player)
			{
				army.targetTile = TileOf(NearestCity(playerCities, army.currentTile));
			}
			this.plannedSteps[army] = NextTile(army.currentTile, army.targetTile);
		}
	}
	
	/// <summary>
	/// Called before the armies move. A map rebuilt before this week's steps are walked (after a
	/// battle, or in a game continued at the prompt of the player's own attack) has new armies
	/// without the steps planned for them: each marching army plans its step towards its saved
	/// target again. An army's attack marks the steps as walked (AddAttack).
	/// </summary>
	public bool AnArmyWillReachDestination()
	{
		if (!this.stepsWalked)
		{
			foreach (Army army in this.monsterArmies)
			{
				if (army.WaitTurnsBeforeMove == 0 && army.targetTile != null && army.targetTile != army.currentTile
					&& !this.plannedSteps.ContainsKey(army) && !this.attackList.Exists(a => a.sourceArmy == army))
				{
					this.plannedSteps[army] = NextTile(army.currentTile, army.targetTile);
				}
			}
			this.stepsWalked = true;
		}
		foreach (Army army in this.monsterArmies)
		{
			Tile next;
			if (this.plannedSteps.TryGetValue(army, out next) && next == army.targetTile)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Called each frame while it returns true: walks the planned steps. An army that reaches its
	/// target city attacks it with 0 weeks left, to be fought at once.
	/// </summary>
	public bool MoveArmies()
	{
		bool moving = false;
		foreach (Army army in this.monsterArmies)
		{
			Tile next;
			if (!this.plannedSteps.TryGetValue(army, out next))
			{
				continue;
			}
			moving = true;
			army.moveProgress += Time.deltaTime / STEP_SECONDS;
			if (army.moveProgress < 1f)
			{
				army.transform.position = Vector3.Lerp(TilePosition(army.currentTile), TilePosition(next), army.moveProgress);
				continue;
			}
			this.plannedSteps.Remove(army);
			army.moveProgress = 0f;
			army.currentTile = next;
			army.transform.position = TilePosition(next);
			army.MakeVisible(next.explored);
			army.UpdateLabel();
			foreach (Attack a in this.attackList)
			{
				if (a.arrow != null && (a.sourceArmy == army || a.targetArmy == army))
				{
					a.arrow.startPosition = a.SourcePosition();
					a.arrow.targetPosition = a.TargetPosition();
				}
			}
			if (next == army.targetTile && next.cityOnThisTile != null)
			{
				this.AddAttack(null, army, next.cityOnThisTile, null, 0, false);
			}
		}
		return moving;
	}
	
	private static Tile TileOf(City city)
	{
		return LevelState.mapTiles[(int)city.cityArrayCoordinates.x, (int)city.cityArrayCoordinates.y];
	}
	
	private static Vector3 TilePosition(Tile tile)
	{
		return new Vector3(tile.transform.position.x, tile.transform.position.y, -20f);
	}
	
	private static City NearestCity(List<City> cities, Tile tile)
	{
		City nearest = cities[0];
		foreach (City city in cities)
		{
			if ((city.cityArrayCoordinates - tile.tileArrayCoordinates).sqrMagnitude < (nearest.cityArrayCoordinates - tile.tileArrayCoordinates).sqrMagnitude)
			{
				nearest = city;
			}
		}
		return nearest;
	}
	
	/// <summary>
	/// One tile towards the target, diagonals included; the tile itself when already there.
	/// </summary>
	private static Tile NextTile(Tile from, Tile to)
	{
		int x = (int)from.tileArrayCoordinates.x + Math.Sign((int)to.tileArrayCoordinates.x - (int)from.tileArrayCoordinates.x);
		int y = (int)from.tileArrayCoordinates.y + Math.Sign((int)to.tileArrayCoordinates.y - (int)from.tileArrayCoordinates.y);
		return LevelState.mapTiles[x, y];
	}
}
