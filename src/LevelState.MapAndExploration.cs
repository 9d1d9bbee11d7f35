using UnityEngine;
using System;
using System.Linq;

public partial class LevelState : GameState
{     
    public override void Update()
    {
        if (!initialized)
            return;

        AttackManager.Instance().Update();     // check for attack events

        //Open the menu container when pressing the ESC key
        //We run this check before the other update checks to close the other windows first
        if (Tutorial.state == Tutorial.State.NONE && Input.GetKeyUp(KeyCode.Escape))
        {
            if(windowVisible == false)
            {
                ShowPauseWindow(null);
            }
            if (troopsWindowOpen)
            {
                CloseTroopsWindow(null);
            }
            if (unitPurchaseWindowOpen)
            {
                CloseUnitPurchaseWindow(false);
            }
            if (deckWindowOpen)
            {
                CloseDeckWindow(null);
            }
        }

        // ---------------------------------
        // camera lerping code
        // - only allow movement if there isn't a momentum drift
        // - because the momentum drift may overlap into user control
        // ---------------------------------

        // This moves the camera if it's the beginning item 
        if (!cameraDisabled && !Tutorial.messageOpened && cameraTargetPosition != Vector3.zero)
        {
            // The factor of 2 makes the move finish in about half a second. The timer is never
            // reset here, so a new move has to set it back to zero.
            cameraMoveTimer += Time.deltaTime * 2;
            Vector3 interPos = Vector3.Lerp(cameraStartPosition, cameraTargetPosition, cameraMoveTimer);
            // Forces the camera's depth to a fixed value no matter what z the start and target
            // positions carry.
            interPos.z = -500;
            Camera.main.transform.position = interPos;

            // this is the lerping if the user clicks somewhere on the map
            if (cameraMoveTimer >= 1f)
            {
                // Zeroing the target ends the move: Vector3.zero means "no target", and the next
                // frame falls through to the manual scroll branch. Because of this, a move aimed
                // exactly at the world origin would never start.
                cameraStartPosition = Vector3.zero;
                cameraTargetPosition = Vector3.zero;
            }
            Scene.UpdateFocussedTile(mapTiles);
        }
        // this is the inertia for scrolling
        else if (!windowVisible && !Tutorial.messageOpened && MessageManager.Instance().panelState != MessageManager.PanelState.OPENED && cameraTargetPosition == Vector3.zero)
        {
            if (!cameraDisabled)
            {
                Scene.MoveCamera(Camera.main, pixelRatio);
            }
            else if(Tutorial.state == Tutorial.State.NONE || (int)Tutorial.state > (int)Tutorial.State.STEP_1c)
            {
                Scene.FindSelectedTile();
            }
            Scene.ClampCamera();        
        }

        if (optionPanel != null && optionPanel.ready)
            optionPanel = null;        // destory options panel if it's ready
        if (helpPanel != null && helpPanel.ready)
            helpPanel = null;
        if (keyboard != null) // close keyboard once user clicks outside
            FetchKeyboardText();

        ActionButtonsUI();              // updates and organizes buttons for manipulation of the fog

        // this is how the map is explored
        if (exploreEnabled)
        {
            // Explores only on touch release, or on mouse release when running in the editor.
            // Releasing instead of pressing keeps a camera drag from being read as a tap.
            if ((Input.touchCount == 1 && (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)) || (Input.GetMouseButtonUp(0) && Application.isEditor))
            {
                PreviewExploration(true);
            }
        }

        // ---------------------------------
        // this updates UI at the lowest sped possible, so there's no lag
        // ---------------------------------

        if(Quality.LEVEL == Quality.QualityType.High && Time.frameCount % 10 == 0)
            UpdateUI();
        else if(Quality.LEVEL != Quality.QualityType.High && Time.frameCount % 20 == 0)
            UpdateUI();

        // ---------------------------------
        // this pings the disple unit property when it gains disiplicency
        // ---------------------------------

        if ((windowVisible) && unitsForDisposal.Count > 0 && troopBtns != null && troopBtns.Count > 0)
        {
            // Each index in unitsForDisposal has to be valid in both troopBtns and
            // hitPointSprites.
            foreach (int unitNum in unitsForDisposal)
            {
                    Color c = troopBtns[unitNum].color;
                    // Alpha swings between 0.25 and 1.0, two round trips per second.
                    c.a = (0.25f) + Mathf.PingPong(Time.time * 4, 0.75f);
                    troopBtns[unitNum].color = c;

                    foreach (UISprite sprite in hitPointSprites[unitNum])
                        sprite.color = c;
            }
        }

        // ---------------------------------
        // pings material icon if you have too many and are about to lose materials each turn
        // ---------------------------------

        if ((Profile.material + materialIncome) >= EmperorManager.Instance().MaxMaterials())
        {
                // Alpha swings between 0.4 and 1.0 while the stock plus this turn's income reaches
                // the emperor's cap.
                materialLabel.color = new Color(materialLabel.color.r, materialLabel.color.g, materialLabel.color.b, 0.4f + Mathf.PingPong(Time.time, 0.6f));
        }


        ShowCorrectCityBarVisibility();

        // ---------------------------------
        // _General Game UI Code_
        // - on screen locations for the attacks that indicate how many turns left on the armies
        // ---------------------------------
        bool dirty = false;
        // Corrupt attacks are only flagged during this loop and removed afterwards. Removing them
        // here would change the list while foreach is walking it and throw.
        foreach (Attack a in AttackManager.Instance().attackList)
        {
            if(a.IsCorrupt())
            {
                dirty = true;
            }
            else if (a.turns > 0 && !windowVisible)   // if World Map panel is open, hide battle turns order/hide battle turns
            {
                a.frame.hidden = false;
                a.label.hidden = false;
                Vector3 pos = a.GetPosition();                              // get attack position

                Vector3 pos2 = Camera.main.WorldToScreenPoint(pos);         // convert to screen postion
                // Moves the anchor by half the frame's width and height so the marker is centered
                // on the attack.
                pos2 += new Vector3(-a.frame.width * 0.5f, a.frame.height * 0.5f);
                // Screen space has y growing upward; the UI has y growing downward from the top,
                // which is why y is negated and measured from Screen.height.
                a.frame.position = new Vector3(pos2.x, -(Screen.height - pos2.y), a.frame.position.z);
                a.label.text = a.turns.ToString();
            }
            else
            {
                a.frame.hidden = true;
                a.label.hidden = true;
            }
        }

        if (dirty)
        {
            // Walks backward so removing an item by index does not move the items that have not
            // been checked yet.
            for (int i = AttackManager.Instance().attackList.Count - 1; i >= 0; i--)// destroys null attacks
            {
                Attack a = AttackManager.Instance().attackList[i];
                if (a.IsCorrupt())
                {
                    AttackManager.Instance().RemoveAttack(i);
                }
            }
        }

        foreach (City c in playerCities)
        {
            if (c.nameBanner != null)
            {
                Vector3 pos = Camera.main.WorldToScreenPoint(c.transform.position);     // convert to screen postion
                c.nameBanner.position = new Vector3(pos.x - (c.nameBanner.width / 2), -(Screen.height - pos.y) + (c.nameBanner.height / 3.5f), c.nameBanner.position.z);

                if (windowVisible)                  // if window is visible, we're going to hide certain UI elements
                {
                    c.nameBanner.hidden = true;
                    c.nameBannerText.hidden = true;
                }
                else                                // otherwise make sure they're visible
                {
                    c.nameBanner.hidden = false;
                    c.nameBannerText.hidden = false;
                }

            }
        }
        
        // ---------------------------------
        // _General Game UI Code_
        // - flip the direction of the clouds so they don't noticeably reset or they whole look like they're going to 1 direction
        // ---------------------------------

        if(Time.frameCount % 4 == 0)
        {
            // Only every 4th frame's delta is added, so the flip after 12 comes roughly every 48
            // seconds of real time.
            timeFlipIndicator += Time.deltaTime;
            if (timeFlipIndicator > 12)
            {
                cloudDirectionMultiplier = -cloudDirectionMultiplier;
                timeFlipIndicator = 0;
            }
        }
        // ---------------------------------
        // _General Game UI Code_
        // - reset levels because the quality settings changed
        // ---------------------------------

        if (OptionsPanel.qualityPressed)
        {
            OptionsPanel.qualityPressed = false;
            Exit(false);
            Init();
        }

        // ---------------------------------
        // _General Game UI Code_
        // - restart tutorial because it closed because the quality settings changed
        // ---------------------------------
        if (OptionsPanel.panelClosedAfterQualityChange)
        {
            OptionsPanel.panelClosedAfterQualityChange = false;
            if(Tutorial.state != Tutorial.State.NONE)
            {
                ChangeTutorialState(Tutorial.state);
            }
        }

        foreach (Army a in AttackManager.Instance().monsterArmies)
        {
            a.UpdateLabel();
        }

        // ---------------------------------
        // _General Game UI Code_
        // - loops through all tiles on map
        // - moves clouds on the tile if they're close to the camera to save perf
        // - updates structure labels
        // ---------------------------------

        foreach (Tile t in mapTiles)
        {
            if (t.desolate && t.explored && !t.beingWorked && !t.attachedToCity && t.cityOnThisTile == null && t.monsterNest == null)
            {
                t.UpdateNestAnimation();
            }

            if (Time.frameCount % 4 == 0)
            {
                // Compares squared distances to avoid a square root. Only tiles within 700 units
                // of the camera in the XY plane get their clouds moved, and only every 4th frame.
                if (((Vector2)t.transform.position - (Vector2)Camera.main.transform.position).sqrMagnitude < Mathf.Pow(700, 2))
                {
                    t.MoveCloudsAround(cloudDirectionMultiplier);
                }
            }

            if (t.structure != null && t.structure.ConstructionTurns > 0)
            {
                t.UpdateStructureLabel();

                if(CardManager.Instance().mode == CardManager.Mode.NONE || CardManager.Instance().mode == CardManager.Mode.EMPEROR_SELECTION || CardManager.Instance().mode == CardManager.Mode.SELECT_SPOILS)
                {
                    t.ToggleMineLabelVisible(false);
                }
                else
                {
                    t.ToggleMineLabelVisible(true);
                }
            }    
        }

        // ---------------------------------
        // _General Game UI Code_
        // - random card reward has been selected
        // ---------------------------------
        if (CardManager.Instance().selectedRandomCard != Card.Type.Initial)
        {
            CardManager.Instance().CloseRandomCardScroll();
        }

        

        // ---------------------------------
        // _General Game UI Code_
        // - a single tap at the screen center explores the selected tile
        // ---------------------------------
        if (!windowVisible && !UIHelp.IsHoveringOverClickableUIObject() && Input.GetMouseButtonUp(0))
        {
            foreach (Touch touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Ended)
                {
                    if (touch.tapCount == 1)
                    {
                        // Integer division, so on odd screen sizes the center is rounded down.
                        Vector2 touchCenter = new Vector2((Screen.width / 2), (Screen.height / 2));
                        float dist = Vector2.Distance(Input.mousePosition, touchCenter);
                        // A release within 50 pixels of the screen center counts as tapping the
                        // selected tile. The full 3x3 cost is checked against material here, matching
                        // the 4 that DiscoverTerrain charges for each tile it reveals.
                        if (dist < 50 && !selectedTile.explored)
                        {
                            if (selectedTile.selectable && Profile.material >= GetExplorationCost(selectedTile))
                            {
                                if (actionBtnMode == ActionBtnMode.INITIAL)
                                {
                                    DiscoverTerrain(selectedTile, 1, false, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        // ---------------------------------
        // _General Game UI Code_
        // - update gathering resourece code
        // ---------------------------------


        foreach (GatheredResource r in gatheredResources)
        {
            r.Update();

            if (r.IsReadyToCollect())
            {
                if (r.resourceType == GatheredResource.ResourceType.MATERIAL)
                {
                    // Collecting takes the amount off the matching "not yet visible" counter. This
                    // is how the numbers shown catch up as each resource animation arrives.
                    materialsNotYetVisible -= r.Collect();
                }
                else if (r.resourceType == GatheredResource.ResourceType.FOOD)
                {
                    City c = r.city;
                    c.foodNotYetVisible -= r.Collect();
                    // buttonNumber is 1-based; the city bars are indexed from 0.
                    cityBars[c.buttonNumber - 1].UpdateFoodStorage();
                }
                else if (r.resourceType == GatheredResource.ResourceType.GEMS)
                {
                    gemsNotYetVisible -= r.Collect();
                }
                else if (r.resourceType == GatheredResource.ResourceType.SETTLERS)
                {
                    settlersNotYetVisible -= r.Collect();
                }
                else if (r.resourceType == GatheredResource.ResourceType.TRASHES)
                {
                    trashesNotYetVisible -= r.Collect();
                }
                else if (r.resourceType == GatheredResource.ResourceType.VICTORY_POINTS)
                {
                    victoryPointsNotYetVisible -= r.Collect();
                }
                else
                {
                    cardsNotYetVisible -= r.Collect();
                }
            }
        } // foreach

        // Finished resources are removed only after the loop, because changing the list inside
        // foreach would throw.
        gatheredResources.RemoveAll(g => g.IsDone());

        // ---------------------------------
        // _General Game UI Code_
        // - tutorial loop
        // ---------------------------------
        if (Tutorial.state != Tutorial.State.NONE)
        {
            TutorialBehaviour();
        }

        // While spoils are being chosen this is forced every frame, so the map input checks above
        // stay blocked.
        if(CardManager.Instance().mode == CardManager.Mode.SELECT_SPOILS)
        {
            windowVisible = true;
        }

    } // Update

    // Check if a point is within bounds of 2 other points in world
    public static bool IsWithinBounds(Vector2 yourPoint, Vector2 boundsMin, Vector2 boundsMax)
    {
        // The bounds are strict, so a point lying exactly on the edge is outside.
        if (yourPoint.x > boundsMin.x && yourPoint.x < boundsMax.x && yourPoint.y > boundsMin.y && yourPoint.y < boundsMax.y)
        {
            return true;
        }
        else
            return false;
    } // IsWithinBounds

    public override void Save()
    {
        Profile.SaveBasics();
        CardManager.Instance().SaveCards();

        // While a special nest-destroy combat is in progress, only the combat result is saved and
        // the map save is left untouched. Otherwise any old combat result is deleted before the
        // full map save.
        if (specialMonsterNestDestroyCaseInProgress)
        {
            Profile.SaveCombatResult();
        }
        else
        {
            Profile.DeleteSavedCombatResult();
            Profile.SaveMap(mapTiles);
            Profile.SaveCitiesAndStartingPositions(playerCities);
            Profile.SaveEnemyCities(enemyCities);
            Profile.SaveAttacks();
            Profile.SaveArmies();
            Profile.SavePlayerUnits();
            Profile.SaveCameraPosition(selectedTile);
            Profile.SaveMonsterNest(monsterNests);
            Profile.SaveRuins(ruins);
        }
        Profile.Flush();
    }

    public override void Exit(bool exitingGame)
    {
        UnityEngine.Object.Destroy(towerBorders);
        if(Tutorial.state != Tutorial.State.NONE)
        {
            Tutorial.CloseMessage();
            Tutorial.CloseHintInstant();
            Tutorial.HideArrow();
            Tutorial.CheckForMessageCLosedAndReset();
        }

        // The longhouse count is taken before the cities are destroyed further down, so it
        // survives the teardown.
        initialized = false;
        longhouseCount = 0;
        foreach (City c in playerCities)
        {
            if (c.upgrades.Contains(TuningParameters.City_Upgrade.Longhouse))
                longhouseCount++;
        }

        // NOTE: can't call GetComponent in OnDestroy, so we store the location here
        if(selectedTile != null)
          oldGridLocation = selectedTile.tileArrayCoordinates;

        CleanBaseUI();

        AttackManager.Instance().HideArrows();

        // Used structures are destroyed before saving so they are not written to the save. When
        // the whole game is exiting they are kept and saved as they are.
        foreach (Tile t in mapTiles)
        {
            if (t.structure != null && t.structure.UsedAndReadyToDestroy && !exitingGame)
            {
                t.DestroyStructure();
            }
        }

        // Saving has to happen after the cleanup above but before the loops below destroy the
        // tiles, cities and nests it reads.
        Save();

        foreach (Tile t in mapTiles)
        {
            if (t.structure != null)
            {
                t.DestroyStructure();
            }
            if (t.highlighted)
                t.SetHighlighted(false);
            UnityEngine.Object.Destroy(t.transform.gameObject);
        }

        foreach (Army a in AttackManager.Instance().monsterArmies)
        {
            if (a != null)
                a.Destroy();
        }
        AttackManager.Instance().monsterArmies.Clear();

        foreach (City c in playerCities)
        {
            c.Destroy();
        }

        playerCities.Clear();

        foreach(MonsterNest m in monsterNests)
        {
            m.DestroyThisObject();
        }

        monsterNests.Clear();

        foreach (Ruin r in ruins)
        {
            if (r != null)
                UnityEngine.Object.Destroy(r.gameObject);
        }
        ruins.Clear();

        foreach (City c in enemyCities)
        {
            c.Destroy();
        }

        enemyCities.Clear();

        Scene.DestroyGridOnWorld();
        // Stops the coroutines, such as nest grow effects, that may still be touching objects
        // being destroyed.
        master.StopAllCoroutines();

        foreach(GatheredResource g in gatheredResources)
        {
            g.Destroy();
        }
        gatheredResources.Clear();

        foreach (ColorFader cf in explorePreviewColorFaders)
        {
            if (cf != null && cf.gameObject != null)
                UnityEngine.Object.Destroy(cf.gameObject);
        }

        explorePreviewColorFaders.Clear();

        if (tileSelector != null)
        {
            tileSelector.SetActive(false);
        }

        if (monsterNestBar != null)
        {
            monsterNestBar.Destroy();
            monsterNestBar = null;
        }

        // Runs last so the assets used only by the destroyed objects are freed.
        Resources.UnloadUnusedAssets();
    } // Exit

    // center tile always has same width and heignt
    // it needs to be at least ocean width border away from the edge, so we don't run into an error where the center is the edge of the map
    public static void SetSelectedTile(Vector2 coordinates)
    {
        // Clamps both axes so the selection stays at least half the ocean border inside the map,
        // with 35 taken as the last index of the grid. With a border of 4 the range is 2..33, so a
        // saved camera position on the outer ring lands on the nearest inner tile instead.
        selectedTile = mapTiles[Mathf.Clamp((int)coordinates.x, (int)mapTiles[TuningParameters.OCEAN_BORDER / 2, TuningParameters.OCEAN_BORDER / 2].tileArrayCoordinates.x, (int)mapTiles[35 - TuningParameters.OCEAN_BORDER / 2, 35 - TuningParameters.OCEAN_BORDER / 2].tileArrayCoordinates.x),
                             Mathf.Clamp((int)coordinates.y, (int)mapTiles[TuningParameters.OCEAN_BORDER / 2, TuningParameters.OCEAN_BORDER / 2].tileArrayCoordinates.y, (int)mapTiles[35 - TuningParameters.OCEAN_BORDER / 2, 35 - TuningParameters.OCEAN_BORDER / 2].tileArrayCoordinates.y)];
        tileSelector.SetActive(true);
        tileSelector.transform.position = selectedTile.transform.position + new Vector3(0, 0, -20);     // Move the tile, most have -60z for coverage
        UpdateTowerBorders(selectedTile);
    }// SetSelectedTile

    private static void UpdateTowerBorders(Tile tileSelection)
    {
        if (tileSelection.structure != null && tileSelection.structure.ShowBordersWhenSelected)
        {
            Vector3 tileSelectionPosition = tileSelection.transform.position + new Vector3(0, 0, -20);          // player pos

            if (towerBorders == null)
            {
                // Created once on first use and reused after that. Exit destroys it.
                towerBorders = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/TowerBorders"), tileSelectionPosition, Quaternion.Euler(90, 180, 0));     // this stuff gets destroyed on exit
                towerBorders.transform.localScale = new Vector3(270, 1, 270);
            }

            towerBorders.SetActive(true);
            towerBorders.transform.position = tileSelectionPosition;
        }
        else if (towerBorders != null)
        {
            towerBorders.SetActive(false);
        }
    }

    public static Tile GetMapTile(Vector3 coordinates)
    {
        int x = (int)coordinates.x;
        int y = (int)coordinates.y;

        // Returns null for coordinates outside the grid, so callers must handle a missing tile.
        // Fractional values are truncated by the cast toward zero, which means -0.5 maps to index
        // 0.
        if (0 <= x && x < mapTiles.GetLength(0) && 0 <= y && y < mapTiles.GetLength(1))
        {
            return mapTiles[x, y];
        }

        return null;
    } //GetMapTile

    // right-click to view tile information
    // use with Assets/Scripts/00_Utilities/SaveLoad.cs
    public void SelectObject()
    {
        if (Input.GetMouseButtonDown(1))
        {
            // Right clicks in the bottom 20% and top 10% of the screen are ignored.
            if (Input.mousePosition.y >= Screen.height * 0.2f)
            {
                if (Input.mousePosition.y < Screen.height * 0.9f)
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hit;

                    if (Physics.Raycast(ray, out hit, Mathf.Infinity))
                    {
                        if (Application.isEditor)
                        {
                            // Depends on the field order that SaveAndLoad writes, with '+' between
                            // fields. At least 15 fields are expected; fewer would throw
                            // IndexOutOfRange.
                            string[] tileInfo = SaveAndLoad.TurnClassToStringOfProperties(hit.transform.gameObject.GetComponent<Tile>()).Split('+');

                            Debug.Log("Current Type: " + tileInfo[0] + ", Explored: " + tileInfo[1] + ", Selectable: " + tileInfo[2] + ", Is Anticipating Desolation: " + tileInfo[3] + ", Is Desolate: " + tileInfo[4] + ", Is Being Worked: " + tileInfo[5] + ", Is a City Tile: " + tileInfo[6] + ", Is a combat area: " + tileInfo[7] + ", Yields " + tileInfo[8] + " food and Yields " + tileInfo[9] + " materials. Has " + tileInfo[10] + ", turns remaining. Desolate Texture Seed: " + tileInfo[11] + ", Rotation for the upper layers: " + tileInfo[12] + "??, Texture for Forest: " + tileInfo[13] + ", Coordinates of the square: " + tileInfo[14]);
                        }
                    }
                }
            }   // touched inside window limits
        }
    }   // SelectObject

    public City CreateCityInstantly(Tile tile, string cityName, bool enemy, string dataString, bool triggerCitySuggestions = false)
    {
        City c = CreateBaseCity(tile, cityName, enemy, dataString, triggerCitySuggestions);
        CityCreationEffects(c, enemy);

        return c;
    }//CreateCityInstantly

    // Take a tile and explore it and its outwardly accessible tiles that it imediately touches
    // Check the number and make them selectable
    public static void DiscoverTerrain(Tile centerTile, int radius, bool firstTime, bool costEnabled)
    {
        int cx = (int)centerTile.tileArrayCoordinates.x;
        int cy = (int)centerTile.tileArrayCoordinates.y;
        bool firstTimeMountain = true;

        // discover a 3x3 on the first time around
        for (int x = -(radius + 2); x <= (radius + 2); x++)
        {
            for (int y = -(radius + 2); y <= (radius + 2); y++)
            {
                if ((cx + x) >= 0 && (cx + x) <= mapTiles.GetLength(0) - 1 && (cy + y) >= 0 && (cy + y) <= mapTiles.GetLength(1) - 1)
                {
                    Tile curTile = mapTiles[cx + x, cy + y];

                    if (!curTile.explored)
                    {
                        if(Tutorial.state != Tutorial.State.NONE)
                        {
                            curTile.desolate = false;
                        }

                        // Discover
                        if (x > -(radius + 1) && x < (radius + 1) && y > -(radius + 1) && y < (radius + 1))
                        {
                            // Only the first tile discovered during that tutorial step becomes a
                            // mountain. The flag is local, so each call can convert one tile at
                            // most.
                            if(Tutorial.state == Tutorial.State.STEP_9 && firstTimeMountain)
                            {
                                firstTimeMountain = false;
                                curTile.currentType = TuningParameters.Type.Mountains;
                            }

                            curTile.Discover(mapTiles);

                            // Charges 4 material per newly discovered tile, the same rate
                            // GetExplorationCost adds up. A full 3x3 of unexplored tiles costs 36,
                            // and nothing here stops the balance from going below zero.
                            if (costEnabled)
                                Profile.material -= 4;

                            // Set city state of neighboring tiles to active (so they're rendered in the FOW)
                            if (curTile.cityOnThisTile != null)
                            {
                                curTile.cityOnThisTile.gameObject.SetActive(true);
                                if(curTile.monsterNest != null && monsterNestBar != null && Tutorial.state == Tutorial.State.NONE)
                                {
                                    monsterNestBar.AddMonsterNest(curTile.monsterNest);
                                }
                            }

                            if (curTile.ruinOnThisTile != null)
                            {
                                curTile.ruinOnThisTile.gameObject.SetActive(true);
                            }
                        }

                        // Strict bounds of radius+2 cover the 5x5 when radius is 1. These tiles
                        // become selectable, which lets the player explore one ring further on a
                        // later move.
                        if (x > -(radius + 2) && x < (radius + 2) && y > -(radius + 2) && y < (radius + 2))
                            if (!curTile.selectable)
                            {
                                if (firstTime)
                                    curTile.desolate = false;
                                curTile.selectable = true;
                                curTile.ChangeToType(curTile.currentType, mapTiles);
                            }
                    }
                }
            }
        }

        // edge the 5x5
        for (int x = -(radius + 2); x <= (radius + 2); x++)
        {
            for (int y = -(radius + 2); y <= (radius + 2); y++)
            {
                int oX = (cx + x);
                int oY = (cy + y);

                if (oX >= 0 && oX < mapTiles.GetLength(0) && oY >= 0 && oY < mapTiles.GetLength(1))
                {
                    if (mapTiles[oX, oY].selectable && !mapTiles[oX, oY].explored)
                    {
                        mapTiles[oX, oY].CreateMapEdges(mapTiles);
                    }
                }
            }
        }

        // Attacks are notified only after all discovery and edging are done, so they see the
        // finished state of the map.
        AttackManager.Instance().OnTilesDiscovered(centerTile, radius);
    } // DiscoverTerrain

    public MonsterNest CreateMonsterNest(Tile tile, string nestData)
    {
        GameObject nestObj = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("prefabs/nest"), new Vector3(tile.transform.position.x, tile.transform.position.y, -20), Quaternion.Euler(90, 180, 0));
        MonsterNest nest = nestObj.GetComponent<MonsterNest>();
        Quality.UpdateQualitySettings(nestObj);
        nest.transform.localScale = new Vector3(pixelRatio * 185, 1f, pixelRatio * 185);
        bool needsToShowInFog = IsInGuardTowerRange(tile);

        // Data longer than 2 characters is read as a saved nest, and its stored coordinates
        // replace the tile that was passed in. Empty data creates a new nest. A length of 1 or 2
        // skips both branches.
        if (nestData.Length > 2)
        {
            nest.SetVariablesFromString(nestData);
            tile = mapTiles[(int)nest.nestArrayCoordinates.x, (int)nest.nestArrayCoordinates.y];
            needsToShowInFog = IsInGuardTowerRange(tile);
        }
        else if (nestData.Length == 0)
        {
            // add nest effect
            if (Quality.LEVEL != Quality.QualityType.Low)
            {
                if (tile.explored || needsToShowInFog)
                {
                    GameObject particle = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/WorldMap/nestCreation"), new Vector3(nestObj.transform.position.x, nestObj.transform.position.y, -112), Quaternion.Euler(new Vector3(323, 180, 180)));

                    nest.creationParticle = particle;
                    UnityEngine.Object.Destroy(particle, 10);
                }
            }
            
            // New nests start with 3 upgrades and no active turns. The growth animation plays only
            // if the player can already see the tile.
            nest.nestUpgrades = 3;
            nest.TurnsActive = 0;
            nest.SetStartingUnits();
            nest.SetUpgrade(true);
            if(tile.explored)
                master.StartCoroutine(nest.GrowEffect(nest.gameObject.transform, 3));
        }

        nest.SetVisible(tile.explored);

        nest.cityName = "the monster nest";
        nest.playerType = City.PlayerType.Monster;
        nest.nestArrayCoordinates = tile.tileArrayCoordinates;
        nest.cityArrayCoordinates = tile.tileArrayCoordinates;

        monsterNests.Add(nest);

        if(monsterNestBar != null && tile.explored && Tutorial.state == Tutorial.State.NONE)
        {
            monsterNestBar.AddMonsterNest(nest);
        }

        // A nest leaves its tile desolate and takes the city slot, so the checks that skip nest
        // tiles elsewhere in Update apply to it.
        tile.desolate = true;
        tile.cityOnThisTile = nest;
        tile.monsterNest = nest;
        tile.showMonsterNestAboveFog = needsToShowInFog;

        return nest;
    }
    
    // determines if a tile can become selected, based on our currently explored tiles
    public bool IsTileSelectable(Tile tile)
    {
        int x = (int)tile.tileArrayCoordinates.x;
        int y = (int)tile.tileArrayCoordinates.y;

        // is the tile next to an explored tile?
        for (int i = x - 1; i <= x + 1; i++)
            if (i >= 0 && i < mapTiles.GetLength(0))
                for (int j = y - 1; j <= y + 1; j++)
                    if (j >= 0 && j < mapTiles.GetLength(1))
                        if (mapTiles[i, j].explored)
                            return true;

        return false;
    } // IsTileSelectable

    // make the tile highlighted
    // use the neighboring tiles to figure out the cost of the discovery
    public void PreviewExploration(bool on)
    {
        if (selectedTile == null)
            return;

        //Force show exploration preview for tutorial's explore steps
        if (Tutorial.state == Tutorial.State.STEP_2e && actionBtnMode == ActionBtnMode.INITIAL)
        {
            // During this tutorial step the preview only appears on one tile, placed 2 columns
            // right of and 4 rows below the first player city.
            if ((Vector2)selectedTile.tileArrayCoordinates != new Vector2((int)playerCities[0].cityArrayCoordinates.x+2, (int)playerCities[0].cityArrayCoordinates.y-4))
            {
                on = false;
            }
        }

        // Finished faders are dropped first, then every remaining one is hidden. Only the tiles in
        // the current 3x3 get switched back on below, so moving the selection hides the old
        // preview without destroying and recreating icons.
        explorePreviewColorFaders.RemoveAll(cf => cf.IsDone);
        foreach (ColorFader cf1 in explorePreviewColorFaders)
        {
            cf1.visibleObj = false;
        }

        // Shows the preview only when the player can pay for the whole 3x3. If material falls
        // short, the faders hidden above just stay hidden.
        if (on && !selectedTile.explored && selectedTile.selectable && Profile.material >= GetExplorationCost(selectedTile))
        {
            // numOfTiles starts at 1 and counts every unexplored neighbor, the selected tile
            // included, so it ends one higher than the number of tiles that will be revealed.
            int numOfTiles = 1;
            // highlight neighboring tiles
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    int _x = (int)selectedTile.tileArrayCoordinates.x + x;
                    int _y = (int)selectedTile.tileArrayCoordinates.y + y;

                    if (_x >= 0 && _x <= mapTiles.GetLength(0) - 1 && _y >= 0 && _y <= mapTiles.GetLength(1) - 1)
                    {
                        Tile t = mapTiles[_x, _y];
                        // show the preview icon only for tiles that'll be discovered
                        if (!t.explored)
                        {
                            bool foundTile = false;
                            numOfTiles += 1;
                            foreach (ColorFader cf1 in explorePreviewColorFaders)
                            {
                                if (cf1.myTile == t)
                                {
                                    // make the old ones visible again
                                    cf1.visibleObj = true;
                                    cf1.speedVariance = 0.25f;
                                    foundTile = true;
                                }
                            }
                            if (!foundTile)
                            {
                                // create the preview icon
                                Vector3 prevIconPos = t.transform.position;
                                // z is negative toward the camera, which sits at z -500, so
                                // subtracting 115 draws the icon in front of the fog.
                                prevIconPos.z += -115; // slightly above the fog
                                GameObject prevIcon = (GameObject)UnityEngine.Object.Instantiate(explorePreviewIcon);
                                prevIcon.transform.position = prevIconPos;
                                ColorFader cf = prevIcon.GetComponent<ColorFader>();

                                cf.myTile = t;
                                cf.visibleObj = true;
                                cf.speedVariance = 0.25f;

                                explorePreviewColorFaders.Add(cf);
                            }


                        } // if (unexplored tile)
                    } // if (valid x,y)
                } // for (y)
            } // for (x)            
        } // if (selected tile isn't explored)
    } // PreviewExploration

    /// <summary>
    /// Returns 4 for every unexplored tile in the 3x3 around the tile, including the tile itself,
    /// and skips cells past the map edge. A corner tile with nothing explored costs 16; an interior
    /// one costs 36.
    /// </summary>
    public static int GetExplorationCost(Tile tile)
    {
        int retVal = 0;

        // add up the cost of each unexplored tile
        for(int x = -1; x <= 1; x++)
        {
            for(int y = -1; y <= 1; y++)
            {
                int _x = (int)tile.tileArrayCoordinates.x + x;
                int _y = (int)tile.tileArrayCoordinates.y + y;
                
                // make sure coordinates are valid
                if (_x >= 0 && _x <= mapTiles.GetLength(0) - 1 && _y >= 0 && _y <= mapTiles.GetLength(1) - 1)
                {
                    Tile t = mapTiles[_x, _y];
                    if (!t.explored)
                        retVal += 4;
                }
            }
        }

        return retVal;
    } // GetExplorationCost

    /// <summary>
    /// Founding a city costs no material; only the exploration it causes does.
    /// </summary>
    public static int GetSettleCityCost(Tile tile)
    {
        return 0;
    }

    /// <summary>
    /// Returns 4 for every unexplored tile that founding reveals: the large cross around the tile,
    /// skipping cells past the map edge.
    /// </summary>
    public static int GetSettleCityCostExplore(Tile tile)
    {
        int retVal = 0;
        int[,] cross = City.GetLargeCrossPattern();

        for (int x = -2; x <= 2; x++)
        {
            for (int y = -2; y <= 2; y++)
            {
                int _x = (int)tile.tileArrayCoordinates.x + x;
                int _y = (int)tile.tileArrayCoordinates.y + y;

                if (cross[x + 2, y + 2] > 0 && _x >= 0 && _x <= mapTiles.GetLength(0) - 1 && _y >= 0 && _y <= mapTiles.GetLength(1) - 1 && !mapTiles[_x, _y].explored)
                    retVal += 4;
            }
        }

        return retVal;
    }

    private Vector2 SelectedTileScreenPosition()
    {
        // flip axis to have a button for portrait and landscape
        if (selectedTile != null)
        {
            Vector2 spawnPoint = Camera.main.WorldToScreenPoint(selectedTile.transform.position);
            // Returns fractions of the screen with the axes swapped: x is the fraction measured
            // down from the top, and y is the fraction measured from the left.
            Vector2 spawnPosition = new Vector2((Screen.height - spawnPoint.y) / Screen.height, spawnPoint.x / Screen.width);
            return spawnPosition;
        }
        else
        {
            return Vector2.zero;
        }
    }

    private Vector2 RightButtonScreenPosition()
    {
        Vector2 mapCoordinate = SelectedTileScreenPosition();

        // flip axis to have a button for portrait and landscape
        if (selectedTile.transform.position.x > Camera.main.transform.position.x + 150)
        {
            mapCoordinate.y -= actionBtnR.width / Screen.width;
        }
        if (actionBtnMode == ActionBtnMode.VIEW_CITY || selectedTile.transform.position.y < Camera.main.transform.position.y - 200)
        {
            mapCoordinate.x -= actionBtnR.height / Screen.height;
        }

        // In this mode the flip offsets above are thrown away and replaced with fixed ones.
        if(actionBtnMode == ActionBtnMode.BUILD_TOWN_OR_TOWER)
        {
            mapCoordinate = SelectedTileScreenPosition();
            mapCoordinate.y -= actionBtnR.width / Screen.width * 0.5f;
            mapCoordinate.x -= actionBtnR.height / Screen.height * 1.55f;
        }
        
        return mapCoordinate;
    }
} // LevelState
