/// <summary>
/// StructureType describes one kind of building: name, ID, asset paths, build delay, cost, yields
/// of material, food and gems, extra commands and redraws, and two behaviour flags. Every property
/// has a private setter and is assigned only in the constructor, so a type keeps its values after
/// creation. Structure reads several of them through its forwarding properties. AmountUnitsToDamage
/// is optional and becomes 0 when the caller leaves it out.
/// </summary>
public class StructureType {

	//---------------------------PROPERTIES-------------------------------

	public string Name { get; private set; }
	public int ID { get; private set; }
	public string PrefabPath { get; private set; }
	public string SpriteMaterialPath { get; private set; }
	public int BuildDelay { get; private set; }
	public int Cost { get; private set; }
	public int MaterialYield { get; private set; }
	public int FoodYield { get; private set; }
	public int GemYield { get; private set; }
	public int ExtraCommands { get; private set; }
	public int ExtraRedraws { get; private set; }
	public bool DestroyWhenLandTurnsDesolate  { get; private set; }
	public bool ShowBordersWhenSelected { get; private set; }
	public int AmountUnitsToDamage { get; private set; }

	public StructureType (string name, int id, string prefabPath, string spriteMaterialPath, int buildDelay, int cost, int materialYield, int foodYield, int gemYield, int extraCommands, int extraRedraws, bool destroyWhenLandTurnsDesolate, bool showBordersWhenSelected, int amountUnitsToDamage = 0) {
		Name = name;
		ID = id;
		PrefabPath = prefabPath;
		SpriteMaterialPath = spriteMaterialPath;
		BuildDelay = buildDelay;
		Cost = cost;
		MaterialYield = materialYield;
		FoodYield = foodYield;
		GemYield = gemYield;
		ExtraCommands = extraCommands;
		ExtraRedraws = extraRedraws;
		DestroyWhenLandTurnsDesolate = destroyWhenLandTurnsDesolate;
		ShowBordersWhenSelected = showBordersWhenSelected;
		AmountUnitsToDamage = amountUnitsToDamage;
		
	}
	
}
