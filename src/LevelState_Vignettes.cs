/*
 * Builds and tears down a modal window that offers the city at cityThatNeedsAnUpgrade a choice
 * between two building upgrades, taken as the pair at an index derived from how many upgrades that
 * city already owns. ShowCityUpgradeSelection creates the panel, labels, icons and buttons into
 * LevelState fields, marks options the player cannot afford or cannot use, and wires tap handlers
 * that spend material and gems, apply the upgrade's effect, close the window and continue through
 * AfterUpgradeActions. CloseCityUpgradeSelection destroys whatever of those fields exist and
 * clears them, leaving the window flags off.
 */
using System.Linq;
using UnityEngine;

public partial class LevelState : GameState
{
	void ShowCityUpgradeSelection(){
		windowVisible = true;
		focusWindowVisible = true;
		float ySpacingTop = 0.2f;
		// A screen with an aspect ratio of exactly 1 gets a much smaller top margin, so the taller
		// panel still fits.
		if(Camera.main.aspect == 1f){
			ySpacingTop = 0.04f;
		}
		windowBG = Master.UI_ATLAS2.addSprite("panel3.png",0,0,10);
		windowBG.setSize(windowBG.width * Master.uiScale2, windowBG.height * Master.uiScale2);
		windowBG.positionFromTop(ySpacingTop);
		
		nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png",0,0,9);
		nameBanner.setSize(nameBanner.width * 1.5f * Master.uiScale2, nameBanner.height * Master.uiScale2);
		nameBanner.parentUIObject = windowBG;
		nameBanner.positionFromTopLeft(-0.05f,0.42f);
		
		smallHeader = Master.FONT1.addTextInstance("Choose building", 0f, 0f, 0.6f * Master.uiScale2, 8, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
		smallHeader.parentUIObject = nameBanner;
		smallHeader.positionFromCenter(0.02f, 0f);
		
		// Each upgrade the city already has moves the offer forward by two, so the choices are
		// always the pair (2n, 2n+1). For example, a city with two upgrades gets tier 4 and the
		// options 4 and 5. A city whose upgrades list is null starts at tier 0.
		int upgradeTier = 0;
		City basecity = playerCities[cityThatNeedsAnUpgrade];
		if(basecity.upgrades != null){
			upgradeTier = playerCities[cityThatNeedsAnUpgrade].upgrades.Count * 2;
		}
		TuningParameters.City_Upgrade upgrade1 = (TuningParameters.City_Upgrade)upgradeTier;
		TuningParameters.City_Upgrade upgrade2 = (TuningParameters.City_Upgrade)(upgradeTier+1);
		
		// These counts cover every player city, not just the one being upgraded. A nonzero count
		// is appended to the button label, so 2 becomes " (2)" and 0 adds nothing.
		int amountOfUpg1 = playerCities.Count(c => c.upgrades.Contains(upgrade1));
		int amountOfUpg2 = playerCities.Count(c => c.upgrades.Contains(upgrade2));

		string amo1 = amountOfUpg1 <= 0 ? "":" (" + amountOfUpg1 + ")";
		string amo2 = amountOfUpg2 <= 0 ? "":" (" + amountOfUpg2 + ")";

		// Only when the first option is the Keep does its label gain the number of Scar-category
		// cards in the deck, shown as Strife. Otherwise the suffix is a single space.
		string subtitle = upgrade1 == TuningParameters.City_Upgrade.Keep ? " (" + CardManager.Instance().AmountCardsInDeckOfCategory(Card.Category.Scar).ToString() + " Strife)" : " ";
		
		Color c1 = Color.white;
		// The label turns the warning red when either the material or the gem cost is above the
		// current balance.
		if(TuningParameters.BUILDINGCOST[upgradeTier] > Profile.material || TuningParameters.BUILDING_GEM_COST[upgradeTier] > Profile.gems){
			c1 = new Color(0.619f, 0f, 0.274f);
		}
		upgrade1Btn = UIButton.create(Master.UI_ATLAS2,"UpgradeBtn2.png","UpgradeBtn2.png",0,0,8);
		upgrade1Btn.setSize(upgrade1Btn.width * Master.uiScale2, upgrade1Btn.height * Master.uiScale2);
		upgrade1Btn.parentUIObject = windowBG;
		upgrade1Btn.positionFromTop(0.22f,0.037f);
		// The handler checks both costs again when tapped, so a tap on an unaffordable option does
		// nothing. The window is closed before anything is granted, then the costs are deducted
		// and AfterUpgradeActions runs. The tutorial advances from 4b to 5 only after that.
		upgrade1Btn.onTouchUpInside += delegate(UIButton a) {
			if(TuningParameters.BUILDINGCOST[upgradeTier] <= Profile.material && TuningParameters.BUILDING_GEM_COST[upgradeTier] <= Profile.gems){
				if(Tutorial.state == Tutorial.State.STEP_4b){
	 				Tutorial.CloseHint();
	 			}
				CloseCityUpgradeSelection();
				// Tiers 0 and 4 add a unit to the army, a Swordsman and Cavalry respectively. This
				// is why they are locked further down when the army is full.
				if(upgradeTier == 0){
					Profile.playerUnits.Add(new UnitOutOfCombat(Unit.Type.Swordsman));
				}
				if(upgradeTier == 4){
					Profile.playerUnits.Add(new UnitOutOfCombat(Unit.Type.Cavalry));
				}

				Profile.material -= TuningParameters.BUILDINGCOST[upgradeTier];
				Profile.gems -= TuningParameters.BUILDING_GEM_COST[upgradeTier];

				AfterUpgradeActions(cityThatNeedsAnUpgrade, upgradeTier);
				
				if(Tutorial.state == Tutorial.State.STEP_4b){
					ChangeTutorialState(Tutorial.State.STEP_5);
				}
			}
		};

		buttonLabel1 = Master.FONT2.addTextInstance(TuningParameters.City_Upgrade_Names[upgradeTier] + amo1 + subtitle, 0f, 0f, 0.76f * Master.uiScale2, 8, c1, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
		buttonLabel1.parentUIObject = upgrade1Btn;
		buttonLabel1.positionFromTopLeft(0.135f,0.035f);
		
		// The icon file name is the upgrade's enum name plus ".png", so each enum value needs a
		// matching sprite in UI_ATLAS1.
		upgradeIcon1 = Master.UI_ATLAS1.addSprite(((TuningParameters.City_Upgrade)upgradeTier) + ".png",0,0,7);
		upgradeIcon1.setSize(upgradeIcon1.width * Master.uiScale2,upgradeIcon1.height * Master.uiScale2);
		upgradeIcon1.parentUIObject = upgrade1Btn;
		upgradeIcon1.positionFromRight(-0.242f,-0.015f);
		
		if(TuningParameters.BUILDINGCOST[upgradeTier] > Profile.material || TuningParameters.BUILDING_GEM_COST[upgradeTier] > Profile.gems){
			upgradeIcon1.alphaTo(0.1f,0.2f,Easing.Linear.easeIn);
		}
		string tempDesc = TuningParameters.City_Upgrade_Description[upgradeTier];
		if(upgradeTier == 5 && EmperorManager.Instance().KeepStrifeCardsRemoved() == 3)
		{
			tempDesc = tempDesc.Replace("two", "three");
			upgradeIcon1.setSpriteImage("Keep.png");
		}
			

		buttonDescription1 = Master.FONT1.addTextInstance(tempDesc, 0f, 0f, 0.55f * Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
		buttonDescription1.parentUIObject = upgrade1Btn;
		buttonDescription1.positionFromTopLeft(0.452f,0.052f);
		
		
		//Button2
		Color c2 = Color.white;
		if(TuningParameters.BUILDINGCOST[upgradeTier+1] > Profile.material || TuningParameters.BUILDING_GEM_COST[upgradeTier+1] > Profile.gems){
			c2 = new Color(0.619f, 0f, 0.274f);
		}
		upgrade2Btn = UIButton.create(Master.UI_ATLAS2,"UpgradeBtn2.png","UpgradeBtn2.png",0,0,8);
		upgrade2Btn.setSize(upgrade2Btn.width * Master.uiScale2, upgrade2Btn.height * Master.uiScale2);
		upgrade2Btn.parentUIObject = windowBG;
		upgrade2Btn.positionFromTop(0.573f,0.037f);
		// Unlike the first button, this handler deducts the costs before applying the effect.
		// Option 1 picks three spoils cards, option 3 adds an Archer, and option 5 removes Strife
		// cards from the deck.
		upgrade2Btn.onTouchUpInside += delegate(UIButton a) {
			if(TuningParameters.BUILDINGCOST[upgradeTier+1] <= Profile.material && TuningParameters.BUILDING_GEM_COST[upgradeTier+1] <= Profile.gems){
				Profile.material -= TuningParameters.BUILDINGCOST[upgradeTier+1];
				Profile.gems -= TuningParameters.BUILDING_GEM_COST[upgradeTier+1];
				
				if(upgradeTier+1 == 1){ // deckbuilder
					CardManager.Instance().PickCardsForSpoils(0,3);
				} else if(upgradeTier+1 == 3){ // archer
					Profile.playerUnits.Add(new UnitOutOfCombat(Unit.Type.Archer));
				} else if(upgradeTier+1 == 5){ //keep upgrade
					// The loop tries to remove up to KeepStrifeCardsRemoved Strife cards and stops
					// at the first failed removal. Each card removed increments cardsTrashed and
					// queues its fade-out.
					for(int i = EmperorManager.Instance().KeepStrifeCardsRemoved(); i > 0; i--)
					{
						if(CardManager.Instance().RemoveStrifeCard() == true)
						{
							Profile.cardsTrashed++;
							QueueFadeOutCard(Card.Type.Strife);
						}
						else
							break;
					}
				}
				
				CloseCityUpgradeSelection();
				// For option 1, the spoils pick runs as a coroutine on master, which receives the
				// City object rather than its index. Every other option calls AfterUpgradeActions
				// directly.
				if(upgradeTier + 1 == 1){
					master.StartCoroutine(SpoilSelectAndDoAfterUpgradeActions(playerCities[cityThatNeedsAnUpgrade], upgradeTier+1));
				}else{
					AfterUpgradeActions(cityThatNeedsAnUpgrade, upgradeTier+1);
				}
				
			}
		};
		buttonLabel2 = Master.FONT2.addTextInstance(TuningParameters.City_Upgrade_Names[upgradeTier+1] + amo2, 0f, 0f, 0.76f * Master.uiScale2, 8, c2, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
		buttonLabel2.parentUIObject = upgrade2Btn;
		buttonLabel2.positionFromTopLeft(0.135f,0.035f);
		
		upgradeIcon2 = Master.UI_ATLAS1.addSprite(((TuningParameters.City_Upgrade)(upgradeTier+1)) + ".png",0,0,7);
		upgradeIcon2.setSize(upgradeIcon2.width * Master.uiScale2,upgradeIcon2.height * Master.uiScale2);
		upgradeIcon2.parentUIObject = upgrade2Btn;
		upgradeIcon2.positionFromRight(-0.242f,-0.015f);
		
		buttonDescription2 = Master.FONT1.addTextInstance(TuningParameters.City_Upgrade_Description[upgradeTier+1], 0f, 0f, 0.55f * Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
		buttonDescription2.parentUIObject = upgrade2Btn;
		buttonDescription2.positionFromTopLeft(0.452f,0.052f);
		
		////////////////////right color button gold cost
		upgradeCostPanel1 = Master.UI_ATLAS1.addSprite("CostLabel1.png", 0, 0, 6);
		upgradeCostPanel1.setSize(upgradeCostPanel1.width * Master.uiScale2, upgradeCostPanel1.height * Master.uiScale2);
		upgradeCostPanel1.parentUIObject = upgrade2Btn;
		upgradeCostPanel1.positionFromTopRight(0.32f, -0.1175f);
		upgradeCostPanel1.hidden = true;
		
		//Label
		upgradeGemCostLbl1 = Master.FONT1.addTextInstance(TuningParameters.BUILDINGCOST[upgradeTier+1].ToString(), 0f, 0f, 0.65f * Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
		upgradeGemCostLbl1.parentUIObject = upgradeCostPanel1;
		upgradeGemCostLbl1.positionFromTopRight(0.25f, 0.16f);
		upgradeGemCostLbl1.hidden = true;
		////////////////////right color button gem cost
		upgradeCostPanel2 = Master.UI_ATLAS1.addSprite("CostLabel3.png", 0, 0, 6);
		upgradeCostPanel2.setSize(upgradeCostPanel2.width * Master.uiScale2, upgradeCostPanel2.height * Master.uiScale2);
		upgradeCostPanel2.parentUIObject = upgrade2Btn;
		upgradeCostPanel2.positionFromTopRight(0.32f, -0.1175f);
		upgradeCostPanel2.hidden = true;
		
		//Label
		upgradeGemCostLbl2 = Master.FONT1.addTextInstance(TuningParameters.BUILDING_GEM_COST[upgradeTier+1].ToString(), 0f, 0f, 0.65f * Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
		upgradeGemCostLbl2.parentUIObject = upgradeCostPanel2;
		upgradeGemCostLbl2.positionFromTopRight(0.25f, 0.3f);
		upgradeGemCostLbl2.hidden = true;

		// A cost panel and its label are shown only when the gem cost is above zero. A
		// material-only upgrade shows no cost panel at all.
		if(TuningParameters.BUILDING_GEM_COST[upgradeTier] > 0){
			upgradeGemCostLbl1.hidden = false;
			upgradeCostPanel1.hidden = false;
		}
		if(TuningParameters.BUILDING_GEM_COST[upgradeTier+1] > 0){
			upgradeGemCostLbl2.hidden = false;
			upgradeCostPanel2.hidden = false;
		}
		// Back closes this window and reopens the city upgrade window, so the player returns there
		// without choosing.
		confBtnCancel = UIButton.create(Master.UI_ATLAS1,"ArmyPanelBtn2.png","ArmyPanelBtn2.png",0,0,3);
		confBtnCancel.addText(Master.FONT2,"Back",0.8f * Master.uiScale2, Color.white);
		confBtnCancel.setSize(confBtnCancel.width * Master.uiScale2, confBtnCancel.height * Master.uiScale2);
		confBtnCancel.parentUIObject = windowBG;
		confBtnCancel.positionFromTop(1.02f,0f);
		confBtnCancel.onTouchUpInside += delegate(UIButton a) {
			CloseCityUpgradeSelection();
			ShowCityUpgradeWindow();
		};
		
		// This repeats the affordability test used for the colours so the button itself can be
		// disabled. The label, description and cost text are also recoloured red.
		if(TuningParameters.BUILDINGCOST[upgradeTier] > Profile.material || TuningParameters.BUILDING_GEM_COST[upgradeTier] > Profile.gems){
			upgrade1Btn.disabled = true;
			buttonLabel1.color = new Color(0.619f, 0f, 0.274f);
			buttonDescription1.color = new Color(0.619f, 0f, 0.274f);
			upgradeGemCostLbl1.color = new Color(0.619f, 0f, 0.274f);
		}
		if(TuningParameters.BUILDINGCOST[upgradeTier+1] > Profile.material || TuningParameters.BUILDING_GEM_COST[upgradeTier+1] > Profile.gems){
			upgrade2Btn.disabled = true;
			buttonLabel2.color = new Color(0.619f, 0f, 0.274f);
			buttonDescription2.color = new Color(0.619f, 0f, 0.274f);
			upgradeGemCostLbl2.color = new Color(0.619f, 0f, 0.274f);
		}
		
		// During tutorial step 4b, only the first option can be chosen: both the second option and
		// Back are disabled.
		if(Tutorial.state == Tutorial.State.STEP_4b){
			upgrade2Btn.disabled = true;
			buttonLabel2.color = new Color(0.619f, 0f, 0.274f);
			buttonDescription2.color = new Color(0.619f, 0f, 0.274f);
			confBtnCancel.disabled = true;
			confBtnCancel.text.color = new Color(0.619f, 0f, 0.274f);
		}
		
		// With six or more units, options that would add a unit are blocked and the description
		// explains why. In the first slot these are tiers 0 and 4, and in the second slot it is
		// option 3.
		if(Profile.playerUnits.Count >= 6){
			// disable swordsman and cavalry
			if(upgradeTier == 0 || upgradeTier == 4){
				upgrade1Btn.disabled = true;
				buttonLabel1.color = new Color(0.619f, 0f, 0.274f);
				buttonDescription1.color = new Color(0.619f, 0f, 0.274f);
				buttonDescription1.text += "\n-Your army is full.";
			}	
		}

		if(Profile.playerUnits.Count >= 6 && upgradeTier+1 == 3){
			// disable archer
			upgrade2Btn.disabled = true;
			buttonLabel2.color = new Color(0.619f, 0f, 0.274f);
			buttonDescription2.color = new Color(0.619f, 0f, 0.274f);
			buttonDescription2.text += "\n-Your army is full.";
		}
	}
	
	/// <summary>
	/// Each element is destroyed only if present and then set to null, so calling this twice, or
	/// before the window was ever built, is harmless. The handlers above call it before granting
	/// anything, so the effects run after the window is gone.
	/// </summary>
	private void CloseCityUpgradeSelection(){
		windowVisible = false;
		focusWindowVisible = false;
		if(windowBG != null){
			windowBG.destroy();
			windowBG = null;
		}
		if(nameBanner != null){
			nameBanner.destroy();
			nameBanner = null;
		}
		if(smallHeader != null){
			smallHeader.destroy();
			smallHeader = null;
		}
		if(upgrade1Btn != null){
			upgrade1Btn.destroy();
			upgrade1Btn = null;
		}
		if(upgrade2Btn != null){
			upgrade2Btn.destroy();
			upgrade2Btn = null;
		}
		if(confBtnCancel != null){
			confBtnCancel.destroy();
			confBtnCancel = null;
		}
		if(buttonLabel1 != null){
			buttonLabel1.destroy();
			buttonLabel1 = null;
		}
		if(buttonDescription1 != null){
			buttonDescription1.destroy();
			buttonDescription1 = null;
		}
		if(buttonLabel2 != null){
			buttonLabel2.destroy();
			buttonLabel2 = null;
		}
		if(buttonDescription2 != null){
			buttonDescription2.destroy();
			buttonDescription2 = null;
		}
		if(upgradeIcon1 != null){
			upgradeIcon1.destroy();
			upgradeIcon1 = null;
		}
		if(upgradeIcon2 != null){
			upgradeIcon2.destroy();
			upgradeIcon2 = null;
		}
		if(upgradeGemCostLbl1 != null){
			upgradeGemCostLbl1.destroy();
			upgradeGemCostLbl1 = null;
		}
		if(upgradeCostPanel1 != null){
			upgradeCostPanel1.destroy();
			upgradeCostPanel1 = null;
		}
		if(upgradeGemCostLbl2 != null){
			upgradeGemCostLbl2.destroy();
			upgradeGemCostLbl2 = null;
		}
		if(upgradeCostPanel2 != null){
			upgradeCostPanel2.destroy();
			upgradeCostPanel2 = null;
		}
	}
}
