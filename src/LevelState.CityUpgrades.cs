/*
 * Builds and tears down the popup a city shows when it levels up, and applies whichever reward the
 * player picks. ShowCityUpgradeWindow reads the city at index cityThatNeedsAnUpgrade and creates
 * the UI elements stored in shared fields. It wires up three option buttons and a material influx
 * button. Most handlers call CloseCityUpgradeWindow, change Profile totals and then call
 * AfterUpgradeActions, which runs a coroutine that clears the city's level-up flag, can play an
 * upgrade behaviour and reveal monster nests, and finally pans the camera. Close destroys several
 * fields without null checks, so it must only run after Show has built them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Represents the main 'level' part of the game.
/// </summary>
public partial class LevelState : GameState
{
	#region City upgrades code
	private void ShowCityUpgradeWindow()
	{
		windowVisible = true;
		focusWindowVisible = true;
		
		// The window's top offset is 0.2, but on an exactly square screen (an aspect of exactly 1)
		// it shrinks to 0.04.
		float topCompensation = 0.2f;
		
		if (Camera.main.aspect == (1/1f)) {
			topCompensation = 0.04f;
		}
		
		windowBG = Master.UI_ATLAS2.addSprite("panel3.png",0,0,10);
		windowBG.setSize(windowBG.width * (1 * Master.uiScale2), windowBG.height * (1 * Master.uiScale2));
		windowBG.positionFromTop(topCompensation);
		
		nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png",0,0,9);
		// The banner width scales with the city name's length over 8, so a 12-character name gives
		// a banner 1.5 times its sprite width, before uiScale2 is applied.
		nameBanner.setSize(nameBanner.width * ((playerCities[cityThatNeedsAnUpgrade].cityName.Length / 8f)) * Master.uiScale2, nameBanner.height * Master.uiScale2);
		nameBanner.centerize();
		nameBanner.parentUIObject = windowBG;
		nameBanner.positionFromTop(-0.05f,0.25f);
		
		smallHeader = Master.FONT1.addTextInstance(playerCities[cityThatNeedsAnUpgrade].cityName,0,0,0.6f * Master.uiScale2,8, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Baseline);
		smallHeader.parentUIObject = nameBanner;
		smallHeader.positionFromCenter(0.03f, 0);
		
		
		upgradeCityBtn = UIButton.create(Master.UI_ATLAS2,"UpgradeBtn1.png","UpgradeBtn1.png",0,0,8);
		upgradeCityBtn.setSize(upgradeCityBtn.width * Master.uiScale2, upgradeCityBtn.height * Master.uiScale2);
		upgradeCityBtn.parentUIObject = windowBG;
		upgradeCityBtn.positionFromTop(0.19f,0.037f);
		
		// The handler checks the upgrade count again at click time, using the same threshold of 3
		// that chose the label below. Below 3 it opens the building selection; at 3 or more it
		// holds a feast.
		upgradeCityBtn.onTouchUpInside += (a) => {
			CloseCityUpgradeWindow();
			if (playerCities[cityThatNeedsAnUpgrade].upgrades.Count < 3) {
				ShowCityUpgradeSelection();
				if (Tutorial.state == Tutorial.State.STEP_4b) {
					string goHereTutString = "Tap the Training grounds";
					Tutorial.ShowHint(goHereTutString);
				}
			} else {
				//Victory point
				City cityToFeast = playerCities[cityThatNeedsAnUpgrade];
				int victoryPointGain = 2;
				SoundManager.Instance().PlayDelayedSoundClip("Grand Feast",false,0f);
				// The points go into Profile right away. The same amount is added to the
				// not-yet-visible counter while the queued pickup animation starts from the city's
				// tile.
				Profile.victoryPoints += victoryPointGain;
				victoryPointsNotYetVisible += victoryPointGain;
				// The city's array coordinates are floats, so they are cast to int to index
				// mapTiles.
				Tile tileInFrontOfVP = mapTiles[(int)cityToFeast.cityArrayCoordinates.x,(int)cityToFeast.cityArrayCoordinates.y];
				QueueGatheredResources(tileInFrontOfVP,GatheredResource.ResourceType.VICTORY_POINTS,victoryPointGain,1,GatheredResourceQueueElement.MoveType.SHOW_AND_MOVE);
				
				// Feasts leave the upgrade list alone, so a city with 3 upgrades can feast each
				// time this window opens for it.
				cityToFeast.feastsDone++;
				
				AfterUpgradeActions(cityThatNeedsAnUpgrade);
			}
		};
		 
		
		upgradeIcon1 = Master.UI_ATLAS1.addSprite("Expansions.png", 0, 0, 7);
		upgradeIcon1.setSize(upgradeIcon1.width * Master.uiScale2, upgradeIcon1.height * Master.uiScale2);
		upgradeIcon1.parentUIObject = upgradeCityBtn;
		upgradeIcon1.positionFromRight(-(float)16/100f, -(float)1.5f/100f);
		
		buttonLabel1 = Master.FONT2.addTextInstance("Expansions", 0, 0, 0.76f * Master.uiScale2, 8, Color.white, UITextAlignMode.Left, UITextVerticalAlignMode.Center);
		buttonLabel1.parentUIObject = upgradeCityBtn;
		buttonLabel1.positionFromTopLeft(0.185f, 0.035f);
		
		buttonDescription1 = Master.FONT1.addTextInstance("A city can be expanded 3 times before you\ncan hold a feast. Each building gives bonuses.",0,0,0.45f * Master.uiScale2,6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Center);
		buttonDescription1.parentUIObject = upgradeCityBtn;
		buttonDescription1.positionFromTopLeft(0.59f, 0.052f);
		
		// If this is true the first button is relabelled as a feast, and the second button becomes
		// Abandon city instead of Free explore.
		bool reachedMaxUpgrades = playerCities[cityThatNeedsAnUpgrade].upgrades.Count >= 3;
		if (reachedMaxUpgrades) {
			
			buttonLabel1.text = "Throw feast";
			buttonDescription1.text = "Collect "+2+" victory points.";
			upgradeIcon1.setSpriteImage("Feast.png");
		}
		
		if (!reachedMaxUpgrades) {
			exploreUpgradeBtn = UIButton.create(Master.UI_ATLAS2,"UpgradeBtn1.png","UpgradeBtn1.png",0,0,8);
			exploreUpgradeBtn.setSize(exploreUpgradeBtn.width * Master.uiScale2, exploreUpgradeBtn.height * Master.uiScale2);
			exploreUpgradeBtn.parentUIObject = windowBG;
			exploreUpgradeBtn.positionFromTop(0.45f,0.037f);
			
			exploreUpgradeBtn.onTouchUpInside += (a) => {
				CloseCityUpgradeWindow();
				// This path never calls AfterUpgradeActions here; everything after the choice goes
				// through the started coroutine.
				master.StartCoroutine(ExploreOutwardsAndDoAfterUpgradeActions(playerCities[cityThatNeedsAnUpgrade]));
			};
			
			buttonLabel2 = Master.FONT2.addTextInstance("Free explore", 0, 0, 0.76f * Master.uiScale2, 8, Color.white, UITextAlignMode.Left, UITextVerticalAlignMode.Center);
			buttonLabel2.parentUIObject = exploreUpgradeBtn;
			buttonLabel2.positionFromTopLeft(0.225f, 0.035f);
			
			
			upgradeIcon2 = Master.UI_ATLAS1.addSprite("ExploreIcon.png", 0, 0, 7);
			upgradeIcon2.setSize(upgradeIcon2.width * Master.uiScale2, upgradeIcon2.height * Master.uiScale2);
			upgradeIcon2.parentUIObject = exploreUpgradeBtn;
			upgradeIcon2.positionFromRight(-(float)16/100f, -(float)1.5f/100f);
			
			
			buttonDescription2 = Master.FONT1.addTextInstance("Send out "+24+" scouts. They explore one tile\neach, for free.",0,0,0.45f * Master.uiScale2,6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Center);
			buttonDescription2.parentUIObject = exploreUpgradeBtn;
			buttonDescription2.positionFromTopLeft(0.59f, 0.052f);
		}else {
			
			// The city count is checked once, when the window is built. It is used to block
			// abandoning the player's last city.
			bool moreThanOneCity = playerCities.Count > 1;
			
			exploreUpgradeBtn = UIButton.create(Master.UI_ATLAS2,"UpgradeBtn1.png","UpgradeBtn1.png",0,0,8);
			exploreUpgradeBtn.setSize(exploreUpgradeBtn.width * Master.uiScale2, exploreUpgradeBtn.height * Master.uiScale2);
			exploreUpgradeBtn.parentUIObject = windowBG;
			exploreUpgradeBtn.positionFromTop(0.45f,0.037f);
			
			exploreUpgradeBtn.onTouchUpInside += (a) => {
				CloseCityUpgradeWindow();
				// Abandoning gives one settler and queues its pickup from the city's tile before
				// AbandonCity runs. This path does not call AfterUpgradeActions.
				Profile.settlers++;
				settlersNotYetVisible++;
				
				City cityToGain = playerCities[cityThatNeedsAnUpgrade];
				Tile tileInFrontOfSettler = mapTiles[(int)cityToGain.cityArrayCoordinates.x,(int)cityToGain.cityArrayCoordinates.y];
				QueueGatheredResources(tileInFrontOfSettler,GatheredResource.ResourceType.SETTLERS,1,1,GatheredResourceQueueElement.MoveType.SHOW_AND_MOVE);
				
				AbandonCity(cityThatNeedsAnUpgrade);
			};
			
			buttonLabel2 = Master.FONT2.addTextInstance("Abandon city", 0, 0, 0.76f * Master.uiScale2, 8, Color.white, UITextAlignMode.Left, UITextVerticalAlignMode.Center);
			buttonLabel2.parentUIObject = exploreUpgradeBtn;
			buttonLabel2.positionFromTopLeft(0.225f, 0.035f);
			
			upgradeIcon2 = Master.UI_ATLAS1.addSprite("abandonCityUpgrade.png", 0, 0, 7);
			upgradeIcon2.setSize(upgradeIcon2.width * Master.uiScale2, upgradeIcon2.height * Master.uiScale2);
			upgradeIcon2.parentUIObject = exploreUpgradeBtn;
			upgradeIcon2.positionFromRight(-(float)16/100f, -(float)1.5f/100f);
			
			buttonDescription2 = Master.FONT1.addTextInstance("Gain 1 Settler and abandon the city.",0,0,0.45f * Master.uiScale2,6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Center);
			buttonDescription2.parentUIObject = exploreUpgradeBtn;
			buttonDescription2.positionFromTopLeft(0.59f, 0.052f);
			
			// With a single city the button stays visible but is disabled. A line of explanation
			// is added and the text is tinted dark red.
			if (!moreThanOneCity) {
				exploreUpgradeBtn.disabled = true;
				
				buttonDescription2.text += "\nCan't abandon; this is your only city!";
				
				buttonLabel2.color = new Color(158/255f,0, 70/255f);
				buttonDescription2.color = new Color(158/255f,0, 70/255f);
			}
		}
		
		upgradeSetlersBtn = UIButton.create(Master.UI_ATLAS2,"UpgradeBtn1.png","UpgradeBtn1.png",0,0,8);
		upgradeSetlersBtn.setSize(upgradeSetlersBtn.width * Master.uiScale2, upgradeSetlersBtn.height * Master.uiScale2);
		upgradeSetlersBtn.parentUIObject = windowBG;
		upgradeSetlersBtn.positionFromTop(0.71f,0.037f);
		
		upgradeSetlersBtn.onTouchUpInside += (a) => {
			// The 50-material cost matches the "50" cost label and the Profile.material < 50 check
			// that disables this button below.
			Profile.material -= 50;
			Profile.settlers++;
			settlersNotYetVisible++;
			
			City cityToGain = playerCities[cityThatNeedsAnUpgrade];
			Tile tileInFrontOfSettler = mapTiles[(int)cityToGain.cityArrayCoordinates.x,(int)cityToGain.cityArrayCoordinates.y];
			QueueGatheredResources(tileInFrontOfSettler,GatheredResource.ResourceType.SETTLERS,1,1,GatheredResourceQueueElement.MoveType.SHOW_AND_MOVE);
			
			CloseCityUpgradeWindow();
			AfterUpgradeActions(cityThatNeedsAnUpgrade);
			
			// Progress is saved only outside the tutorial.
			if (Tutorial.state == Tutorial.State.NONE) {
				Profile.SaveBasics();	
			}
			
			// At tutorial step 9 the camera is locked on a spot beside the first city. For a city
			// at (10,10), tile (7,13) is selected and its terrain discovered, and tile (7,14) is
			// turned to plains and highlighted.
			if (Tutorial.state == Tutorial.State.STEP_9) {
				nextWeekEnabled = false;
				
				string goHereTutString = "Tap this location and found\nyour second city";
				Tutorial.ShowHint(goHereTutString);
				SetSelectedTile(new Vector2((int)playerCities[0].cityArrayCoordinates.x - 3, (int)playerCities[0].cityArrayCoordinates.y + 3));
				DiscoverTerrain(selectedTile,1,false,true);
				Scene.SetFocusedTileInstantly(selectedTile);
				cameraTargetPosition = Vector3.zero;
				// WorldToScreenPoint measures y from the bottom of the screen, so y is flipped to
				// measure from the top before the arrow is placed.
				Vector2 tutArrowpos = Camera.main.WorldToScreenPoint(playerCities[0].transform.position + new Vector3(-300,400,0));
				tutArrowpos.y = Screen.height - tutArrowpos.y;
				Tutorial.ShowArrow(tutArrowpos,90f);
				cameraDisabled = true;
				mapTiles[(int)playerCities[0].cityArrayCoordinates.x - 3, (int)playerCities[0].cityArrayCoordinates.y + 4].ChangeToType(TuningParameters.Type.Plains,mapTiles);
				mapTiles[(int)playerCities[0].cityArrayCoordinates.x - 3, (int)playerCities[0].cityArrayCoordinates.y + 4].SetHighlighted(true);
			}
		};
		
		// This runs after both branches, so it overrides the second button's label, description and
		// click handler whichever branch built them.
		if (Profile.playerUnits.Count > 7) {
			// The count must exceed 7, so this needs 8 or more units. The handler is assigned with
			// = rather than +=, which drops the explore or abandon handler added earlier.
			buttonLabel2.text = "Police Purge";
			buttonDescription2.text = "Use your army to police the empire,\nreducing corruption. Gain 1 purge to use later.";	
			exploreUpgradeBtn.onTouchUpInside = (a) => {
				CloseCityUpgradeWindow();
				Profile.trashes++;
				trashesNotYetVisible++;
				
				City cityToGain = playerCities[cityThatNeedsAnUpgrade];
				Tile tileInFrontOfPurge = mapTiles[(int)cityToGain.cityArrayCoordinates.x,(int)cityToGain.cityArrayCoordinates.y];
				QueueGatheredResources(tileInFrontOfPurge,GatheredResource.ResourceType.TRASHES,1,1,GatheredResourceQueueElement.MoveType.SHOW_AND_MOVE);
				AfterUpgradeActions(cityThatNeedsAnUpgrade);
				
				if (Tutorial.state == Tutorial.State.NONE) {
					Profile.SaveBasics();	
				}
			};
		}
		
		// The label shows the current settler count in brackets only when it is positive, e.g.
		// "Settler (2)".
		buttonLabel3 = Master.FONT2.addTextInstance(Profile.settlers <= 0 ? "Settler" : ("Settler (" + Profile.settlers + ")"), 0, 0, 0.76f * Master.uiScale2, 8, Color.white, UITextAlignMode.Left, UITextVerticalAlignMode.Center);
		buttonLabel3.parentUIObject = upgradeSetlersBtn;
		buttonLabel3.positionFromTopLeft(0.24f, 0.035f);
		
		upgradeIcon3 = Master.UI_ATLAS1.addSprite("SettlersIcon.png", 0, 0, 7);
		upgradeIcon3.setSize(upgradeIcon3.width * Master.uiScale2, upgradeIcon3.height * Master.uiScale2);
		upgradeIcon3.parentUIObject = upgradeSetlersBtn;
		upgradeIcon3.positionFromRight(-(float)16/100f, -(float)1.5f/100f);
		
		buttonDescription3 = Master.FONT1.addTextInstance("Train a settler, which can found new cities.\nAn empire can support 3 cities.",0,0,0.45f * Master.uiScale2,6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Center);
		buttonDescription3.parentUIObject = upgradeSetlersBtn;
		buttonDescription3.positionFromTopLeft(0.59f, 0.052f);
		
		upgradeCostPanel1 = Master.UI_ATLAS1.addSprite("CostLabel1.png",0,0,6);
		upgradeCostPanel1.setSize(upgradeCostPanel1.width * Master.uiScale2, upgradeCostPanel1.height * Master.uiScale2);
		upgradeCostPanel1.parentUIObject = upgradeSetlersBtn;
		upgradeCostPanel1.positionFromTopRight(0.32f,-0.1175f);
		
		upgradeGemCostLbl1 = Master.FONT1.addTextInstance("50",0,0,0.65f * Master.uiScale2,6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Center);
		upgradeGemCostLbl1.parentUIObject = upgradeCostPanel1;
		upgradeGemCostLbl1.positionFromTopRight(0.25f,0.16f);
		
		// With fewer than 50 material the settler button is disabled, and its label, description
		// and cost are tinted the same dark red as other blocked options.
		if (Profile.material < 50) {
			//Disable
			upgradeSetlersBtn.disabled = true;
			
			buttonLabel3.color = new Color(158/255f,0, 70/255f);
			buttonDescription3.color = new Color(158/255f,0, 70/255f);
			upgradeGemCostLbl1.color = new Color(158/255f,0, 70/255f);
			
		}
		
		noneBtnIcon2 = Master.UI_ATLAS1.addSprite("MaterialIconSmall.png", 0, 0, 1);
		noneBtnIcon2.setSize(noneBtnIcon2.width * 0.85f * Master.uiScale2, noneBtnIcon2.height * 0.85f * Master.uiScale2);
		noneBtnIcon2.parentUIObject = upgradeSetlersBtn;
		noneBtnIcon2.positionFromTopRight(0.1f, 0.475f);
		
		
		// This second material icon is created hidden. It is only faded during tutorial step 4b
		// and destroyed on close.
		noneBtnIcon2.hidden = true;
		
		chooseNoneBtn = UIButton.create(Master.UI_ATLAS1,"ArmyPanelBtn2.png","ArmyPanelBtn2.png",0,0,2);
		// The offered amount is the smaller of 60 and the room left below the cap. With a cap of
		// 200, 170 material offers 30 and 100 material offers 60. The text is fixed here, but the
		// handler works the amount out again when clicked.
		chooseNoneBtn.addText(Master.FONT2,"Material influx\nget "+Mathf.Min(EmperorManager.Instance().MaxMaterials()-Profile.material,60)+"    ",0.65f * Master.uiScale2, Color.white);
		chooseNoneBtn.setSize(chooseNoneBtn.width * 1.22f * Master.uiScale2, chooseNoneBtn.height * 1.22f * Master.uiScale2);
		chooseNoneBtn.parentUIObject = windowBG;
		chooseNoneBtn.positionFromTop(1f,0);
		
		chooseNoneBtn.onTouchUpInside += (a) => {
			
			// At exactly the cap the click does nothing, so the window stays open and no
			// after-upgrade actions run.
			if (Profile.material != EmperorManager.Instance().MaxMaterials()) {
				Profile.material += Mathf.Min(EmperorManager.Instance().MaxMaterials() - Profile.material, 60);
				CloseCityUpgradeWindow();
				AfterUpgradeActions(cityThatNeedsAnUpgrade);
				
				if (Tutorial.state == Tutorial.State.NONE) {
					Profile.SaveBasics();	
				}
			}//else, max amount reached; do nothing
		};
		
		noneBtnIcon = Master.UI_ATLAS1.addSprite("MaterialIconSmall.png", 0, 0, 1);
		noneBtnIcon.setSize(noneBtnIcon.width * Master.uiScale2, noneBtnIcon.height * Master.uiScale2);
		noneBtnIcon.parentUIObject = chooseNoneBtn;
		noneBtnIcon.positionFromRight(0.168f, 20.9f/100f);
		
		noneBtnIcon.hidden = false;
		
		// Only exact equality with the cap swaps the text to "At maximum materials" and hides the
		// icon. The click handler uses the same test.
		if (Profile.material == EmperorManager.Instance().MaxMaterials()) {
			//Hide icons and change text color
			noneBtnIcon.hidden = true;
			chooseNoneBtn.text.color = new Color(158/255f,0, 70/255f);
			chooseNoneBtn.text.text = "At maximum\nmaterials";
		}
		
		MoveCameraDownForCircle(playerCities[cityThatNeedsAnUpgrade].cityArrayCoordinates);
		
		// Tutorial step 4b leaves only the expansion button usable, matching the "Tap the Training
		// grounds" hint that button shows. The other buttons are disabled and faded to half alpha
		// over 0.05 seconds.
		if (Tutorial.state == Tutorial.State.STEP_4b) {
			chooseNoneBtn.disabled = true;
			chooseNoneBtn.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			noneBtnIcon.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			noneBtnIcon2.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			chooseNoneBtn.text.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			
			exploreUpgradeBtn.disabled = true;
			exploreUpgradeBtn.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			buttonLabel2.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			upgradeIcon2.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			buttonDescription2.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			
			upgradeSetlersBtn.disabled = true;
			upgradeSetlersBtn.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			if (costLabelText3 != null) costLabelText3.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			buttonLabel3.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			upgradeIcon3.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			buttonDescription3.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
		}
		
		// Tutorial step 9 leaves only the settler button usable, whose handler then moves on to
		// founding the second city.
		if (Tutorial.state == Tutorial.State.STEP_9) {
			
			upgradeCityBtn.disabled = true;
			upgradeCityBtn.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			buttonLabel1.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			upgradeIcon1.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			buttonDescription1.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			
			chooseNoneBtn.disabled = true;
			chooseNoneBtn.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			noneBtnIcon.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			chooseNoneBtn.text.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			
			exploreUpgradeBtn.disabled = true;
			exploreUpgradeBtn.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			buttonLabel2.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			upgradeIcon2.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			buttonDescription2.colorTo(0.05f, new Color(1f, 1f, 1f, 0.5f), Easing.Linear.easeIn);
			
		}
	}
	
	/// <summary>
	/// Hides the window and destroys every element Show created. costLabel3 and costLabelText3 are
	/// not set in ShowCityUpgradeWindow, so they are destroyed only if something else assigned
	/// them. The unguarded calls need Show to have run first.
	/// </summary>
	private void CloseCityUpgradeWindow()
	{
		windowVisible = false;
		focusWindowVisible = false;
		
		if (upgradeGemCostLbl1 != null) upgradeGemCostLbl1.destroy();
		if (upgradeCostPanel1 != null) upgradeCostPanel1.destroy();
		windowBG.destroy();
		nameBanner.destroy();
		smallHeader.destroy();
		buttonLabel1.destroy();
		buttonDescription1.destroy();
		buttonLabel2.destroy();
		buttonDescription2.destroy();
		if (buttonLabel3 != null) buttonLabel3.destroy();
		if (buttonDescription3 != null) buttonDescription3.destroy();
		upgradeCityBtn.destroy();
		exploreUpgradeBtn.destroy();
		if (upgradeSetlersBtn != null) upgradeSetlersBtn.destroy();
		if (costLabel3 != null) costLabel3.destroy();
		if (costLabelText3 != null) costLabelText3.destroy();
		upgradeIcon1.destroy();
		upgradeIcon2.destroy();
		if (upgradeIcon3 != null) upgradeIcon3.destroy();
		chooseNoneBtn.destroy();
		noneBtnIcon.destroy();
		if (noneBtnIcon2 != null) noneBtnIcon2.destroy();
	}
	
	/// <summary>
	/// A tier of -1 tells DoAfterUpgradeAction to skip the upgrade behaviour and nest reveal,
	/// leaving only the nest update and camera pan.
	/// </summary>
	private void AfterUpgradeActions(int cityToUpgrade)
	{
		AfterUpgradeActions(cityToUpgrade, -1);
	}
	
	private void AfterUpgradeActions(int cityToUpgrade, int upgradeTier)
	{
		// The work runs as a coroutine on master, so this returns at once, while the camera moves
		// and waits happen over later frames.
		master.StartCoroutine(DoAfterUpgradeAction(cityToUpgrade, upgradeTier));
	}
	
	private IEnumerator DoAfterUpgradeAction(int cityToUpgrade, int upgradeTier)
	{
		// The city's position is saved before any upgrade behaviour runs, and it is used for the
		// final camera pan. The level-up flag is cleared at once, whatever happens later.
		City city = playerCities[cityToUpgrade];
		Vector3 cityPosition = city.transform.position;
		city.cityLevelUp = false;
		
		// While the upgrade behaviour coroutine runs, windowVisible is held true. It is cleared
		// only after that coroutine finishes.
		if (upgradeTier >= 0) {
			windowVisible = true;
			yield return master.StartCoroutine(CityUpgradeBehaviour(cityToUpgrade, upgradeTier));
			windowVisible = false;
			
			// Tier 3 reveals nearby monster nests. Each one is unexplored, not already shown above
			// the fog and in the city's guard tower range, and the camera stops on it for 0.5
			// seconds, then waits another 0.12 seconds after the nest is shown.
			if (upgradeTier == 3) {
				//Reveal monster nests within guard tower range
				Vector3 beforeMonsterReveal = Camera.main.transform.position;
				bool moved = false;
				foreach (MonsterNest nest in monsterNests) {
					Tile nestTile = mapTiles[(int)nest.nestArrayCoordinates.x, (int)nest.nestArrayCoordinates.y];
					if (!nestTile.explored && !nestTile.showMonsterNestAboveFog && IsInGuardTowerRange(nestTile, city)) {
						moved = true;
						MoveCameraToTarget(nestTile.transform.position);
						yield return new WaitForSeconds(0.5f);
						nestTile.showMonsterNestAboveFog = true;
						yield return new WaitForSeconds(0.12f);
					}
				}
				
				// If any nest was visited, the camera returns to where it was before the reveals
				// and waits 0.5 seconds.
				if (moved) {
					MoveCameraToTarget(beforeMonsterReveal);
					yield return new WaitForSeconds(0.5f);
				}
			}
		}
		
		// Runs on every path, whether or not an upgrade tier was given.
		MonsterNestUpgrade();
		
		// A zero position skips the final pan. Otherwise the camera moves using
		// cameraTargetPositionBeforeEndTurn and the city's position, then waits 0.5 seconds.
		if (cityPosition != Vector3.zero) {
			MoveCameraToTarget(cameraTargetPositionBeforeEndTurn, cityPosition);
			yield return new WaitForSeconds(0.5f);
		}
	}
	#endregion
	
}
