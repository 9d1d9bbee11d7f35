/*
 * Builds and runs an in-game help window that pages through thirty titled text pages, each with
 * its own picture sprites. The constructor hides any open tutorial message and arrow. Then
 * CreatePanel builds every sprite, text and button once, with all picture sprites hidden, and
 * parents them to the window background. Touch handlers on the arrows, the three skip buttons and
 * the home button all call pageUpdate, which sets pageNumber and shows, hides and moves sprites
 * for that page. CleanHelpMenu is reached from Close or Escape; it restores the tutorial, clears
 * LevelState.windowVisible, sets ready and destroys every element.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Every UI element is a field so that pageUpdate can toggle it and CleanHelpMenu can destroy it;
/// the constructor always runs CreatePanel, so a constructed panel has all of them set.
/// </summary>
public class HelpPanel
{
	/// <summary>
	/// Close button; it is centered on page 0 and moves right on every other page to make room for
	/// homeBtn.
	/// </summary>
	private UIButton backBtn;
	private UIButton arrowLeft;
	private UIButton arrowRight;
	/// <summary>
	/// Skip buttons, shown only on page 0; they jump to indices 12, 19 and 24, the first page of
	/// the cities, army and combat sections.
	/// </summary>
	private UIButton buildingsSkipBtn;
	private UIButton UnitsSkipBtn;
	private UIButton CardsSkipBtn;
	/// <summary>
	/// Returns to page 0; SkipButtonsHide keeps it visible and enabled exactly when the skip
	/// buttons are not.
	/// </summary>
	private UIButton homeBtn;
	/// <summary>
	/// Parent of every other element, directly or through nameBanner or cityLabel, so their
	/// positions are given relative to the window.
	/// </summary>
	private UISprite windowBG;
	private UISprite nameBanner;
	private UISprite nestIcon;
	private UISprite nestIcon2;
	private UISprite vicPointsIcon;
	private UISprite feastIcon;
	private UISprite plainsIcon;
	private UISprite mountainsIcon;
	private UISprite mountainsIcon2;
	private UISprite forestIcon;
	private UISprite cracksIcon;
	/// <summary>
	/// Monster sprites for pages 6, 7 and 23; pageUpdate decides which page shows which, and where.
	/// </summary>
	private UISprite monsterUnit1;
	private UISprite monsterUnit2;
	private UISprite monsterUnit3;
	private UISprite cityIcon1;
	private UISprite ruinIcon;
	private UISprite settlerIcon;
	private UISprite foodIcon1;
	private UISprite materialIcon1;
	private UISprite foodIcon2;
	private UISprite materialIcon2;
	private UISprite eyeIcon;
	private UISprite cityLabel;
	private UISprite hutIcon;
	private UISprite groundsIcon;
	private UISprite farmsIcon;
	private UISprite towersIcon;
	private UISprite keepIcon;
	private UISprite academyIcon;
	/// <summary>
	/// unit1, unit2 and unit3 each appear on exactly one page: 20, 21 and 22 in that order.
	/// </summary>
	private UISprite unit1;
	private UISprite unit2;
	private UISprite unit3;
	private UISprite armyBtnIcon;
	private UISprite deckBtnIcon;
	private UISprite purgesIcon;
	private UISprite actionCardIcon;
	private UISprite spellCardIcon;
	private UISprite gritCardIcon;
	private UISprite valorCardIcon;
	private UISprite strifeCardIcon;
	private UISprite commandIcon;
	private UISprite redrawsIcon;

	/// <summary>
	/// smallHeader is a fixed caption on the banner, textHeader carries the page counter and title,
	/// and pageText carries the body.
	/// </summary>
	private UITextInstance smallHeader;
	private UITextInstance textHeader;
	private UITextInstance pageText;
	/// <summary>
	/// Fixed digit drawn over cityLabel on page 13; its text is never changed after creation.
	/// </summary>
	private UITextInstance tinyLabelText;

	/// <summary>
	/// Index into both headerText and contentText1; the wrap-around in pageUpdate keeps it in
	/// 0..headerText.Length-1, which is 0..29 with thirty pages.
	/// </summary>
	private int pageNumber = 0;

    /// <summary>
    /// Becomes true only in CleanHelpMenu and is never reset in this class, so an owner can poll it
    /// to learn that the panel has closed and its elements are gone.
    /// </summary>
    public bool ready = false;
	
	/// <summary>
	/// Field initializers run before this body, so headerText and contentText1 are already filled
	/// when CreatePanel reads them.
	/// </summary>
	public HelpPanel()
    {


        // An open tutorial message is paused and hidden while help is up; CleanHelpMenu resumes
        // and shows it again under the same flag check.
        if(Tutorial.messageOpened)
            {
                Tutorial.PauseDialogue();
                Tutorial.SetHiddenMessage(true);
            }
        // The tutorial arrow is hidden the same way and unhidden in CleanHelpMenu.
        if(Tutorial.arrowStarted)
            {
                Tutorial.SetArrowHidden(true);
            }

        CreatePanel();
	}

	/// <summary>
	/// Creates every element in the state for page 0: window, banner and headers, all picture
	/// sprites hidden, page 0 body text, both arrows, three visible skip buttons, a centered Close
	/// button and a hidden, disabled home button. pageUpdate is not called, so page 0 relies only
	/// on the hidden flags set here. Sprites that pageUpdate moves stay hidden until pageUpdate
	/// also moves them. Their shown position therefore comes from pageUpdate, and the position set
	/// here is only a starting value.
	/// </summary>
	public void CreatePanel()
	{
        // Marks a window as open for the rest of the game; CleanHelpMenu clears it again.
        LevelState.windowVisible = true;

        float topOffset = 0.09f;

        // Exact float comparison: only an aspect of exactly 1.0, a square view, moves the window
        // up to 0.01 from the top; every other aspect keeps 0.09.
        if (Camera.main.aspect == 1.0f)
        {
            topOffset = 0.01f;
        }

		// WINDOW //	
		windowBG = Master.UI_ATLAS2.addSprite("panel2.png");
		// Every size here is the atlas size times Master.uiScale2, sometimes with an extra factor;
		// the window gets 1.2 on top of that scale.
		windowBG.setSize(windowBG.width * 1.2f * Master.uiScale2, windowBG.height * 1.2f * Master.uiScale2);
		windowBG.positionFromTop(topOffset);

        // TITLE BANNER
        nameBanner = Master.UI_ATLAS2.addSprite("NameFlagMid.png", 0, 0, 5);
        nameBanner.setSize(nameBanner.width * 1.35f * Master.uiScale2, nameBanner.height * Master.uiScale2);
        nameBanner.parentUIObject = windowBG;
        // A negative offset from windowBG's top places the banner at 0.1 above the window's top,
        // and smallHeader is then positioned inside the banner.
        nameBanner.positionFromTop(-0.1f);

		smallHeader = Master.FONT1.addTextInstance("Game help", 0f, 0f, .6f * Master.uiScale2, 2, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
		smallHeader.parentUIObject = nameBanner;
		smallHeader.positionFromCenter(0.02f, 0);	

		// The header is the one-based page counter, the page count, then the title; at index 0 it
		// reads "1/30:\nEmpire Help", and pageUpdate rebuilds it with the same format.
		textHeader = Master.FONT2.addTextInstance((pageNumber + 1).ToString() + "/" + headerText.Length.ToString() + ":\n" + headerText[pageNumber], 0f, 0f, .82f * Master.uiScale2, 2, Color.white, UITextAlignMode.Center, UITextVerticalAlignMode.Top);
		textHeader.parentUIObject = windowBG;
		textHeader.positionFromTop(0.071f, 0);	



        //NEST ICON
        nestIcon = Master.UI_ATLAS3.addSprite("Cave1.png"); //NEST ICON
        nestIcon.setSize(nestIcon.width * Master.uiScale2, nestIcon.height * Master.uiScale2);
        nestIcon.parentUIObject = windowBG;
        nestIcon.positionFromTop(0.28f, 0.43f);
        // Every picture sprite starts hidden, since page 0 shows none of them; only pageUpdate
        // ever unhides one.
        nestIcon.hidden = true;

        //NEST ICON STRENGHTER
        nestIcon2 = Master.UI_ATLAS3.addSprite("Cave_full.png"); //NEST ICON
        nestIcon2.setSize(nestIcon2.width * Master.uiScale2, nestIcon2.height * Master.uiScale2);
        nestIcon2.parentUIObject = windowBG;
        nestIcon2.positionFromTop(0.38f, 0.432f);
        nestIcon2.hidden = true;

        //VICTORY POINTS ICON
        vicPointsIcon = Master.UI_ATLAS1.addSprite("VicPointsIcon.png"); //VICTORY POINTS ICON
        vicPointsIcon.setSize(vicPointsIcon.width * Master.uiScale2, vicPointsIcon.height * Master.uiScale2);
        vicPointsIcon.parentUIObject = windowBG;
        vicPointsIcon.positionFromTop(0.28f, 0.44f);
        vicPointsIcon.hidden = true;


        //FEAST ICON
        feastIcon = Master.UI_ATLAS1.addSprite("Feast.png"); //FEAST ICON
        feastIcon.setSize(feastIcon.width * Master.uiScale2, feastIcon.height * Master.uiScale2);
        feastIcon.parentUIObject = windowBG;
        feastIcon.positionFromTop(0.72f, 0.44f);
        feastIcon.hidden = true;



         //PLAINS' FLORA ICON
        plainsIcon = Master.UI_ATLAS1.addSprite("Terrain_Grass_Lower3.png"); //PLAINS' FLORA ICON
        plainsIcon.setSize(plainsIcon.width * Master.uiScale2, plainsIcon.height * Master.uiScale2);
        plainsIcon.parentUIObject = windowBG;
        plainsIcon.positionFromTop(0.43f, 0.47f);
        plainsIcon.hidden = true;

         //FOREST'S FLORA ICON
        forestIcon = Master.UI_ATLAS1.addSprite("Terrain_Forest_Lower1.png"); //FOREST'S FLORA ICON
        forestIcon.setSize(forestIcon.width * Master.uiScale2, forestIcon.height * Master.uiScale2);
        forestIcon.parentUIObject = windowBG;
        forestIcon.positionFromTop(0.76f, 0.47f);
        forestIcon.hidden = true;


          //MOUNTAINS' FLORA ICON
        mountainsIcon = Master.UI_ATLAS1.addSprite("Terrain_Mountain_Lower3.png"); //MOUNTAINS' FLORA ICON
        mountainsIcon.setSize(mountainsIcon.width * Master.uiScale2, mountainsIcon.height * Master.uiScale2);
        mountainsIcon.parentUIObject = windowBG;
        mountainsIcon.positionFromTop(0.62f, 0.475f);
        mountainsIcon.hidden = true;

        // Gem mountain sprite, shown only on page 9 beside mountainsIcon; pageUpdate never moves
        // it, so this position is the one used.
        mountainsIcon2 = Master.UI_ATLAS3.addSprite("Terrain_Mountain_Lower3_Gem.png"); //MOUNTAINS' FLORA ICON
        mountainsIcon2.setSize(mountainsIcon2.width * Master.uiScale2, mountainsIcon2.height * Master.uiScale2);
        mountainsIcon2.parentUIObject = windowBG;
        mountainsIcon2.positionFromTop(0.37f, 0.475f);
        mountainsIcon2.hidden = true;
	
	//FEEDING ICON
        foodIcon1 = Master.UI_ATLAS1.addSprite("FoodIconSmall.png", 0, 0, 6); //FOOD ICON
        foodIcon1.setSize(foodIcon1.width * Master.uiScale2, foodIcon1.height * Master.uiScale2);
        foodIcon1.parentUIObject = windowBG;
        foodIcon1.positionFromTop(0.43f, 0.52f);
        foodIcon1.hidden = true;

	 materialIcon1 = Master.UI_ATLAS1.addSprite("MaterialIconSmall.png", 0, 0, 6); //MATERIAL
        materialIcon1.setSize(materialIcon1.width * Master.uiScale2, materialIcon1.height * Master.uiScale2);
        materialIcon1.parentUIObject = windowBG;
        materialIcon1.positionFromTop(0.62f, 0.52f);
        materialIcon1.hidden = true;

	foodIcon2 = Master.UI_ATLAS1.addSprite("FoodIconSmall.png", 0, 0, 6); //FOOD ICON
        foodIcon2.setSize(foodIcon2.width * Master.uiScale2, foodIcon2.height * Master.uiScale2);
        foodIcon2.parentUIObject = windowBG;
        foodIcon2.positionFromTop(0.76f, 0.50f);
        foodIcon2.hidden = true;

	 materialIcon2 = Master.UI_ATLAS1.addSprite("MaterialIconSmall.png", 0, 0, 6); //MATERIAL
        materialIcon2.setSize(materialIcon2.width * Master.uiScale2, materialIcon2.height * Master.uiScale2);
        materialIcon2.parentUIObject = windowBG;
        materialIcon2.positionFromTop(0.76f, 0.54f);
        materialIcon2.hidden = true;

	    cracksIcon = Master.UI_ATLAS1.addSprite("Terrain_Desolation_Upper1c.png"); //CRACKS IN THE GROUND
        cracksIcon.setSize(cracksIcon.width * Master.uiScale2, cracksIcon.height * Master.uiScale2);
        cracksIcon.parentUIObject = windowBG;
        cracksIcon.positionFromTop(0.68f, 0.475f);
        cracksIcon.hidden = true;

            monsterUnit1 = Master.UI_ATLAS1.addSprite("Monster_Cav1.png");
            // The three monster sprites use a width factor of -0.85 and a height factor of 0.85;
            // no other sprite here gets a negative factor.
            monsterUnit1.setSize(monsterUnit1.width * -0.85f * Master.uiScale2, monsterUnit1.height * 0.85f * Master.uiScale2);
            monsterUnit1.parentUIObject = windowBG;
            monsterUnit1.positionFromTop(0.68f, 0.45f);
            monsterUnit1.hidden = true;

            monsterUnit2 = Master.UI_ATLAS1.addSprite("Monster_Warrior1.png");
            monsterUnit2.setSize(monsterUnit2.width * -0.85f * Master.uiScale2, monsterUnit2.height * 0.85f * Master.uiScale2);
            monsterUnit2.parentUIObject = windowBG;
            monsterUnit2.positionFromTop(0.53f, 0.45f);
            monsterUnit2.hidden = true;

            monsterUnit3 = Master.UI_ATLAS1.addSprite("Monster_Archer1.png");
            monsterUnit3.setSize(monsterUnit3.width * -0.85f * Master.uiScale2, monsterUnit3.height * 0.85f * Master.uiScale2);
            monsterUnit3.parentUIObject = windowBG;
            monsterUnit3.positionFromTop(0.74f, 0.45f);
            monsterUnit3.hidden = true;

            // City sprite for page 8, where pageUpdate shows it next to the settler icon.
            cityIcon1 = Master.UI_ATLAS1.addSprite("City1.png");
            cityIcon1.setSize(cityIcon1.width * Master.uiScale2, cityIcon1.height * Master.uiScale2);
            cityIcon1.parentUIObject = windowBG;
            cityIcon1.positionFromTop(0.275f, 0.434f);
            cityIcon1.hidden = true;

            ruinIcon = Master.UI_ATLAS1.addSprite("City1.png");
            ruinIcon.setSize(ruinIcon.width * Master.uiScale2, ruinIcon.height * Master.uiScale2);
            ruinIcon.parentUIObject = windowBG;
            ruinIcon.positionFromTop(0.58f, 0.434f);
            ruinIcon.hidden = true;


            //SPELLS DISPLAY
            actionCardIcon = Master.UI_ATLAS2.addSprite("ActionIcon.png");
            actionCardIcon.setSize(actionCardIcon.width * 1.3f * Master.uiScale2, actionCardIcon.height * 1.3f * Master.uiScale2);
            actionCardIcon.parentUIObject = windowBG;
            actionCardIcon.positionFromTop(0.35f, 0.50f);
            actionCardIcon.hidden = true;

            spellCardIcon = Master.UI_ATLAS2.addSprite("SpellIcon.png");
            spellCardIcon.setSize(spellCardIcon.width * 1.3f * Master.uiScale2, spellCardIcon.height * 1.3f * Master.uiScale2);
            spellCardIcon.parentUIObject = windowBG;
            spellCardIcon.positionFromTop(0.65f, 0.50f);
            spellCardIcon.hidden = true;

            gritCardIcon = Master.UI_ATLAS2.addSprite("GritIcon.png");
            gritCardIcon.setSize(gritCardIcon.width * 1.3f * Master.uiScale2, gritCardIcon.height * 1.3f * Master.uiScale2);
            gritCardIcon.parentUIObject = windowBG;
            gritCardIcon.positionFromTop(0.23f, 0.50f);
            gritCardIcon.hidden = true;

            valorCardIcon = Master.UI_ATLAS2.addSprite("ValorIcon.png");
            valorCardIcon.setSize(valorCardIcon.width * 1.3f * Master.uiScale2, valorCardIcon.height * 1.3f * Master.uiScale2);
            valorCardIcon.parentUIObject = windowBG;
            valorCardIcon.positionFromTop(0.475f, 0.50f);
            valorCardIcon.hidden = true;

            strifeCardIcon = Master.UI_ATLAS2.addSprite("StrifeIcon.png");
            strifeCardIcon.setSize(strifeCardIcon.width * 1.3f * Master.uiScale2, strifeCardIcon.height * 1.3f * Master.uiScale2);
            strifeCardIcon.parentUIObject = windowBG;
            strifeCardIcon.positionFromTop(0.78f, 0.50f);
            strifeCardIcon.hidden = true;

            commandIcon = Master.UI_ATLAS1.addSprite("Card_Action_G.png");
            commandIcon.setSize(commandIcon.width * Master.uiScale2, commandIcon.height * Master.uiScale2);
            commandIcon.parentUIObject = windowBG;
            commandIcon.positionFromTop(0.51f, 0.50f);
            commandIcon.hidden = true;

            redrawsIcon = Master.UI_ATLAS1.addSprite("Card_Redraw_G.png");
            redrawsIcon.setSize(redrawsIcon.width * Master.uiScale2, redrawsIcon.height * Master.uiScale2);
            redrawsIcon.parentUIObject = windowBG;
            redrawsIcon.positionFromTop(0.77f, 0.50f);
            redrawsIcon.hidden = true;

            settlerIcon = Master.UI_ATLAS1.addSprite("SettlerIconSmall.png"); //SETTLER ICON
            settlerIcon.setSize(settlerIcon.width * Master.uiScale2, settlerIcon.height * Master.uiScale2);
            settlerIcon.parentUIObject = windowBG;
            settlerIcon.positionFromTop(0.845f, 0.44f);
            settlerIcon.hidden = true;

            eyeIcon = Master.UI_ATLAS1.addSprite("EyeIcon.png"); 
            eyeIcon.setSize(eyeIcon.width * 1.2f * Master.uiScale2, eyeIcon.height * 1.2f * Master.uiScale2);
            eyeIcon.parentUIObject = windowBG;
            eyeIcon.positionFromTop(0.84f, 0.442f);
            eyeIcon.hidden = true;

            cityLabel = Master.UI_ATLAS1.addSprite("CityBtn1.png"); //CITY BUTTON LABEL
            cityLabel.setSize(cityLabel.width * 0.6f * Master.uiScale2, cityLabel.height * 0.6f * Master.uiScale2);
            cityLabel.parentUIObject = windowBG;
            cityLabel.positionFromTop(0.25f, 0.46f);
            cityLabel.hidden = true;

            // Parented to cityLabel, not windowBG, so positionFromCenter places it relative to the
            // label; pageUpdate shows and hides it under the same condition as cityLabel.
            tinyLabelText = Master.FONT1.addTextInstance("6", 0f, 0f, .41f * Master.uiScale2, 2, Color.black, UITextAlignMode.Center, UITextVerticalAlignMode.Bottom);
            tinyLabelText.parentUIObject = cityLabel;
            tinyLabelText.positionFromCenter(0.35f, -0.01f);
            tinyLabelText.hidden = true;

            // hutIcon is shown on pages 14 and 16 and moved by pageUpdate; groundsIcon shows only
            // on page 16, at this position.
            hutIcon = Master.UI_ATLAS1.addSprite("Icon_Grounds.png"); //GATHERING GROUNDS
            hutIcon.setSize(hutIcon.width * 1.3f * Master.uiScale2, hutIcon.height * 1.3f * Master.uiScale2);
            hutIcon.parentUIObject = windowBG;
            hutIcon.positionFromTop(0.35f, 0.44f);
            hutIcon.hidden = true;

            groundsIcon = Master.UI_ATLAS1.addSprite("Icon_Hut.png"); //SHAMAN HUT
            groundsIcon.setSize(groundsIcon.width * 1.3f * Master.uiScale2, groundsIcon.height * 1.3f * Master.uiScale2);
            groundsIcon.parentUIObject = windowBG;
            groundsIcon.positionFromTop(0.56f, 0.44f);
            groundsIcon.hidden = true;

            farmsIcon = Master.UI_ATLAS1.addSprite("Icon_Farm.png"); //FARMS
            farmsIcon.setSize(farmsIcon.width * 1.3f * Master.uiScale2, farmsIcon.height * 1.3f * Master.uiScale2);
            farmsIcon.parentUIObject = windowBG;
            farmsIcon.positionFromTop(0.28f, 0.44f);
            farmsIcon.hidden = true;

            towersIcon = Master.UI_ATLAS1.addSprite("Icon_Tower.png"); //TOWERS
            towersIcon.setSize(towersIcon.width * 1.3f * Master.uiScale2, towersIcon.height * 1.3f * Master.uiScale2);
            towersIcon.parentUIObject = windowBG;
            towersIcon.positionFromTop(0.50f, 0.44f);
            towersIcon.hidden = true;

            keepIcon = Master.UI_ATLAS1.addSprite("Icon_Keep.png"); //KEEP
            keepIcon.setSize(keepIcon.width * 1.3f * Master.uiScale2, keepIcon.height * 1.3f * Master.uiScale2);
            keepIcon.parentUIObject = windowBG;
            keepIcon.positionFromTop(0.77f, 0.44f);
            keepIcon.hidden = true;

            academyIcon = Master.UI_ATLAS1.addSprite("Icon_Longhouse.png"); //ACADEMY
            academyIcon.setSize(academyIcon.width * 1.3f * Master.uiScale2, academyIcon.height * 1.3f * Master.uiScale2);
            academyIcon.parentUIObject = windowBG;
            academyIcon.positionFromTop(0.22f, 0.44f);
            academyIcon.hidden = true;

            purgesIcon = Master.UI_ATLAS2.addSprite("TrashIconSmall.png", 0, 0, 3); 
            purgesIcon.setSize(purgesIcon.width * 1f * Master.uiScale2, purgesIcon.height * 1f * Master.uiScale2);
            purgesIcon.parentUIObject = windowBG;
            purgesIcon.positionFromTop(0.45f, 0.44f);
            purgesIcon.hidden = true;

            //UNIT ICONS
            unit1 = Master.UI_ATLAS1.addSprite("WarIcon.png");
            unit1.setSize(unit1.width * Master.uiScale2, unit1.height * Master.uiScale2);
            unit1.parentUIObject = windowBG;
            unit1.positionFromTop(0.24f, 0.425f);
            unit1.hidden = true;

            unit2 = Master.UI_ATLAS1.addSprite("CavIcon.png");
            unit2.setSize(unit2.width * Master.uiScale2, unit2.height * Master.uiScale2);
            unit2.parentUIObject = windowBG;
            unit2.positionFromTop(0.40f, 0.46f);
            unit2.hidden = true;

            unit3 = Master.UI_ATLAS1.addSprite("ArcIcon.png");
            unit3.setSize(unit3.width * Master.uiScale2, unit3.height * Master.uiScale2);
            unit3.parentUIObject = windowBG;
            unit3.positionFromTop(0.24f, 0.425f);
            unit3.hidden = true;


            //ARMY BUTTON
            armyBtnIcon = Master.UI_ATLAS1.addSprite("ArmyBtn.png");
            armyBtnIcon.setSize(armyBtnIcon.width * 0.85f * Master.uiScale2, armyBtnIcon.height * 0.85f * Master.uiScale2);
            armyBtnIcon.parentUIObject = windowBG;
            armyBtnIcon.positionFromTop(0.33f, 0.425f);
            armyBtnIcon.hidden = true;

            //DECK BUTTON
            deckBtnIcon = Master.UI_ATLAS1.addSprite("DeckBtn.png");
            deckBtnIcon.setSize(deckBtnIcon.width * 0.85f * Master.uiScale2, deckBtnIcon.height * 0.85f * Master.uiScale2);
            deckBtnIcon.parentUIObject = windowBG;
            deckBtnIcon.positionFromTop(0.33f, 0.50f);
            deckBtnIcon.hidden = true;

		// Starts with page 0's body; pageUpdate replaces it on every page change with
		// contentText1[pageNumber].
		pageText = Master.FONT1.addTextInstance(contentText1[pageNumber], 0f, 0f, .65f * Master.uiScale2, 2, Color.black, UITextAlignMode.Left, UITextVerticalAlignMode.Top);
		pageText.parentUIObject = windowBG;
		pageText.positionFromTopLeft(0.221f, 0.07f);
	
		// The two arrows sit at matching offsets of -0.47 and 0.47 beside the header; paging wraps
		// around at both ends.
		arrowLeft = UIButton.create(Master.UI_ATLAS1, "Arrow2.png", "Arrow2.png", 0, 0, 4);
		arrowLeft.setSize(arrowLeft.width * Master.uiScale2, arrowLeft.height * Master.uiScale2);
		arrowLeft.parentUIObject = windowBG;
		arrowLeft.positionFromTop(0.064f, -0.47f);
		// Left arrow: pageno -1 keeps the current index, and prev=true steps it back by one, so
		// from page 0 it wraps to 29.
		arrowLeft.onTouchUpInside += delegate(UIButton a)
		{
			pageUpdate(-1, false, true);
		};
		
		arrowRight = UIButton.create(Master.UI_ATLAS1, "Arrow1.png", "Arrow1.png", 0, 0, 4);
		arrowRight.setSize(arrowRight.width * Master.uiScale2, arrowRight.height * Master.uiScale2);
		arrowRight.parentUIObject = windowBG;
		arrowRight.positionFromTop(0.064f, 0.47f);
		// Right arrow steps forward by one; from index 29 it wraps to 0.
		arrowRight.onTouchUpInside += delegate(UIButton a)
		{
            pageUpdate(-1, true, false);
		};

        // Each skip button passes an absolute index with next and prev both false; the index must
        // match the position of that section's first title in headerText.
        buildingsSkipBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn3.png", "ArmyPanelBtn3.png", 0, 0, 5);
		buildingsSkipBtn.addText(Master.FONT2, "Cities and buildings", .8f * Master.uiScale2, Color.white);
		buildingsSkipBtn.setSize(buildingsSkipBtn.width * 1.1f * Master.uiScale2, buildingsSkipBtn.height * 1.1f * Master.uiScale2);
        buildingsSkipBtn.parentUIObject = windowBG;
		buildingsSkipBtn.positionFromBottom(0.32f, 0f);
		buildingsSkipBtn.onTouchUpInside += delegate(UIButton a)
		{
			// Index 12 is "Founding Cities", shown as "13/30".
			pageUpdate(12, false, false);
		};

        UnitsSkipBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn3.png", "ArmyPanelBtn3.png", 0, 0, 3);
		UnitsSkipBtn.addText(Master.FONT2, "Army and units", .8f * Master.uiScale2, Color.white);
		UnitsSkipBtn.setSize(UnitsSkipBtn.width * 1.1f * Master.uiScale2, UnitsSkipBtn.height * 1.1f * Master.uiScale2);
        UnitsSkipBtn.parentUIObject = windowBG;
		UnitsSkipBtn.positionFromBottom(0.19f, 0f);
		UnitsSkipBtn.onTouchUpInside += delegate(UIButton a)
		{
             // Index 19 is "Your Army", shown as "20/30".
             pageUpdate(19, false, false);
		};

        CardsSkipBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn3.png", "ArmyPanelBtn3.png", 0, 0, 3);
		CardsSkipBtn.addText(Master.FONT2, "Combat and cards", .8f * Master.uiScale2, Color.white);
		CardsSkipBtn.setSize(CardsSkipBtn.width * 1.1f * Master.uiScale2, CardsSkipBtn.height * 1.1f * Master.uiScale2);
        CardsSkipBtn.parentUIObject = windowBG;
		CardsSkipBtn.positionFromBottom(0.06f, 0f);
		CardsSkipBtn.onTouchUpInside += delegate(UIButton a)
		{
             // Index 24 is "Tactical Battle Control", shown as "25/30".
             pageUpdate(24, false, false);
		};

		backBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 3);
		backBtn.addText(Master.FONT2, "Close", .9f * Master.uiScale2, Color.white);
		backBtn.setSize(backBtn.width * Master.uiScale2, backBtn.height * Master.uiScale2);
		backBtn.parentUIObject = windowBG;

		// A new panel has pageNumber 0, so Close starts centered; pageUpdate repeats this rule and
		// both copies need to agree.
		if(pageNumber != 0)
		{
		backBtn.positionFromBottom(-0.08f, 0.25f);
		}
		else
		{
		backBtn.positionFromBottom(-0.08f, 0f);	
		}

		backBtn.onTouchUpInside += delegate(UIButton a)
		{
			// Close tears the whole panel down instead of hiding it, so the panel can't be
			// reopened once closed.
			CleanHelpMenu();
		};

		// The home button sits at -0.25, mirroring Close at 0.25 on every page but page 0; it
		// starts disabled and hidden because the panel opens on page 0.
		homeBtn = UIButton.create(Master.UI_ATLAS1, "ArmyPanelBtn2.png", "ArmyPanelBtn2.png", 0, 0, 3);
		homeBtn.addText(Master.FONT2, "Page 1", .9f * Master.uiScale2, Color.white);
		homeBtn.setSize(homeBtn.width * Master.uiScale2, homeBtn.height * Master.uiScale2);
		homeBtn.parentUIObject = windowBG;
		homeBtn.positionFromBottom(-0.08f, -0.25f);
		homeBtn.onTouchUpInside += delegate(UIButton a)
		{
			pageUpdate(0, false, false);
		};

		// A button's text has its own hidden flag, so hiding the button also needs the text
		// hidden.
		homeBtn.disabled = true;
		homeBtn.hidden = true;
		homeBtn.text.hidden = true;

	}

	/// <summary>
	/// Page titles, one per page. The array length (30) is the page count shown in the header and
	/// the wrap limit in pageUpdate. It must keep the same length and order as contentText1,
	/// because both arrays are indexed by pageNumber. The skip button indices and the page checks
	/// in pageUpdate also refer to positions in it.
	/// </summary>
	private string[] headerText = new string[] 
	{
		"Empire Help",
		"An Introduction", 
		"The Aim of the Game", 
		"The World", 
		"The Surrounding Lands", 
		"Taking from the Land",
		"Desolation",
		"Nest Growth and Monsters", 
		"The Flexible Empire",
		"Mines and Gems", 
		"Structures",
		"Navigation and Exploration", 
		"Founding Cities", 
		"City Growth and Waste", 
		"City Upgrades, Part 1", 
		"City Upgrades, Part 2", 
		"City Buildings, Tier 1", 
		"City Buildings, Tier 2", 
		"City Buildings, Tier 3",
		"Your Army",
		"Units: Warriors",
		"Units: Cavalry",
		"Units: Archers",
		"Monster Units",
		"Tactical Battle Control",
		"Winning Battles",
		"Your Deck and Purges",		
		"Card Types, Part 1",
		"Card Types, Part 2",
		"Cards in Battle",
	};

	/// <summary>
	/// Page bodies, indexed in step with headerText. This field initializer runs once for each
	/// HelpPanel built, so the TuningParameters values are read at that moment. City_Upgrade_Names
	/// and BUILDING_GEM_COST each need at least six entries, or the construction throws. An integer
	/// joined with + becomes text, so "with " + 2 + " food" reads "with 2 food".
	/// </summary>
	private string[] contentText1 = new string[] {
		"Welcome to Empire's Help pages.\n\nIn here, you can find detailed info\non all the game's systems.\n\nUse the arrows above or skip ahead:",
		"In the game of Empire, you are doomed.\nThe magical, all-comsuming Desolation\nwill be your inevitable downfall.\n\nIt is up to you to found and manage\na bold new empire and challenge this\nfate for as long as you can.\n\nPlan your expansion carefully, and\nmaintain the world's best army if you\nwant your empire to stand any chance\nat all.",
		"80 Victory Points might not seem\nlike much, but it will be a great\nchallenge to all but the best.\n\nYou gain points by defeating the\nenemy, or celebrating the glory of\nyour empire with a great feast.\n\nSo fight! Many glorious conquests await.\n\nBuild! Yet only the largest cities can\nthrow a feast worthy of the gods.",
		"The world is cursed. Deadly, toxic\ntentacles are seen sprouting from the\nground all around you.\n\nAs is your birthright, you shall take what\nis yours from the land. But the more food\nand materials you draw from the soil,\nthe more tentacles and monsters appear.\n\nEach vegetable, each chunk of ore must\nbe paid for in blood, but is essential for\nyour empire's continued survival.",
		"Within your cities' limits, your people\nare hard at work drawing every last bit\nthey can from nature's soil.\n\n" +
		"Plains are most common, providing you\nwith " + 2 +  " food and " + 1 + " material.\n\n" +
		"Mountains bring no food, but do give you\n" + TuningParameters.MineStructureType.MaterialYield + 
		" materials or " + 1 + " gems once you've\nbuilt a mine.\n" + 
		"Forests are most valuable, bringing in\n"+ 5 + " food every week, but\n" +
		"are cut down quickly and permanently.",
		"Nature is fickle, and not each plot of\nland can provide the same amount.\n" +
		"Sooner or later, the land will run dry.\n\n" +
		"Forests don't last long under the weight\nof your axes and saws. But one can\nalways till the soil between the stumps.\n\n" +
		"After that, however, plains and rocks\ndwindle and degrade, leaving only scars...\n\nScars destined to turn into that accursed\nDesolation.",
		"The world is sick. An ancient calamity\ncursed the land. No wiseman, shaman or\nsage knows of remedy nor reason.\n\nFrom the scarred land spring massive\nwrithing growths, crushing the living.\nThen, nests appear: devilish constructs,\nspawning many monstrous nightmares.\n\nThey can bleed. They can be beaten.\nIf you are swift enough, the nests can\nbe destroyed. Once destroyed, infected\nland will heal.\n",
		"Nests are a known threat and will build\nfearless armies to demolish your cities.\nMonster armies wander the lands, looking\nfor potential cities to crush.\nMonsters are deadly and merciless.\n\nSend your troups to face these armies\nbefore they reach your city.\nDestroying a nest will remove all managed\nmonster armies.",
		"The empire can support only three cities,\nbut they can grow large. Yet, a shrewd\nruler will remember that his empire\nmust always be flexible, lest it be washed\naside by a flood of monsters.\n\nDon't be afraid to let a city go.\nA city can be abandoned at any time.\nIn a land of ever-growing Desolation,\nmoving house is key to survival.\n\nNote that abandoning a city won't give \n" +
		"you back a settler.",
		"In order to secure more materials for\nyour empire, you can construct mines.\n" +
		"Locate a mountain or Gem mountain near\none of your cities and then choose the\nBuild Mine option.\nMines cost " + TuningParameters.MineStructureType.Cost + " materials and take "
		+ TuningParameters.MineStructureType.BuildDelay + " weeks\nto complete. Gem Mines cost " +
		TuningParameters.GemMineStructureType.Cost + " and " + TuningParameters.GemMineStructureType.BuildDelay + "\nturns. " +
        "A regular mountain with a mine\ngives you " + TuningParameters.MineStructureType.MaterialYield + " material per week.\n" +
        "Gem mountains with a mine provided you\nwith 1 gem per week until run out.\n" + 
		"Gems are used to train archers\nand build certain upgrades.",
		"Building a Town will produce " + TuningParameters.TownStructureType.MaterialYield + " " +
		"\nMaterial until the tile is exhausted.\nBuilding towns is good to do when you\naren't immediately threatened, as it\nhelps your economy and allows you to\nexpand more quickly. Towns tend to be\nmore valuable early game.\n\n" +
		"A Tower will deal 1 damage to " + TuningParameters.TowerStructureType.AmountUnitsToDamage + " units\nin a nearby battle.\nUnder a lot of pressure, towers become\nmore useful.",
		"You move your vision across the land\nby dragging your finger over the screen.\nTap on a tile to focus on it.\n\nThe large button on your focus can offer\na wide range of functions:\n" +
		"found cities, launch attacks, view detailed\ncity info, or explore.\n\nMove to the edge of the grey unknown to\nget the option to explore. Exploration\nhas a cost: " + 4 + " material for each tile. The\neyes show which tiles will be revealed.",
		"Founding a city has some rules:\n\nFirst, you need a settler; they can be\ntrained when a city upgrades.\n\n" +
		"Then, find a spot at least " + 5.ToString() + " tiles away\nfrom your other cities. You can use the\nsettle button to preview potential food\nand material income before deciding.\n\nFounding a city costs no materials,\nbut there can be exploration costs if you\nplace a city at the edges of the map.",
		"In the top left corner of the screen\nyou can see information on your cities:\nthe number shows how many turns\nare left 'til upgrade. The bar fills\nup with food as the city gathers.\n\n" +
		"Note that a city tile itself will give " + 2 + " \nfood on healthy terrain, and only 1 on\nDesolation.\nA large empire also faces waste: if you\nhave two cities, each wastes " + 20 + "% of its\nfood income. Have 3 cities, and each will\nwaste " + 40 + "% of its food income!",
		"When you gather enough, you upgrade,\nand can place a new building in your city.\nEach building gives special bonuses, as\nlong as the city remains in your empire.\n\n" +
		"Or you can send explorers to reveal\nmany hidden lands around your city at\nonce.\nYou can also train a settler, which\nfounds new cities. Settlers cost " + 50 + ".\n\nOr lastly, you can opt not to build. You\nwill get " + 60 + " materials right away.",
		"Once a city has built three buildings\nand receives another upgrade, its\npeople can hold a feast, giving " + 2 + "\nVictory Points.\n",
		TuningParameters.City_Upgrade_Names[0] + ":\nTrain 1 warrior.\n\n\n" +
		TuningParameters.City_Upgrade_Names[1] + ":\nChoose a spell card to be used in combat.\n\n",
		TuningParameters.City_Upgrade_Names[2] + ":\nThis building increases the size of the\ncity's influence by four tiles, allowing\nyou to reap resources from a larger area.\n\n" +
		TuningParameters.City_Upgrade_Names[3] + ":\nTrain 1 archer.\n\n",
		TuningParameters.City_Upgrade_Names[4] + ":\nTrain 1 cavalry.\n\n" +
		TuningParameters.City_Upgrade_Names[5] + ":\nThe " + TuningParameters.City_Upgrade_Names[5] + " removes up to two Strife\ncards from your deck immediately.\n\nNote that a Keep costs " + TuningParameters.BUILDING_GEM_COST[5] + " gems to build.\n" ,

		
		"You can see an overview of your army's\ncondition with the Army button.\nDismiss a unit by selecting one \nand tap the abandon button.\n\nThe only way to train new units is \nto found (or expand) cities.\n\nYour army is highly mobile and can\nrespond to threats anywhere on the map.\nYou don't have to move units across your\nempire. Attacks do take time to arrive.",
		"Warriors are your first units. They're\na staple unit for any army.\n\n" +
		"Warriors attack units one space away\nin four directions for " + 2 + " damage.\n\n" +
		"Warriors have " + 4 + " hitpoints.\n\nNote that your units will not regain their\nhitpoints after battle. The " + 4 + " points alotted\nto the humble warrior are all he's got.",
		
		"Cavalry are fast and deadly units.\n\nUnlike Warriors, Cavalry can attack\ndiagonally, but not directly above or\nbelow.\nThey do " + 2 + " damage when striking\ndiagonally, but only " + 1 + " damage\ndirectly ahead (or behind).\nThey have " + 6 + " hitpoints.",
		
		"Archers are powerful but fragile\nranged attackers. They have " + 3 + "\nhitpoints.\n" +
		"Archers fire at range, hitting targets\ntwo diagonal spaces away for " + 3 + " damage.\n\n" +
		"They will also punch enemies around\nthem for " + 1 + " damage, at a 1-tile range.",
		"Monsters have the same unit types.\n\nMonster Warriors do " + 2+ " damage and\nhave " + 3 + " hitpoints.\nBeware! Scouts have also reported\nseeing larger versions, with 5 hitpoints!\n\nMonster Cavalry does " + 2 + " damage\ndiagonally and 1 damage\nhorizontally. They have " + 2 + " hitpoints.\nAnd monster Archers do " + 3 + " damage and\nhas only " + 1 + " hitpoint. It can also strike\naround them for " +1 + " damage.",
		
		"Combat is a very tactical affair.\nUnits move automatically; and since they\nenter the field on random places, they\nwill need your precise tactical guidance\nin order to secure victory.\n\n" +
		"You always get the first move, and after\nselecting a card, your units will\nautomatically advance 1 step towards the\nenemy and attack. If there was already\nan enemy in range, they skip moving\nand attack immediately.",
		"Eliminating the enemy is the most\ndirect way to win battles, but not the\nonly one. You can also win by destroying\nthe nest directly: when your units make\nit past the enemy, they can attack the\nnest, which has up to " + 10 + " hitpoints.\nBeware: the enemy can do the same:\nyour city or camp is also vulnerable,\nhaving only " + 8 + " hitpoints itself.\nDefeating a nest will reward you\n10 Victory Points. destroying a moving\narmy rewards 1 Victory Point but while\ndefending none. Be ahead!",
		
		"Your deck can consist of several types of\ncard. On the world map, you can view\nyour deck by using the Deck button.\n\nKeeps are the best way to remove the\nunwanted Strife cards. Keeps are a\nthird-tier building.\n\nKnow that a small deck is more efficient\nand predictable. Additionally, some of the\ncards that end up in your deck are\nundesirable.",
		"There are 5 card types:\n\nTactical cards are most common, and\nare won after offensive battles.\nTactical cards have a yellow border and\ncost 1 or no command to play.\n\n" +
		"Spell cards use magical effects.\nCollect one after building a Shaman's hut.\nThis expansion will cost you 1 Gem.\nSpell cards have a blue border and\nusually cost 1 command to play.",
		
		"Grit cards cannot be played directly, but\nbestow a bonus to all your units, reducing \nincoming damage by 1. Yet, only one Grit\ncard can help you at any one time.\n" +
        "Valor Cards are similar, but increase the\nthe damage your units do. Each Valor\ncard in your hand boosts damage by 1.\nAgain, only one Valor card can have an\neffect at a time.\n" + 
        "Strife Cards are an unwanted side effect\nof battle: every time you lose a battle or when\nyour base takes damage, you gain one.",
		
		"Each turn of combat, four new cards\nare drawn from your deck to form your\nhand.\n" +
        "You receive 1 command point each turn to\nplay Tactical or Spell cards. Played cards\nare moved into the discard pile. When\nyour deck runs out of cards, the ones in\nyour discard pile are shuffled into\na new deck.\n\n" +
        "Some cards give you Redraws - you can\nuse these to replace cards in your hands\nwith new ones without ending the turn."};

    
	/// <summary>
	/// HelpPanel derives from no Unity type, so this is not called by Unity; an owner has to call
	/// it every frame for Escape to close the panel.
	/// </summary>
	public void Update()
	{

			// GetKeyUp is true only on the frame the key is released, so one press of Escape makes
			// one call to CleanHelpMenu.
			if(Input.GetKeyUp(KeyCode.Escape))
			{
			CleanHelpMenu();
			}
		
	}

    /// <summary>
    /// Moves to a page and redraws it. A pageno other than -1 sets the page outright, and next and
    /// prev then step from there. After wrapping, it switches between the skip buttons and the home
    /// button, moves Close and rewrites both texts. It then sets each picture sprite's hidden flag
    /// and position from pageNumber alone, so the result never depends on the page shown before.
    /// </summary>
    private void pageUpdate(int pageno, bool next, bool prev)
    {






        // -1 means "keep the current page", which both arrows use.
        if (pageno != -1)
        {
            pageNumber = pageno;
        }


        if (next)
        {
            pageNumber++;
        }

        if (prev)
        {
            pageNumber -= 1;
        }

        // Wrap forward: stepping past the last index, 29, lands on 0.
        if (pageNumber > headerText.Length - 1)
        {
            pageNumber = 0;
        }

        // Wrap back: stepping below 0 lands on the last index, so the left arrow on page 0 shows
        // "30/30:\nCards in Battle".
        if (pageNumber < 0)
        {
            pageNumber = headerText.Length - 1;
        }



        // COMMAND FOR SKIP BUTTONS
        if (pageNumber == 0)
        {
            // Page 0 is the menu page, where the skip buttons show and the home button hides;
            // every other page reverses that.
            SkipButtonsHide(false);
        }
        else
        {
            SkipButtonsHide(true);
        }

      

		// Close moves right to 0.25 on every page but page 0, leaving -0.25 free for the home
		// button; on page 0 it is centered.
		if(pageNumber != 0)
		{
		backBtn.positionFromBottom(-0.08f, 0.25f);
		}
		else
		{
		backBtn.positionFromBottom(-0.08f, 0f);	
		}

        // The same format as in CreatePanel; the right arrow from page 0 gives "2/30:\nAn
        // Introduction".
        textHeader.text = (pageNumber + 1).ToString() + "/" + headerText.Length.ToString() + ":\n" + headerText[pageNumber];
        pageText.text = contentText1[pageNumber];

        //NEST ICON
        nestIcon.hidden = pageNumber != 1 && pageNumber != 3 && pageNumber != 6;
        // A sprite is hidden unless pageNumber is one of its pages, and a sprite used on several
        // pages is also moved. nestIcon shows on pages 1, 3 and 6: it sits at 0.45 on page 6 and
        // at 0.28 on the other two.
        nestIcon.positionFromTop(pageNumber == 6 ? 0.45f:0.28f, 0.43f);

        //VICTORY POINTS ICON
        vicPointsIcon.hidden = pageNumber != 2 && pageNumber != 25;
        // Victory points icon: page 2 at 0.28, page 25 at 0.78.
        vicPointsIcon.positionFromTop(pageNumber == 25 ? 0.78f : 0.28f, 0.44f);

        //FEAST ICON
        feastIcon.hidden = pageNumber != 2 && pageNumber != 15;
        // Feast icon: page 2 at 0.72, page 15 at 0.25.
        feastIcon.positionFromTop(pageNumber == 15 ? 0.25f : 0.72f, 0.44f);


        //PLAINS' FLORA ICON
        plainsIcon.hidden = pageNumber != 4;

        //FOREST'S FLORA ICON
        forestIcon.hidden = pageNumber != 4 && pageNumber != 5;
        // Forest: page 4 at 0.76, in line with foodIcon2 and materialIcon2; page 5 at 0.47, beside
        // the cracks sprite.
        forestIcon.positionFromTop(pageNumber == 4 ? 0.76f : 0.47f, 0.47f);

        //MOUNTAIN'S FLORA ICON
        mountainsIcon.hidden = pageNumber != 4 && pageNumber != 9;
        mountainsIcon2.hidden = pageNumber != 9;
        // Mountain: 0.62 on page 4 and 0.25 on page 9, where the gem mountain also shows at its
        // fixed 0.37.
        mountainsIcon.positionFromTop(pageNumber == 9 ? 0.25f : 0.62f, 0.475f);

        //FEEDING AND MATERIAL ICONS
        foodIcon1.hidden = pageNumber != 3 && pageNumber != 4 && pageNumber != 13;
        // Both coordinates come from nested choices: page 3 gives (0.72, 0.44), page 13 gives
        // (0.57, 0.44) and page 4 gives (0.43, 0.52).
        foodIcon1.positionFromTop(pageNumber == 3 ? 0.72f:
        pageNumber == 13 ? 0.57f : 0.43f, pageNumber == 4 ? 0.52f : 0.44f);

        materialIcon1.hidden = pageNumber != 3 && pageNumber != 4 && pageNumber != 9 && pageNumber !=12;
        // Shown on pages 3, 4, 9 and 12: page 3 gives (0.795, 0.44), page 12 gives (0.76, 0.44),
        // page 9 falls through to (0.62, 0.44), and page 4 gives (0.62, 0.52).
        materialIcon1.positionFromTop(pageNumber == 3 ? 0.795f:
        pageNumber == 14 ? 0.85f :
        pageNumber == 12 ? 0.76f : 0.62f, pageNumber == 4 ? 0.52f : 0.44f);

        // The second food and material icons belong only to page 4, in the forest's row at 0.76.
        foodIcon2.hidden = pageNumber != 4;
        materialIcon2.hidden = pageNumber != 4;

        //DESOLATION ICON
        cracksIcon.hidden = pageNumber != 5;

        //DESOLATION MONSTERS
        monsterUnit1.hidden = pageNumber != 6 && pageNumber != 23;
        // monsterUnit1: page 6 at 0.68 and page 23 at 0.53, both at x 0.475.
        monsterUnit1.positionFromTop(pageNumber == 23 ? 0.53f : 0.68f, 0.475f);

        //NEST STRENGHTER
        nestIcon2.hidden = pageNumber != 7;
        monsterUnit2.hidden = pageNumber != 7 && pageNumber != 23;
        // monsterUnit2: page 7 at 0.65, below the full nest sprite; page 23 at 0.34. monsterUnit3
        // shows only on page 23, at its creation spot of 0.74.
        monsterUnit2.positionFromTop(pageNumber == 23 ? 0.34f : 0.65f, 0.46f);

        monsterUnit3.hidden = pageNumber != 23;

        //FOUND CITIES
        cityIcon1.hidden = pageNumber != 8;
        settlerIcon.hidden = pageNumber != 8 && pageNumber != 12 && pageNumber != 14;
        // Settler: page 12 at 0.36, page 14 at 0.675, and page 8 at 0.845 with cityIcon1.
        settlerIcon.positionFromTop(pageNumber == 12 ? 0.36f:
            pageNumber == 14 ? 0.675f : 0.845f, 0.44f);


        //EXPLORE
        eyeIcon.hidden = pageNumber != 11 && pageNumber != 14;
        // Eye: page 11 at 0.84, page 14 at 0.5.
        eyeIcon.positionFromTop(pageNumber == 14 ? 0.5f : 0.84f, 0.442f);

        //CITY BUTTON
        cityLabel.hidden = pageNumber != 13;
        // The label and its digit share one condition, so the digit never shows without the label.
        tinyLabelText.hidden = pageNumber != 13;

        //CITY BUILDINGS

        //TIER 1
        hutIcon.hidden = pageNumber != 14 && pageNumber != 16;
        // hutIcon: page 14 at 0.35, and page 16 at 0.25 together with groundsIcon.
        hutIcon.positionFromTop(pageNumber == 16 ? 0.25f : 0.35f, 0.44f);

        groundsIcon.hidden = pageNumber != 16;

        //TIER 2
        farmsIcon.hidden = pageNumber != 17;
        // Farms and towers share page 17 and keep their creation positions of 0.28 and 0.50.
        towersIcon.hidden = pageNumber != 17;

		//TIER 3
        keepIcon.hidden = pageNumber != 18 && pageNumber != 26;
        // keepIcon: page 26 at 0.52, next to the deck button; page 18 at 0.65, together with
        // academyIcon.
        keepIcon.positionFromTop(pageNumber == 26 ? 0.52f : 0.65f, 0.44f);


        academyIcon.hidden = pageNumber != 18;

        // The Army and Deck button pictures appear on pages 19 and 26.
        armyBtnIcon.hidden = pageNumber != 19;
        deckBtnIcon.hidden = pageNumber != 26;

        //COMMANDS
        commandIcon.hidden = pageNumber != 29;
        // The command and redraw card pictures appear only on the last page, 29.
        redrawsIcon.hidden = pageNumber != 29;

         //CARDS
        actionCardIcon.hidden = pageNumber != 27;
        // The five card type icons are split two and three between pages 27 and 28.
        spellCardIcon.hidden = pageNumber != 27;
        gritCardIcon.hidden = pageNumber != 28;
        valorCardIcon.hidden = pageNumber != 28;
        strifeCardIcon.hidden = pageNumber != 28;

        //UNITS
        unit1.hidden = pageNumber != 20;
        // Each unit icon matches the unit page that shows it: 20 warrior, 21 cavalry, 22 archer.
        unit2.hidden = pageNumber != 21;
        unit3.hidden = pageNumber != 22;


    }

    /// <summary>
    /// With state false, the three skip buttons are shown and the home button hidden; with state
    /// true it is the reverse, so only one of the two groups can be used at a time. Each button is
    /// disabled as well as hidden, and its text is hidden separately.
    /// </summary>
    private void SkipButtonsHide(bool state)
    {
        buildingsSkipBtn.disabled = state;
        buildingsSkipBtn.hidden = state;
        buildingsSkipBtn.text.hidden = state;

        UnitsSkipBtn.disabled = state;
        UnitsSkipBtn.hidden = state;
        UnitsSkipBtn.text.hidden = state;

        CardsSkipBtn.disabled = state;
        CardsSkipBtn.hidden = state;
        CardsSkipBtn.text.hidden = state;

        // COMMAND FOR HOME BUTTON
        if (!state)
        {
            // The home button is hidden while the skip buttons show, which happens only on page 0.
            homeBtn.disabled = true;
            homeBtn.hidden = true;
            homeBtn.text.hidden = true;
        }
        else
        {
            homeBtn.disabled = false;
            homeBtn.hidden = false;
            homeBtn.text.hidden = false;
        }
    }





	/// <summary>
	/// Closes the panel for good: restores the tutorial overlays that the constructor hid, sets
	/// ready, clears LevelState.windowVisible, then destroys every element CreatePanel made. Any
	/// element added to CreatePanel needs a matching destroy call here. It is called by Close and
	/// by Update on Escape.
	/// </summary>
	public void CleanHelpMenu()
	{	

        // Resumes the dialogue and shows the message again, undoing the constructor's pause and
        // hide.
        if(Tutorial.messageOpened)
            {
            Tutorial.PlayDialogue();
            Tutorial.SetHiddenMessage(false);
            }
        // Unhides the tutorial arrow if it was started, undoing the constructor.
        if(Tutorial.arrowStarted)
            {
            Tutorial.SetArrowHidden(false);
            }

        // ready and windowVisible change before any destroy call, so both already show the closed
        // state while the elements are removed.
        ready = true;
        LevelState.windowVisible = false;


        // Picture sprites go first, including tinyLabelText, which is a text instance.
        nestIcon.destroy();
        nestIcon2.destroy();
        feastIcon.destroy();
        vicPointsIcon.destroy();
        plainsIcon.destroy();
        mountainsIcon.destroy();
        mountainsIcon2.destroy();
        forestIcon.destroy();
        foodIcon1.destroy();
        materialIcon1.destroy();
        foodIcon2.destroy();
        materialIcon2.destroy();
        cracksIcon.destroy();
        monsterUnit1.destroy();
        monsterUnit2.destroy();
        monsterUnit3.destroy();
        cityIcon1.destroy();
        ruinIcon.destroy();
        settlerIcon.destroy();
        eyeIcon.destroy();
        cityLabel.destroy();
        tinyLabelText.destroy();
        hutIcon.destroy();
        groundsIcon.destroy();
		farmsIcon.destroy();
        towersIcon.destroy();
        keepIcon.destroy();
        academyIcon.destroy();
        armyBtnIcon.destroy();
        deckBtnIcon.destroy();
        purgesIcon.destroy();
        unit1.destroy();
        unit2.destroy();
        unit3.destroy();
        actionCardIcon.destroy();
        spellCardIcon.destroy();
        gritCardIcon.destroy();
        valorCardIcon.destroy();
        strifeCardIcon.destroy();
		commandIcon.destroy();
        redrawsIcon.destroy();

        // Then the window, the banner and header texts, and the arrows.
        windowBG.destroy();
        arrowLeft.destroy();
        arrowRight.destroy();
        nameBanner.destroy();
        smallHeader.destroy();
        textHeader.destroy();

        pageText.destroy();

        // The five buttons go last.
        backBtn.destroy();
        homeBtn.destroy();
        buildingsSkipBtn.destroy();
        UnitsSkipBtn.destroy();
        CardsSkipBtn.destroy();
	}
}
