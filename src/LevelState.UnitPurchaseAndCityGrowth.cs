/*
 * Builds and destroys the unit recruitment panel, and runs coroutines that sweep the scene light,
 * step through city level-ups, and reveal the map tiles nearest a point. ShowUnitPurchaseWindow
 * stores every sprite, label and button in fields. Its button handlers spend Profile.material (and
 * a gem for archers), add a UnitOutOfCombat, then call CloseUnitPurchaseWindow and
 * BackToTroopOverviewOrEndTutorial. CloseUnitPurchaseWindow destroys the same set of fields, so
 * the two methods must stay in step. The windowVisible flag is shared: the panel sets and clears
 * it, and UpdateCities both sets it and waits on it before moving to the next city.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public partial class LevelState : GameState
{
		/// <summary>
		/// Sets windowVisible and unitPurchaseWindowOpen, then builds three unit rows and a Back
		/// button. Each element is written to a field that CloseUnitPurchaseWindow later destroys.
		/// Calling this again before closing would replace those fields, so the two calls are
		/// expected to alternate.
		/// </summary>
		private void ShowUnitPurchaseWindow()
		{
			windowVisible = true;
			unitPurchaseWindowOpen = true;
      float yoffset = 0.2f;

      // A screen with aspect exactly 1.0 puts the panel 0.05 from the top instead of 0.2.
      if (Camera.main.aspect == 1.0f) { yoffset = 0.05f; }

			windowBG = Master.UI_ATLAS2.addSprite("panel2.png",0,0,10);
			windowBG.setSize( windowBG.width * Master.uiScale2, windowBG.height * Master.uiScale2 );
			windowBG.positionFromTop(yoffset);

			nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png",0,0,9);
			nameBanner.setSize( nameBanner.width*1.4f * Master.uiScale2, nameBanner.height * Master.uiScale2);
			// The parent is set before positionFromTop, so the offsets that follow are taken
			// against the panel. The negative value places the banner above the panel's top edge.
			nameBanner.parentUIObject = windowBG;
			nameBanner.positionFromTop(-0.072f,0.0f);

			smallHeader = Master.FONT1.addTextInstance("Select Unit", 0, 0, 0.6f*Master.uiScale2, 8, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
			smallHeader.parentUIObject = nameBanner;
			smallHeader.positionFromCenter(0.02f,0.0f);

			// While any tutorial step is active, the banner and header are hidden rather than left
			// out. This keeps them valid for the unconditional destroy calls in
			// CloseUnitPurchaseWindow.
			if( Tutorial.state != Tutorial.State.NONE )
			{
				nameBanner.hidden = true;
				smallHeader.hidden = true;
			}

			Color color1 = Color.white;

			// The warrior label turns crimson when material is below WarriorCost or the tutorial
			// is at STEP_8. These are the same cases in which the handler refuses the purchase.
			if( Profile.material < EmperorManager.Instance().WarriorCost() || Tutorial.state == Tutorial.State.STEP_8 )
			{
				color1 = new Color(0.619f,0.000f,0.274f);
			}

			unit1Btn = UIButton.create(Master.UI_ATLAS2, "UpgradeBtn1.png", "UpgradeBtn1.png", 0, 0, 8);
			unit1Btn.setSize( unit1Btn.width * Master.uiScale2, unit1Btn.height * Master.uiScale2);
			unit1Btn.parentUIObject = windowBG;
			unit1Btn.positionFromTop(0.13f, 0.037f);
			// Material is checked again at touch time against a fresh WarriorCost call. The inner
			// condition is true for every tutorial state except STEP_8, so STEP_8 blocks the buy
			// even when the player can pay.
			unit1Btn.onTouchUpInside += (a) => {
				if (Profile.material >= EmperorManager.Instance().WarriorCost())
				{
					if( Tutorial.state == Tutorial.State.NONE || Tutorial.state != Tutorial.State.STEP_8) 
					{
						Profile.playerUnits.Add (new UnitOutOfCombat(Unit.Type.Swordsman));
						Profile.material -= EmperorManager.Instance().WarriorCost();
						// Closing first destroys the whole panel, this button included.
						// BackToTroopOverviewOrEndTutorial then either opens the troop window with
						// newRecruit true or advances the tutorial.
						CloseUnitPurchaseWindow(true);
						BackToTroopOverviewOrEndTutorial(true);
					}
				}
			};

			// The owned-unit count is added only when it is non-zero. For example, two swordsmen
			// give "Warrior (2)" and none gives plain "Warrior".
			buttonLabel1 = Master.FONT2.addTextInstance((Profile.playerUnits.Count(u => u.UnitType == Unit.Type.Swordsman)==0) ? "Warrior" : "Warrior (" + Profile.playerUnits.Count(u => u.UnitType == Unit.Type.Swordsman) + ")", 
			0, 0, 0.7f*Master.uiScale2, 5, color1, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
			buttonLabel1.parentUIObject = unit1Btn;
			buttonLabel1.positionFromTopLeft(0.199f, 0.031f);

			// Description indices do not follow button order: warrior uses 0, cavalry uses 2 and
			// archer uses 1.
			buttonDescription1 = Master.FONT1.addTextInstance(TuningParameters.Unit_Description[0].ToString(), 0, 0, 0.5f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			buttonDescription1.parentUIObject = unit1Btn;
			buttonDescription1.positionFromTopLeft(0.56f, 0.052f);
			
			costLabel1 = Master.UI_ATLAS1.addSprite("CostLabel2.png",0,0,7);
			costLabel1.setSize( costLabel1.width * Master.uiScale2, costLabel1.height * Master.uiScale2);
			costLabel1.parentUIObject = unit1Btn;
			costLabel1.positionFromTopRight(0.108f,-0.11f);
			
			costLabelText1 = Master.FONT1.addTextInstance(EmperorManager.Instance().WarriorCost().ToString(), 0, 0, 0.65f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			costLabelText1.parentUIObject = costLabel1;
			costLabelText1.positionFromTopRight(0.59f,0.15f);

			costLabelText1a = Master.FONT1.addTextInstance("4".ToString(), 0, 0, 0.62f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			costLabelText1a.parentUIObject = costLabel1;
			costLabelText1a.positionFromTopRight(0.06f,0.32f);

			costLabelText1b = Master.FONT1.addTextInstance("2".ToString(), 0, 0, 0.62f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			costLabelText1b.parentUIObject = costLabel1;
			costLabelText1b.positionFromTopRight(0.295f,0.32f);


			attackDiagramW = Master.UI_ATLAS1.addSprite("Diagram_War.png",0,0,6);
			attackDiagramW.setSize( attackDiagramW.width*Master.uiScale2, attackDiagramW.height*Master.uiScale2 );
			attackDiagramW.parentUIObject = unit1Btn;
			attackDiagramW.positionFromTop(0.08f,0.19f);


			upgradeIcon1 = Master.UI_ATLAS1.addSprite("WarIcon.png",0,0,2);
			upgradeIcon1.setSize( -upgradeIcon1.width*Master.uiScale2, upgradeIcon1.height*Master.uiScale2 );
			upgradeIcon1.parentUIObject = unit1Btn;
			upgradeIcon1.positionFromRight(-0.16f,0.262f);
			if( EmperorManager.Instance().WarriorCost() > Profile.material || Tutorial.state == Tutorial.State.STEP_8 )
			{
				upgradeIcon1.alphaTo(0.1f,0.2f,Easing.Linear.easeIn);
			}
			// The cavalry cost is read once, when the panel opens. The label colour, icon fade and
			// click handler all use this captured value. Unlike the other rows, cavalry has no
			// STEP_8 check, so it can be bought during that tutorial step.
			int cavCost = EmperorManager.Instance().CavalryCost();

			Color color2 = Color.white;

			if( Profile.material < cavCost )
			{
				color2 = new Color(0.619f,0.000f,0.274f);
			}

			//UPGRADE 2
			unit2Btn = UIButton.create(Master.UI_ATLAS2, "UpgradeBtn1.png", "UpgradeBtn1.png", 0, 0, 8);
			unit2Btn.setSize( unit2Btn.width * Master.uiScale2, unit2Btn.height * Master.uiScale2);
			unit2Btn.parentUIObject = windowBG;
			unit2Btn.positionFromTop(0.39f, 0.037f);
			// Buying cavalry spends only material. It follows the same close-then-return sequence
			// as the warrior button.
			unit2Btn.onTouchUpInside += (a) => {
				if (Profile.material >= cavCost)
				{
					Profile.playerUnits.Add (new UnitOutOfCombat(Unit.Type.Cavalry));
					Profile.material -= cavCost;
					CloseUnitPurchaseWindow(true);
					BackToTroopOverviewOrEndTutorial(true);
				}
			};

			buttonLabel2 = Master.FONT2.addTextInstance((Profile.playerUnits.Count(u => u.UnitType == Unit.Type.Cavalry)==0) ? "Cavalry" : "Cavalry (" + Profile.playerUnits.Count(u => u.UnitType == Unit.Type.Cavalry) + ")", 
			0, 0, 0.76f*Master.uiScale2, 5, color2, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
			buttonLabel2.parentUIObject = unit2Btn;
			buttonLabel2.positionFromTopLeft(0.199f, 0.031f);

			buttonDescription2 = Master.FONT1.addTextInstance(TuningParameters.Unit_Description[2].ToString(), 0, 0, 0.5f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			buttonDescription2.parentUIObject = unit2Btn;
			buttonDescription2.positionFromTopLeft(0.577f, 0.040f);
			
			costLabel2 = Master.UI_ATLAS1.addSprite("CostLabel2.png",0,0,7);
			costLabel2.setSize( costLabel2.width * Master.uiScale2, costLabel2.height * Master.uiScale2);
			costLabel2.parentUIObject = unit2Btn;
			costLabel2.positionFromTopRight(0.108f,-0.11f);
			
			costLabelText2 = Master.FONT1.addTextInstance(cavCost.ToString(), 0, 0, 0.65f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			costLabelText2.parentUIObject = costLabel2;
			costLabelText2.positionFromTopRight(0.59f,0.1f);

			costLabelText2a = Master.FONT1.addTextInstance(6.ToString(), 0, 0, 0.62f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			costLabelText2a.parentUIObject = costLabel2;
			costLabelText2a.positionFromTopRight(0.06f,0.32f);

			costLabelText2b = Master.FONT1.addTextInstance((2).ToString() + "(" + (1).ToString() + ")", 0, 0, 0.62f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			costLabelText2b.parentUIObject = costLabel2;
			costLabelText2b.positionFromTopRight(0.295f,0.11f);

			attackDiagramA = Master.UI_ATLAS1.addSprite("Diagram_Cav.png",0,0,6);
			attackDiagramA.setSize( attackDiagramA.width*Master.uiScale2, attackDiagramA.height*Master.uiScale2 );
			attackDiagramA.parentUIObject = unit2Btn;
			attackDiagramA.positionFromTop(0.08f,0.19f);


			upgradeIcon2 = Master.UI_ATLAS1.addSprite("CavIcon.png",0,0,2);
			upgradeIcon2.setSize( -upgradeIcon2.width*Master.uiScale2, upgradeIcon2.height*Master.uiScale2);
			upgradeIcon2.parentUIObject = unit2Btn;
			upgradeIcon2.positionFromRight(-0.23f,0.270f);
			if( cavCost > Profile.material )
			{
				upgradeIcon2.alphaTo(0.1f,0.2f,Easing.Linear.easeIn);
			}

      // Archers cost a fixed 20 material plus one gem. Both conditions are tested here for the
      // colour and again in the handler and the icon fade.
      int arcCost = 20;

      Color color3 = Color.white;

			if( Profile.material < arcCost || Profile.gems<1 || Tutorial.state == Tutorial.State.STEP_8 )
			{
				color3 = new Color(0.619f,0.000f,0.274f);
			}

			unit3Btn = UIButton.create(Master.UI_ATLAS2, "UpgradeBtn1.png", "UpgradeBtn1.png", 0, 0, 8);
			unit3Btn.setSize( unit3Btn.width * Master.uiScale2, unit3Btn.height * Master.uiScale2);
			unit3Btn.parentUIObject = windowBG;
			unit3Btn.positionFromTop(0.65f, 0.037f);
			unit3Btn.onTouchUpInside += (a) => {
				// Both currencies are checked again on touch. A purchase subtracts 20 material and
				// exactly one gem.
				if (Profile.material >= arcCost && Profile.gems>=1)
				{
					if( Tutorial.state == Tutorial.State.NONE || Tutorial.state != Tutorial.State.STEP_8) 
					{
						Profile.playerUnits.Add (new UnitOutOfCombat(Unit.Type.Archer));
						Profile.material -= arcCost;
						Profile.gems--;
						CloseUnitPurchaseWindow(true);
						BackToTroopOverviewOrEndTutorial(true);
					}
				}
			};

			buttonLabel3 = Master.FONT2.addTextInstance((Profile.playerUnits.Count(u => u.UnitType == Unit.Type.Archer)==0) ? "Archer" : "Archer (" + Profile.playerUnits.Count(u => u.UnitType == Unit.Type.Archer) + ")", 
			0, 0, 0.76f*Master.uiScale2, 5, color3, UITextAlignMode.Left, UITextVerticalAlignMode.Bottom);
			buttonLabel3.parentUIObject = unit3Btn;
			buttonLabel3.positionFromTopLeft(0.199f, 0.031f);
			
			buttonDescription3 = Master.FONT1.addTextInstance(TuningParameters.Unit_Description[1].ToString(), 0, 0, 0.5f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			buttonDescription3.parentUIObject = unit3Btn;
			buttonDescription3.positionFromTopLeft(0.6f, 0.052f);
			
			costLabel3 = Master.UI_ATLAS1.addSprite("CostLabel2.png",0,0,7);
			costLabel3.setSize( costLabel3.width * Master.uiScale2, costLabel3.height * Master.uiScale2);
			costLabel3.parentUIObject = unit3Btn;
			costLabel3.positionFromTopRight(0.108f,-0.11f);
			
			costLabelText3 = Master.FONT1.addTextInstance(arcCost.ToString(), 0, 0, 0.65f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			costLabelText3.parentUIObject = costLabel3;
			costLabelText3.positionFromTopRight(0.59f,0.18f);

			// This second cost badge exists only on the archer row. It is created and destroyed
			// alongside costLabel3.
			costLabel4 = Master.UI_ATLAS1.addSprite("CostLabel3.png",0,0,6);
			costLabel4.setSize( costLabel4.width * Master.uiScale2, costLabel4.height * Master.uiScale2);
			costLabel4.parentUIObject = unit3Btn;
			costLabel4.positionFromTopRight(0.67f,-0.11f);

			costLabelText3a = Master.FONT1.addTextInstance(3.ToString(), 0, 0, 0.62f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			costLabelText3a.parentUIObject = costLabel3;
			costLabelText3a.positionFromTopRight(0.06f,0.32f);

			costLabelText3b = Master.FONT1.addTextInstance((3).ToString() + "(" + (1).ToString() + ")", 0, 0, 0.62f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			costLabelText3b.parentUIObject = costLabel3;
			costLabelText3b.positionFromTopRight(0.295f,0.11f);

			costLabelText4 = Master.FONT1.addTextInstance(1.ToString(), 0, 0, 0.62f*Master.uiScale2, 6, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
			costLabelText4.parentUIObject = costLabel4;
			costLabelText4.positionFromCenter(0.04f,0.13f);

			attackDiagramC = Master.UI_ATLAS1.addSprite("Diagram_Arc.png",0,0,6);
			attackDiagramC.setSize( attackDiagramC.width*Master.uiScale2, attackDiagramC.height*Master.uiScale2 );
			attackDiagramC.parentUIObject = unit3Btn;
			attackDiagramC.positionFromTop(0.08f,0.19f);

			upgradeIcon3 = Master.UI_ATLAS1.addSprite("ArcIcon.png",0,0,2);
			upgradeIcon3.setSize( -upgradeIcon3.width*Master.uiScale2, upgradeIcon3.height*Master.uiScale2 );
			upgradeIcon3.parentUIObject = unit3Btn;
			upgradeIcon3.positionFromRight(-0.16f,0.262f);
			if( arcCost > Profile.material || Profile.gems < 1 || Tutorial.state == Tutorial.State.STEP_8 )
			{
				upgradeIcon3.alphaTo(0.1f,0.2f,Easing.Linear.easeIn);
			}
				
			confBtnCancel = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png",0,0,3);
			confBtnCancel.addText(Master.FONT2,"Back",0.8f*Master.uiScale2,Color.white);
			confBtnCancel.setSize( confBtnCancel.width * Master.uiScale2, confBtnCancel.height * Master.uiScale2);
			confBtnCancel.parentUIObject = windowBG;
			confBtnCancel.positionFromTop(1.02f,0.0f);
			// Back closes the panel without spending anything. It then reopens the troop window
			// with newRecruit false, whatever the tutorial state.
			confBtnCancel.onTouchUpInside += (a) => {
				CloseUnitPurchaseWindow(false);
				ShowTroopsWindow(false);
			};
		}

		/// <summary>
		/// At STEP_8 a purchase moves the tutorial to STEP_9 instead of showing troops. Every other
		/// state opens the troop window and passes newRecruit through.
		/// </summary>
		void BackToTroopOverviewOrEndTutorial(bool newRecruit = false)
		{
			if( Tutorial.state == Tutorial.State.STEP_8 )
			{
            ChangeTutorialState(Tutorial.State.STEP_9);
			}
			else
			{
				ShowTroopsWindow(newRecruit);
			}
		}

		/// <summary>
		/// Clears both window flags and destroys every element that ShowUnitPurchaseWindow created.
		/// It assumes that method has run, since each field is used without a null check. Any
		/// element added to the panel needs a matching destroy here, or it stays on screen after
		/// closing.
		/// </summary>
		private void CloseUnitPurchaseWindow(bool cameraMove)
		{
			windowVisible = false;
			unitPurchaseWindowOpen = false;

			windowBG.destroy();
			nameBanner.destroy();
			smallHeader.destroy();
			unit1Btn.destroy();
			unit2Btn.destroy();	
			unit3Btn.destroy();	
			buttonLabel1.destroy();
			buttonDescription1.destroy();
			buttonLabel2.destroy();	
			buttonDescription2.destroy();
			buttonLabel3.destroy();	
			buttonDescription3.destroy();
			confBtnCancel.destroy();

			upgradeIcon1.destroy();
			upgradeIcon2.destroy();
			upgradeIcon3.destroy();
			costLabel1.destroy();
			costLabel2.destroy();	
			costLabel3.destroy();	
			costLabel4.destroy();	
			costLabelText1.destroy();
			costLabelText2.destroy();	
			costLabelText3.destroy();		
			attackDiagramW.destroy();
			attackDiagramA.destroy();	
			attackDiagramC.destroy();	

			costLabelText1a.destroy();
			costLabelText1b.destroy();
			costLabelText2a.destroy();
			costLabelText2b.destroy();
			costLabelText3a.destroy();	
			costLabelText3b.destroy();	
			costLabelText4.destroy();	
		}

		/// <summary>
		/// Slides the "Color Light" object left at 3000 units per second until its local x is at or
		/// below -800. It then jumps to x 800 and slides again until x reaches 0. At 60 fps each
		/// frame moves 50 units, so each leg takes about 16 frames. cyclingDaylight stays true
		/// until the sweep ends.
		/// </summary>
		private IEnumerator CycleDayLight()
		{
			cyclingDaylight = true;
			float moveSpeed = 3000f;
			// GameObject.Find returns null when no active object has this name, and the first
			// Translate would then throw.
			GameObject light = GameObject.Find("Color Light");

			// The do-while moves the light at least one frame, even if it already starts past the
			// threshold.
			do
			{
				light.transform.Translate(Vector3.left*Time.deltaTime*moveSpeed);
				yield return null;
			}
			while (light.transform.localPosition.x > -800f);

			light.transform.localPosition = new Vector3(800f,0f,210f);

			do
			{
				light.transform.Translate(Vector3.left*Time.deltaTime*moveSpeed);
				yield return null;
			}
			while (light.transform.localPosition.x > 0f);

			// Snapping to exactly 0 removes any overshoot from the last frame's step.
			light.transform.localPosition = new Vector3(0f,0f,210f);
			cyclingDaylight = false;
		}

    /// <summary>
    /// Walks playerCities and handles each city whose WillLevelUp is true, one at a time. If the
    /// city is not yet ReadyToLevelUp, the camera centres on it and the coroutine yields each frame
    /// until it is ready. The matching tutorial step or the upgrade window is then shown, and the
    /// coroutine waits until every window and tutorial message has closed before moving to the next
    /// city.
    /// </summary>
    private IEnumerator UpdateCities()
    {
			for(int i = 0; i < playerCities.Count;i++)
			{
				var city = playerCities[i];
				if(city.WillLevelUp())
				{
					var previousCityCount = playerCities.Count;
					if(!city.ReadyToLevelUp())
					{
						MoveCameraDownForCircle(city.cityArrayCoordinates);
						// windowVisible is held true for the whole wait. This is the same flag the
						// other windows in this class set.
						windowVisible = true;
						while(!city.ReadyToLevelUp())
						{
							yield return null;
						}
						windowVisible = false;
					}

					// The index is stored in a field so that whatever runs after this step knows
					// which city is being upgraded.
					cityThatNeedsAnUpgrade = i;

					if(Tutorial.state == Tutorial.State.STEP_3)
					{
						ChangeTutorialState(Tutorial.State.STEP_4);
					}
					else if(Tutorial.state == Tutorial.State.STEP_9)
					{
						Tutorial.ShowMessage("Ah, our city has harvested enough\nfood to have another upgrade ready!\nI propose we expand our empire! More\ncities mean more resources, although a larger\nempire does have its costs.\nTrain a new settler now, sire!");
						Tutorial.CloseHint();
						// Selects the tile two rows below the first city, in array y, and snaps
						// the scene focus to it instantly.
						SetSelectedTile(new Vector2((int)playerCities[0].cityArrayCoordinates.x,(int)playerCities[0].cityArrayCoordinates.y-2));

						Scene.SetFocusedTileInstantly(selectedTile);
						cameraTargetPosition = Vector3.zero;
					}
					else
					{
						ShowCityUpgradeWindow();
					}

					// This wait covers every branch above. At STEP_9 no window opens, so it waits
					// only on the tutorial message.
					while(windowVisible || Tutorial.messageOpened)
					{
						yield return null;
					}

					UpdateCityBars();
					// If the list shrank while waiting, i steps back so the city that slid into
					// this slot is not skipped. For example, with three cities at i = 1 and a drop
					// to two, i becomes 0 and the loop's increment revisits index 1.
					if(previousCityCount > playerCities.Count)
					{
						i--;
					}
				}
			}
    }

		/// <summary>
		/// Uses the city's array coordinates as the centre for the search.
		/// </summary>
		private IEnumerator ExploreOutwards(City city, int amount)
		{
			return ExploreOutwards(city.cityArrayCoordinates, amount);
		}

		/// <summary>
		/// Keeps the up-to-amount nearest unexplored tiles in two parallel arrays, sorted by
		/// ascending squared distance, using an insertion step. The survivors are then revealed
		/// nearest first. An amount of zero reveals nothing, and a negative amount throws when the
		/// arrays are created.
		/// </summary>
		private IEnumerator ExploreOutwards(Vector3 centerCoordinates, int amount)
		{

			Tile[] pickedTiles = new Tile[amount];
			float[] pickedDistances = new float[amount];
			int amountPicked = 0;
			// Only tiles strictly inside min..34-min are eligible. For example, if min were 3,
			// tiles with x and y from 4 to 30 would qualify.
			int min = TuningParameters.OCEAN_BORDER - 2;
			int maxX = 34 - min;
			int maxY = 34 - min;



			foreach(var candidateTile in mapTiles)
			{
				var candidateTileX = candidateTile.tileArrayCoordinates.x;
				var candidateTileY = candidateTile.tileArrayCoordinates.y;

				var canBeSelected = !candidateTile.explored
				&& candidateTileX > min
				&& candidateTileY > min
				&& candidateTileX < maxX
				&& candidateTileY < maxY;
				if (canBeSelected)
				{
					var newDistance = (candidateTile.tileArrayCoordinates - centerCoordinates).sqrMagnitude;
					// Nests keep their raw squared distance, while other tiles are scaled up by
					// 1.21 to about 1.232. A nest therefore sorts ahead of non-nest tiles at the
					// same or slightly smaller distance.
					if (candidateTile.monsterNest == null) //If it's not a nest, add a slight random bias so all of the tiles aren't simultaneously explored
					{
						var rand = UnityEngine.Random.Range(1.1f, 1.11f);
						newDistance *= rand * rand;
					}
					//Find insert index
					var i = amountPicked - 1;
					while (i >= 0 && newDistance < pickedDistances[i])
					{
						//Shift everything down
						if (i + 1 < amount)
						{
							pickedTiles[i + 1] = pickedTiles[i];
							pickedDistances[i + 1] = pickedDistances[i];
						}
						i -= 1;
					}
					//i is now at one below the insert index
					i += 1;

					if (i < amount)
					{
						pickedTiles[i] = candidateTile;
						pickedDistances[i] = newDistance;
					}
					// The count is capped at amount, so a full buffer stays full while closer
					// tiles keep replacing the farthest one.
					amountPicked = Mathf.Min(amountPicked + 1, amount);
				}
			}
			
			// Discovery follows the sorted order. Only tiles with a monster nest move the camera
			// and add a 0.9 second pause.
			for (int i = 0; i < amountPicked; i++)
			{
				var tile = pickedTiles[i];
				DiscoverTerrain(tile, 0, false, false);
				if (tile.monsterNest != null)
				{
					MoveCameraToTarget(tile.transform.position);
					yield return new WaitForSeconds(0.9f);
				}
			}
		}
}
