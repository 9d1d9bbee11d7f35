/*
 * Manages the map side of cities and resources: it places gem deposits and starting desolation,
 * decides where cities may be founded, creates and destroys cities, harvests worked tiles each
 * turn, drains tiles around monster nests, and animates gathered resources and cards. Every method
 * works on the shared mapTiles grid, indexed by tileArrayCoordinates, and on playerCities, whose
 * order matches each city bar's ShownIndex, with monsterNestBar placed after the city bars. A new
 * city is set up by CreateBaseCity and then needs CityCreationEffects to claim its working tiles.
 * Resource and card icons go into queues, and a queue method starts a draining coroutine only when
 * no runner is already busy with that queue or tile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;


public partial class LevelState : GameState {

    /// <summary>
    /// Turns mountain tiles into gem tiles. The first gem goes on an explored mountain more than
    /// two Manhattan steps from playerCities[0], so the method needs at least one player city. If
    /// no such mountain is found, it uses any explored tile at that distance. The rest, up to
    /// Scene.remainingGemTiles in total, go on unexplored mountains and stop early if those run
    /// out.
    /// </summary>
    private void GenerateGemMountains()
    {

        // Mountain coordinates are split by explored state: the first gem is drawn from the
        // explored list and later gems from the unexplored one.
        List<Vector2> montainTilesAvailableToExplored = new List<Vector2>();
        List<Vector2> montainTilesAvailableToUnexplored = new List<Vector2>();
        List<Vector2> gemTiles = new List<Vector2>();

        int totalMountains = 0;

        foreach (Tile tile in mapTiles)
        {

            if (tile.currentType == TuningParameters.Type.Mountains)
            {

                totalMountains++;

                if (tile.explored)
                {
                    montainTilesAvailableToExplored.Add(new Vector2(tile.tileArrayCoordinates.x, tile.tileArrayCoordinates.y));
                }
                else
                {
                    montainTilesAvailableToUnexplored.Add(new Vector2(tile.tileArrayCoordinates.x, tile.tileArrayCoordinates.y));
                }
            }
        }

        var spawnLocationX = playerCities[0].cityArrayCoordinates.x;
        var spawnLocationY = playerCities[0].cityArrayCoordinates.y;

        // Distance is Manhattan: with the city at (3,2), a mountain at (5,3) is 2+1=3 away and
        // qualifies, while (4,3) is 1+1=2 away and does not.
        Vector2 initialSpawnPoint = SelectionHelp.SelectRandomElement<Vector2>(
            montainTilesAvailableToExplored,
            m => Mathf.Abs(m.x - spawnLocationX) + Mathf.Abs(m.y - spawnLocationY) > 2,
            null
        );

        // A default(Vector2) result is taken to mean no explored mountain qualified. The fallback
        // accepts explored tiles of any type, and the chosen tile is turned into gems below
        // whatever its terrain.
        if (initialSpawnPoint == default(Vector2))
        {
            var tile = SelectionHelp.SelectRandomElement<Tile>(
                mapTiles,
                m => m.explored && Mathf.Abs(m.tileArrayCoordinates.x - spawnLocationX) + Mathf.Abs(m.tileArrayCoordinates.y - spawnLocationY) > 2,
                null
            );

            initialSpawnPoint = new Vector2(tile.tileArrayCoordinates.x, tile.tileArrayCoordinates.y);
        }

        // The fields are set before ChangeToType so the refresh sees a non-desolate gem tile with
        // three turns left.
        Tile mountainTile = mapTiles[(int)(initialSpawnPoint.x), (int)(initialSpawnPoint.y)];
        mountainTile.currentType = TuningParameters.Type.Gems;
        mountainTile.desolate = false;
        mountainTile.startingRemainingTurns = 3;
        mountainTile.remainingTurns = 3;
        mountainTile.ChangeToType(TuningParameters.Type.Gems, mapTiles);

        gemTiles.Add(initialSpawnPoint);

        // The first gem has already been placed, hence the minus one.
        int gemTilesLeft = Scene.remainingGemTiles - 1;
        float highestDistance = 5f;

        while (gemTilesLeft > 0 && montainTilesAvailableToUnexplored.Count > 0)
        {
            // Each candidate is weighted by its Manhattan distance to the nearest gem placed so
            // far, capped at highestDistance. With gems at (2,2) and (10,2), candidate (6,4) is 6
            // from each and is capped to 5, while (3,2) scores 1. Every candidate five or more
            // steps from all gems therefore gets the same weight.
            Vector2 chosenMountain = SelectionHelp.SelectRandomElementWithHighestWeight<Vector2>(
                montainTilesAvailableToUnexplored,
                null,
                (Vector2 candidate) =>
                {
                    float distance = highestDistance;
                    foreach (Vector2 previouslyChosen in gemTiles)
                    {
                        var xDistance = Mathf.Abs(candidate.x - previouslyChosen.x);
                        var yDistance = Mathf.Abs(candidate.y - previouslyChosen.y);
                        var currentDistance = xDistance + yDistance;

                        if (distance > currentDistance)
                            distance = currentDistance;
                    }
                    return distance;
                }
            );

            // Removing the pick keeps it from being chosen twice, and adding it to gemTiles makes
            // later weights measure distance from it as well.
            montainTilesAvailableToUnexplored.Remove(chosenMountain);
            gemTiles.Add(chosenMountain);

            gemTilesLeft--;

            // These tiles are unexplored, and only their type and turn counters are set here,
            // without the ChangeToType call used for the first gem.
            Tile gemOnChosenMountain = mapTiles[(int)(chosenMountain.x), (int)(chosenMountain.y)];
            gemOnChosenMountain.currentType = TuningParameters.Type.Gems;
            gemOnChosenMountain.remainingTurns = 3;
            gemOnChosenMountain.startingRemainingTurns = 3;

        }

    }

    /// <summary>
    /// Starts the map with two desolated tiles. Both are drawn from explored plains that pass the
    /// monster spacing test against player cities. The first is picked uniformly. The second is
    /// weighted by its Manhattan distance from the first, capped at 6, so tiles six or more steps
    /// away all weigh the same. Setting remainingTurns to 0 before AdvanceLand moves each tile on
    /// to its next land state at once.
    /// </summary>
    private void GenerateStartDesolation() {
        // 7 * 7 is only the starting capacity; the list grows if more tiles qualify.
        List<Tile> potentialStartingTiles = new List<Tile>(7 * 7);

        foreach (Tile tile in mapTiles)
        {
            if (tile.explored && tile.currentType == TuningParameters.Type.Plains && CheckNewCityDistanceToPlayerCities(tile, true))
            {
                potentialStartingTiles.Add(tile);
            }
        }

        if (potentialStartingTiles.Count > 0)
        {
            var firstDesolatedTile = potentialStartingTiles[UnityEngine.Random.Range(0, potentialStartingTiles.Count)];

            var firstX = firstDesolatedTile.tileArrayCoordinates.x;
            var firstY = firstDesolatedTile.tileArrayCoordinates.y;

            Tile secondDesolatedTile = SelectionHelp.SelectRandomElementWithHighestWeight<Tile>(potentialStartingTiles, null, (tile) => {
                var result = Mathf.Min(6f, Mathf.Abs(firstX - tile.tileArrayCoordinates.x) + Mathf.Abs(firstY - tile.tileArrayCoordinates.y));

                return (float)result;
            } );

            if (firstDesolatedTile != null)
            {
                firstDesolatedTile.remainingTurns = 0;
                firstDesolatedTile.AdvanceLand(mapTiles);
            }

            if(secondDesolatedTile != null)
            {
                secondDesolatedTile.remainingTurns = 0;
                secondDesolatedTile.AdvanceLand(mapTiles);
            }

        }

    }

    /// <summary>
    /// Checks a tile against every player city using Manhattan distance, with penalties added for
    /// tiles that line up with a city. With no player cities it returns true.
    /// </summary>
    private bool CheckNewCityDistanceToPlayerCities(Tile testTile, bool isMonster)
    {
        foreach (City city in playerCities)
        {
            var xDistance = (int)Mathf.Abs(testTile.tileArrayCoordinates.x - city.cityArrayCoordinates.x);
            var yDistance = (int)Mathf.Abs(testTile.tileArrayCoordinates.y - city.cityArrayCoordinates.y);

            var distance = xDistance + yDistance;

            // Monster rule: one is added when the tile shares a row or column with the city, and
            // the result must reach 4. With the city at (5,5), (5,8) gives 3+1=4 and passes, while
            // (7,6) gives 3 and fails.
            if (isMonster)
            {
                if (xDistance == 0 || yDistance == 0)
                {
                    distance++;
                }

                if (distance < 4)
                {
                    return false;
                }
            } else {
                if (xDistance == 0 || yDistance == 0) {
                    distance += 2;
                } else if (xDistance == 1 || yDistance == 1) {
                    distance += 1;
                }

                if (distance < 7) {
                    return false;
                }
            }

        }

        return true;
    }

    /// <summary>
    /// Returns whether a city or a monster nest may be founded on testTile. The checks run in order
    /// from cheapest to widest: for monsters the tile must be desolate, then the terrain and
    /// occupancy tests, then spacing from player cities, then the nest-only or player-only rules,
    /// and finally a Manhattan distance of at least 5 from every enemy city. A ruin blocks the tile
    /// unless canFoundOnRuin is set.
    /// </summary>
    private bool CheckToFoundCity(Tile testTile, bool isMonster, bool canFoundOnRuin = false) {

        if (isMonster && !testTile.desolate) {
            return false;
        }

        if (testTile.currentType == TuningParameters.Type.Mountains
            || testTile.currentType == TuningParameters.Type.Gems
            || testTile.currentType == TuningParameters.Type.Water
            || testTile.cityOnThisTile != null
            || (!canFoundOnRuin && testTile.ruinOnThisTile != null)) {
            return false;
        }

        if (!CheckNewCityDistanceToPlayerCities(testTile, isMonster))
        {
            return false;
        }

        if (isMonster)
        {
            foreach (MonsterNest nest in monsterNests) {
                // This uses Chebyshev distance, so the 3x3 drain area of a nest never overlaps
                // that of a new nest. With a nest at (4,4), tile (6,5) gives max(2,1)=2 and is
                // rejected; (7,4) gives 3 and is allowed.
                if (Mathf.Max(Mathf.Abs(testTile.tileArrayCoordinates.x - nest.cityArrayCoordinates.x), Mathf.Abs(testTile.tileArrayCoordinates.y - nest.cityArrayCoordinates.y)) < 3) {
                    return false;
                }

            }
        }
        else
        {
            // A player city may not go on a tile that is already attached to a city, holds a nest
            // or is a city tile, and not on a tile where an army stands.
            if (testTile.attachedToCity || testTile.monsterNest != null || (testTile.cityTile))
            {
                return false;
            }

            if (GetArmyOnTile(testTile))
            {
                return false;
            }

        }

        foreach (City enemyCity in enemyCities)
        {
            if (Mathf.Abs(testTile.tileArrayCoordinates.x - enemyCity.cityArrayCoordinates.x) + Mathf.Abs(testTile.tileArrayCoordinates.y - enemyCity.cityArrayCoordinates.y) < 5f)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Founds a city with its drop-in animation and then ends the turn. endTurnBehaviourBusy stays
    /// true for the whole animation and is cleared before EndTurnLogic runs. The tutorial is moved
    /// on from step 9 or step 28 when a city is founded at that point.
    /// </summary>
    private IEnumerator CreateCityWithDropDownEffectAndEndTurn(Tile tile, string cityName, bool enemy)
    {
        if (Tutorial.state == Tutorial.State.STEP_9)
            ChangeTutorialState(Tutorial.State.STEP_10);

        if (Tutorial.state == Tutorial.State.STEP_28)
            ChangeTutorialState(Tutorial.State.STEP_29);

        endTurnBehaviourBusy = true;

        yield return master.StartCoroutine(CreateCityWithDropDownEffect(tile, cityName, enemy));

        endTurnBehaviourBusy = false;

        EndTurnLogic();
    }

    /// <summary>
    /// Creates the city 600 units above its tile and animates it down to z -20. Only after it lands
    /// does it raise towers and claim tiles through CityCreationEffects. Camera movement stays
    /// locked until half a second after the effects.
    /// </summary>
    private IEnumerator CreateCityWithDropDownEffect(Tile tile, string cityName, bool enemy)
    {
        Scene.cameraCanMove = false;

        City city = CreateBaseCity(tile, cityName, enemy, String.Empty, true);

        cameraDisabled = true;

        city.transform.position = new Vector3(tile.transform.position.x, tile.transform.position.y + 600f, -20f);

        yield return master.StartCoroutine(city.DropDownEffect(city.transform.position, new Vector3(tile.transform.position.x, tile.transform.position.y, -20f)));

        CityCreationEffects(city, enemy);

        yield return new WaitForSeconds(0.5f);

        Scene.cameraCanMove = true;

    }

    /// <summary>
    /// Instantiates and registers a city. A non-empty dataString restores a saved city: its
    /// coordinates come from the string and the tile is looked up again from them. Otherwise the
    /// city is new, with a largeCross working shape, and a player city costs one settler and the
    /// tile's settle cost. The tile under the city is then cleared, and player cities get a city
    /// bar and a name banner. dataString must not be null, because its Length is read.
    /// </summary>
    private City CreateBaseCity(Tile tile, string cityName, bool enemy, string dataString, bool triggerCitySuggestions = false)
    {

        GameObject cityObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("prefabs/city"),  new Vector3(tile.transform.position.x, tile.transform.position.y, -20f), Quaternion.Euler(90f, 180f, 0f));

        City cityScript = cityObject.GetComponent<City>();

        Quality.UpdateQualitySettings(cityObject);

        cityScript.upgrades = new List<TuningParameters.City_Upgrade>();
        cityScript.pixelRatio = pixelRatio;
        cityScript.UpdateTowersAround();
        cityScript.cityName = cityName;

        if (dataString.Length > 0)
        {
            cityScript.SetVariablesFromString(dataString);
            // The prefab was already placed at the passed tile, but from here on the tile found at
            // the saved coordinates is used.
            tile = mapTiles[(int)(cityScript.cityArrayCoordinates.x), (int)(cityScript.cityArrayCoordinates.y)];
        }
        else
        {
            if (!enemy)
            {
                Profile.townsCreated++;

                // The count is checked on every player founding, so the achievement call repeats
                // for the 28th city and every city after it.
                if (Profile.townsCreated >= 28) {
                    AchievementManager.Instance().UnlockAchievement(AchievementManager.AchievementType.achievement_28_cities);
                }

                // Settlers never go below zero. The material cost is worked out while the tile
                // still has its terrain from before the city.
                Profile.settlers = Mathf.Max(0, Profile.settlers - 1);
                Profile.material -= GetSettleCityCost(tile);
            }

            cityScript.workingShape = TuningParameters.Shape.largeCross;
        }

        cityScript.SetWorkedTile(cityScript.workingShape);

        cityScript.transform.localScale = new Vector3(pixelRatio * 185f, 1f, pixelRatio * 185f);
        // Coordinates are copied from the tile, so a restored city matches the tile looked up
        // above.
        cityScript.cityArrayCoordinates = tile.tileArrayCoordinates;

        tile.forestTextureActive = false;

        // Forest is advanced through AdvanceLand; any other terrain is forced to Plains and its
        // visuals refreshed.
        if (tile.currentType == TuningParameters.Type.Forest)
        {
            tile.AdvanceLand(mapTiles);
        }
        else
        {
            tile.currentType = TuningParameters.Type.Plains;
            tile.ChangeToType(tile.currentType, mapTiles);
        }

        tile.cityOnThisTile = cityScript;

        if (!enemy)
        {
            cityScript.playerType = City.PlayerType.Player;
            playerCities.Add(cityScript);

            //Adding City Bar
            CityBar cityBar = GetEmptyCityBar();

            // Without a free bar the city is still added to playerCities, but it gets no bar and
            // the nest bar keeps its index.
            if (cityBar != null)
            {

                // The new city is last in playerCities, so its bar shows index Count-1, and the
                // nest bar moves down one place to stay after every city bar.
                cityBar.ShownIndex = playerCities.Count - 1;
                cityBar.LinkToCity(cityScript, GetFocusOnCityDelegate(cityScript));
                monsterNestBar.ShownIndex += 1;
            }

            ChangeCityName(cityScript, cityScript.cityName);

        }

        UpdateCityBars();

        return cityScript;
    }

    /// <summary>
    /// Returns the first city bar not linked to a city, or null when all are in use.
    /// </summary>
    private CityBar GetEmptyCityBar()
    {
        foreach (CityBar cityBar in cityBars)
        {
            if (!cityBar.IsLinkedToCity())
            {
                return cityBar;
            }
        }

        return null;
    }

    /// <summary>
    /// Sets a city's name, choosing a random one when the name is empty, and creates or resizes its
    /// banner.
    /// </summary>
    private void ChangeCityName(City city, string name)
    {
        if (name.Length < 1)
        {
            name = GetRandomCityName();
        }

        city.cityName = name;

        UISprite nameBanner;

        if (city.nameBanner == null)
        {

            nameBanner = Master.UI_ATLAS2b.addSprite("NameFlagMid.png", 0, 0, 30);


            // The banner width scales with name length in units of eight characters: a
            // 12-character name gets 1.5 times the sprite's base width, also scaled by uiScale.
            nameBanner.setSize(nameBanner.width * Master.uiScale * (city.cityName.Length / 8f), nameBanner.height * Master.uiScale);


            city.nameBanner = nameBanner;
        }
        else
        {
            nameBanner = city.nameBanner;
            // An existing banner is rescaled by the ratio of the new length to the old one: a
            // width of 100 for an 8-character name renamed to 4 characters becomes 50. The ratio
            // needs the old text, so this runs before the text is replaced below.
            nameBanner.setSize(nameBanner.width * name.Length / city.nameBannerText.text.Length, nameBanner.height);
        }

        if (city.nameBannerText == null)
        {

            // The text is parented to the banner and anchored near its bottom, so it follows the
            // banner's position.
            city.nameBannerText = Master.FONT1b.addTextInstance(name, 0, 0, 0.6f * Master.uiScale, 15, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
            

            city.nameBannerText.parentUIObject = nameBanner;

            city.nameBannerText.positionFromBottom(0.35f);

        }
        else {   
            city.nameBannerText.text = name;
        }
    }

    /// <summary>
    /// Raises the city's towers, claims its working tiles and unlocks the camera. Only player
    /// cities pay for exploring tiles.
    /// </summary>
    private void CityCreationEffects(City city, bool enemy)
    {
        city.CreateTowersArround ();
        ChangeWorkingTiles(city, city.workedTiles, !enemy);
        cameraDisabled = false;
    }

    /// <summary>
    /// Walks a grid of working locations centered on the city. For width 5 and a city at (10,7),
    /// leftIndex 0 maps to x 8 and leftIndex 4 to x 12. The whole grid must fit inside mapTiles,
    /// since the indices are used directly. Every cell, working or not, is refreshed with
    /// ChangeToType at the end.
    /// </summary>
    private void ChangeWorkingTiles(City city, int[,] workingLocations, bool isPlayerCity)
    {
        for (int botIndex = 0; botIndex < workingLocations.GetLength(1); botIndex++)
        {
            for (int leftIndex = 0; leftIndex < workingLocations.GetLength(0); leftIndex++) {
                int horizontalIndex = ((int)city.cityArrayCoordinates.x) + leftIndex - workingLocations.GetLength(0) / 2;
                int verticalIndex = ((int)city.cityArrayCoordinates.y) + botIndex - workingLocations.GetLength(1) / 2;

                bool workingTile = workingLocations[leftIndex, botIndex] > 0;

                Tile tileBeingWorkedOn = mapTiles[horizontalIndex, verticalIndex];

                //Destroy structures if needed
                if (!isPlayerCity && tileBeingWorkedOn.structure != null)
                {
                    tileBeingWorkedOn.DestroyStructure();
                }

                if (workingTile)
                
                {
                    tileBeingWorkedOn.inCityWorkRange = city;
                }

                // Any non-zero cell is discovered, but only cells above zero were marked as
                // worked, so a negative value reveals a tile without claiming it. Each tile a
                // player city reveals costs 4 material.
                if (!mapTiles [horizontalIndex, verticalIndex].explored && workingLocations [leftIndex, botIndex] != 0) {
                    DiscoverTerrain (mapTiles [horizontalIndex, verticalIndex], 0, true, false);
                    if (isPlayerCity) {
                        Profile.material -= 4;
                    }
                }

                mapTiles[horizontalIndex, verticalIndex].ChangeToType(mapTiles[horizontalIndex, verticalIndex].currentType, mapTiles);
            }
        }
    }

    /// <summary>
    /// Walks each player city's worked grid and totals the food and material coming from tiles that
    /// this city has in range and is working. With collect true it also advances construction,
    /// wears tiles down, adds to the Profile and spawns flying icons. With collect false none of
    /// that happens, but tiles already at zero turns are still advanced. materialIncome is rebuilt
    /// from zero on every call.
    /// </summary>
    private void GatherResourcesFromWorkedTiles(bool collect) {

        materialIncome = 0;

        foreach (City city in playerCities)
        {

            int cityFoodIncome = 0;
            int cityMaterialIncome = 0;
            int foodCost = 0;

            if (city != null)
            {
                for (int botIndex = 0; botIndex < city.workedTiles.GetLength(1); botIndex++)
                {
                    for (int leftIndex = 0; leftIndex < city.workedTiles.GetLength(0); leftIndex++)
                    {

                        int horizontalIndex = ((int)city.cityArrayCoordinates.x) + leftIndex - city.workedTiles.GetLength(0) / 2;
                        int verticalIndex = ((int)city.cityArrayCoordinates.y) + botIndex - city.workedTiles.GetLength(1) / 2;



                        Tile currentTile = mapTiles[horizontalIndex, verticalIndex];

                        //Construction Advancement
                        if (currentTile.inCityWorkRange == city && collect && currentTile.structure != null && currentTile.structure.ConstructionTurns > 0)
                        {
                            currentTile.structure.ConstructionTurns--;

                            if (currentTile.structure.ConstructionTurns == 0)
                            {
                                currentTile.FinaliseStructure(false);
                            }
                        }

                        if (currentTile.inCityWorkRange == city && currentTile.beingWorked)
                        {
                            int food;
                            int material;
                            int gems;

                            if (currentTile.remainingTurns > 0)
                            {
                                // A city centre gives a fixed 2 food, or 1 if desolate, instead of
                                // the tile's own yields.
                                if (currentTile.cityTile)
                                {
                                	if (currentTile.desolate) {
                                    	food = 1;
										material = 0;
										gems = 0;
                                	} else {
										food = 2;
										material = 0;
										gems = 0;  
                                	}
                                }
                                else
                                {
                                    food = currentTile.food;
                                    material = currentTile.material;
                                    gems = currentTile.gems;  
                                }

                                if (collect)
                                {
                                    // Most terrain wears down one turn per collecting pass.
                                    // Mountains and gems wear down only while a finished structure
                                    // stands on them.
                                    if ((currentTile.currentType != TuningParameters.Type.Mountains && currentTile.currentType != TuningParameters.Type.Gems) || (currentTile.structure != null && currentTile.structure.ConstructionTurns <= 0))
                                    {
                                        //Decreasing the remaining turns
                                        currentTile.remainingTurns--;
                                    }
                                }

                                if (collect)
                                {
                                    if (food > 0)
                                    {

                                        Vector3 gatheredResourcePosition = Vector3.zero;

                                        // foodCost holds the food already shown for this city, so
                                        // each icon shows only the gain in effective income from
                                        // adding this tile. The icons for a city then add up to
                                        // GetEffectiveFoodIncome of its raw food so far.
                                        var cityFoodCost = City.GetEffectiveFoodIncome(cityFoodIncome + food, playerCities.Count)
                                            - foodCost;
                                        foodCost += cityFoodCost;

                                        if (cityFoodCost > 0)
                                        {

                                            GatheredResource gatheredResource = new GatheredResource(GatheredResource.ResourceType.FOOD, cityFoodCost, currentTile.gameObject, GatheredResource.StartPosition.HIGH, Camera.main, city);

                                            if (gatheredResourcePosition == Vector3.zero) {
                                                gatheredResourcePosition = GetEndGatheredResourcePosition(gatheredResource);
                                            }

                                            gatheredResource.ShowAndMoveTo(gatheredResourcePosition);
                                            gatheredResources.Add(gatheredResource);

                                            city.foodNotYetVisible += cityFoodCost;
                                        }

                                    }

                                    if (material > 0)
                                    {
                                        // Material is capped by free storage: with a cap of 50, a
                                        // stock of 48 and a tile giving 3, only 2 are added. With
                                        // no room left, the icon just fades out and nothing is
                                        // added, though cityMaterialIncome below still counts the
                                        // full yield.
                                        int availableStorage = EmperorManager.Instance().MaxMaterials() - Profile.material;
                                        int buildingCostTemporaryValue = Mathf.Min(material, availableStorage);
                                        if (buildingCostTemporaryValue > 0) {

                                            GatheredResource gatheredResource = new GatheredResource(GatheredResource.ResourceType.MATERIAL, buildingCostTemporaryValue, currentTile.gameObject, GatheredResource.StartPosition.LOW, Camera.main, city);
                                            gatheredResource.ShowAndMoveTo(GetEndGatheredResourcePosition(gatheredResource));
                                            gatheredResources.Add(gatheredResource);

                                            Profile.material += buildingCostTemporaryValue;
                                            materialsNotYetVisible += buildingCostTemporaryValue;
                                        } else {
                                            GatheredResource gatheredResource = new GatheredResource(GatheredResource.ResourceType.MATERIAL, material, currentTile.gameObject, GatheredResource.StartPosition.LOW, Camera.main, city);
                                            gatheredResource.FadeOut();
                                            gatheredResources.Add(gatheredResource);
                                        }
                                    }

                                    if (gems > 0)
                                    {
                                        GatheredResource gatheredResource = new GatheredResource(GatheredResource.ResourceType.GEMS, gems, currentTile.gameObject, GatheredResource.StartPosition.LOW, Camera.main, city);
                                        gatheredResource.ShowAndMoveTo(GetEndGatheredResourcePosition(gatheredResource));
                                        gatheredResources.Add(gatheredResource);

                                        // Gems are added with no cap.
                                        Profile.gems += gems;
                                        gemsNotYetVisible += gems;
                                    }
                                }

                                cityFoodIncome += food;
                                cityMaterialIncome += material;
                            }

                            //Advancing the tile
                            if (currentTile.remainingTurns <= 0)
                            {

                                // An exhausted ordinary tile moves on through AdvanceLand. A city
                                // centre is reset to one turn instead, so it never runs out.
                                if (!currentTile.cityTile)
                                {
                                    currentTile.AdvanceLand(mapTiles);
                                }
                                else
                                {
                                    currentTile.remainingTurns = 1;

                                    currentTile.ChangeToType(currentTile.currentType, mapTiles);
                                }
                            }
                            else
                            {
                                // Tiles close to desolation are refreshed each pass so their
                                // appearance can change before they run out.
                                if (currentTile.anticipateDesolation)
                                {
                                    currentTile.ChangeToType(currentTile.currentType, mapTiles);
                                }
                            }

                        }

                    }
                }
            }
            // The raw totals, not the capped or effective values, are passed on together with the
            // city count.
            city.UpdateResources(cityFoodIncome, cityMaterialIncome, playerCities.Count, collect);
            materialIncome += cityMaterialIncome;
        }

        UpdateCityBars();

    }



    /// <summary>
    /// Each nest drains the 3x3 block centered on it by the rate for its upgrade level. With
    /// remainingTurns 3, a rate of 2 leaves 1 and refreshes the tile if desolation is near, while a
    /// rate of 4 leaves -1 and advances the land. Exhausted tiles, ruins, mountains and gems are
    /// skipped. A nest must not sit on the map edge, or the block would go outside mapTiles.
    /// </summary>
    private void DrainMonsterNests()
    {
        foreach (MonsterNest monsterNest in monsterNests)
        {

            // Drain all the tiles in the 3x3 rectangle
            for (int botIndex = 0; botIndex <= 2; botIndex++)
            {
                for (int leftIndex = 0; leftIndex <= 2; leftIndex++)
                {
                    // Just take top corner - so need -1. No need for modulo.
                    int horizontalIndex = ((int)monsterNest.cityArrayCoordinates.x) + leftIndex - 1;
                    int verticalIndex = ((int)monsterNest.cityArrayCoordinates.y) + botIndex - 1;

                    Tile tileToDrain = mapTiles[horizontalIndex, verticalIndex];

                    if (tileToDrain.remainingTurns > 0 && tileToDrain.ruinOnThisTile == null 
                        && tileToDrain.currentType != TuningParameters.Type.Mountains 
                        && tileToDrain .currentType != TuningParameters.Type.Gems)
                    {
                        tileToDrain.remainingTurns -= TuningParameters.MONSTER_NEST_DRAIN_RATES[monsterNest.nestUpgrades];

                        if (tileToDrain.remainingTurns <= 0)
                        {
                            tileToDrain.AdvanceLand(mapTiles);
                        }
                        else
                        {
                            if (tileToDrain.anticipateDesolation)
                            {
                                tileToDrain.ChangeToType(tileToDrain.currentType, mapTiles);
                            }
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Builds the click handler for a city bar. Clicks are ignored while a window or message panel
    /// is open, the camera is moving or the tutorial is running. The first click selects the city
    /// and moves the camera to it. A click on the city that is already selected records its
    /// playerCities index and opens the city window.
    /// </summary>
    private Action<UIButton> GetFocusOnCityDelegate(City city)
    {
        return (UIButton obj) =>
        {
            if (windowVisible || MessageManager.Instance().panelState != MessageManager.PanelState.CLOSED || cameraTargetPosition != Vector3.zero || Tutorial.state != Tutorial.State.NONE)
            {
                return;
            }

            if (selectedTile.tileArrayCoordinates == city.cityArrayCoordinates)
            {
                cityThatNeedsAnUpgrade = playerCities.IndexOf(city);

                ShowCityWindow();

                MoveCameraDownForCircle(selectedTile.tileArrayCoordinates);
            }
            else
            {
                SetSelectedTile(city.cityArrayCoordinates);
                Scene.SetFocusedTile(selectedTile);
                MoveCameraToTarget(cameraTargetPositionBeforeEndTurn, city.transform.position);

            }
        };
    }


    /// <summary>
    /// Moves selection and camera to the nest given by getMonsterNest. If that nest is already
    /// selected, the provider is asked once more, so repeated presses can move past it. Unlike the
    /// city handler, this does not check the tutorial state.
    /// </summary>
    private void OnViewNextMonsterNestButton(System.Func<MonsterNest> getMonsterNest)
    {

        if (windowVisible || MessageManager.Instance().panelState != MessageManager.PanelState.CLOSED || cameraTargetPosition != Vector3.zero)
        {
            return;
        }

        MonsterNest goToMonsterNest = getMonsterNest();

        if (goToMonsterNest != null)
        {

            if (selectedTile.tileArrayCoordinates == goToMonsterNest.cityArrayCoordinates)
            {
                goToMonsterNest = getMonsterNest();
            }

            SetSelectedTile(goToMonsterNest.cityArrayCoordinates);
            Scene.SetFocusedTile(selectedTile);

            MoveCameraToTarget(goToMonsterNest.transform.position);
        }
    }

    /// <summary>
    /// index refers to a position in playerCities.
    /// </summary>
    private void AbandonCity(int index)
    {

        City city = playerCities[index];
        DestroyCity(city);
    }

    /// <summary>
    /// Passes the current city count to each bar that exists.
    /// </summary>
    private void UpdateCityBars()
    {
        foreach (CityBar cityBar in cityBars)
        {
            if (cityBar != null)
            {
               cityBar.Update(playerCities.Count);
            }
        }
    }

    /// <summary>
    /// Tears a city down: its attacks are dropped, its working grid is released, a ruin is created,
    /// and for a player city its bar is freed and the later bars move up. false is passed to
    /// ChangeWorkingTiles for every city, so structures in its grid are destroyed and no material
    /// is charged.
    /// </summary>
    private void DestroyCity(City city)
    {
        // Tower state is read before the city is destroyed, because it decides whether nest
        // visibility is recomputed at the end.
        bool hadTowers = city.upgrades.Contains(TuningParameters.City_Upgrade.Tower);

        AttackManager.Instance().RemoveAttacksWithCity(city);
        city.Destroy();

        ChangeWorkingTiles(city, city.workedTiles, false);

        CreateRuin(city.cityArrayCoordinates, city.playerType == City.PlayerType.Monster);

        if (city.playerType == City.PlayerType.Player)
        {
            // buttonNumber is 1-based. Any bar shown after the removed one moves up one place:
            // with bars at 0, 1 and 2, removing 1 turns 2 into 1. The nest bar always moves up as
            // well.
            CityBar cityBar = cityBars[city.buttonNumber - 1];
            int shownIndex = cityBar.ShownIndex;

            foreach (CityBar otherCityBar in cityBars)
            {
                if (otherCityBar.ShownIndex > shownIndex)
                {
                    otherCityBar.ShownIndex -= 1;
                }
            }


            monsterNestBar.ShownIndex -= 1;
            cityBar.LinkToCity(null, null);

            playerCities.Remove(city);

            UpdateCityBars();
        }

        if (hadTowers)
        {
            UpdateMonsterNestVisibility();
        }
    }

    /// <summary>
    /// Recomputes whether each nest shows above the fog, based on guard tower range. It reads
    /// nestArrayCoordinates rather than cityArrayCoordinates.
    /// </summary>
    private void UpdateMonsterNestVisibility()
    {
        foreach(MonsterNest nest in monsterNests)
        {

            Tile monsterNestTile = mapTiles[(int)nest.nestArrayCoordinates.x, (int)nest.nestArrayCoordinates.y];

            monsterNestTile.showMonsterNestAboveFog = IsInGuardTowerRange(monsterNestTile);
        }
    }

    /// <summary>
    /// Picks where a flying icon ends. Food goes to the owning city's bar, so it needs
    /// gatheredResource.city to be set. Any other type, such as STRIFES, goes to the deck size
    /// label.
    /// </summary>
    private Vector3 GetEndGatheredResourcePosition(GatheredResource gatheredResource)
    {
        switch(gatheredResource.resourceType)
        {
            case GatheredResource.ResourceType.FOOD:
                return cityBars[gatheredResource.city.buttonNumber - 1].GetFoodIconPosition();
            case GatheredResource.ResourceType.MATERIAL:
                return materialIconPosition;
            case GatheredResource.ResourceType.GEMS:
                return gemIconPosition;
            case GatheredResource.ResourceType.SETTLERS:
                return settlersIconPosition;
            case GatheredResource.ResourceType.VICTORY_POINTS:
                return victoryIconPosition;
            default:
                return deckSizeLabel.position;
        }
    }

    /// <summary>
    /// A runner is started only when the queue was empty before this card was added; otherwise the
    /// running coroutine picks the card up.
    /// </summary>
    private void QueueFadeOutCard(Card.Type cardType)
    {
        bool startFadingCards = gatheredCardFadeQueue.Count <= 0;

        gatheredCardFadeQueue.Add(new GatheredCardFadeQueueElement(cardType));

        if (startFadingCards)
        {
            master.StartCoroutine(StartFadingOutCards());
        }
    }

    /// <summary>
    /// Handles cards in the order they were queued. Scar cards spawn one fading STRIFES icon just
    /// off the deck button and wait 0.22 seconds; other categories are removed at once. Each
    /// element is removed only after it is handled, so the queue is not empty during the wait and
    /// new cards join this runner.
    /// </summary>
    private IEnumerator StartFadingOutCards()
    {
        while (gatheredCardFadeQueue.Count > 0)
        {
            GatheredCardFadeQueueElement selectedElement = gatheredCardFadeQueue[0];

            Card.Category category = CardManager.GetCardCategory(selectedElement.cardType);

            if (category == Card.Category.Scar)
            {
                var resourceType = GatheredResource.ResourceType.STRIFES;

                Vector3 startPosition = deckBtn.position;
                startPosition.x += deckBtn.width * 0.25f;
                startPosition.y -= deckBtn.height * 0.2f;
                startPosition.z += 1;

                GatheredResource gatheredResource = new GatheredResource(resourceType, 1, startPosition);
                gatheredResource.FadeOut();
                gatheredResources.Add(gatheredResource);

                yield return new WaitForSeconds(.22f);
            }

            gatheredCardFadeQueue.Remove(selectedElement);
        }
    }

    /// <summary>
    /// Requests with an amount of zero or less are ignored. Each tile has at most one runner: a new
    /// runner starts only when nothing from the same tile is already queued.
    /// </summary>
    private void QueueGatheredResources(Tile tile, GatheredResource.ResourceType resourceType, int amount, int maxAmountPerIcon, GatheredResourceQueueElement.MoveType moveType)
    {
        if (amount > 0)
        {
            bool startGatheringResourcesNow = true;

            foreach (GatheredResourceQueueElement queueElement in gatheredResourceQueue)
            {
                if (queueElement.tile == tile) {
                    startGatheringResourcesNow = false;
                    break;
                }
            }

            gatheredResourceQueue.Add(new GatheredResourceQueueElement(tile, resourceType, amount, maxAmountPerIcon, moveType));

            if (startGatheringResourcesNow)
            {
                master.StartCoroutine(StartGatheringQueuedResources(tile));
            }
        }
    }

    /// <summary>
    /// Drains the queue for one tile in the order requests arrived. It stops when none are left or
    /// the tile's object has been destroyed.
    /// </summary>
    private IEnumerator StartGatheringQueuedResources(Tile tile)
    {
        GameObject tileObject = tile.gameObject;

        while (true)
        {
            // 1. Select the first queued element (earliest one and from the specific tile)

            GatheredResourceQueueElement selectedElement = null;

            for (var i = 0; i < gatheredResourceQueue.Count; i++)
            {
                GatheredResourceQueueElement queueElement = gatheredResourceQueue[i];

                if (queueElement.tile == tile)
                {
                    selectedElement = queueElement;
                    break;
                }
            }

            if (selectedElement == null)
            {
                yield break;
            }

            if (tileObject == null) // GameObject may have been destroyed in the meantime
            {
                yield break;
            }

            // Each request is split into icons of at most maxAmountPerIcon, with at least 1: an
            // amount of 7 with a maximum of 3 gives icons of 3, 3 and 1.
            int resourcePerIcon = Mathf.Max(1, selectedElement.maxAmountPerIcon);

            while(selectedElement != null && selectedElement.amount > 0)
            {
                int resourcesNow = Mathf.Min(resourcePerIcon, selectedElement.amount);
                selectedElement.amount -= resourcesNow;

                GatheredResource gatheredResource = new GatheredResource(selectedElement.resourceType, resourcesNow, tileObject, GatheredResource.StartPosition.MEDIUM, Camera.main, null);

                if (selectedElement.moveType == GatheredResourceQueueElement.MoveType.SHOW_AND_MOVE)
                {
                    gatheredResource.ShowAndMoveTo(GetEndGatheredResourcePosition(gatheredResource));
                }
                else
                {
                    gatheredResource.FadeOut();
                }

                gatheredResources.Add(gatheredResource);

                // The random pause of 0.06 to 0.1 seconds spaces out the icons.
                yield return new WaitForSeconds(UnityEngine.Random.Range(.06f, .1f));
            }

            // The request is removed only after all its icons are out, so QueueGatheredResources
            // still sees the tile as busy and adds to the queue rather than starting a second
            // runner.
            gatheredResourceQueue.Remove(selectedElement);
        }
    }
}
