/*
 * Handles the action button on the level screen, opens and closes the city detail window and the
 * warning popup, and stores camera moves. HandleActionBtnonTouchUpInside reads actionBtnMode,
 * selectedTile and the button tag. "L" ends the turn in most branches, while "R" and "R2" run the
 * mode's attack, explore, build, settle or view-city step. Both windows set windowVisible, which
 * blocks the action button, and both reuse the nameBanner and smallHeader fields, so the city
 * window is closed before the popup opens. confirmationType must be set before
 * ShowConfirmationPopup, and cityThatNeedsAnUpgrade, set when the city window opens, names the
 * city that abandoning removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class LevelState : GameState
{
        /// <summary>
        /// Runs when an action button is released. Tutorial hooks run first, and then the current
        /// mode decides what the tag does. A tag that a branch does not handle does nothing.
        /// </summary>
        private void HandleActionBtnonTouchUpInside(UIButton obj)
        {
            // Presses are ignored while a window, the message panel or a tutorial message is open,
            // so the button cannot act behind an overlay.
            if (windowVisible || MessageManager.Instance().panelState != MessageManager.PanelState.CLOSED || Tutorial.messageOpened)
                return;

            // The tutorial hooks only change state and never return, so the normal handling below
            // still runs for the same press.
            if (Tutorial.state != Tutorial.State.NONE)
            {
                if (Tutorial.state == Tutorial.State.STEP_1d && obj.tag == "L")
                    ChangeTutorialState(Tutorial.State.STEP_2);

                // At STEP_2e the explore press also unlocks the camera, clears the highlight on
                // the tile offset (+2, -4) in array coordinates from the first player city, and
                // shows the next message. The explore itself still happens in the EXPLORE branch
                // below.
                if (Tutorial.state == Tutorial.State.STEP_2e && obj.tag == "R" && actionBtnMode == LevelState.ActionBtnMode.EXPLORE)
                {
                    Tutorial.CloseHint();
                    cameraDisabled = false;
                    mapTiles[(int) playerCities[0].cityArrayCoordinates.x + 2, (int) playerCities[0].cityArrayCoordinates.y - 4].SetHighlighted(false);
                    Tutorial.HideArrow();
                    Tutorial.ShowMessage("You can only explore at the edge of\nthe map, where the grey fog rolls in.\n\nWhat's that there?! The Desolation! Can you see it?\nIt is close - we must hurry! Our city is only a week\naway from upgrade. Advance a week!");
                }


            }

            if (actionBtnMode == LevelState.ActionBtnMode.ORDER_ATTACK)
            {
                // A target is attackable only if the player has a city and units, the tile holds a
                // city or an army, and that target is not already under attack. With no units both
                // flags are false.
                var canBeAttackedCity = playerCities.Count > 0 && Profile.playerUnits.Count > 0 && selectedTile.cityOnThisTile != null
                    && !AttackManager.Instance().IsCityGettingAttacked(selectedTile.cityOnThisTile);
                var canBeAttackedArmy = playerCities.Count > 0 && Profile.playerUnits.Count > 0 && GetArmyOnTile(selectedTile) != null 
                    && !AttackManager.Instance().IsArmyGettingAttacked(selectedTile);
                // Engaged targets are tested before attackable ones, so on an engaged tile "R"
                // cancels the attack rather than adding one. The bool cast on the army uses
                // Unity's object test, which is true only for an existing, undestroyed object.
                var isCityGettingAttacked = selectedTile.cityOnThisTile != null && AttackManager.Instance().IsCityAtWar(selectedTile.cityOnThisTile);
                var isArmyGettingAttacked = (bool) GetArmyOnTile(selectedTile) && AttackManager.Instance().IsArmyGettingAttacked(selectedTile);

                if (isCityGettingAttacked || isArmyGettingAttacked)
                {
                    if (obj.tag == "L")
                        EndTurnLogic();
                    else if (obj.tag == "R")
                    {
                        // If both a city attack and an army attack are engaged on the tile, this
                        // press removes only the city attack.
                        if (isCityGettingAttacked) 
                            AttackManager.Instance().RemoveAttack(selectedTile.cityOnThisTile);
                        else if (isArmyGettingAttacked) 
                            AttackManager.Instance().RemoveAttack(GetArmyOnTile(selectedTile));

                    }
                }
                else if (canBeAttackedCity || canBeAttackedArmy)
                {
                    if (obj.tag == "L")
                        EndTurnLogic();
                    else if (obj.tag == "R")
                    {
                        // The engage sound plays only outside the tutorial.
                        if (Tutorial.state == Tutorial.State.NONE)
                            SoundManager.Instance().PlayDelayedSoundClip( "Attack Engage", false, 0);

                        // The attack is launched from the player city nearest the selected tile. A
                        // city target takes precedence over an army on the same tile.
                        if (canBeAttackedCity)
                            AttackManager.Instance().AddAttack(NearestPlayerCityTo(selectedTile), selectedTile.cityOnThisTile);
                        else if (canBeAttackedArmy)
                            AttackManager.Instance().AddAttack(NearestPlayerCityTo(selectedTile), GetArmyOnTile(selectedTile));
                    }
                }
            }

            else
            {

                // This branch covers tiles where no city can be founded: the founding check fails,
                // no settlers remain, the player already has three or more cities, or the tile is
                // unexplored. For example, with three cities settling is never offered, and the
                // tile falls through to viewing, exploring, building or ending the turn. A null
                // selectedTile goes to the else branch below.
                if (selectedTile != null && (!CheckToFoundCity(selectedTile, false) || Profile.settlers <= 0 || playerCities.Count >= 3 || !selectedTile.explored))
                {

                    // For the player's own active city, "R" opens the city window only in
                    // VIEW_CITY mode and only if no window is visible yet.
                    if (selectedTile.cityTile && selectedTile.cityOnThisTile.gameObject.activeInHierarchy && selectedTile.cityOnThisTile.playerType == City.PlayerType.Player)
                    {
                        if (obj.tag == "L")
                        {
                            EndTurnLogic();
                        }
                        else if (obj.tag == "R" && actionBtnMode == ActionBtnMode.VIEW_CITY && !windowVisible)
                        {
                            // STEP_27c unlocks the camera so the window can move it. The city's
                            // index is stored before ShowCityWindow because the abandon
                            // confirmation later removes the city by this index.
                            if (Tutorial.state == Tutorial.State.STEP_27c) cameraDisabled = false;
                            cityThatNeedsAnUpgrade = playerCities.IndexOf(selectedTile.cityOnThisTile);
                            ShowCityWindow();
                            MoveCameraDownForCircle(selectedTile.tileArrayCoordinates);
                        }
                    }
                    else if (selectedTile.explored == false && selectedTile.selectable == true)
                    {
                        if (obj.tag == "L")
                        {
                            EndTurnLogic();
                        }
                        else if (obj.tag == "R" && actionBtnMode == LevelState.ActionBtnMode.EXPLORE)
                        {
                            // Discovery runs as a coroutine started on master, so the terrain
                            // reveal and the end-turn logic spread over later frames, while the
                            // lines below run at once.
                            SoundManager.Instance().PlayDelayedSoundClip("Map Explore Improved", false, 0);
                            master.StartCoroutine(DiscoverTerrainAndDoEndTurnLogic(selectedTile, 1, false, true));
                            Profile.exploredArea = true;

                            // Switches the exploration preview off and restarts the grid blend
                            // from 0.
                            PreviewExploration(false);
                            Scene.gridLerpParam = 0;

                            if (Tutorial.state == Tutorial.State.STEP_2e && selectedTile != null && mapTiles != null)
                                ChangeTutorialState(Tutorial.State.STEP_3);
                        }
                    }
                    else if (actionBtnMode == LevelState.ActionBtnMode.BUILD_MINE)
                    {
                        if (obj.tag == "L")
                        {
                            EndTurnLogic();
                        }

                        if (obj.tag == "R")
                        {
                            // A mine needs either a Mountains tile with material of at least
                            // MineStructureType.Cost, or a Gems tile with at least
                            // GemMineStructureType.Cost. If Profile.material is below the matching
                            // cost, the press does nothing and nothing is spent.
                            if ((selectedTile.currentType == TuningParameters.Type.Mountains && Profile.material >= TuningParameters.MineStructureType.Cost) || (selectedTile.currentType == TuningParameters.Type.Gems && Profile.material >= TuningParameters.GemMineStructureType.Cost))
                            {
                                if (Tutorial.state == Tutorial.State.STEP_22) ChangeTutorialState(Tutorial.State.STEP_23);
                                if (selectedTile.currentType == TuningParameters.Type.Mountains)
                                {
                                    // Build time is the structure's BuildDelay plus
                                    // MineDurationReduction(); towns and towers add the same
                                    // reduction. The cost check above keeps material from dropping
                                    // below zero when the cost is deducted.
                                    selectedTile.CreateStructure(TuningParameters.MineStructureType.BuildDelay + EmperorManager.Instance().MineDurationReduction(), TuningParameters.MineStructureType);
                                    Profile.material -= TuningParameters.MineStructureType.Cost;
                                }
                                else
                                {
                                    selectedTile.CreateStructure(TuningParameters.GemMineStructureType.BuildDelay + EmperorManager.Instance().MineDurationReduction(), TuningParameters.GemMineStructureType);
                                    Profile.material -= TuningParameters.GemMineStructureType.Cost;
                                }
                            }
                        }
                    }
                    else if (actionBtnMode == LevelState.ActionBtnMode.BUILD_TOWN_OR_TOWER)
                    {
                        if (obj.tag == "L")
                        {
                            EndTurnLogic();
                        }

                        if (obj.tag == "R")
                        {
                            // Towns ("R") and towers ("R2") both need a Plains or Forest tile and
                            // enough material for their own cost. Otherwise the press changes
                            // nothing.
                            if ((selectedTile.currentType == TuningParameters.Type.Plains || selectedTile.currentType == TuningParameters.Type.Forest) && Profile.material >= TuningParameters.TownStructureType.Cost)
                            {
                                if (Tutorial.state == Tutorial.State.STEP_22) ChangeTutorialState(Tutorial.State.STEP_23);
                                selectedTile.CreateStructure(TuningParameters.TownStructureType.BuildDelay + EmperorManager.Instance().MineDurationReduction(), TuningParameters.TownStructureType);
                                Profile.material -= TuningParameters.TownStructureType.Cost;
                            }
                        }

                        if (obj.tag == "R2")
                        {
                            if ((selectedTile.currentType == TuningParameters.Type.Plains || selectedTile.currentType == TuningParameters.Type.Forest) && Profile.material >= TuningParameters.TowerStructureType.Cost)
                            {
                                if (Tutorial.state == Tutorial.State.STEP_22) ChangeTutorialState(Tutorial.State.STEP_23);
                                selectedTile.CreateStructure(TuningParameters.TowerStructureType.BuildDelay + EmperorManager.Instance().MineDurationReduction(), TuningParameters.TowerStructureType);
                                Profile.material -= TuningParameters.TowerStructureType.Cost;
                            }
                        }
                    }
                    else if (actionBtnMode == LevelState.ActionBtnMode.END_TURN)
                    {
                        if (obj.tag == "L")
                        {
                            EndTurnLogic();
                        }
                    }
                }
                else
                {
                    // Reached when a city can be founded on the tile. SETTLE opens the creation
                    // window instead of founding the city directly.
                    if (actionBtnMode == LevelState.ActionBtnMode.SETTLE)
                    {
                        if (obj.tag == "L")
                        {
                            EndTurnLogic();
                        }

                        else if (obj.tag == "R")
                        {
                            ShowCityCreationWindow();
                        }
                    }
                    else if (actionBtnMode == LevelState.ActionBtnMode.END_TURN)
                    {
                        if (obj.tag == "L")
                        {
                            EndTurnLogic();
                        }
                    }
                }
            }

            // Checked after the attack branch, so at STEP_6 the tutorial advances only once an
            // attack on the selected city has actually been registered.
            if (Tutorial.state == Tutorial.State.STEP_6 && obj.tag == "R" && 
                actionBtnMode == ActionBtnMode.ORDER_ATTACK && AttackManager.Instance().IsCityGettingAttacked(selectedTile.cityOnThisTile))
            {
                ChangeTutorialState(Tutorial.State.STEP_7);
            }
        }

        #region Camera

        /// <summary>
        /// Begins a move from wherever the camera is now.
        /// </summary>
        private void MoveCameraToTarget(Vector3 end)
        {
            MoveCameraToTarget(Camera.main.transform.position, end);
        }

        /// <summary>
        /// Stores a move instead of moving the camera. It saves the current camera position in
        /// oldCameraTargetPosition, which CloseCityWindow returns to, restarts cameraMoveTimer at
        /// 0, and records the camera's present position and the end point. Calling it again
        /// mid-move overwrites oldCameraTargetPosition with the position at that moment.
        /// </summary>
        private void MoveCameraToTarget(Vector3 start, Vector3 end)
        {
            oldCameraTargetPosition = Camera.main.transform.position;
            cameraMoveTimer = 0;
            cameraStartPosition = Camera.main.transform.position;
            cameraTargetPosition = end;
        }

        /// <summary>
        /// Jumps the camera in one step. The pending target is set to Vector3.zero, and z is forced
        /// to -500 whatever value was passed.
        /// </summary>
        private void MoveCameraInstantly(Vector3 toPosition)
        {
            cameraTargetPosition = Vector3.zero;
            toPosition.z = -500f;
            Camera.main.transform.position = toPosition;
        }

        #endregion

        #region City Window

        /// <summary>
        /// Builds the city window for the city on selectedTile from sprites and texts parented to
        /// one another, so most elements are placed relative to the previous one. It sets
        /// windowVisible and focusWindowVisible, and CloseCityWindow destroys every element created
        /// here. selectedTile must hold a city from playerCities, as the action handler ensures.
        /// </summary>
        private void ShowCityWindow()
        {
            // Both colours start dark red and are set again below: income of zero or less keeps
            // dark red, and positive income turns the text black.
            var foodColorForThisCity = new Color(0.619f, 0, 0.274f);
            var materialColorForThisCity = new Color(0.619f, 0, 0.274f);

            windowVisible = true;
            focusWindowVisible = true;

            var yPos = 0.2f;

            // On an exactly square screen the panel sits higher, 0.05 of the height from the top
            // instead of 0.2.
            if (Camera.main.aspect == 1f)
                yPos = 0.05f;

            windowBG = Master.UI_ATLAS2.addSprite("panel3.png", 0, 0, 10);
            windowBG.setSize(windowBG.width * Master.uiScale2, windowBG.height * Master.uiScale2);
            windowBG.positionFromTop(yPos);

            var currentCityIndex = -1;

            // Finds the selected city's index, and if the city appeared twice the last match would
            // win. The index stays -1 when the city is not in playerCities, and the lookups below
            // would then fail.
            for (var i = 0; i < playerCities.Count; i++)
            {
                if (playerCities[i] == selectedTile.cityOnThisTile)
                {
                    currentCityIndex = i;
                }
            }

            nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0, 0, 9);
            // The banner width scales with the name by a factor of length / 8. An 8-character name
            // keeps the sprite width, and a 12-character name makes it 1.5 times as wide.
            nameBanner.setSize(nameBanner.width * (selectedTile.cityOnThisTile.cityName.Length / 8f) * Master.uiScale2, nameBanner.height * Master.uiScale2);
            nameBanner.centerize();
            nameBanner.parentUIObject = windowBG;
            nameBanner.positionFromTop(-0.05f, 0.25f);

            smallHeader = Master.FONT1.addTextInstance(selectedTile.cityOnThisTile.cityName, 0, 0, 0.6f * Master.uiScale2, 8, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
            smallHeader.parentUIObject = nameBanner;
            smallHeader.positionFromCenter(0.03f, 0);

            if (playerCities[currentCityIndex].foodIncome > 0) foodColorForThisCity = Color.black;
            else                                               foodColorForThisCity = new Color(0.619f, 0, 0.274f);

            if (playerCities[currentCityIndex].materialIncome > 0) materialColorForThisCity = Color.black;
            else                                                   materialColorForThisCity = new Color(0.619f, 0, 0.274f);

            // Weeks until upgrade is ceil((100 - food) / effective income), clamped to 0..99. For
            // example, food 40 and an effective income of 15 give 60 / 15 = 4 weeks. Food above
            // 100 gives a negative result that clamps to 0.
            var weeksTillUpgrade = Mathf.Clamp(Mathf.CeilToInt((100 - playerCities[currentCityIndex].food) / (float) playerCities[currentCityIndex].GetEffectiveFoodIncome(playerCities.Count)), 0, 99);

            // The displayed waste depends only on the city count: 2 cities show 20%, 3 show 40%,
            // and any other count shows none. The label then reads, for example, "20% (2 cities)".
            int wastePercent = 0;
            if (playerCities.Count == 2)
                wastePercent = 20;
            else if (playerCities.Count == 3)
                wastePercent = 40;
            else
                wastePercent = 0;

            // The plural is used only above 1, so both 0 and 1 read "week".
            string week = " week";
            if (weeksTillUpgrade > 1) week = " weeks";

            string citiesStatement = " city)";
            if (playerCities.Count > 1) 
                citiesStatement = " cities)";

            foodLbl1 = Master.FONT1.addTextInstance("City food income: " + selectedTile.cityOnThisTile.foodIncome + "/week" +
                "\nEmpire waste level: " + ((wastePercent == 0) ?  "none" : wastePercent + "% (" + playerCities.Count + citiesStatement) +
                "\nEffective city food income: " + selectedTile.cityOnThisTile.GetEffectiveFoodIncome(playerCities.Count) + "/week" +
                "\nUpgrade in approx. " + weeksTillUpgrade + week,
                0, 0, 0.58f * Master.uiScale2, 8, foodColorForThisCity, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
            foodLbl1.parentUIObject = windowBG;
            foodLbl1.positionFromTopLeft(0.21f, 0.07f);           
            
            // The empire line shows "(at maximum)" when material equals MaxMaterials. Otherwise it
            // shows the smaller of the remaining capacity and the level's materialIncome field,
            // not the city's. For example, a cap of 50, material 45 and income 10 show 5/week.
            foodLbl3 = Master.FONT1.addTextInstance("City material income: " + selectedTile.cityOnThisTile.materialIncome + " /week" + 
                "\nEmpire material income: " + (Profile.material == EmperorManager.Instance().MaxMaterials() ? "(at maximum)" : Mathf.Min(EmperorManager.Instance().MaxMaterials() - Profile.material, materialIncome) + "/week"),
            0, 0, 0.58f * Master.uiScale2, 8, materialColorForThisCity, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
            // Each text is parented to the one before it and offset from its left edge, so moving
            // foodLbl1 moves the whole column.
            foodLbl3.parentUIObject = foodLbl1;
            foodLbl3.positionFromLeft(0.86f);

            upgradesLbl1 = Master.FONT1.addTextInstance("Upgrades:", 0, 0, 0.58f * Master.uiScale2, 8, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
            upgradesLbl1.parentUIObject = foodLbl3;
            upgradesLbl1.positionFromLeft(0.87f);

            upgradesLblNr1 = Master.FONT1.addTextInstance("Tier 1:" + "\nNo upgrade",
            0, 0, 0.43f * Master.uiScale2, 8, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
            upgradesLblNr1.parentUIObject = upgradesLbl1;
            upgradesLblNr1.positionFromLeft(0.9f);

            upgradesLblNr2 = Master.FONT1.addTextInstance("Tier 2:" + "\nNo upgrade",
            0, 0, 0.43f * Master.uiScale2, 8, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
            upgradesLblNr2.parentUIObject = upgradesLbl1;
            // The tier rows are stacked under "Upgrades:" at multiples of 1.47: 0 for tier 1, 1.47
            // for tier 2 and 2.94 for tier 3.
            upgradesLblNr2.positionFromLeft(0.9f, 1 * 1.47f);

            upgradesLblNr3 = Master.FONT1.addTextInstance("Tier 3:" + "\nNo upgrade",
            0, 0, 0.43f * Master.uiScale2, 8, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
            upgradesLblNr3.parentUIObject = upgradesLbl1;
            upgradesLblNr3.positionFromLeft(0.9f, 2 * 1.47f);

            #region Upgrades
            // Each tier icon starts hidden and is shown only when the city has reached that tier.
            cityBuildingUpgradeIcon1 = Master.UI_ATLAS1.addSprite("Icon_Hut.png", 0, 0, 5);
            cityBuildingUpgradeIcon1.setSize(cityBuildingUpgradeIcon1.width * 1.3f * Master.uiScale2, cityBuildingUpgradeIcon1.height * 1.3f * Master.uiScale2);
            cityBuildingUpgradeIcon1.parentUIObject = upgradesLblNr1;
            cityBuildingUpgradeIcon1.positionFromBottomLeft(-1.2f);
            cityBuildingUpgradeIcon1.hidden = true;

            cityBuildingUpgradeIcon2 = Master.UI_ATLAS1.addSprite("Icon_Farm.png", 0, 0, 5);
            cityBuildingUpgradeIcon2.setSize(cityBuildingUpgradeIcon2.width * 1.3f * Master.uiScale2, cityBuildingUpgradeIcon2.height * 1.3f * Master.uiScale2);
            cityBuildingUpgradeIcon2.parentUIObject = upgradesLblNr2;
            cityBuildingUpgradeIcon2.positionFromBottomLeft(-0.85f);
            cityBuildingUpgradeIcon2.hidden = true;

            cityBuildingUpgradeIcon3 = Master.UI_ATLAS1.addSprite("Icon_Keep.png", 0, 0, 5);
            cityBuildingUpgradeIcon3.setSize(cityBuildingUpgradeIcon3.width * 1.3f * Master.uiScale2, cityBuildingUpgradeIcon3.height * 1.3f * Master.uiScale2);
            cityBuildingUpgradeIcon3.parentUIObject = upgradesLblNr3;
            cityBuildingUpgradeIcon3.positionFromBottomLeft(-1.15f);
            cityBuildingUpgradeIcon3.hidden = true;

            // Tier N is filled in when the city has at least N upgrades. The icon file is "Icon_"
            // plus the upgrade's string form, and the label comes from City_Upgrade_Names at the
            // upgrade's integer value. For example, two upgrades fill tiers 1 and 2 and leave tier
            // 3 as "No upgrade".
            if (selectedTile.cityOnThisTile.upgrades.Count > 0)
            {
                cityBuildingUpgradeIcon1.setSpriteImage("Icon_" + selectedTile.cityOnThisTile.upgrades[0] + ".png");
                upgradesLblNr1.text = "Tier 1:" + "\n" + TuningParameters.City_Upgrade_Names[(int)selectedTile.cityOnThisTile.upgrades[0]];
                cityBuildingUpgradeIcon1.hidden = false;
            }


            if (selectedTile.cityOnThisTile.upgrades.Count > 1)
            {
                cityBuildingUpgradeIcon2.setSpriteImage("Icon_" + selectedTile.cityOnThisTile.upgrades[1] + ".png");
                upgradesLblNr2.text = "Tier 2:" + "\n" + TuningParameters.City_Upgrade_Names[(int)selectedTile.cityOnThisTile.upgrades[1]];
                cityBuildingUpgradeIcon2.hidden = false;
            }


            if (selectedTile.cityOnThisTile.upgrades.Count > 2)
            {
                cityBuildingUpgradeIcon3.setSpriteImage("Icon_" + selectedTile.cityOnThisTile.upgrades[2] + ".png");
                upgradesLblNr3.text = "Tier 3:" + "\n" + TuningParameters.City_Upgrade_Names[(int)selectedTile.cityOnThisTile.upgrades[2]];
                cityBuildingUpgradeIcon3.hidden = false;
            }
            #endregion

            
            closeBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 4);
            closeBtn.addText(Master.FONT2, "Cancel", 0.8f * Master.uiScale2, Color.white);
            closeBtn.setSize(closeBtn.width * Master.uiScale2, closeBtn.height * Master.uiScale2);
            closeBtn.parentUIObject = windowBG;
            closeBtn.positionFromTop(0.91f, -0.25f);
            closeBtn.onTouchUpInside += CloseCityWindow;

            // At STEP_27c Cancel is dimmed and disabled, so the only way forward is the abandon
            // button.
            if (Tutorial.state == Tutorial.State.STEP_27c)
            {
                closeBtn.color = new Color(1, 1, 1, 0.5f);
                closeBtn.text.color = new Color(1, 1, 1, 0.5f);
                closeBtn.disabled = true;
                Tutorial.HideArrow();
                Tutorial.CloseHint();
                Tutorial.ShowHint("Now abandon your city", 0);
            }

            abandonBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 4);
            abandonBtn.addText(Master.FONT2, "Abandon", 0.8f * Master.uiScale2, Color.white);
            abandonBtn.setSize(abandonBtn.width * Master.uiScale2, abandonBtn.height * Master.uiScale2);
            abandonBtn.parentUIObject = windowBG;
            abandonBtn.positionFromTop(0.91f, 0.25f);
            // Abandon first closes this window, which destroys nameBanner and smallHeader, before
            // the popup recreates them in the same fields. confirmationType is set before the call
            // because the popup reads it: 1 asks for confirmation, and 4 reports that the only
            // city cannot be abandoned. The 3 passed with type 4 only fills a label that stays
            // hidden.
            abandonBtn.onTouchUpInside += a =>  {
                CloseCityWindow(null);
                if (playerCities.Count > 1)
                {
                    confirmationType = 1;
                    ShowConfirmationPopup("Abandon your city?\n\nYou will get 1 strife card.", 0); 
                    
                }
                else
                {
                    confirmationType = 4;
                    ShowConfirmationPopup("You cannot abandon this city;\nit is your only city.", 3); 
                } 
            };

            // The food and material icons are parented to their labels, so they follow those
            // labels' positions.
            foodIcon = Master.UI_ATLAS1.addSprite("FoodIconSmall.png", 0, 0, 5);
            foodIcon.setSize(foodIcon.width * Master.uiScale2, foodIcon.height * Master.uiScale2);
            foodIcon.parentUIObject = foodLbl1;
            foodIcon.positionFromTopLeft(-0.04f, -0.13f);

            materialIcon = Master.UI_ATLAS1.addSprite("MaterialIconSmall.png", 0, 0, 5);
            materialIcon.setSize(materialIcon.width * Master.uiScale2, materialIcon.height * Master.uiScale2);
            materialIcon.parentUIObject = foodLbl3;
            materialIcon.positionFromTopLeft(-0.07f, -0.14f);
        }

        /// <summary>
        /// Destroys every element ShowCityWindow created and clears both visibility flags, so it
        /// must only run while that window is open. The button argument is not read, which lets the
        /// abandon handler pass null. Afterwards the camera is sent back to
        /// oldCameraTargetPosition.
        /// </summary>
        private void CloseCityWindow(UIButton obj)
        {
            windowVisible = false;
            focusWindowVisible = false;

            windowBG.destroy();
            nameBanner.destroy();
            smallHeader.destroy();
            closeBtn.destroy();
            abandonBtn.destroy();
            foodLbl1.destroy();
            foodLbl3.destroy();
            foodIcon.destroy();
            materialIcon.destroy();

            upgradesLbl1.destroy();
            upgradesLblNr1.destroy();
            upgradesLblNr2.destroy();
            upgradesLblNr3.destroy();

            cityBuildingUpgradeIcon1.destroy();
            cityBuildingUpgradeIcon2.destroy();
            cityBuildingUpgradeIcon3.destroy();

            MoveCameraToTarget(oldCameraTargetPosition);

        }

        /// <summary>
        /// Shows a warning popup whose buttons depend on confirmationType. Type 1 abandons a city,
        /// 2 disposes of units, 3 is an attack notice that shows number as a turn count and pans
        /// the camera, and 4 is a notice with a single button. Other values give Cancel and Ok that
        /// only close the popup. CloseConfirmationPopup is subscribed to both buttons first, so the
        /// popup is torn down before any handler added later runs.
        /// </summary>
        private void ShowConfirmationPopup(string message, int number = 0)
        {
            windowVisible = true;

            var yPos = 0.3f;

            // On an exactly square screen the popup sits higher, at 0.15 instead of 0.3.
            if (Camera.main.aspect == 1f)
                yPos = 0.15f;

            popupPanel = Master.UI_ATLAS2.addSprite("panel2.png", 0, 0, 10);
            popupPanel.setSize(popupPanel.width * 1.2f * Master.uiScale2, popupPanel.height * 0.6f * Master.uiScale2);
            popupPanel.positionFromTop(yPos);

            confLabel = Master.FONT1.addTextInstance(message, 0, 0, 0.75f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
            confLabel.parentUIObject = popupPanel;
            confLabel.positionFromTop(0.16f);

            nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0, 0, 5);
            nameBanner.setSize(nameBanner.width * 1.2f * Master.uiScale2, nameBanner.height * Master.uiScale2);
            nameBanner.parentUIObject = popupPanel;
            nameBanner.positionFromTop(-0.26f);

            smallHeader = Master.FONT1.addTextInstance("Warning", 0, 0, 0.6f * Master.uiScale2, 4, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
            smallHeader.parentUIObject = nameBanner;
            smallHeader.positionFromCenter(0.02f, 0);

            confBtnCancel = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
            confBtnCancel.addText(Master.FONT2, "Cancel", 0.8f * Master.uiScale2, Color.white);
            confBtnCancel.setSize(confBtnCancel.width * Master.uiScale2, confBtnCancel.height * Master.uiScale2);
            confBtnCancel.parentUIObject = popupPanel;
            confBtnCancel.positionFromTop(0.86f, -0.25f);
            confBtnCancel.onTouchUpInside += CloseConfirmationPopup;

            // At STEP_27c Cancel is hidden, so the player must confirm the abandonment.
            if (Tutorial.state == Tutorial.State.STEP_27c)
            {
                confBtnCancel.hidden = true;
                confBtnCancel.text.hidden = true;
            }

            confBtnOk = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
            confBtnOk.addText(Master.FONT2, "Ok", 0.8f * Master.uiScale2, Color.white);
            confBtnOk.setSize(confBtnOk.width * Master.uiScale2, confBtnOk.height * Master.uiScale2);
            confBtnOk.parentUIObject = popupPanel;
            confBtnOk.positionFromTop(0.86f, 0.25f);
            confBtnOk.onTouchUpInside += CloseConfirmationPopup;
            // Ok starts enabled and visible; only type 4 below changes this.
            confBtnOk.disabled = false;
            confBtnOk.hidden = false;
            confBtnOk.text.hidden = false;

            // The attack icon and the turn count are created hidden and shown only for type 3.
            attackTurnsIcon = Master.UI_ATLAS2b.addSprite("AttackIndicator.png", 0, 0, 13);
            attackTurnsIcon.setSize(attackTurnsIcon.width * Master.uiScale2, attackTurnsIcon.height * Master.uiScale2);
            attackTurnsIcon.parentUIObject = popupPanel;
            attackTurnsIcon.positionFromBottom(0.12f, 0.4f);
            attackTurnsIcon.hidden = true;

            turnsLabel3 = Master.FONT1b.addTextInstance(number.ToString(), 0, 0, 0.9f * Master.uiScale2, 15, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
            turnsLabel3.parentUIObject = attackTurnsIcon;
            turnsLabel3.positionFromTop(0.3f);
            turnsLabel3.hidden = true;

            if (confirmationType == 1)
            {
                // Confirming removes the city at cityThatNeedsAnUpgrade, adds one Strife card,
                // counts it as not yet shown and queues a strife pickup animation at selectedTile.
                // At STEP_27c it first advances the tutorial to STEP_28.
                confBtnOk.onTouchUpInside += a =>
                {
                    if (Tutorial.state == Tutorial.State.STEP_27c) ChangeTutorialState(Tutorial.State.STEP_28);

                    AbandonCity(cityThatNeedsAnUpgrade);
                    CardManager.Instance().AddCard(Card.Type.Strife);
                    cardsNotYetVisible++;
                    QueueGatheredResources(selectedTile, GatheredResource.ResourceType.STRIFES, 1, 1,
                        GatheredResourceQueueElement.MoveType.SHOW_AND_MOVE);
                };
            }
            else if (confirmationType == 4)
            {
                // Type 4 hides and disables Ok, relabels Cancel as "Ok" and centres it, so the
                // single remaining button just closes the popup.
                confBtnOk.disabled = true;
                confBtnOk.hidden = true;
                confBtnOk.text.hidden = true;
                confBtnCancel.text.text = "Ok";
                confBtnCancel.positionFromTop(0.86f, 0);
            }
            else if (confirmationType == 2)
            {
                // Each entry of unitsForDisposal is used as an index into Profile.playerUnits. The
                // units are then saved, the list is cleared, and the troops window reopens only if
                // any units remain. Cancelling also reopens it.
                confBtnOk.onTouchUpInside += a =>
                {
                    foreach (var t in unitsForDisposal)
                        Profile.playerUnits.Remove(Profile.playerUnits[t]);

                    Profile.SavePlayerUnits();
                    
                    unitsForDisposal.Clear();

                    if (Profile.playerUnits.Count > 0)
                        ShowTroopsWindow(false);
                };

                confBtnCancel.onTouchUpInside += a => ShowTroopsWindow(false);
            }

            else if (confirmationType == 3)
            {
                // Type 3 shows the turn count, hides Cancel, centres Ok and pans from
                // cameraTargetPositionBeforeEndTurn to a fixed distance below the target tile of
                // the last entry in attackList. That list must not be empty, since Enumerable.Last
                // throws on an empty sequence.
                attackTurnsIcon.hidden = false;
                turnsLabel3.hidden = false;
                confBtnCancel.hidden = true;
                confBtnCancel.text.hidden = true;
                confBtnOk.positionFromTop(0.86f, 0);

                MoveCameraToTarget(cameraTargetPositionBeforeEndTurn, Enumerable.Last(AttackManager.Instance().attackList).TargetTile.transform.position - new Vector3(0, 286.72f, 0));
            }
        }

        /// <summary>
        /// Destroys every popup element and clears windowVisible, leaving focusWindowVisible
        /// unchanged. Only for type 3 does the camera pan back to oldCameraTargetPosition, and it
        /// skips the pan when that position is Vector3.zero.
        /// </summary>
        private void CloseConfirmationPopup(UIButton obj)
        {
            windowVisible = false;

            attackTurnsIcon.destroy();
            turnsLabel3.destroy();

            nameBanner.destroy();
            smallHeader.destroy();
            popupPanel.destroy();
            confBtnCancel.destroy();
            confBtnOk.destroy();
            confLabel.destroy();

            if (confirmationType == 3 && oldCameraTargetPosition != Vector3.zero) 
            {
                MoveCameraToTarget(cameraTargetPositionBeforeEndTurn, oldCameraTargetPosition);
            }
        }

        #endregion
}
