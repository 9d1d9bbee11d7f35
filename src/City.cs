using System;
using UnityEngine;

/// <summary>
/// A settlement on the map: holds its 5x5 worked-tile grid centred on its own tile, its food store
/// and upgrades, and the decorative towers placed around it.
/// </summary>
public class City : MonoBehaviour
{
	public static bool fallingFromTheSky;

	/// <summary>
	/// Row offsets for the 8 tiles of the ring around the city, in clockwise order; the column
	/// offset for entry j is read two steps ahead, at (j + 2) % 8.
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
	/// Row offsets for the 12 tower spots used with the Farm upgrade; the column offset for entry j
	/// is read three steps ahead, at (j + 3) % 12.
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
	/// Grid centred on the city tile: 2 marks the city itself, 1 a worked tile, 0 an unworked one.
	/// Index [2,2] is the city.
	/// </summary>
	public int[,] workedTiles = new int[5, 5];

	public int buttonNumber;

	public float pixelRatio;

	private int upgradesTaken;

	public UISprite nameBanner;

	public UITextInstance nameBannerText;

	private TuningParameters.MATERIALS_FOR_TOWERS[] towerMaterials;

	public int foodNotYetVisible;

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
	/// Writes the given shape into the grid. Only none clears it first; cross, field and farmsCross
	/// overwrite cells on top of the current contents, so switching to a smaller shape can leave
	/// old cells set.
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
			// Replaces the array outright, so any other reference to the old grid is left stale.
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
			// The twelve single cells below extend the inner 3x3 out to distance 2 along each
			// side, giving 21 worked cells: everything except the four corners.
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
	/// Inner 3x3 plus the four tiles two steps away along the axes: 13 cells, with the city at
	/// [2,2].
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
	/// The lifetime total counts food even when collect is false. Crossing 100 raises the level-up
	/// flag and carries the remainder, for example 95 + 12 leaves 7. Only one level is taken per
	/// call, so a single very large gain can stay at 100 or above.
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

	/// <summary>
	/// Income is scaled down by the player's city count. With 1 city it is kept whole, with 2
	/// cities cut by 20% and with 3 cities cut by 40%, rounding up, so 7 becomes ceil(5.6) = 6 at 2
	/// cities. Any other count, 0 or 4 and above included, gets no cut.
	/// </summary>
	public int GetEffectiveFoodIncome(int playerCityCount)
	{
		return City.GetEffectiveFoodIncome(this.foodIncome, playerCityCount);
	}

	public static int GetEffectiveFoodIncome(int foodIncome, int playerCityCount)
	{
		float cutPercent = 0f;
		if (playerCityCount == 1)
		{
			cutPercent = 0f;
		}
		else if (playerCityCount == 2)
		{
			cutPercent = 20f;
		}
		else if (playerCityCount == 3)
		{
			cutPercent = 40f;
		}
		return Mathf.CeilToInt(foodIncome * (100f - cutPercent) / 100f);
	}

	public bool WillLevelUp()
	{
		return this.cityLevelUp;
	}

	/// <summary>
	/// Food added but not yet shown to the player keeps the level-up from being presented until the
	/// display has caught up.
	/// </summary>
	public bool ReadyToLevelUp()
	{
		return this.cityLevelUp && this.food - this.foodNotYetVisible >= 0;
	}

	/// <summary>
	/// Shows one tier mesh for each of the first three upgrades, with a material chosen by the
	/// upgrade's numeric value. Further upgrades are ignored.
	/// </summary>
	public void SetUpgrade(bool instant)
	{
		base.gameObject.transform.Find("Tier_1").renderer.enabled = false;
		base.gameObject.transform.Find("Tier_2").renderer.enabled = false;
		base.gameObject.transform.Find("Tier_3").renderer.enabled = false;
		Transform highestTier = null;
		for (int i = 0; i < this.upgrades.Count; i++)
		{
			if (i < 3)
			{
				highestTier = base.gameObject.transform.Find("Tier_" + (i + 1));
				base.gameObject.transform.Find("Tier_" + (i + 1)).renderer.enabled = true;
				int materialIndex = (int)this.upgrades[i];
				base.gameObject.transform.Find("Tier_" + (i + 1)).renderer.material = (Resources.Load("materials/Cities/" + (TuningParameters.Upgrade_Materials)materialIndex) as Material);
			}
		}
		base.transform.localScale = new Vector3(this.pixelRatio * 185f, 1f, this.pixelRatio * 185f);
		if (!instant)
		{
			// The grow animation runs on the highest visible tier. It needs at least one upgrade,
			// since with none the transform passed in is null.
			base.StartCoroutine(this.GrowEffect(highestTier));
		}
	}

	/// <summary>
	/// Reads the '+'-separated save record in a fixed order: name, lifetime food, food, income,
	/// upkeep, material income, coordinates, '/'-separated upgrades, player type, shape, level-up
	/// flag, feasts. Fields that are missing or fail to parse keep their current value, but
	/// upgrades are always reset to an empty list.
	/// </summary>
	public void SetVariablesFromString(string input)
	{
		string[] fields = input.Split(new char[]
		{
			'+'
		});
		this.upgrades = new System.Collections.Generic.List<TuningParameters.City_Upgrade>();
		this.upgrades.Clear();
		int index = 0;
		if (fields.Length > index)
		{
			this.cityName = fields[index++];
		}
		int parsed;
		if (fields.Length > index)
		{
			if (int.TryParse(fields[index++], out parsed))
			{
				this.totalFoodGainedOverLifeTime = parsed;
			}
		}
		if (fields.Length > index)
		{
			if (int.TryParse(fields[index++], out parsed))
			{
				this.food = parsed;
			}
		}
		if (fields.Length > index)
		{
			if (int.TryParse(fields[index++], out parsed))
			{
				this.foodIncome = parsed;
			}
		}
		if (fields.Length > index)
		{
			if (int.TryParse(fields[index++], out parsed))
			{
				this.foodUpkeep = parsed;
			}
		}
		if (fields.Length > index)
		{
			if (int.TryParse(fields[index++], out parsed))
			{
				this.materialIncome = parsed;
			}
		}
		if (fields.Length > index)
		{
			this.cityArrayCoordinates = SaveAndLoad.ConvertStringToVector3(fields[index++]);
		}
		if (fields.Length > index)
		{
			string upgradesField = fields[index++];
			if (upgradesField.Length > 0)
			{
				string[] upgradeNames = upgradesField.Split(new char[]
				{
					'/'
				});
				for (int i = 0; i < upgradeNames.Length; i++)
				{
					TuningParameters.City_Upgrade item;
					if (SaveAndLoad.TryParse<TuningParameters.City_Upgrade>(upgradeNames[i], out item))
					{
						this.upgrades.Add(item);
					}
				}
			}
		}
		if (fields.Length > index)
		{
			City.PlayerType playerType;
			if (SaveAndLoad.TryParse<City.PlayerType>(fields[index++], out playerType))
			{
				this.playerType = playerType;
			}
		}
		if (fields.Length > index)
		{
			TuningParameters.Shape shape;
			if (SaveAndLoad.TryParse<TuningParameters.Shape>(fields[index++], out shape))
			{
				this.workingShape = shape;
			}
		}
		if (fields.Length > index)
		{
			this.cityLevelUp = SaveAndLoad.ConvertStringToBoolean(fields[index++]);
		}
		// Called before feasts are read, so the tier visuals follow the upgrades just loaded. The
		// feasts field being absent does not affect this.
		this.SetUpgrade(true);
		if (fields.Length > index)
		{
			if (int.TryParse(fields[index++], out parsed))
			{
				this.feastsDone = parsed;
			}
		}
	}

	public System.Collections.IEnumerator DropDownEffect(Vector3 startPosition, Vector3 targetPosition)
	{
		SoundManager.Instance().PlayDelayedSoundClip("City Founding", false, 0f);
		// A static flag shared by all cities; it stays set while any drop is in progress.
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
		// Puts back the rotation captured before the drop, undoing any tilt applied during the
		// fall.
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
	/// Tower materials are rolled only once per city, so rebuilding the towers keeps the same look.
	/// With the Farm upgrade there are 12 spots, otherwise 8. Spots that fall off the map, or on
	/// tiles that cannot hold a tower, stay null.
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
		int cityX = Mathf.RoundToInt(this.cityArrayCoordinates.x);
		int cityY = Mathf.RoundToInt(this.cityArrayCoordinates.y);
		Tile[,] mapTiles = LevelState.mapTiles;
		bool hasFarm = this.upgrades.Contains(TuningParameters.City_Upgrade.Farm);
		int towerCount = hasFarm ? 12 : 8;
		this.towerObjects = new GameObject[towerCount];
		for (int j = 0; j < towerCount; j++)
		{
			int offsetX;
			int offsetY;
			if (hasFarm)
			{
				offsetX = City.clockwiseFarmRows[j];
				offsetY = City.clockwiseFarmRows[(j + 3) % towerCount];
			}
			else
			{
				offsetX = City.clockwiseRows[j];
				offsetY = City.clockwiseRows[(j + 2) % towerCount];
			}
			int tileX = cityX + offsetX;
			int tileY = cityY + offsetY;
			bool onMap = tileX >= 0 && tileX < mapTiles.GetLength(0) && tileY >= 0 && tileY < mapTiles.GetLength(1);
			bool towerFits = onMap && this.CanHaveTower(mapTiles[tileX, tileY]);
			if (towerFits)
			{
				GameObject tower = UnityEngine.Object.Instantiate(Resources.Load("prefabs/City_Tower"), new Vector3(0f, 0f, 0f), Quaternion.Euler(90f, 180f, 0f)) as GameObject;
				tower.name = "City_Tower" + (j + 1).ToString();
				tower.transform.localScale = new Vector3(TuningParameters.TOWER_SIZE.x * 0.8f, 1f, TuningParameters.TOWER_SIZE.y * 0.8f);
				tower.transform.renderer.material = (Resources.Load("materials/Towers/" + this.towerMaterials[j]) as Material);
				tower.transform.parent = base.transform;
				this.towerObjects[j] = tower;
			}
			else
			{
				this.towerObjects[j] = null;
			}
		}
		this.UpdateTowerPositions();
	}

	/// <summary>
	/// Under farmsCross the towers sit at fixed offsets, indexed by ring distance and mirrored by
	/// sign, so a row of -2 gives -230. Other shapes place tower j at 45*j degrees on a circle,
	/// using a radius that depends on the shape and on whether j is even or odd. Any other shape
	/// gets a radius of 0.
	/// </summary>
	private void UpdateTowerPositions()
	{
		Vector3 cityPosition = base.transform.position;
		if (this.workingShape == TuningParameters.Shape.farmsCross)
		{
			float[] ringOffsets = new float[]
			{
				0f,
				125f,
				230f,
				240f
			};
			for (int i = 0; i < this.towerObjects.Length; i++)
			{
				int offsetX = City.clockwiseFarmRows[i];
				int offsetY = City.clockwiseFarmRows[(i + 3) % 12];
				GameObject tower = this.towerObjects[i];
				if (tower != null)
				{
					Vector3 offset = new Vector3(Mathf.Sign(offsetX) * ringOffsets[Mathf.Abs(offsetX)], Mathf.Sign(offsetY) * ringOffsets[Mathf.Abs(offsetY)]);
					tower.transform.position = cityPosition + offset;
				}
			}
		}
		else
		{
			for (int j = 0; j < this.towerObjects.Length; j++)
			{
				GameObject tower = this.towerObjects[j];
				if (tower != null)
				{
					float radius = 0f;
					if (j % 2 == 0)
					{
						if (this.workingShape == TuningParameters.Shape.largeCross)
						{
							radius = TuningParameters.TOWER_ROTATIONS[0];
						}
						else if (this.workingShape == TuningParameters.Shape.field)
						{
							radius = TuningParameters.TOWER_ROTATIONS[1];
						}
						else if (this.workingShape == TuningParameters.Shape.farmsCross)
						{
							radius = TuningParameters.TOWER_ROTATIONS[4];
						}
					}
					else if (this.workingShape == TuningParameters.Shape.largeCross)
					{
						radius = TuningParameters.TOWER_ROTATIONS[2];
					}
					else if (this.workingShape == TuningParameters.Shape.field)
					{
						radius = TuningParameters.TOWER_ROTATIONS[3];
					}
					else if (this.workingShape == TuningParameters.Shape.farmsCross)
					{
						radius = TuningParameters.TOWER_ROTATIONS[5];
					}
					float angle = j * 45f;
					Vector3 direction = new Vector3(Mathf.Sin(Mathf.Deg2Rad * angle), Mathf.Cos(Mathf.Deg2Rad * angle), 0f);
					tower.transform.position = cityPosition + direction * radius;
				}
			}
		}
	}

	public void UpdateTowersAround()
	{
		if (this.towerObjects != null)
		{
			for (int i = 0; i < this.towerObjects.Length; i++)
			{
				UnityEngine.Object.Destroy(this.towerObjects[i]);
			}
		}
		this.CreateTowersArround();
	}

	/// <summary>
	/// Frees only the tiles in the 5x5 area that point back to this city. It assumes the whole area
	/// lies inside the map.
	/// </summary>
	public void Destroy()
	{
		for (int i = 0; i < this.workedTiles.GetLength(1); i++)
		{
			for (int j = 0; j < this.workedTiles.GetLength(0); j++)
			{
				int tileX = (int)this.cityArrayCoordinates.x + j - this.workedTiles.GetLength(0) / 2;
				int tileY = (int)this.cityArrayCoordinates.y + i - this.workedTiles.GetLength(1) / 2;
				if (LevelState.mapTiles[tileX, tileY].inCityWorkRange == this)
				{
					LevelState.mapTiles[tileX, tileY].inCityWorkRange = null;
				}
			}
		}
		this.SetWorkedTile(TuningParameters.Shape.none);
		int cityX = (int)this.cityArrayCoordinates.x;
		int cityY = (int)this.cityArrayCoordinates.y;
		LevelState.mapTiles[cityX, cityY].cityOnThisTile = null;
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

	private System.Collections.IEnumerator GrowEffect(Transform go)
	{
		float counter = 0f;
		Vector3 startScale = Vector3.zero;
		Vector3 targetScale = go.transform.localScale;
		go.transform.localScale = startScale;
		do
		{
			counter += Time.deltaTime * 3f;
			// Both the pop-in and the tower placement are re-applied on every frame.
			Mathf.Clamp01(counter);
			go.transform.localScale = Vector3.Lerp(startScale, targetScale, counter);
			this.UpdateTowerPositions();
			yield return null;
		}
		while (counter < 1f);
		yield break;
	}

	private bool CanHaveTower(Tile tile)
	{
		TuningParameters.Type currentType = tile.currentType;
		return !tile.desolate && currentType != TuningParameters.Type.Water && tile.ruinOnThisTile == null;
	}

	/// <summary>
	/// Adds up the structure bonuses on tiles in the 5x5 area that this city works. As in Destroy,
	/// the area must lie inside the map.
	/// </summary>
	public int TotalExtraCommandPoints()
	{
		int total = 0;
		for (int i = 0; i < this.workedTiles.GetLength(1); i++)
		{
			for (int j = 0; j < this.workedTiles.GetLength(0); j++)
			{
				int tileX = (int)this.cityArrayCoordinates.x + j - this.workedTiles.GetLength(0) / 2;
				int tileY = (int)this.cityArrayCoordinates.y + i - this.workedTiles.GetLength(1) / 2;
				if (LevelState.mapTiles[tileX, tileY].inCityWorkRange == this && LevelState.mapTiles[tileX, tileY].structure != null)
				{
					total += LevelState.mapTiles[tileX, tileY].structure.ExtraCommands;
				}
			}
		}
		return total;
	}

	public int TotalExtraRedrawPoints()
	{
		int total = 0;
		for (int i = 0; i < this.workedTiles.GetLength(1); i++)
		{
			for (int j = 0; j < this.workedTiles.GetLength(0); j++)
			{
				int tileX = (int)this.cityArrayCoordinates.x + j - this.workedTiles.GetLength(0) / 2;
				int tileY = (int)this.cityArrayCoordinates.y + i - this.workedTiles.GetLength(1) / 2;
				if (LevelState.mapTiles[tileX, tileY].inCityWorkRange == this && LevelState.mapTiles[tileX, tileY].structure != null)
				{
					total += LevelState.mapTiles[tileX, tileY].structure.ExtraRedraws;
				}
			}
		}
		return total;
	}

	public enum PlayerType
	{
		Player,
		Monster,
		Count,
		Initial
	}
}
