/*
 * Builds and tears down the end-of-battle windows and holds the card rules used during combat.
 * ShowVictoryWindow and ShowSurrenderWindow write their sprites and labels into shared fields such
 * as windowBG, nameBanner, confBtnOk, the subtitles and unitsPics, and the matching Close method
 * destroys them, so each window must be closed before another one reuses those fields. The victory
 * button leads to SelectSpoils, which grants reward cards and opens the spoils scroll, or returns
 * to the level state after a loss. The rest refreshes the combat UI each frame, fades damage
 * labels, clamps action and redraw changes after a player card, and supplies the unit predicates
 * that decide card targets, built on CanPushUnits and TryPushUnits for chained pushes on the
 * combat grid.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class CombatState : GameState
{
	//
	// Player Victory window
	// 
	private void ShowVictoryWindow(int survivingEnemyUnits)
	{
		// Both reward flags are cleared here, so in this method the grit and valor icons and the
		// card-gained text always start hidden; SelectSpoils reads the same flags later.
		giveValor = false;
		giveGrit = false;
		// Victory points are 0 on a loss or a defence, 10 for an attacking win, and 1 when
		// FIGHTING_ARMY is also set, because the second check overwrites the first.
		int vicPoints = 0;
		if( playerWon == true && PLAYER_IS_ATTACKING == true){
			vicPoints = 10;
		}
				
		if( FIGHTING_ARMY == true && PLAYER_IS_ATTACKING == true && playerWon == true)
		{
			vicPoints = 1;
		}
		
		windowVisible = true;
		
		// A screen with aspect exactly 1.0 puts the panel near the top at 0.05; any other aspect
		// uses 0.2.
		float titleOffset = Camera.main.aspect == 1.0f ? 0.05f : 0.2f; 
		
		windowBG = Master.UI_ATLAS2.addSprite("panel2.png", 0,0, 9);
		windowBG.setSize (windowBG.width *Master.uiScale2*1.2f, windowBG.height*Master.uiScale2*1.2f);
		windowBG.positionFromTop(titleOffset);
		
		//wooden banner
		nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0,0, 5);
		nameBanner.setSize(nameBanner.width*Master.uiScale2*1.2f, nameBanner.height*Master.uiScale2);
		// Once parented, positions are taken against windowBG, so the negative offset lifts the
		// banner above the panel's top edge.
		nameBanner.parentUIObject = windowBG;
		nameBanner.positionFromTop(-0.082f);
		
		string titleText = "Defeat!";
		string audioText = "Lose";
		
		if(playerWon == true){
			titleText = "Victory!";
			audioText = "Victory";
		}
				
		SoundManager.Instance().FadeOutBackgroundMusic();
		SoundManager.Instance().PlaySoundClip(audioText, false);
						
		confLabel = Master.FONT1.addTextInstance(titleText, 0, 0, 0.6f*Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
		confLabel.parentUIObject = nameBanner;
		confLabel.positionFromCenter(0.035f,0f);

		smallGritIcon = Master.UI_ATLAS2.addSprite("SideCard_Grit.png", 0,0, 7);
		smallGritIcon.setSize (smallGritIcon.width *Master.uiScale2, smallGritIcon.height*Master.uiScale2);
		smallGritIcon.parentUIObject = windowBG;
		smallGritIcon.positionFromTop(0.365f,0.35f);
		smallGritIcon.hidden = !giveGrit;
		
		smallValorIcon = Master.UI_ATLAS2.addSprite("SideCard_Valor.png", 0,0, 7);
		smallValorIcon.setSize (smallValorIcon.width *Master.uiScale2, smallValorIcon.height*Master.uiScale2);
		smallValorIcon.parentUIObject = windowBG;
		smallValorIcon.positionFromTop(0.365f,0.35f);
		smallValorIcon.hidden = !giveValor;
		
		//strife card icons
		if(strifeCardsGained > 0){
			// One icon per strife card, stepped 0.032 to the right; three cards sit at offsets
			// 0.242, 0.274 and 0.306.
			strifeIcons = new UISprite[strifeCardsGained];
			
			for(int i=0; i < strifeCardsGained; i++)
			{
				UISprite icon = Master.UI_ATLAS1.addSprite("StrifeIcon.png", 0, 0, 7);
				icon.setSize (icon.width *Master.uiScale2, icon.height*Master.uiScale2);
				icon.parentUIObject = windowBG;
				icon.positionFromTop(0.370f,0.242f+i*0.032f);
				strifeIcons[i] = icon;
			}
		}
		
		if(playerCasualties.Count > 0)
		{
			// Spacing stays 0.12 for up to three casualties and then shrinks as 3.6/count so the
			// row keeps the same total width; six casualties give 0.072.
			float datPos = 0.12f * (playerCasualties.Count <= 3 ? 1 : 3.6f/playerCasualties.Count);
			
			subTitle = Master.FONT1.addTextInstance("Casualties:", 0, 0, 0.8f *Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
			
			unitsPics = new UISprite[playerCasualties.Count];

			for(int i=0; i < unitsPics.Length && i < 99999; i++)
			{
				Casualty c = playerCasualties[i];
				// Any type other than Cavalry or Archer shows the warrior portrait.
				string spriteName = "War.png";
			
				if(c.type == Unit.Type.Cavalry)
					spriteName = "Cav.png";
				else if(c.type == Unit.Type.Archer)
					spriteName = "Arc.png";
				
				UISprite sprite = Master.UI_ATLAS2.addSprite(spriteName, 0, 0, 5);
				sprite.setSize (sprite.width *Master.uiScale2, sprite.height*Master.uiScale2);
				sprite.parentUIObject = windowBG;
				// Centres the row around zero: offset is i*2*datPos - (count-1)*datPos, so three
				// casualties land at -0.24, 0 and 0.24.
				sprite.positionFromTop(0.176f, i*datPos*2 - (playerCasualties.Count-1)*datPos);
				unitsPics[i] = sprite;
			}
		}else{
			subTitle = Master.FONT1.addTextInstance("All your units survived!", 0, 0, 0.8f *Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		}
		
		// Text follows giveValor, and the label is shown only when either reward flag is set.
		subTitle3 = Master.FONT1.addTextInstance((giveValor ? "Valor card gained!" : "Grit card gained!"), 0, 0, 0.7f*Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		subTitle3.parentUIObject = windowBG;
		subTitle3.positionFromTop(0.42f);
		subTitle3.hidden = !(giveValor || giveGrit);
		
		subTitle.parentUIObject = windowBG;
		subTitle.positionFromTop(0.115f);
		
		// The trailing spaces shift the centred text left, while the strife icons sit at almost
		// the same height to its right.
		subTitle2 = Master.FONT1.addTextInstance("Strife cards gained: " + strifeCardsGained.ToString() + "      ", 0, 0, 0.7f*Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		subTitle2.parentUIObject = windowBG;
		subTitle2.positionFromTop(0.366f);
		// Hidden when no strife cards were gained, which also means no strife icons were created.
		subTitle2.hidden = strifeCardsGained <= 0;

		// Default text for a loss; a win overwrites it below.
		vicPointsLbl = Master.FONT1.addTextInstance("No Victory Points.", 0, 0, 0.7f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
		
		if(playerWon == true){
			vicPointsIcon1 = Master.UI_ATLAS1.addSprite("VPLarge.png", 0, 0, 7);
			vicPointsIcon1.setSize (vicPointsIcon1.width *Master.uiScale2, vicPointsIcon1.height*Master.uiScale2);
			vicPointsIcon1.parentUIObject = windowBG;
			vicPointsIcon1.positionFromTop(0.4f);		
			totalVicPointsLbl = Master.FONT1.addTextInstance(vicPoints.ToString(), 0, 0, 1.15f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Middle);
			totalVicPointsLbl.parentUIObject = vicPointsIcon1;
			totalVicPointsLbl.positionFromTop(0.354f);
		
			vicPointsLbl.text = "Victory Points: " + vicPoints.ToString() + (!PLAYER_IS_ATTACKING ? " (defending)" : " ");
			// The points are added to the profile as soon as the window opens, not when the button
			// is pressed.
			victoryPointsGained = vicPoints;
			Profile.victoryPoints += victoryPointsGained;
		}

		vicPointsLbl.parentUIObject = windowBG;
		vicPointsLbl.positionFromTop (0.660f);
		
		//bounty bonus
		if(playerBountyCardsPlayed > 0 && playerWon == true){
			
			// Materials are capped by the room left under the empire maximum; for example, 3
			// bounty cards with a bonus of 5 each, a maximum of 100 and 90 held give min(15, 10) =
			// 10.
			materialsGained = Mathf.Min(playerBountyCardsPlayed * TuningParameters.BOUNTY_BONUS, EmperorManager.Instance().MaxMaterials() - Profile.material);
			Profile.material += materialsGained;
			
			// Gems are one per bounty card and are not capped.
			gemsGained = playerBountyCardsPlayed;
			Profile.gems += gemsGained;
						
			// Evaluated after the materials were added, so in the example above the room is now 0,
			// 0 < 15 holds, and the capped note is shown.
			bool capped = (EmperorManager.Instance().MaxMaterials() - Profile.material) < (playerBountyCardsPlayed * TuningParameters.BOUNTY_BONUS);
			
			// The spaces place the two numbers under the gem and material icons; a one-digit
			// material count gets one extra space to keep it aligned.
			string cardBonus = "Card bonus: " + gemsGained + "       " + (materialsGained < 10 ? " " : "") + materialsGained + (capped ? " \n(capped to empire maximum)" : " ");	
 			cardBonusLbl = Master.FONT1.addTextInstance(cardBonus, 0, 0, 0.7f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top); 
	 		cardBonusLbl.parentUIObject = windowBG;
 			cardBonusLbl.positionFromTop(0.815f);
			
			gemsIcon = Master.UI_ATLAS1.addSprite("MediumGemIcon.png", 0, 0, 7);
			gemsIcon.setSize (gemsIcon.width *Master.uiScale2, gemsIcon.height*Master.uiScale2);
			gemsIcon.parentUIObject = windowBG;
			gemsIcon.positionFromTop(0.803f, 0.115f);
			
			materialIcon = Master.UI_ATLAS1.addSprite("MaterialIconSmall.png", 0, 0, 7);
			materialIcon.setSize (materialIcon.width *Master.uiScale2, materialIcon.height*Master.uiScale2);
			materialIcon.parentUIObject = windowBG;
			materialIcon.positionFromTop(0.813f, 0.27f);
		}
		
		string ConfBtnOkText = "Choose spoils";
		
		if(playerWon == false){
			ConfBtnOkText = "End Battle";
		}
		
		// ok button
		confBtnOk = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0,0, 8);
		confBtnOk.addText(Master.FONT2, ConfBtnOkText, 0.7f*Master.uiScale2, Color.white);
		confBtnOk.setSize (confBtnOk.width*Master.uiScale2*1.2f, confBtnOk.height*Master.uiScale2);
		confBtnOk.parentUIObject = windowBG;
		confBtnOk.positionFromTop(0.95f);
		// On tutorial step STEP_20 the button advances the tutorial instead of calling
		// SelectSpoils, so no reward cards are added and no scroll opens.
		confBtnOk.onTouchUpInside += (UIButton a) => {
			
			CloseVictoryWindow();
			
			if (Tutorial.state == Tutorial.State.STEP_20) {
				ChangeTutorialState(Tutorial.State.STEP_20c);
			} else {
				SelectSpoils();
			}
		};
	}
	
	/// <summary>
	/// Takes the number of action and spell cards from EmperorManager, asks CardManager to pick
	/// that many for the spoils, and writes cards and profile to storage right away.
	/// </summary>
	private void LockSpoils()
	{
		int actionCards = EmperorManager.Instance().SpoilsActionCards();
		int spellCards = EmperorManager.Instance().SpoilsSpellCards();
		CardManager.Instance().PickCardsForSpoils(actionCards, spellCards);
		CardManager.Instance().SaveCards();
		Profile.Flush();
	}
	
	void SelectSpoils()
	{
		if(playerWon)
		{			
			// Reward cards are added to the collection and also counted in the gained totals
			// before the scroll opens.
			if (giveValor) 
			{
				valorCardsGained ++;
				CardManager.Instance().AddCard(Card.Type.Valor);
			}
			
			if (giveGrit)
			{
				gritCardsGained ++;
				CardManager.Instance().AddCard(Card.Type.Grit);
			}
			
			CardManager.Instance().OpenRandomCardScroll(CardManager.Mode.SELECT_SPOILS, "Choose one card", false, true);
		}
		else
		{
			// A loss skips the spoils and goes straight back to the level.
			master.ChangeState(Master.State.LevelState);
		}
	}
	
	/// <summary>
	/// Meant to follow ShowVictoryWindow: the banner, button, the three subtitles, vicPointsLbl and
	/// both small icons are destroyed without null checks, while the parts made only on a win, with
	/// strife cards, with casualties or with a bounty are checked first.
	/// </summary>
	private void CloseVictoryWindow()
	{		
		windowVisible = false;
		
		nameBanner.destroy ();
		confBtnOk.destroy();
		confLabel.destroy();
		subTitle.destroy();
		subTitle2.destroy();
		subTitle3.destroy();
		vicPointsLbl.destroy();
		if(totalVicPointsLbl != null)
			totalVicPointsLbl.destroy();
			
		if(vicPointsIcon1 != null)
			vicPointsIcon1.destroy();
				
		if(strifeIcons != null)
		{
			foreach(UISprite pic in strifeIcons)
				pic.destroy();
			
			// Nulling the array lets a later close skip it when the next window creates no strife
			// icons.
			strifeIcons = null;	
		}
		
		smallGritIcon.destroy();
		smallValorIcon.destroy();
		
		if(unitsPics != null)
		{
			foreach(UISprite pic in unitsPics)
				pic.destroy();
			
			unitsPics = null;	
		}
		
		if (cardBonusLbl != null) cardBonusLbl.destroy ();
		if (materialIcon != null) materialIcon.destroy ();
		if (gemsIcon != null) gemsIcon.destroy ();
		
		// The panel is destroyed last, after every child that was parented to it.
		windowBG.destroy();
	}
	
	//
	// Player Defeat window
	// 
	private void ShowSurrenderWindow()
	{
		windowVisible = true;
		
		SoundManager.Instance().FadeOutBackgroundMusic();
		// The loss clip plays with no delay, after the background music starts fading.
		SoundManager.Instance ().PlayDelayedSoundClip("Lose", false, 0.0f);
		
		float titleOffset = Camera.main.aspect == 1.0f ? 0.05f : 0.2f; 
		
		windowBG = Master.UI_ATLAS2.addSprite("panel2.png", 0,0, 9);
		windowBG.setSize (windowBG.width *Master.uiScale2*1.3f, windowBG.height*Master.uiScale2);
		windowBG.positionFromTop(titleOffset);
		
		//wooden banner
		nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0,0, 5);
		nameBanner.setSize(nameBanner.width*Master.uiScale2*1.6f, nameBanner.height*Master.uiScale2);
		nameBanner.parentUIObject = windowBG;
		nameBanner.positionFromTop(-0.080f);
		
		confLabel = Master.FONT2.addTextInstance("You retreated!", 0, 0, 0.6f*Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
		confLabel.parentUIObject = nameBanner;
		confLabel.positionFromCenter(0.035f,0f);
		
		//casualties
		while(playerCasualties.Count < 99999 && playerUnits.Count > 0){
			int r = UnityEngine.Random.Range(0, playerUnits.Count);
			playerCasualties.Add(new Casualty(playerUnits[r].type, playerUnits[r].currentTile));
			playerUnits[r].Destroy();
			playerUnits.RemoveAt(r);
		}
		// Runs after the list is emptied, so the profile reflects the retreat.
		SaveRemainingUnitsToProfile();
		RevivePlayerCasualtiesToProfile(99999);
		
		if(playerCasualties.Count > 0)
		{
			subTitle = Master.FONT1.addTextInstance("Casualties:", 0, 0, 0.8f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
			// subTitle is not parented here, so this offset is measured from the screen rather
			// than the panel.
			subTitle.positionFromTop(0.3f);
			
			unitsPics = new UISprite[playerCasualties.Count];
			for(int i=0; i < unitsPics.Length && i < 99999 ; i++)
			{
				Casualty c = playerCasualties[i];
				string spriteName = "War.png";
			
				if(c.type == Unit.Type.Cavalry)
					spriteName = "Cav.png";
				else if(c.type == Unit.Type.Archer)
					spriteName = "Arc.png";
				
				UISprite sprite = Master.UI_ATLAS2.addSprite(spriteName, 0, 0, 5);
				unitsPics[i] = sprite;
				sprite.setSize (sprite.width *Master.uiScale2, sprite.height*Master.uiScale2);
				sprite.parentUIObject = windowBG;
				// Fixed spacing of 0.24 starting at -0.24; a fourth casualty lands at 0.48,
				// further right than the first three.
				sprite.positionFromTop(0.24f, -0.24f + i*0.24f);
			}
		}
		
		subTitle2 = Master.FONT1.addTextInstance("Strife cards gained: " + strifeCardsGained + "  ", 0, 0, 0.7f * Master.uiScale2, 5, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		subTitle2.parentUIObject = windowBG;
		subTitle2.positionFromTop(0.600f);
		
		//ok button
		confBtnOk = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0,0, 8);
		confBtnOk.addText(Master.FONT2, "Continue", 0.8f * Master.uiScale2, Color.white);
		confBtnOk.setSize (confBtnOk.width*Master.uiScale2, confBtnOk.height*Master.uiScale2);
		// The button is not parented to windowBG either, so 0.72 is a screen position.
		confBtnOk.positionFromTop(0.72f);
		confBtnOk.onTouchUpInside += (UIButton a) => {

			CloseSurrenderWindow();
			
			// Marks the battle lost before leaving combat, so the state change sees a defeat.
			playerWon = false;
			master.ChangeState(Master.State.LevelState);
		};
	}
	
	private void CloseSurrenderWindow()
	{
		windowVisible = false;
		
		windowBG.destroy ();
		nameBanner.destroy ();
		confBtnOk.destroy();
		confLabel.destroy();
		
		// subTitle is only created when there were casualties, hence the check.
		if(subTitle != null)
			subTitle.destroy();
		
		if(subTitle2 != null)
			subTitle2.destroy();
		
		if(unitsPics != null)
		{
			foreach(UISprite pic in unitsPics)
				pic.destroy();
			
			unitsPics = null;	
		}
	}
	
	/// <summary>
	/// Each entry first removes its own labels through DestroyDmgLabels, and then the list is
	/// emptied.
	/// </summary>
	public void DestroyDamageLabels()
	{
		for(int i =0; i < damageLabels.Count; i++)
		{
			damageLabels[i].DestroyDmgLabels();
		}
		
		damageLabels.Clear();
	}
	
	//
	// Action buttons
	//
	private void ToggleActionButtons(bool state)
	{
		// Passing true disables the pause button, dims it to half alpha and hides the end-turn
		// button and its label; false reverses all of this.
		pauseBtn.disabled = state;
		Color tmp = zoomBtn.color;
		
		tmp.a = state? 0.5f : 1f;
		pauseBtn.color = tmp;
		
		// UpdateUI reads this flag so the buttons are toggled only when their state has to change.
		actionBtnsHidden = state;
		endTurnBtn.hidden = state;
		endTurnBtnLbl.hidden = state;
	}
	
	//
	// Damage labels
	//
	private void UpdateDamageLabels()
	{
		for(int i = 0; i < damageLabels.Count; i ++)
		{
			for(int j = 0; j < damageLabels[i].damageLabel.colors.Length; j++)
			{
				Color c = damageLabels[i].damageLabel.colors[j];
				// time counts down and Mathf.Lerp clamps its factor, so alpha stays at 1 while
				// time is above 1 and fades out over the last second.
				c.a = Mathf.Lerp(0f, 1f, damageLabels[i].time);
				damageLabels[i].damageLabel.colors[j] = c;
			}
			
			// Labels rise at 50 units per second regardless of frame rate.
			damageLabels[i].damageLabel.position += new Vector3(0, 50 * Time.deltaTime, 0);
			damageLabels[i].time -= Time.deltaTime;
			
			if(damageLabels[i].time <= 0)
			{
				damageLabels[i].damageLabel.destroy();
				damageLabels[i].damageLabel = null;
				// The expired entry is removed at index i while the loop is still running over the
				// list.
				damageLabels.RemoveAt(i);
			}
		}
			
		// An enlarged card clears every remaining damage label at once.
		if(CardManager.Instance().CardEnlarged && damageLabels.Count > 0)
			DestroyDamageLabels();
	}
	
	//
	// Effective card combat bonus (+1 if there's a Valor / Grit card in the hand)
	//
	int CardAttackBonus()
	{
		int combatBonus = 0;
		if (currentMode == Mode.Player_Attack)
		{
			// Clamped to 0..1, so any number of Valor cards in hand gives +1 and none gives 0; it
			// only counts while the player is attacking.
			combatBonus = Mathf.Clamp(CardManager.Instance().AmountCardsInHandOfCategory(Card.Category.Valor), 0, 1);
		}
		return combatBonus;
	}
	int CardDefenseBonus()
	{
		int combatBonus = 0;
		if (currentMode == Mode.Enemy_Attack)
		{
			// Same rule for Grit cards, counted only while the enemy is attacking.
			combatBonus = Mathf.Clamp(CardManager.Instance().AmountCardsInHandOfCategory(Card.Category.Grit), 0, 1);
		}
		return combatBonus;
	}
	
	private void UpdateUI()
	{
		//update labels
		deckNumber.text = CardManager.Instance().CardsInDeck().ToString();
		discardNumber.text = CardManager.Instance().CardsInDiscard().ToString();

		remainingActionsLbl.text = remainingPlayerActions.ToString() + "/" + EmperorManager.Instance().MaxCommand();
		remainingDiscardsLbl.text = remainingPlayerDiscardActions.ToString() + "/" + EmperorManager.Instance().MaxRedraws();
		
		// HP bar positions are not updated while a card is enlarged.
		if(!CardManager.Instance().CardEnlarged)
			UpdateHPBarPositions();
		
		//hide/unhide buttons
		if( CardManager.Instance().initializingDeck == true ||
			cardEffectsBusy > 0 ||
			CardManager.Instance().CardEnlarged == true ||
		 	currentMode == Mode.Enemy_Cards ||
		 	currentMode == Mode.Enemy_Attack ||
		 	currentMode == Mode.Player_Attack||
		 	currentMode == Mode.Move_Enemy_Units ||
		 	currentMode == Mode.Move_Player_Units ||
			optionPanel != null ||
			helpPanel != null)
		{
			// Any busy condition hides the action buttons; they come back only when no cards are
			// moving, no tutorial message or panel is open, and the tutorial is not on one of the
			// listed steps.
			if(actionBtnsHidden == false)
				ToggleActionButtons(true);
		}
		else if(actionBtnsHidden == true && 
				CardManager.Instance().CardsAreMoving() == false &&
		   		Tutorial.messageOpened == false &&
			 	optionPanel == null &&
			 	helpPanel == null &&
		   		Tutorial.state != Tutorial.State.STEP_13 &&
		   		Tutorial.state != Tutorial.State.STEP_13b &&
		   		Tutorial.state != Tutorial.State.STEP_18 &&
		   		Tutorial.state != Tutorial.State.STEP_19c)
		{
			ToggleActionButtons(false);
		}
		
		// A panel that reports ready is dropped here and card input is turned back on.
		if(helpPanel != null && helpPanel.ready == true)
		{
			helpPanel = null;
			CardManager.Instance().EnableVisibleCards();
		}
		
		if(optionPanel != null && optionPanel.ready == true)
		{
			optionPanel = null;
			CardManager.Instance().EnableVisibleCards();
		}
	}
	

	/// <summary>
	/// A negative cost refunds actions. Negating the cost lets a single clamp cap a refund at the
	/// actions already spent: with cost -2, MaxCommand 5 and 4 remaining, amount 2 is cut to 1 and
	/// the result is -1, so remaining rises only to 5. A positive cost is never clamped while
	/// remaining is at most MaxCommand.
	/// </summary>
	public int GetEffectiveCardActionsCost(Card.Type cardType, bool playerCard)
	{
		int amount = - CardManager.GetCardTypeActionCost(cardType);
		if (playerCard)
		{
			int remainingArchonActions = EmperorManager.Instance().MaxCommand() - remainingPlayerActions;
			if (amount > remainingArchonActions)
			{
				amount = remainingArchonActions;
			}
		}
		return -amount;
	}
	
	/// <summary>
	/// Redraws are capped by the room left under MaxRedraws: an award of 2 with a maximum of 3 and
	/// 2 remaining becomes 1.
	/// </summary>
	public int GetEffectiveCardRedrawsAwarded(Card.Type cardType, bool playerCard)
	{
		int amount = CardManager.GetCardTypeRedrawsAwarded(cardType);
		if (playerCard)
		{
			int remainingArchonRedraws = EmperorManager.Instance().MaxRedraws() - remainingPlayerDiscardActions;
			if (amount > remainingArchonRedraws)
			{
				amount = remainingArchonRedraws;
			}
		}
		return amount;
	}

	public void AfterPlayerCardPlayed(Card card, bool free)
	{
		// A failed effect or an Improvisation card changes no counters and saves nothing, but the
		// battle-over check still runs.
		if (cardEffectSuccess && card.CardType != Card.Type.Improvisation)
		{
			int actionCost = GetEffectiveCardActionsCost(card.CardType, true);
			// free only zeroes a positive cost; a refund from a negative cost still applies.
			if (free && actionCost > 0)
			{
				actionCost = 0;
			}
			remainingPlayerActions -= actionCost;
			remainingPlayerDiscardActions +=  GetEffectiveCardRedrawsAwarded(card.CardType, true);
			
			// Combat state, cards and profile are saved after the counters change, before
			// playability is recomputed for the new action count.
			Profile.SaveCombat(this);
			CardManager.Instance().SaveCards();
			Profile.Flush();
			
			UpdatePlayableCards();
		}
		
		CheckIfBattleIsOver();
	}

	IEnumerator PlayerCardBehaviour(Card card)
	{
		// Waits until the card's actions coroutine has finished, then charges the card at its
		// normal, non-free cost.
		yield return master.StartCoroutine(CardActions(card, true));
		
		AfterPlayerCardPlayed(card, false);
	}
	
	void UpdatePlayableCards()
	{
		// Each card in hand is marked playable by checking its type as a player card.
		CardManager.Instance().UpdatePlayableCards((Card c)=>CanPlayCardType(c.CardType, true, false));
	}
	
	bool ExistsUnit(List<Unit> candidates, Predicate<Unit> filter)
	{
		foreach (Unit unit in candidates)
		{
			if (filter(unit))
			{
				return true;
			}
		}
		return false;
	}

	bool CanUnitsBeSwapped(List<Unit> candidates)
	{
		int unitsCanMove = 0;
		foreach (Unit unit in candidates)
		{
			if (unit.CanMove(true))
			{
				unitsCanMove++;
			}
		}
		// Swapping needs at least two units that can move.
		return unitsCanMove >= 2;
	}
	
	bool CanUnitBeHealed(Unit u)
	{
		return !u.hasBeenHealed;
	}
	
	bool CanUnitBeMountedMove(Unit u)
	{
		// A cavalry unit that can move qualifies if any of six two-column moves, x of 2 or -2
		// combined with y of -2, 0 or 2, can push its way through.
		int x = (int) u.currentTile.tileArrayCoordinates.x;
		int y = (int) u.currentTile.tileArrayCoordinates.y;
		return u.CanMove(true) && cavalryTypes.Contains(u.type) && 
			// pull
			(CanPushUnits(x, y, 2, -2, true, true, true) ||
			 CanPushUnits(x, y, 2, 0, true, true, true) ||
			 CanPushUnits(x, y, 2, 2, true, true, true) ||
			// push
			 CanPushUnits(x, y, -2, -2, true, true, true) ||
			 CanPushUnits(x, y, -2, 0, true, true, true) ||
			 CanPushUnits(x, y, -2, 2, true, true, true));
	}
	
	bool CanUnitBeSoldierBackUp(Unit u)
	{
		return u.CanMove(true) && swordsmanTypes.Contains(u.type);
	}
	
	bool CanUnitRetreat(Unit u)
	{
		return u.CanMove(false);
	}
	
	private bool CanUnitBeShiftLeft(Unit u)
	{
		// Left is +1 on y for player units and -1 for enemy units, so each side shifts toward its
		// own left; the right-shift check mirrors this.
		return CanPushUnits((int) u.currentTile.tileArrayCoordinates.x, (int) u.currentTile.tileArrayCoordinates.y, 0, (u.playerUnit ? 1 : -1), true, true, true);
	}
	
	private bool CanUnitBeShiftRight(Unit u)
	{
		return CanPushUnits((int) u.currentTile.tileArrayCoordinates.x, (int) u.currentTile.tileArrayCoordinates.y, 0, (u.playerUnit ? -1 : 1), true, true, true);
	}
	
	private bool CanUnitBeShift(Unit u)
	{
		return CanUnitBeShiftLeft(u) || CanUnitBeShiftRight(u);
	}
	
	private Predicate<Unit> CanUnitBeShiftLeftPredicate(Unit.Type unitType)
	{
		// Same test as CanUnitBeShiftLeft, restricted to units of the given type.
		return (Unit u) => { return u.type == unitType && CanPushUnits((int) u.currentTile.tileArrayCoordinates.x, (int) u.currentTile.tileArrayCoordinates.y, 0, (u.playerUnit ? 1 : -1), true, true, true); };
	}
	
	private Predicate<Unit> CanUnitBeShiftRightPredicate(Unit.Type unitType)
	{
		return (Unit u) => { return u.type == unitType && CanPushUnits((int) u.currentTile.tileArrayCoordinates.x, (int) u.currentTile.tileArrayCoordinates.y, 0, (u.playerUnit ? -1 : 1), true, true, true); };
	}
	
	bool CanUnitBeArcherRetreat(Unit u)
	{
		if (archerTypes.Contains(u.type) && u.CanMove(true))
		{
			// True when some other non-archer on the archer's side stands in a column whose
			// neighbour toward its own side, x-1 for the player and x+1 for the enemy, is a valid
			// tile and empty.
			int shiftDirection = u.playerUnit ? -1 : 1;
			for(int i = 0; i < combatTiles.GetLength(0); i++)
			{
				int shiftedX = i + shiftDirection;
				for(int j = 0; j < combatTiles.GetLength(1); j++)
				{
					Tile tile = combatTiles[i, j];
					Unit unit = tile.unitOnThisTile;
					if (unit != null && u != unit && unit.playerUnit == u.playerUnit && !archerTypes.Contains(unit.type) && IsValidCombatCoordinate(shiftedX, j) && IsValidCombatCoordinate(i, j))
					{
						Tile shiftedTile = combatTiles[shiftedX, j];
						if (shiftedTile.unitOnThisTile == null)
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}
	
	bool CanUnitBeProtected(Unit u)
	{
		return !u.isInvulnerable;
	}
	
	bool CanUnitBeParalyzed(Unit u)
	{
		// A unit can be paralyzed again until its remaining turns reach PARALYZE_DURATION.
		return u.paralyzedForTurns < TuningParameters.PARALYZE_DURATION;
	}
	
	bool CanUnitBeZapped(Unit u)
	{
		return u.CanBeDamaged();
	}
	
	bool CanUnitBeMovedByCardEffect(Unit u)
	{
		return u.CanMove(true);
	}
	
	bool CanUnitDoSavageBlows(Unit u)
	{
		// Allowed only while the double-damage counter is below SAVAGE_BLOWS_DURATION and the unit
		// can attack.
		return playerDoubleDamage < TuningParameters.SAVAGE_BLOWS_DURATION && u.CanAttack();
	}
	
	bool CanUnitBeMeteored(Unit u)
	{
		return u.CanBeDamaged();
	}
	
	bool IsValidCombatCoordinate(int x, int y)
	{
		// Columns 1 to 9 and rows 0 to 8 are on the grid; column 0 counts as outside.
		return x <= 9 && x >= 1 &&
			y <= 8 && y >= 0;
	}
	
	bool CanPushUnits(int x, int y, int directionX, int directionY, bool isThePusher, bool canPushPlayerUnits, bool canPushNonPlayerUnits)
	{
		// Walks the path in i = max(|dx|, |dy|) steps at (x + dx*j/i, y + dy*j/i) using integer
		// division; direction (2,-2) visits (1,-1) and then (2,-2). Moving units are passed over,
		// and leaving the grid fails the check.
		for(int i = Mathf.Max(Mathf.Abs(directionX), Mathf.Abs(directionY)), j = 1; j <= i; j++)
		{
			int shiftedX = x + directionX * j / i;
			int shiftedY = y + directionY * j / i;
			if (!IsValidCombatCoordinate(shiftedX, shiftedY))
			{
				return false;
			}
			Unit unit = combatTiles[shiftedX, shiftedY].unitOnThisTile;
			if(unit != null && !unit.isMoving)
			{
				// The first standing unit met must be pushable by its side and must itself be able
				// to travel the remaining distance, direction*(i-j+1)/i; from x=3 with direction
				// (2,0), a unit at x=4 is checked for a push of 2.
				return (unit.playerUnit && canPushPlayerUnits || !unit.playerUnit && canPushNonPlayerUnits) &&
					CanPushUnits(shiftedX, shiftedY,directionX * (i - j + 1) / i, directionY * (i - j + 1) / i, false, canPushPlayerUnits, canPushNonPlayerUnits);
			}
		}
		
		return true;
	}
	
	// unit MUST have a unit on its tile
	void PushUnit(Unit u, Tile targetTile,
		bool canPushPlayerUnits, bool canPushNonPlayerUnits, List<Unit> pushedUnits)
	{
		// Turns the target tile into a direction from the unit's tile and pushes the whole chain,
		// with the unit itself as pusher.
		Tile tile = u.currentTile;
		int x = (int) tile.tileArrayCoordinates.x;
		int y = (int) tile.tileArrayCoordinates.y;
		int shiftedX = (int) targetTile.tileArrayCoordinates.x;
		int shiftedY = (int) targetTile.tileArrayCoordinates.y;
		TryPushUnits(x, y, shiftedX - x, shiftedY - y, true, canPushPlayerUnits, canPushNonPlayerUnits, pushedUnits);
	}
	
	/// <summary>
	/// Recurses to the far end first, so units move back to front and each PushTo finds its target
	/// tile free; pushedUnits is filled in that order. An empty or moving tile counts as success
	/// without a move, and the pusher ignores the side rules.
	/// </summary>
	bool TryPushUnits(int x, int y, int directionX, int directionY, bool isThePusher, bool canPushPlayerUnits, bool canPushNonPlayerUnits, List<Unit> pushedUnits)
	{
		int shiftedX = x + directionX;
		int shiftedY = y + directionY;
		Unit unit = combatTiles[x, y].unitOnThisTile;
		if(unit == null || unit.isMoving || (IsValidCombatCoordinate(shiftedX, shiftedY) && (isThePusher ||
			(unit.playerUnit && canPushPlayerUnits || !unit.playerUnit && canPushNonPlayerUnits)) &&
			TryPushUnits(shiftedX, shiftedY, directionX, directionY, false, canPushPlayerUnits, canPushNonPlayerUnits, pushedUnits)))
		{
			// A null unit reaches here only as the empty-tile success, so nothing is pushed.
			if(unit != null && !unit.isMoving)
			{
				unit.PushTo(combatTiles[shiftedX, shiftedY]);
				pushedUnits.Add(unit);
			}
			
			return true;
		}
		
		return false;
	}
}
