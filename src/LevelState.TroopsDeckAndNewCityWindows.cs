/*
 * Builds and tears down four modal windows of the level screen: the army roster, the deck summary,
 * the naming of the first city and the founding of a later city. Each Show method creates sprites,
 * labels and buttons into shared fields such as windowBG, nameBanner, smallHeader, closeBtn and
 * abandonBtn, and its matching Close method destroys them, so one window's references must be
 * destroyed before another Show reuses those fields. LevelState.windowVisible is raised on show
 * and cleared on close. City naming runs through a keyboard: FetchKeyboardText copies the cleaned
 * typed text into newCityName, and CloseKeyboard must run before a handler reads that name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Random = UnityEngine.Random;

public partial class LevelState : GameState {
	
	/// <summary>
	/// Clears unitsForDisposal first so no selection from an earlier opening carries over;
	/// CloseTroopsWindow leaves that list intact, so a unit picked for disbanding is still listed
	/// after the window closes and the confirmation popup opens.
	/// </summary>
	void ShowTroopsWindow(bool newRecruit = false) {
		unitsForDisposal.Clear();
		LevelState.windowVisible = true;
		troopsWindowOpen = true;
		float yPos = 0.2f;
	    // Exact comparison with 1.0 picks out square screens, where the panel sits higher so it
	    // fits.
	    if (Camera.main.aspect == 1.0f) {
			yPos = 0.05f;
	    }
		windowBG = Master.UI_ATLAS2.addSprite("panel2.png", 0, 0, 10);
				windowBG.setSize(windowBG.width*Master.uiScale2, windowBG.height*Master.uiScale2);
				windowBG.positionFromTop(yPos);
		nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0, 0, 5);
				nameBanner.setSize(nameBanner.width*1.4f*Master.uiScale2, nameBanner.height*Master.uiScale2);
				nameBanner.parentUIObject = windowBG;
				nameBanner.positionFromTop(-0.072f, 0f);
		smallHeader = Master.FONT1.addTextInstance("Your Army", 0f, 0f, 0.6f*Master.uiScale2, 4, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
				smallHeader.parentUIObject = nameBanner;
				smallHeader.positionFromCenter(0.02f, 0f);

		// Troop buttons fill a grid down columns of three, moving 0.26 right per column and 0.27
		// down per row, as fractions of the parent panel.
		Vector2 troopBtnSize = new Vector2(0.26f, 0.27f);
		Vector2 firstTroopbtnPos = new Vector2(0.28f, 0.23f);
		Vector2 currentTroopbtnPos = new Vector2(firstTroopbtnPos.x, firstTroopbtnPos.y);
		for (int i = 0; i < Profile.playerUnits.Count; i++) {
			UnitOutOfCombat unit = Profile.playerUnits[i];
			Unit.Type unitType = unit.UnitType;
			int hitPoints = unit.HitPoints;
			int maxHitPoints = UnitOutOfCombat.GetMaxHP(unitType);
			// A new column starts at every third unit after the first: for i = 3, x goes from 0.28
			// to 0.54 and y resets to 0.23, so the fourth unit sits at the top of the second
			// column.
			if (i%3 == 0 && i != 0) {
				currentTroopbtnPos.x += troopBtnSize.x;
				currentTroopbtnPos.y = firstTroopbtnPos.y;
			}
			string texturePath = "War.png";
			if (unitType == Unit.Type.Cavalry) {
				texturePath = "Cav.png";
			} else if (unitType == Unit.Type.Archer) {
				texturePath = "Arc.png";
			}
			UIButton btn = UIButton.create(Master.UI_ATLAS2, texturePath, texturePath, 0, 0, 5);
				btn.gameObjectOriginInCenter = true;
				btn.centerize();
				btn.setSize(btn.width*Master.uiScale2, btn.height*Master.uiScale2);
				btn.parentUIObject = windowBG;
				btn.positionFromTopLeft(currentTroopbtnPos.x, currentTroopbtnPos.y);
			// The index comes from troopBtns.IndexOf(obj) at click time, so it matches the
			// position in troopBtns, hitPointSprites and Profile.playerUnits, which are filled in
			// the same order. Clicks are ignored while any tutorial state is active.
			btn.onTouchUpInside += (obj)=>{
				var index = troopBtns.IndexOf(obj);
				if (Tutorial.state != Tutorial.State.NONE) { return; }
				// Clicking the already selected unit deselects it, resets its colours to white and
				// hides Disband once nothing is selected.
				if (unitsForDisposal.Contains(index)) {
					btn.color = Color.white;
					foreach (var spr in hitPointSprites[index]) {
						spr.color = Color.white;
					}
					unitsForDisposal.Remove(index);
					if (unitsForDisposal.Count == 0) {
						abandonBtn.hidden = true;
						abandonBtn.text.hidden = true;
					}
				} else {
					// Only one unit can be selected: a prior selection has its alpha set back to 1
					// on the button and its hit point sprites before the list is cleared and the
					// new index added.
					if (unitsForDisposal.Count > 0) {
						var idx = unitsForDisposal[0];
						var col = troopBtns[idx].color;
						col.a = 1f;
						troopBtns[idx].color = col;
						unitsForDisposal.Clear();
						foreach (var spr in hitPointSprites[idx]) {
							spr.color = col;
						}
					}
					unitsForDisposal.Add(index);
					abandonBtn.hidden = false;
					abandonBtn.text.hidden = false;
				}
			};
			btn.centerize();
			troopBtns.Add(btn);
			currentTroopbtnPos.y += troopBtnSize.y;

			// One sprite per maximum hit point, filled for indices below the current hit points
			// and empty after; a unit with 2 of 3 HP shows two full sprites and one empty.
			UISprite[] hpSprites = new UISprite[maxHitPoints];
			for (int j = 0; j < maxHitPoints; j++) {
				string t = "HP_Texture.png";
				if (j >= hitPoints) {
					t = "HP_Texture_Empty.png";
				}
				var hp =  Master.UI_ATLAS1.addSprite(t, 0, 0, 9);
					hp.gameObjectOriginInCenter = true;
					hp.parentUIObject = btn;
					hp.setSize(hp.width*Master.uiScale2, hp.height*Master.uiScale2);
					// Each pip is offset 0.125 further left than the previous one, starting at
					// 0.3125 relative to the button: 0.3125, 0.1875, 0.0625 for the first three.
					hp.positionFromTopLeft(0.3125f-j*0.125f, -0.38f);
				hpSprites[j] = hp;
			}
			hitPointSprites.Add(hpSprites);
		}

		closeBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
			closeBtn.addText(Master.FONT2, "Close", 0.8f*Master.uiScale2, Color.white);
			closeBtn.setSize(closeBtn.width*Master.uiScale2, closeBtn.height*Master.uiScale2);
			closeBtn.parentUIObject = windowBG;
			closeBtn.positionFromTop(0.9f, -0.21f);
		closeBtn.onTouchUpInside += CloseTroopsWindow;

		abandonBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
			abandonBtn.addText(Master.FONT2, "Disband", 0.8f*Master.uiScale2, Color.white);
			abandonBtn.setSize(abandonBtn.width*Master.uiScale2, abandonBtn.height*Master.uiScale2);
			abandonBtn.parentUIObject = windowBG;
			abandonBtn.positionFromTop(0.9f, 0.21f);
			abandonBtn.hidden = true;
			abandonBtn.text.hidden = true;
		// The troops window is closed before the popup opens, and confirmationType 2 tells the
		// popup handler which action to confirm. The stronger warning appears when the army has a
		// single unit left.
		abandonBtn.onTouchUpInside += (a)=>{
			if (unitsForDisposal.Count > 0) {
				CloseTroopsWindow(null);
				confirmationType = 2;
				ShowConfirmationPopup(Profile.playerUnits.Count == 1 ? "Disband this unit?\n\nHaving no units in your army\nwill leave your cities defenseless!" : "Disband this unit?");
			}
		};
		string text = "Train Unit";
		// Six units is the army limit here: the label changes at exactly six, and the click
		// handler below only acts below six.
		if (Profile.playerUnits.Count == 6) {
			text = "Cannot train (army full)";
		}
		purchaseUnits = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn3.png", "ArmyPanelBtn3.png", 0, 0, 8);
		purchaseUnits.addText(Master.FONT2, text, 0.8f*Master.uiScale2, Profile.playerUnits.Count == 6 ? new Color(0.619f, 0f, 0.274f) : Color.white);
			purchaseUnits.setSize(purchaseUnits.width*1.279f*Master.uiScale2, purchaseUnits.height*1.1f*Master.uiScale2);
			purchaseUnits.parentUIObject = windowBG;
			purchaseUnits.positionFromTop(0.747f, 0f);
		purchaseUnits.onTouchUpInside += (a)=>{
			if (Profile.playerUnits.Count < 6) {
				CloseTroopsWindow(null);
				ShowUnitPurchaseWindow();
				// During tutorial step 8 the purchase window's cancel button is hidden and
				// material is clamped to at least the warrior cost, capped at 9999, so the
				// training can always be paid.
				if (Tutorial.state == Tutorial.State.STEP_8) {
					confBtnCancel.hidden = true;
					confBtnCancel.text.hidden = true;
					Tutorial.ShowHint("Train a cavalry.\nNote you already have 1");
					Profile.material = Mathf.Clamp(Profile.material, EmperorManager.Instance().WarriorCost(), 9999);
				}
			}
		};
		purchaseUnits.disabled = true;
		purchaseUnits.hidden = true;
		purchaseUnits.text.hidden = true;
		// A newly recruited unit is the last entry in the lists, so only its button and hit point
		// sprites fade in.
		if (newRecruit) {
			master.FadeSprite(troopBtns.Last(), true, 0.33f);
			foreach (var sprite in hitPointSprites.Last()) {
				master.FadeSprite(sprite, true, 0.33f);
			}
		}
	}

	/// <summary>
	/// Releases every sprite the troops window created and empties troopBtns and hitPointSprites,
	/// so the next opening rebuilds them from the current Profile.playerUnits and the indices start
	/// at zero again.
	/// </summary>
	void CloseTroopsWindow(UIButton obj = null) {
		LevelState.windowVisible = false;
		troopsWindowOpen = false;
		windowBG.destroy();
		windowBG = null;
		nameBanner.destroy();
		smallHeader.destroy(); 
		smallHeader = null;
		closeBtn.destroy();
		abandonBtn.destroy();
		purchaseUnits.destroy();
		foreach (var btn in troopBtns) {
			btn.destroy();
		}
		troopBtns.Clear();
		foreach (var spriteGroup in hitPointSprites) {
			foreach (var sprite in spriteGroup) {
				sprite.destroy();
			}
		}
		hitPointSprites.Clear();
	}
	
	/// <summary>
	/// Shows a count of the cards in the deck for each of five categories, then opens the card
	/// manager's scroll; CloseDeckWindow closes that scroll again.
	/// </summary>
	void ShowDeckWindow() {
		LevelState.windowVisible = true;
		deckWindowOpen = true;
		windowBG = Master.UI_ATLAS2.addSprite("panel4.png", 0, 0, 10);
				windowBG.setSize(windowBG.width*Master.uiScale2, windowBG.height*Master.uiScale2);
				windowBG.positionFromTop(0.715f);

		float nameBannerPos = -0.035f;
		if (Camera.main.aspect == 1.0f) {
			nameBannerPos = -0.07f;
		}
		nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0, 0, 5);
				nameBanner.setSize(nameBanner.width*1.3f*Master.uiScale2, nameBanner.height*Master.uiScale2);
				nameBanner.positionFromTop(nameBannerPos, 0f);
				// During any tutorial state the banner and its header stay hidden.
				if (Tutorial.state != Tutorial.State.NONE) {
					nameBanner.hidden = true;
				}
		smallHeader = Master.FONT1.addTextInstance("Your deck", 0f, 0f, 0.7f*Master.uiScale2, 4, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
				smallHeader.parentUIObject = nameBanner;
				smallHeader.positionFromCenter(0.04f, 0f);
				if (Tutorial.state != Tutorial.State.NONE) {
					smallHeader.hidden = true;
				}

		closeBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
			closeBtn.addText(Master.FONT2, "Close", 0.7f*Master.uiScale2, Color.white);
			closeBtn.setSize(closeBtn.width*Master.uiScale2, closeBtn.height*Master.uiScale2);
			closeBtn.positionFromTop(0.77f, 0f);
		closeBtn.onTouchUpInside += (a)=>{

			// Closing the deck during tutorial step 24 advances the tutorial to step 25 before the
			// window is torn down.
			if (Tutorial.state == Tutorial.State.STEP_24) {
				ChangeTutorialState(Tutorial.State.STEP_25);
			}

			CloseDeckWindow(null);
		};

		// The counts are read once when the window opens and are not refreshed while it stays
		// open.
		cardType1Lbl = Master.FONT1.addTextInstance(CardManager.Instance().AmountCardsInDeckOfCategory(Card.Category.Action)+"", 0f, 0f, 0.65f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			cardType1Lbl.parentUIObject = windowBG;
			cardType1Lbl.positionFromTopRight(0.13f, 0.815f);

		cardType2Lbl = Master.FONT1.addTextInstance(CardManager.Instance().AmountCardsInDeckOfCategory(Card.Category.Spell)+"", 0f, 0f, 0.65f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			cardType2Lbl.parentUIObject = windowBG;
			cardType2Lbl.positionFromTopRight(0.13f, 0.63f);

		cardType3Lbl = Master.FONT1.addTextInstance(CardManager.Instance().AmountCardsInDeckOfCategory(Card.Category.Valor)+"", 0f, 0f, 0.65f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			cardType3Lbl.parentUIObject = windowBG;
			cardType3Lbl.positionFromTopRight(0.13f, 0.445f);

		cardType4Lbl = Master.FONT1.addTextInstance(CardManager.Instance().AmountCardsInDeckOfCategory(Card.Category.Grit)+"", 0f, 0f, 0.65f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			cardType4Lbl.parentUIObject = windowBG;
			cardType4Lbl.positionFromTopRight(0.13f, 0.26f);

		cardType5Lbl = Master.FONT1.addTextInstance(CardManager.Instance().AmountCardsInDeckOfCategory(Card.Category.Scar)+"", 0f, 0f, 0.65f*Master.uiScale2, 6, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
			cardType5Lbl.parentUIObject = windowBG;
			cardType5Lbl.positionFromTopRight(0.13f, 0.075f);


		CardManager.Instance().OpenCardScroll();
	}

	/// <summary>
	/// Destroys the five count labels and the shared window parts and closes the card scroll opened
	/// by ShowDeckWindow.
	/// </summary>
	void CloseDeckWindow(UIButton obj = null) {
		LevelState.windowVisible = false;
		deckWindowOpen = false;
		cardType1Lbl.destroy();
		cardType2Lbl.destroy();
		cardType3Lbl.destroy();
		cardType4Lbl.destroy();
		cardType5Lbl.destroy();
		windowBG.destroy();
		nameBanner.destroy();
		smallHeader.destroy();
		closeBtn.destroy();
		closeBtn = null;
		CardManager.Instance().CloseCardScroll();
	}

	/// <summary>
	/// Window shown at game start to name the first city; it has a Start button and no cancel, and
	/// the default name is drawn at random from CITY_NAMES_G1.
	/// </summary>
	void ShowFirstCityCreationWindow() {
		LevelState.windowVisible = true;
		windowBG = Master.UI_ATLAS2.addSprite("panel2.png", 0, 0, 10);
				windowBG.setSize(windowBG.width*1.2f*Master.uiScale2, windowBG.height*0.6f*Master.uiScale2);
				windowBG.positionFromTop(0.2f);
		nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0, 0, 5);
				nameBanner.setSize(nameBanner.width*1.2f*Master.uiScale2, nameBanner.height*Master.uiScale2);
				nameBanner.parentUIObject = windowBG;
				nameBanner.positionFromTop(-0.26f, 0f);
		smallHeader = Master.FONT1.addTextInstance("Starting city", 0f, 0f, 0.6f*Master.uiScale2, 4, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
				smallHeader.parentUIObject = nameBanner;
				smallHeader.positionFromCenter(0.02f, 0f);
		windowHeader = Master.FONT1.addTextInstance("Name your starting city:", 0f, 0f, 0.7f*Master.uiScale2, 4, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
				windowHeader.parentUIObject = windowBG;
				windowHeader.positionFromTop(0.20f, 0f);

		newCityName = TuningParameters.CITY_NAMES_G1[UnityEngine.Random.Range(0, TuningParameters.CITY_NAMES_G1.Length)];
		cityNameLbl = Master.FONT2.addTextInstance("- "+newCityName+" -", 0f, 0f, 1.2f*Master.uiScale2, 8, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Down);
				cityNameLbl.parentUIObject = windowBG;
				cityNameLbl.positionFromTop(0.42f);

		abandonBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
			abandonBtn.addText(Master.FONT2, "Start", 1f*Master.uiScale2, Color.white);
			abandonBtn.setSize(abandonBtn.width*1.2f*Master.uiScale2, abandonBtn.height*1.2f*Master.uiScale2);
			abandonBtn.parentUIObject = windowBG;
			abandonBtn.positionFromTop(0.88f, 0f);
		// The window is closed before the keyboard, so cityNameLbl is already null and
		// FetchKeyboardText skips the label update. CloseKeyboard must still run before
		// FinaliseFirstCitySettings, which reads newCityName.
		abandonBtn.onTouchUpInside += (a)=>{
			CloseFirstCityCreationWindow(null);
			CloseKeyboard();
			FinaliseFirstCitySettings();
		};
	}

	/// <summary>
	/// Names the first city, runs the end-of-turn logic, then overwrites every player city's food:
	/// 78 outside the tutorial, 30 inside it. The lifetime food total is zeroed, and the bars are
	/// redrawn to show the new values.
	/// </summary>
	void FinaliseFirstCitySettings() {
		ChangeCityName(firstCity, newCityName);
		EndTurnLogic();
		foreach (var city in playerCities) {
			city.totalFoodGainedOverLifeTime = 0;
			if (Tutorial.state == Tutorial.State.NONE) {
				city.food = 78;
			} else {
				city.food = 30;
			}
		}
		UpdateCityBars();
	}

	/// <summary>
	/// FetchKeyboardText can set keyboard to null when typing is done, which is why keyboard is
	/// checked a second time before it is deactivated.
	/// </summary>
	void CloseKeyboard() {
		if (keyboard != null) {
			FetchKeyboardText();
		}
		if (keyboard != null) {
			keyboard.active = false;
		}
		keyboard = null;
	}

	/// <summary>
	/// Drops every character except ASCII letters, apostrophes, spaces and hyphens, then cuts the
	/// text to 12 characters; "Rome!! 2" becomes "Rome ". Text that is blank after trimming keeps
	/// the previous newCityName.
	/// </summary>
	void FetchKeyboardText() {
		if (keyboard == null) return;
		keyboard.text = System.Text.RegularExpressions.Regex.Replace(keyboard.text, "[^A-Za-z' -]", string.Empty);
		if (keyboard.text.Length > 12) {
			keyboard.text = keyboard.text.Substring(0, 12);
		}
		var newText = keyboard.text;
		newCityName = keyboard.text.Trim().Length == 0 ? newCityName : newText;
		if (cityNameLbl != null)  {
			cityNameLbl.text = "- "+newCityName+" -";
		}
		// A finished keyboard is released here; an unfinished one that went inactive is
		// reactivated so typing can go on.
		if (keyboard.done) {
			keyboard = null;
			return;
		} else if (!keyboard.active) {
			keyboard.active = true;
		}
	}

	/// <summary>
	/// Destroys the first-city window parts; cityNameLbl is nulled so later keyboard reads do not
	/// write to a destroyed label.
	/// </summary>
	void CloseFirstCityCreationWindow(UIButton obj) {
		cityNameLbl.destroy();
		cityNameLbl = null;
		LevelState.windowVisible = false;
		windowBG.destroy();
		nameBanner.destroy();
		smallHeader.destroy();
		windowHeader.destroy();
		abandonBtn.destroy();
		
		if (Tutorial.state == Tutorial.State.STEP_1) {
			Tutorial.ShowMessage("BUG");
		}
	}

	/// <summary>
	/// Picks uniformly among names in CITY_NAMES_G1 that no player city uses yet: the k-th unused
	/// name replaces the current pick with chance 1 in k, since Random.Range(0, k) on ints excludes
	/// k. With three unused names each ends up chosen with chance 1/3. If every name is taken the
	/// fixed default is returned.
	/// </summary>
	string GetRandomCityName() {
		var newCityName = "Brussels";
		var i = 0;
		foreach (var name in TuningParameters.CITY_NAMES_G1) {
			if (playerCities.Find(c=>c.cityName == name) == null) {
				i ++;
				if (UnityEngine.Random.Range(0, i) == 0) {
					newCityName = name;
				}
			}
		}
		return newCityName;
	}

	void ShowCityCreationWindow() {
		Tutorial.HideArrow();
		Tutorial.CloseHint();
		LevelState.windowVisible = true;
		// Food starts at 1 on a desolate tile and 2 otherwise, before the surrounding tiles are
		// added.
		var materialYield = selectedTile.desolate ? 0 : 0;
		var foodYield = selectedTile.desolate ? 1 : 2;
		var forested = selectedTile.currentType == TuningParameters.Type.Forest;

		var unvised = false;
		// The pattern is laid over the map centred on the selected tile: with a 5 by 5 pattern,
		// column j maps to x = tile.x + j - 2 and row i to y = tile.y + i - 2. Cells marked 1 add
		// their yields only if explored; any unexplored cell sets the flag that shows the note
		// below.
		int[,] crossPattern = City.GetLargeCrossPattern();
		for(int i = 0; i < crossPattern.GetLength(1); i++) {
			for(int j = 0; j < crossPattern.GetLength(0); j++) {
				int x = (int)selectedTile.tileArrayCoordinates.x + j - crossPattern.GetLength(0)/2;
				int y = (int)selectedTile.tileArrayCoordinates.y + i - crossPattern.GetLength(1)/2;
				if (crossPattern[i, j] == 1) {
					if (mapTiles[x, y].explored) {
						materialYield += mapTiles[x, y].material;
						foodYield += mapTiles[x, y].food;
					} else {
						unvised = true;
					}
				}
			}
		}

		float yPos = 0.2f;
	    if (Camera.main.aspect == 1.0f) {
			yPos = 0.1f;
	    }
		windowBG = Master.UI_ATLAS2.addSprite("panel2.png", 0, 0, 10);
				windowBG.setSize(windowBG.width*1.2f*Master.uiScale2, windowBG.height*0.7f*Master.uiScale2);
				windowBG.positionFromTop(yPos);
		nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0, 0, 5);
				nameBanner.setSize(nameBanner.width*1.2f*Master.uiScale2, nameBanner.height*Master.uiScale2);
				nameBanner.parentUIObject = windowBG;
				nameBanner.positionFromTop(-0.26f, 0f);
		smallHeader = Master.FONT1.addTextInstance("Found city", 0f, 0f, 0.6f*Master.uiScale2, 4, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
				smallHeader.parentUIObject = nameBanner;
				smallHeader.positionFromCenter(0.02f, 0f);
		windowHeader = Master.FONT1.addTextInstance("Name your new city:", 0f, 0f, 0.7f*Master.uiScale2, 4, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
				windowHeader.parentUIObject = windowBG;
				windowHeader.positionFromTop(0.097f, 0f);

		newCityName = GetRandomCityName();
		cityNameLbl = Master.FONT2.addTextInstance("- "+newCityName+" -", 0f, 0f, 1.2f*Master.uiScale2, 8, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Down);
				cityNameLbl.parentUIObject = windowBG;
				cityNameLbl.positionFromTop(0.232f);

		buttonDescription1 = Master.FONT1.addTextInstance(
		  		" A city here will yield:\n"
		  + "   "+materialYield+"                    \n"
		  + "   "+foodYield+"           ", 0f, 0f, 0.7f*Master.uiScale2, 7, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
		buttonDescription1.parentUIObject = windowBG;
		buttonDescription1.positionFromTop(0.36f);

		buttonDescription2 = Master.FONT1.addTextInstance("           /week and\n               /week", 0f, 0f, 0.7f*Master.uiScale2, 7, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Middle);
				buttonDescription2.parentUIObject = windowBG;
				buttonDescription2.positionFromTop(0.526f);

		buttonDescription3 = Master.FONT1.addTextInstance("(not including any unexplored tiles' yields)", 0f, 0f, 0.64f*Master.uiScale2, 7, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
				buttonDescription3.parentUIObject = windowBG;
				buttonDescription3.positionFromTop(0.77f);
				buttonDescription3.hidden = true;
		// With both a forest and unexplored tiles the two notes are joined; otherwise the single
		// matching note is shown, and with neither the note stays hidden.
		if (forested && unvised) {
			buttonDescription3.text = "(not including any unexplored tiles' yields)\n(will remove forest here)";
			buttonDescription3.hidden = false;
		}
		else {
			if (forested) {
				buttonDescription3.text = "(will remove forest here)";
				buttonDescription3.hidden = false;
			}
			if (unvised) {
				buttonDescription3.text = "(not including any unexplored tiles' yields)";
				buttonDescription3.hidden = false;
			}
		}
			

		materialIcon2 = Master.UI_ATLAS1.addSprite("MaterialIconSmall.png", 0, 0, 5);
		materialIcon2.setSize(materialIcon2.width*Master.uiScale2, materialIcon2.height*Master.uiScale2);
		materialIcon2.parentUIObject = windowBG;
		materialIcon2.positionFromTop(0.507f, -0.065f);

		foodIcon2 = Master.UI_ATLAS1.addSprite("FoodIconSmall.png", 0, 0, 5);
		foodIcon2.setSize(foodIcon2.width*Master.uiScale2, foodIcon2.height*Master.uiScale2);
		foodIcon2.parentUIObject = windowBG;
		foodIcon2.positionFromTop(0.614f, 0f);

		closeBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
			closeBtn.addText(Master.FONT2, "Cancel", 0.8f*Master.uiScale2, Color.white);
			closeBtn.setSize(closeBtn.width*Master.uiScale2, closeBtn.height*Master.uiScale2);
			closeBtn.parentUIObject = windowBG;
			closeBtn.positionFromTop(1.02f , -0.25f);
		closeBtn.onTouchUpInside += CloseCityCreationWindow;
		// During the tutorial the Cancel button is hidden and disabled, so the city must be
		// founded.
		if (Tutorial.state != Tutorial.State.NONE) {
			closeBtn.hidden = true;
			closeBtn.text.hidden = true;
			closeBtn.disabled = true;
		}

		abandonBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 8);
			abandonBtn.addText(Master.FONT2, "Found", 0.8f*Master.uiScale2, Color.white);
			abandonBtn.setSize(abandonBtn.width*Master.uiScale2, abandonBtn.height*Master.uiScale2);
			abandonBtn.parentUIObject = windowBG;
			abandonBtn.positionFromTop(1.02f , 0.25f);
		abandonBtn.onTouchUpInside += (a)=>{
			// Explores the chosen tile with radius 1 and the four tiles two steps away along each
			// axis with radius 0, before the city is created.
			DiscoverTerrain(selectedTile, 1, true, true);
			DiscoverTerrain(mapTiles[(int)selectedTile.tileArrayCoordinates.x-2, (int)selectedTile.tileArrayCoordinates.y], 0, true, true);
			DiscoverTerrain(mapTiles[(int)selectedTile.tileArrayCoordinates.x+2, (int)selectedTile.tileArrayCoordinates.y], 0, true, true);
			DiscoverTerrain(mapTiles[(int)selectedTile.tileArrayCoordinates.x, (int)selectedTile.tileArrayCoordinates.y-2], 0, true, true);
			DiscoverTerrain(mapTiles[(int)selectedTile.tileArrayCoordinates.x, (int)selectedTile.tileArrayCoordinates.y+2], 0, true, true);
			// The current newCityName is passed to the coroutine at this point, so the keyboard is
			// closed first to read any typed name into it.
			CloseKeyboard();
			master.StartCoroutine(CreateCityWithDropDownEffectAndEndTurn(selectedTile, newCityName, false));
			CloseCityCreationWindow(null);
		};
	}

	/// <summary>
	/// Closes the keyboard first so any typed text is read before the name label is destroyed.
	/// Calling it again after the Found handler already did is harmless, as keyboard is then null.
	/// </summary>
	void CloseCityCreationWindow(UIButton obj) {
		CloseKeyboard();
		LevelState.windowVisible = false;
		cityNameLbl.destroy();
		cityNameLbl = null;
		nameBanner.destroy();
		smallHeader.destroy();
		windowHeader.destroy();
		buttonDescription1.destroy();
		buttonDescription2.destroy();
		buttonDescription3.destroy();
		materialIcon2.destroy();
		foodIcon2.destroy();
		closeBtn.destroy();
		abandonBtn.destroy();
		windowBG.destroy();

		// At tutorial step 10 the tile diagonally down and right of the second player city becomes
		// mountains and the selection moves two rows up before the placement lesson shows;
		// playerCities must hold at least two cities here.
		if (Tutorial.state == Tutorial.State.STEP_10) {
			Vector2 pos = playerCities[1].cityArrayCoordinates;
			mapTiles[(int)pos.x+1, (int)pos.y+1].ChangeToType(TuningParameters.Type.Mountains, mapTiles);
			SetSelectedTile(new Vector2((int)selectedTile.tileArrayCoordinates.x, (int)selectedTile.tileArrayCoordinates.y - 2));
			Tutorial.ShowMessage("As you probably already understand,\ncities cannot just be placed willy-nilly.\nNo, one must consider their placement.\nFor instance, cities cannot be placed too close\nto one another. Nor are mountains, Desolation, nests,\nruins or water good places for them.");
		}
	}
}
