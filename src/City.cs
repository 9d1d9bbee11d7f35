/*
 * Represents one city on the world map. It tracks food stock and income, marks which cells of a
 * 5x5 grid around it are worked, restores its state from a '+'-separated save string, and builds
 * towers and upgrade tiers on its GameObject. Food comes in through UpdateResources, which sets
 * cityLevelUp once the stock reaches 100; CityBar reads the same fields through WillLevelUp and
 * ReadyToLevelUp. Tower layout depends on the static offset tables, the Farm upgrade and
 * workingShape, so CreateTowersArround must run before UpdateTowerPositions has anything to place.
 * Destroy and the point totals read LevelState.mapTiles over the same 5x5 window centred on
 * cityArrayCoordinates.
 */
using System;
using UnityEngine;

public class City : MonoBehaviour
{
	/// <summary>
	/// Static, so one flag covers every city: DropDownEffect sets it when it starts and clears it
	/// when the fall ends.
	/// </summary>
	public static bool fallingFromTheSky;

	/// <summary>
	/// Row offsets for the eight tower slots. The column offset of slot j is read from the same
	/// table at (j + 2) % 8, giving the clockwise ring (0,2), (1,1), (2,0), (1,-1), (0,-2),
	/// (-1,-1), (-2,0), (-1,1), a diamond of radius 2.
	/// </summary>
	private static readonly int[] clockwiseRows = new int[]
	{
		0,
		1,
		2,
		1,
		0,
		-1,
		-2,
		-1
	};

	/// <summary>
	/// Row offsets for the twelve tower slots used with the Farm upgrade. The column comes from
	/// index (j + 3) % 12, so slot 0 is (0,2), slot 1 is (1,2) and slot 2 is (2,1), and the ring
	/// covers every edge cell of the 5x5 grid except the four corners.
	/// </summary>
	private static readonly int[] clockwiseFarmRows = new int[]
	{
		0,
		1,
		2,
		2,
		2,
		1,
		0,
		-1,
		-2,
		-2,
		-2,
		-1
	};

	/// <summary>
	/// 5x5 grid centred on the city; SetWorkedTile writes 1 for worked cells and 2 for the centre.
	/// Destroy and the point totals map first index j and second index i to map tile (x + j - 2, y
	/// + i - 2).
	/// </summary>
	public int[,] workedTiles = new int[5, 5];

	/// <summary>
	/// Set by CityBar.LinkToCity to that bar's index plus one.
	/// </summary>
	public int buttonNumber;

	public float pixelRatio;

	private int upgradesTaken;

	public UISprite nameBanner;

	public UITextInstance nameBannerText;

	/// <summary>
	/// One random material per tower slot, chosen on the first CreateTowersArround and reused on
	/// every rebuild so the towers keep their look.
	/// </summary>
	private TuningParameters.MATERIALS_FOR_TOWERS[] towerMaterials;

	/// <summary>
	/// Subtracted from food by ReadyToLevelUp and CityBar, so the displayed stock lags behind food
	/// that is credited but not yet shown.
	/// </summary>
	public int foodNotYetVisible;

	/// <summary>
	/// Indexed by slot; an entry is null where the tile could not hold a tower, so index j always
	/// matches the offset tables.
	/// </summary>
	private GameObject[] towerObjects;

	public string cityName { get; set; }

	public int totalFoodGainedOverLifeTime { get; set; }

	public int food { get; set; }

	public int foodIncome { get; set; }

	public int foodUpkeep { get; set; }

	public int materialIncome { get; set; }

	public Vector3 cityArrayCoordinates { get; set; }

	public System.Collections.Generic.List<TuningParameters.City_Upgrade> upgrades { get; set; }

	public PlayerType playerType { get; set; }

	public TuningParameters.Shape workingShape { get; set; }

	public bool cityLevelUp { get; set; }

	public int feastsDone { get; set; }

	/// <summary>
	/// Marks the cells of the named shape. cross is the centre plus its four neighbours, field is
	/// the inner 3x3, largeCross is the inner 3x3 plus the four cells two steps out on each axis,
	/// and farmsCross is the whole grid minus its corners. Only none and largeCross reset the grid;
	/// the other shapes just write their own cells, so marks from an earlier call stay unless none
	/// is set first.
	/// </summary>
	public void SetWorkedTile(TuningParameters.Shape shape)
	{
		if (shape == TuningParameters.Shape.cross)
		{
			this.workedTiles[this.workedTiles.GetLength(0) / 2 - 1, this.workedTiles.GetLength(1) / 2] = 1;
			this.workedTiles[this.workedTiles.GetLength(0) / 2 + 1, this.workedTiles.GetLength(1) / 2] = 1;
			this.workedTiles[this.workedTiles.GetLength(0) / 2, this.workedTiles.GetLength(1) / 2 - 1] = 1;
			this.workedTiles[this.workedTiles.GetLength(0) / 2, this.workedTiles.GetLength(1) / 2 + 1] = 1;
			this.workedTiles[this.workedTiles.GetLength(0) / 2, this.workedTiles.GetLength(1) / 2] = 2;
		}
		else if (shape == TuningParameters.Shape.field)
		{
			for (int i = 1; i < this.workedTiles.GetLength(0) - 1; i++)
			{
				for (int j = 1; j < this.workedTiles.GetLength(1) - 1; j++)
				{
					this.workedTiles[i, j] = 1;
				}
			}
			this.workedTiles[this.workedTiles.GetLength(0) / 2, this.workedTiles.GetLength(1) / 2] = 2;
		}
		else if (shape == TuningParameters.Shape.none)
		{
			for (int k = 0; k < this.workedTiles.GetLength(0); k++)
			{
				for (int l = 0; l < this.workedTiles.GetLength(1); l++)
				{
					this.workedTiles[k, l] = 0;
				}
			}
		}
		else if (shape == TuningParameters.Shape.largeCross)
		{
			// Replaces the array with a fresh one, so every cell outside the pattern becomes 0.
			this.workedTiles = City.GetLargeCrossPattern();
		}
		else if (shape == TuningParameters.Shape.farmsCross)
		{
			for (int m = 1; m < this.workedTiles.GetLength(0) - 1; m++)
			{
				for (int n = 1; n < this.workedTiles.GetLength(1) - 1; n++)
				{
					if (m == this.workedTiles.GetLength(0) / 2 && n == this.workedTiles.GetLength(1) / 2)
					{
						this.workedTiles[m, n] = 2;
					}
					else
					{
						this.workedTiles[m, n] = 1;
					}
				}
			}
			// Adds the outer ring: the four axis cells at distance 2 and the eight cells beside
			// them, such as (0,1) and (0,3). Only the corners (0,0), (0,4), (4,0) and (4,4) stay
			// untouched.
			this.workedTiles[this.workedTiles.GetLength(0) / 2 - 2, this.workedTiles.GetLength(1) / 2] = 1;
			this.workedTiles[this.workedTiles.GetLength(0) / 2 + 2, this.workedTiles.GetLength(1) / 2] = 1;
			this.workedTiles[this.workedTiles.GetLength(0) / 2, this.workedTiles.GetLength(1) / 2 - 2] = 1;
			this.workedTiles[this.workedTiles.GetLength(0) / 2, this.workedTiles.GetLength(1) / 2 + 2] = 1;
			this.workedTiles[this.workedTiles.GetLength(0) / 2 - 2, this.workedTiles.GetLength(1) / 2 + 1] = 1;
			this.workedTiles[this.workedTiles.GetLength(0) / 2 - 2, this.workedTiles.GetLength(1) / 2 - 1] = 1;
			this.workedTiles[this.workedTiles.GetLength(0) / 2 + 2, this.workedTiles.GetLength(1) / 2 + 1] = 1;
			this.workedTiles[this.workedTiles.GetLength(0) / 2 + 2, this.workedTiles.GetLength(1) / 2 - 1] = 1;
			this.workedTiles[this.workedTiles.GetLength(0) / 2 - 1, this.workedTiles.GetLength(1) / 2 - 2] = 1;
			this.workedTiles[this.workedTiles.GetLength(0) / 2 + 1, this.workedTiles.GetLength(1) / 2 - 2] = 1;
			this.workedTiles[this.workedTiles.GetLength(0) / 2 - 1, this.workedTiles.GetLength(1) / 2 + 2] = 1;
			this.workedTiles[this.workedTiles.GetLength(0) / 2 + 1, this.workedTiles.GetLength(1) / 2 + 2] = 1;
		}
	}

	/// <summary>
	/// Builds a new 5x5 grid with 13 set cells: the inner 3x3 with the centre set to 2, plus (0,2),
	/// (4,2), (2,0) and (2,4).
	/// </summary>
	public static int[,] GetLargeCrossPattern()
	{
		int[,] array = new int[5, 5];
		for (int i = 1; i < array.GetLength(0) - 1; i++)
		{
			for (int j = 1; j < array.GetLength(1) - 1; j++)
			{
				if (i == array.GetLength(0) / 2 && j == array.GetLength(1) / 2)
				{
					array[i, j] = 2;
				}
				else
				{
					array[i, j] = 1;
				}
			}
		}
		array[array.GetLength(0) / 2 - 2, array.GetLength(1) / 2] = 1;
		array[array.GetLength(0) / 2 + 2, array.GetLength(1) / 2] = 1;
		array[array.GetLength(0) / 2, array.GetLength(1) / 2 - 2] = 1;
		array[array.GetLength(0) / 2, array.GetLength(1) / 2 + 2] = 1;
		return array;
	}

	/// <summary>
	/// Stores the raw incomes, then adds the city-count-adjusted income to the lifetime total on
	/// every call, but to the food stock only when collect is true. Reaching 100 food sets
	/// cityLevelUp and subtracts 100 once. For example, 90 stored plus 15 income gives 105, which
	/// becomes 5 with the flag set; the flag is not cleared here.
	/// </summary>
	public void UpdateResources(int foodLoad, int cityMaterialIncome, int cityCount, bool collect)
	{
		this.foodIncome = foodLoad;
		this.materialIncome = cityMaterialIncome;
		int effectiveFoodIncome = this.GetEffectiveFoodIncome(cityCount);
		this.totalFoodGainedOverLifeTime += effectiveFoodIncome;
		if (collect)
		{
			this.food += effectiveFoodIncome;
			if (this.food >= 100)
			{
				this.cityLevelUp = true;
				this.food -= 100;
			}
		}
	}

	public int GetEffectiveFoodIncome(int playerCityCount)
	{
		return City.GetEffectiveFoodIncome(this.foodIncome, playerCityCount);
	}

	/// <summary>
	/// Cuts income by 20% for two cities and by 40% for three, rounding up; a count of 1, 0 or
	/// above 3 keeps the full income. Income 7 with 3 cities gives ceil(4.2) = 5, and with 2 cities
	/// ceil(5.6) = 6. Any positive income therefore yields at least 1.
	/// </summary>
	public static int GetEffectiveFoodIncome(int foodIncome, int playerCityCount)
	{
		float num = 0f;
		if (playerCityCount == 1)
		{
			num = 0f;
		}
		else if (playerCityCount == 2)
		{
			num = 20f;
		}
		else if (playerCityCount == 3)
		{
			num = 40f;
		}
		return Mathf.CeilToInt((float)foodIncome * (100f - num) / 100f);
	}

	public bool WillLevelUp()
	{
		return this.cityLevelUp;
	}

	/// <summary>
	/// True only once a level-up is pending and the shown food no longer lags, meaning food minus
	/// foodNotYetVisible is not negative.
	/// </summary>
	public bool ReadyToLevelUp()
	{
		return this.cityLevelUp && this.food - this.foodNotYetVisible >= 0;
	}

	/// <summary>
	/// Hides all three tier renderers, then re-enables one per upgrade, up to three, loading each
	/// tier's material by the Upgrade_Materials name that has the same numeric value as the
	/// upgrade. transform ends as the highest tier shown, and GrowEffect animates it when instant
	/// is false.
	/// </summary>
	public void SetUpgrade(bool instant)
	{
		base.gameObject.transform.Find("Tier_1").renderer.enabled = false;
		base.gameObject.transform.Find("Tier_2").renderer.enabled = false;
		base.gameObject.transform.Find("Tier_3").renderer.enabled = false;
		Transform transform = null;
		for (int i = 0; i < this.upgrades.Count; i++)
		{
			if (i < 3)
			{
				transform = base.gameObject.transform.Find("Tier_" + (i + 1));
				base.gameObject.transform.Find("Tier_" + (i + 1)).renderer.enabled = true;
				int num = (int)this.upgrades[i];
				base.gameObject.transform.Find("Tier_" + (i + 1)).renderer.material = (Resources.Load("materials/Cities/" + (TuningParameters.Upgrade_Materials)num) as Material);
			}
		}
		float num2 = 1f;
		// Sets the city's scale to 185 units times pixelRatio on both map axes; num2 is a fixed
		// factor of 1.
		base.transform.localScale = new Vector3(this.pixelRatio * 185f * num2, 1f, this.pixelRatio * 185f * num2);
		if (!instant)
		{
			base.StartCoroutine(this.GrowEffect(transform));
		}
	}

	/// <summary>
	/// Restores state from fields joined by '+' in this order: name, lifetime food, food, food
	/// income, upkeep, material income, coordinates, '/'-separated upgrades, player type, shape,
	/// level-up flag, feasts done. A missing tail of fields leaves the current values. A field that
	/// fails to parse is skipped but still uses up its slot, so later fields keep their positions.
	/// </summary>
	public void SetVariablesFromString(string input)
	{
		string[] array = input.Split(new char[]
		{
			'+'
		});
		// The upgrade list is always replaced, so a string without upgrades leaves the city with
		// none.
		this.upgrades = new System.Collections.Generic.List<TuningParameters.City_Upgrade>();
		this.upgrades.Clear();
		int num = 0;
		if (array.Length > num)
		{
			this.cityName = array[num++];
		}
		// This local serves as the parse target for every integer field below.
		int totalFoodGainedOverLifeTime;
		if (array.Length > num)
		{
			if (int.TryParse(array[num++], out totalFoodGainedOverLifeTime))
			{
				this.totalFoodGainedOverLifeTime = totalFoodGainedOverLifeTime;
			}
		}
		if (array.Length > num)
		{
			if (int.TryParse(array[num++], out totalFoodGainedOverLifeTime))
			{
				this.food = totalFoodGainedOverLifeTime;
			}
		}
		if (array.Length > num)
		{
			if (int.TryParse(array[num++], out totalFoodGainedOverLifeTime))
			{
				this.foodIncome = totalFoodGainedOverLifeTime;
			}
		}
		if (array.Length > num)
		{
			if (int.TryParse(array[num++], out totalFoodGainedOverLifeTime))
			{
				this.foodUpkeep = totalFoodGainedOverLifeTime;
			}
		}
		if (array.Length > num)
		{
			if (int.TryParse(array[num++], out totalFoodGainedOverLifeTime))
			{
				this.materialIncome = totalFoodGainedOverLifeTime;
			}
		}
		if (array.Length > num)
		{
			this.cityArrayCoordinates = SaveAndLoad.ConvertStringToVector3(array[num++]);
		}
		if (array.Length > num)
		{
			string input2 = array[num++];
			// An empty upgrade field yields no upgrades; names that fail to parse are dropped one
			// by one.
			if (input2.Length > 0)
			{
				string[] array2 = input2.Split(new char[]
				{
					'/'
				});
				for (int i = 0; i < array2.Length; i++)
				{
					TuningParameters.City_Upgrade item;
					if (SaveAndLoad.TryParse<TuningParameters.City_Upgrade>(array2[i], out item))
					{
						this.upgrades.Add(item);
					}
				}
			}
		}
		if (array.Length > num)
		{
			City.PlayerType playerType;
			if (SaveAndLoad.TryParse<City.PlayerType>(array[num++], out playerType))
			{
				this.playerType = playerType;
			}
		}
		if (array.Length > num)
		{
			TuningParameters.Shape shape;
			if (SaveAndLoad.TryParse<TuningParameters.Shape>(array[num++], out shape))
			{
				this.workingShape = shape;
			}
		}
		if (array.Length > num)
		{
			this.cityLevelUp = SaveAndLoad.ConvertStringToBoolean(array[num++]);
		}
		// Refreshes the tier visuals from the newly parsed upgrades, without the grow animation,
		// before reading the optional last field.
		this.SetUpgrade(true);
		if (array.Length > num)
		{
			if (int.TryParse(array[num++], out totalFoodGainedOverLifeTime))
			{
				this.feastsDone = totalFoodGainedOverLifeTime;
			}
		}
	}

	/// <summary>
	/// Coroutine that plays the founding sound and holds for 0.575 s. It then moves the city
	/// linearly from startPosition to targetPosition over 0.5 s, with counter rising by 2 per
	/// second and clamped to 1. At the end it reapplies the rotation captured after the wait. On
	/// High or Medium quality it spawns a particle effect at the landing point with z -8 and
	/// destroys it after 5 s.
	/// </summary>
	public System.Collections.IEnumerator DropDownEffect(Vector3 startPosition, Vector3 targetPosition)
	{
		SoundManager.Instance().PlayDelayedSoundClip("City Founding", false, 0f);
		City.fallingFromTheSky = true;
		yield return new WaitForSeconds(0.575f);
		float counter = 0f;
		Vector3 startEulerAngles = base.transform.eulerAngles;
		do
		{
			counter += Time.deltaTime * 2f;
			counter = Mathf.Clamp01(counter);
			base.transform.position = Vector3.Lerp(startPosition, targetPosition, counter);
			yield return null;
		}
		while (counter < 1f);
		base.transform.rotation = Quaternion.Euler(startEulerAngles);
		City.fallingFromTheSky = false;
		if (Quality.LEVEL == Quality.QualityType.High || Quality.LEVEL == Quality.QualityType.Medium)
		{
			GameObject cityCreation = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/WorldMap/CityCreation"), new Vector3(base.transform.position.x, base.transform.position.y, -8f), Quaternion.Euler(new Vector3(180f, 0f, 0f))) as GameObject;
			UnityEngine.Object.Destroy(cityCreation, 5f);
		}
		yield break;
	}

	/// <summary>
	/// Builds towers around the city: 12 ring slots with the Farm upgrade, otherwise 8. A tower is
	/// placed only when the map tile at city coordinates plus the slot offset lies inside the map
	/// and passes CanHaveTower. Towers are named City_Tower1, City_Tower2 and so on, parented to
	/// the city and given the slot's stored material. Final positions come from
	/// UpdateTowerPositions; UpdateTowersAround destroys earlier towers before calling this.
	/// </summary>
	public void CreateTowersArround()
	{
		if (this.towerMaterials == null)
		{
			this.towerMaterials = new TuningParameters.MATERIALS_FOR_TOWERS[12];
			for (int i = 0; i < this.towerMaterials.Length; i++)
			{
				this.towerMaterials[i] = TuningParameters.GetRandomEnum<TuningParameters.MATERIALS_FOR_TOWERS>();
			}
		}
		int num = Mathf.RoundToInt(this.cityArrayCoordinates.x);
		int num2 = Mathf.RoundToInt(this.cityArrayCoordinates.y);
		Tile[,] mapTiles = LevelState.mapTiles;
		bool flag = this.upgrades.Contains(TuningParameters.City_Upgrade.Farm);
		int num3 = flag ? 12 : 8;
		this.towerObjects = new GameObject[num3];
		for (int j = 0; j < num3; j++)
		{
			int i;
			int num4;
			if (flag)
			{
				i = City.clockwiseFarmRows[j];
				num4 = City.clockwiseFarmRows[(j + 3) % num3];
			}
			else
			{
				i = City.clockwiseRows[j];
				num4 = City.clockwiseRows[(j + 2) % num3];
			}
			int num5 = num + i;
			int num6 = num2 + num4;
			// Offsets that fall off the map edge leave an empty slot instead of indexing outside
			// the array.
			bool flag2 = num5 >= 0 && num5 < mapTiles.GetLength(0) && num6 >= 0 && num6 < mapTiles.GetLength(1);
			bool flag3 = flag2 && this.CanHaveTower(mapTiles[num5, num6]);
			if (flag3)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("prefabs/City_Tower"), new Vector3(0f, 0f, 0f), Quaternion.Euler(90f, 180f, 0f)) as GameObject;
				gameObject.name = "City_Tower" + (j + 1).ToString();
				gameObject.transform.localScale = new Vector3(TuningParameters.TOWER_SIZE.x * 0.8f, 1f, TuningParameters.TOWER_SIZE.y * 0.8f);
				gameObject.transform.renderer.material = (Resources.Load("materials/Towers/" + this.towerMaterials[j]) as Material);
				gameObject.transform.parent = base.transform;
				this.towerObjects[j] = gameObject;
			}
			else
			{
				this.towerObjects[j] = null;
			}
		}
		this.UpdateTowerPositions();
	}

	/// <summary>
	/// Places existing towers relative to the city's current position. For farmsCross, each ring
	/// offset becomes a world offset by looking up its size in the table (0 gives 0, 1 gives 125, 2
	/// gives 230) and keeping its sign, so slot 1 at (1,2) lands at (+125, +230). Other shapes put
	/// slot j at j * 45 degrees clockwise from straight up. The radius comes from TOWER_ROTATIONS,
	/// chosen by shape and by whether j is even (axis slots) or odd (diagonal slots); shapes with
	/// no entry give radius 0.
	/// </summary>
	private void UpdateTowerPositions()
	{
		Vector3 vector = base.transform.position;
		if (this.workingShape == TuningParameters.Shape.farmsCross)
		{
			float[] array = new float[]
			{
				0f,
				125f,
				230f,
				240f
			};
			for (int i = 0; i < this.towerObjects.Length; i++)
			{
				int num = City.clockwiseFarmRows[i];
				int num2 = City.clockwiseFarmRows[(i + 3) % 12];
				GameObject gameObject = this.towerObjects[i];
				if (gameObject != null)
				{
					Vector3 b = new Vector3(Mathf.Sign((float)num) * array[Mathf.Abs(num)], Mathf.Sign((float)num2) * array[Mathf.Abs(num2)]);
					gameObject.transform.position = vector + b;
				}
			}
		}
		else
		{
			for (int j = 0; j < this.towerObjects.Length; j++)
			{
				GameObject gameObject2 = this.towerObjects[j];
				if (gameObject2 != null)
				{
					float num3 = 0f;
					if (j % 2 == 0)
					{
						if (this.workingShape == TuningParameters.Shape.largeCross)
						{
							num3 = TuningParameters.TOWER_ROTATIONS[0];
						}
						else if (this.workingShape == TuningParameters.Shape.field)
						{
							num3 = TuningParameters.TOWER_ROTATIONS[1];
						}
						else if (this.workingShape == TuningParameters.Shape.farmsCross)
						{
							num3 = TuningParameters.TOWER_ROTATIONS[4];
						}
					}
					else if (this.workingShape == TuningParameters.Shape.largeCross)
					{
						num3 = TuningParameters.TOWER_ROTATIONS[2];
					}
					else if (this.workingShape == TuningParameters.Shape.field)
					{
						num3 = TuningParameters.TOWER_ROTATIONS[3];
					}
					else if (this.workingShape == TuningParameters.Shape.farmsCross)
					{
						num3 = TuningParameters.TOWER_ROTATIONS[5];
					}
					float num4 = (float)j * 45f;
					// 0.017453292 converts degrees to radians; using (sin, cos) makes slot 0 point
					// along +y and slot 2 along +x.
					Vector3 b2 = new Vector3(Mathf.Sin(0.017453292f * num4), Mathf.Cos(0.017453292f * num4), 0f);
					gameObject2.transform.position = vector + b2 * num3;
				}
			}
		}
	}

	/// <summary>
	/// Destroys the current towers, then rebuilds them from the current upgrades and tiles while
	/// keeping the stored materials.
	/// </summary>
	public void UpdateTowersAround()
	{
		if (this.towerObjects != null)
		{
			GameObject[] array = this.towerObjects;
			for (int i = 0; i < array.Length; i++)
			{
				GameObject obj = array[i];
				UnityEngine.Object.Destroy(obj);
			}
		}
		this.CreateTowersArround();
	}

	/// <summary>
	/// Releases only those tiles in the 5x5 window whose work range points to this city, so
	/// neighbouring cities keep their claims. Then clears the grid, the map tile's city reference
	/// and the GameObject, and destroys the banner sprite and text.
	/// </summary>
	public void Destroy()
	{
		for (int i = 0; i < this.workedTiles.GetLength(1); i++)
		{
			for (int j = 0; j < this.workedTiles.GetLength(0); j++)
			{
				int num = (int)this.cityArrayCoordinates.x + j - this.workedTiles.GetLength(0) / 2;
				int num2 = (int)this.cityArrayCoordinates.y + i - this.workedTiles.GetLength(1) / 2;
				if (LevelState.mapTiles[num, num2].inCityWorkRange == this)
				{
					LevelState.mapTiles[num, num2].inCityWorkRange = null;
				}
			}
		}
		this.SetWorkedTile(TuningParameters.Shape.none);
		int num3 = (int)this.cityArrayCoordinates.x;
		int num4 = (int)this.cityArrayCoordinates.y;
		LevelState.mapTiles[num3, num4].cityOnThisTile = null;
		UnityEngine.Object.Destroy(base.gameObject);
		if (this.nameBanner != null)
		{
			this.nameBanner.destroy();
			this.nameBanner = null;
		}
		if (this.nameBannerText != null)
		{
			this.nameBannerText.destroy();
			this.nameBannerText = null;
		}
	}

	/// <summary>
	/// Scales the tier from zero back to its starting scale over about a third of a second,
	/// repositioning towers every frame so they follow the growing tier. Vector3.Lerp clamps its
	/// factor, so the last frame lands on the target scale even if counter passes 1.
	/// </summary>
	private System.Collections.IEnumerator GrowEffect(Transform go)
	{
		float counter = 0f;
		Vector3 startScale = Vector3.zero;
		Vector3 targetScale = go.transform.localScale;
		go.transform.localScale = startScale;
		do
		{
			counter += Time.deltaTime * 3f;
			Mathf.Clamp01(counter);
			go.transform.localScale = Vector3.Lerp(startScale, targetScale, counter);
			this.UpdateTowerPositions();
			yield return null;
		}
		while (counter < 1f);
		yield break;
	}

	/// <summary>
	/// A tile can hold a tower only if it is not desolate, is not water and has no ruin.
	/// </summary>
	private bool CanHaveTower(Tile tile)
	{
		TuningParameters.Type currentType = tile.currentType;
		return !tile.desolate && currentType != TuningParameters.Type.Water && tile.ruinOnThisTile == null;
	}

	/// <summary>
	/// Sums ExtraCommands over structures on tiles in the 5x5 window that this city has claimed;
	/// tiles claimed by other cities, or without a structure, add nothing.
	/// </summary>
	public int TotalExtraCommandPoints()
	{
		int num = 0;
		for (int i = 0; i < this.workedTiles.GetLength(1); i++)
		{
			for (int j = 0; j < this.workedTiles.GetLength(0); j++)
			{
				int num2 = (int)this.cityArrayCoordinates.x + j - this.workedTiles.GetLength(0) / 2;
				int num3 = (int)this.cityArrayCoordinates.y + i - this.workedTiles.GetLength(1) / 2;
				if (LevelState.mapTiles[num2, num3].inCityWorkRange == this && LevelState.mapTiles[num2, num3].structure != null)
				{
					num += LevelState.mapTiles[num2, num3].structure.ExtraCommands;
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Uses the same window and claim test as TotalExtraCommandPoints but sums ExtraRedraws.
	/// </summary>
	public int TotalExtraRedrawPoints()
	{
		int num = 0;
		for (int i = 0; i < this.workedTiles.GetLength(1); i++)
		{
			for (int j = 0; j < this.workedTiles.GetLength(0); j++)
			{
				int num2 = (int)this.cityArrayCoordinates.x + j - this.workedTiles.GetLength(0) / 2;
				int num3 = (int)this.cityArrayCoordinates.y + i - this.workedTiles.GetLength(1) / 2;
				if (LevelState.mapTiles[num2, num3].inCityWorkRange == this && LevelState.mapTiles[num2, num3].structure != null)
				{
					num += LevelState.mapTiles[num2, num3].structure.ExtraRedraws;
				}
			}
		}
		return num;
	}

	public enum PlayerType
	{
		Player,
		Monster,
		Count,
		Initial
	}
}
