/*
 * Runs the scripted tutorial for LevelState. ChangeTutorialState stores the new Tutorial.state
 * first and then sets up that step: it turns the explore, next week, troops, deck, city view and
 * attack flags on or off, moves the selection and camera, and shows messages, hints, arrows and
 * tile highlights. Some steps also change the map, for example by making a tile desolate or
 * turning one into a monster nest. These steps index mapTiles at fixed offsets from
 * playerCities[0] or playerCities[1], so those tiles must exist on the map. The rest of the code
 * hides the base UI, sizes nest armies, finds monster armies and runs debug actions.
 */
using System;
using Random = UnityEngine.Random;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class LevelState : GameState
{
    //sub-enums
    private enum ActionBtnMode
    {
        /// <summary>
        /// Modes for the action button; INITIAL is declared last, after the seven action modes.
        /// </summary>
        EXPLORE,
        ORDER_ATTACK,
        VIEW_CITY,
        END_TURN,
        BUILD_MINE,
        BUILD_TOWN_OR_TOWER,
        SETTLE,
        INITIAL,
    }


    // Tutorial stuff
    
    private void ChangeTutorialState(Tutorial.State nextState)
    {
        // change state
        Tutorial.state = nextState;

        // Set up the new state!
        switch (nextState)
        {
            // Opening step: turns off exploring, the troops window and city viewing so the player
            // can only read the advisor's messages, and marks the tutorial as played in the
            // profile.
            case Tutorial.State.STEP_1:
                exploreEnabled = false;
                troopsWindowEnabled = false;
                viewCityEnabled = false;

                Profile.tutorialPlayed = true;

                Tutorial.ShowMessage("Ah, my lord, you are here!\n\nWelcome to your empire.\nIn this accursed land, ruling an empire will not\nbe simple. Therefore, I have been chosen to guide\nyou through the basics. It is a great honor!");

                break;

            case Tutorial.State.STEP_1b:
                Tutorial.ShowMessage("It is good you are finally here, lord.\n\nNone of us have the wits to lead us and\nsurvive these dark times. The Desolation will be\nupon us any day now... It is only a matter of time.\nI'm afraid we might all perish and be forgotten...");
        
                break;

            case Tutorial.State.STEP_1c:
                Tutorial.ShowMessage("But we must make a last stand!\n\nPerhaps, under your rule, the empire can\nresist the Desolation long enough to scratch a\ndesperate mark on history! May the gods remember\nus fondly... It all depends on you, my lord.");
                break;

            // Selects the tile one column right of and three rows above the first city, then snaps
            // the camera there and locks it. For a city at (10,10) the selected tile is (11,7).
            // Clearing cameraTargetPosition keeps any pending camera glide from pulling the view
            // away again.
            case Tutorial.State.STEP_1d:
                string message = "Time is not on our side, sire.\nDoom waits for no one, but we have\nno choice. We need resources - let us\nawait the coming harvest so we can progress.\n\nTap the Next Week button to advance time.";
                Tutorial.ShowMessage(message);


                
                SetSelectedTile(new Vector2((int)playerCities[0].cityArrayCoordinates.x + 1, (int)playerCities[0].cityArrayCoordinates.y - 3));
                Scene.SetFocusedTileInstantly(selectedTile);
                cameraTargetPosition = Vector3.zero;
                cameraDisabled = true;

                deckWindowEnabled = false;

                break;

            // Blocks Next Week while the resource explanation runs and frees the camera that
            // STEP_1d locked.
            case Tutorial.State.STEP_2:
                nextWeekEnabled = false;
                Tutorial.CloseHint();
                cameraDisabled = false;

                Tutorial.ShowMessage("Every week, your city gathers precious\nresources from the lands directly\naround it.\nEach type of land provides different amounts\nof food and materials.\nNow, let me tell you about food. Listen close...");
                break;

            case Tutorial.State.STEP_2a:
                Tutorial.ShowMessage("Our cities need food to grow.\nEvery week, food and material is\ngathered from the tiles around the city.\nVerdant plains provide a steady flow.\nForests will bring in more food but no material.\nForests, however, don't last as long as plains...");
                break;

            case Tutorial.State.STEP_2b:
                Tutorial.ShowMessage("After a few weeks, each forest will\nperish by your axes. Yet, fertile soil\nremaining between the stumps can still\nbring in some resources.\nMountains and plains also bring in materials.\nAnother most valuable resource...");
                break;

            // The arrow is placed at a fixed fraction of the screen (17.5% across, 97.5% down)
            // with rotation 90, so it follows screen size, not map position.
            case Tutorial.State.STEP_2c:
                Vector2 materialStockpileArrowPosition = new Vector2(Screen.width * 0.175f, Screen.height * 0.975f);
                Tutorial.ShowArrow(materialStockpileArrowPosition, 90);

                Tutorial.ShowMessage("Materials pay for\nexploration and the founding of cities.\nKnow that materials harvested by cities is\nall added together in a large stockpile, shown here.\n\nThe stockpile has a limit of 200 materials, however.");
                break;

            case Tutorial.State.STEP_2d:
                Tutorial.HideArrow();
                Tutorial.ShowMessage("When you select a tile, you can always\nsee the prospective resource gains.\nThis information can greatly help you\nplay your empire's expansion, my lord!\nLet's explore the lands around us, and hope we will\nbe spared from finding Desolation.");
                break;

            // Re-enables Explore and points the player at the tile two columns right of and four
            // rows above the first city. The y flip turns WorldToScreenPoint's bottom-up
            // coordinate into the top-down one the arrow is drawn with.
            case Tutorial.State.STEP_2e:
                exploreEnabled = true;

                string message3 = "Tap on the tile\nand then tap Explore";
                Tutorial.ShowHint(message3);

                Vector2 pointerPos = Camera.main.WorldToScreenPoint(playerCities[0].transform.position + new Vector3(200, -400, 0));
                pointerPos.y = Screen.height - pointerPos.y;

                Tutorial.ShowArrow(pointerPos, 90);

                // If the tutorial target is already selected, the selection moves to a different
                // tile (x-4, y+3), so the player has to tap the target themselves. For a city at
                // (10,10) the target is (12,6) and the selection moves to (6,13).
                if (selectedTile != null)
                    if (selectedTile.tileArrayCoordinates.x == playerCities[0].cityArrayCoordinates.x + 2)
                        if (selectedTile.tileArrayCoordinates.y == playerCities[0].cityArrayCoordinates.y - 4)
                            SetSelectedTile(new Vector2((int)playerCities[0].
                                                                cityArrayCoordinates.x - 4, (int)playerCities[0].cityArrayCoordinates.y + 3));

                mapTiles[(int)playerCities[0].
                                    cityArrayCoordinates.x + 2, (int)playerCities[0].cityArrayCoordinates.y - 4].SetHighlighted(true);

                // Locks the camera so the highlighted tile stays on screen while the player
                // follows the hint.
                cameraDisabled = true;
                break;

            // Dereferences selectedTile without a null check, so it expects the explored tile to
            // still be selected. The tile one step further from the first city on each axis is
            // made desolate. For a city at (10,10) and a selection of (12,6), x 12>10 gives 13 and
            // y 6<=10 gives 5, so (13,5) is marked.
            case Tutorial.State.STEP_3:
                nextWeekEnabled = true;
                Vector2 adjacentTile = (Vector2)selectedTile.tileArrayCoordinates;

                if (selectedTile.tileArrayCoordinates.x > playerCities[0].cityArrayCoordinates.x)
                    adjacentTile.x += 1;
                else
                    adjacentTile.x -= 1;

                if (selectedTile.tileArrayCoordinates.y > playerCities[0].cityArrayCoordinates.y)
                    adjacentTile.y += 1;
                else
                    adjacentTile.y -= 1;

                // Sets desolate and zero remaining turns before the type change. ChangeToType
                // receives the whole map, so it can look at neighbouring tiles.
                mapTiles[(int)adjacentTile.x,
                        (int)adjacentTile.y].desolate = true;

                mapTiles[(int)adjacentTile.x,
                        (int)adjacentTile.y].remainingTurns = 0;

                mapTiles[(int)adjacentTile.x,
                        (int)adjacentTile.y].currentType = TuningParameters.Type.Plains;

                mapTiles[(int)adjacentTile.x,
                        (int)adjacentTile.y].ChangeToType(TuningParameters.Type.Plains, mapTiles);

                // Focuses three rows below the selected tile, the same camera offset used in
                // STEP_10 and STEP_29.
                Scene.SetFocusedTileInstantly( mapTiles[(int)selectedTile.tileArrayCoordinates.x,
                                                            (int)selectedTile.tileArrayCoordinates.y - 3]);
                break;

            // The arrow sits near the bottom-left corner (12.5% across, 8.5% down) with rotation
            // 0, pointing at the city's food bar that the message describes.
            case Tutorial.State.STEP_4:
                Tutorial.CloseHint();
                Tutorial.ShowArrow(new Vector2(Screen.width * 0.125f, Screen.height * 0.085f), 0);

                Tutorial.ShowMessage("The city is now ready for an upgrade!\nKnow that a city can upgrade once for\neach time it accumulates 100 food.\nLook at the the bar in the corner there.\nWhen the bar is filled, the city can choose an\nupgrade. The number tells how long it will take.");
               
                // Selects the tile two rows below the first city. SetFocusedTile is the
                // non-instant focus, unlike the SetFocusedTileInstantly calls in the other steps.
                SetSelectedTile(new Vector2((int)playerCities[0].cityArrayCoordinates.x, (int)playerCities[0].cityArrayCoordinates.y - 2));
                Scene.SetFocusedTile(selectedTile);
                cameraTargetPosition = Vector3.zero;
                break;

            case Tutorial.State.STEP_5:
                Tutorial.ShowMessage("With that expansion built, we will\ntrain 1 Warrior unit.\nAnd when the city has collected 100 food\nagain, it can choose another upgrade - either\na building or some other useful project.\nNow, let us wait and see what the enemy is up to...");
                break;

            case Tutorial.State.STEP_5b:
                string message4 = "To survive, we must keep an eye\non the big picture - the full theatre\nof war!\nTo move the camera, drag your finger across\nthe map.\nAnd to select a tile, tap it.";
Tutorial.ShowMessage(message4);
                break;

            // Turns off Explore and Next Week so the player must launch an attack before doing
            // anything else.
            case Tutorial.State.STEP_6:
                exploreEnabled = false;
                nextWeekEnabled = false;
                Tutorial.CloseHint();

                Tutorial.ShowMessage("Great gods! A monster nest!\n\nWe must attack now, before it defiles\nour lands and destroys us! Eradicate it now,\nlest it grows too large to handle.\nLaunch an attack now!");

                // The loop keeps overwriting the variable, so the nest goes on the last desolate,
                // explored tile in mapTiles iteration order. STEP_3 makes such a tile after the
                // player explores.
                Tile tileToTurnIntoMonsterNest = null;

                foreach (var tile in mapTiles)
                    if (tile.desolate)
                        if (tile.explored)
                            tileToTurnIntoMonsterNest = tile;



                // Creates the nest with an empty string argument and plays its appear sound.
                CreateMonsterNest(tileToTurnIntoMonsterNest, string.Empty);
                SoundManager.Instance().PlaySoundClip("Monster Nest Appear Improved", false);

                // Selects the tile one row below the new nest.
                SetSelectedTile(new Vector2((int)tileToTurnIntoMonsterNest.tileArrayCoordinates.x,
                                        (int)tileToTurnIntoMonsterNest.tileArrayCoordinates.y - 1));

                // On a square screen (aspect exactly 1) the camera focuses one row below the nest
                // instead of two.
                int cameraDistance = 2;
                if (Camera.main.aspect == 1)
                    cameraDistance = 1;

                Scene.SetFocusedTileInstantly(mapTiles[(int)tileToTurnIntoMonsterNest.tileArrayCoordinates.x,
                                            (int)tileToTurnIntoMonsterNest.tileArrayCoordinates.y - cameraDistance]);

                cameraTargetPosition = Vector3.zero;

                break;

            // Unlocks Next Week, the troops window and the camera once the attack has been
            // ordered.
            case Tutorial.State.STEP_7:
                nextWeekEnabled = true;
                troopsWindowEnabled = true;
                Tutorial.CloseHint();
                Tutorial.HideArrow();
                cameraDisabled = false;

                Tutorial.ShowMessage("Most bold, sire. Yet, it will take\nsome weeks before your army arrives.\n\nDon't worry about having to move any units - your\narmy will always act as one single entity, and can\nlaunch multiple attacks at once...");

                // Passes the current selection's own coordinates back to SetSelectedTile,
                // re-selecting the same tile.
                SetSelectedTile(new Vector2((int)selectedTile.tileArrayCoordinates.x,
                                        (int)selectedTile.tileArrayCoordinates.y));

                break;

            // Forwards straight to STEP_9, so Tutorial.state ends up as STEP_9, not STEP_7b.
            case Tutorial.State.STEP_7b:
                ChangeTutorialState(Tutorial.State.STEP_9);
                break;

            // Points an arrow at the troops button, placed from its position and size, and locks
            // the camera and Next Week until the army window is opened.
            case Tutorial.State.STEP_8:
                nextWeekEnabled = false;    
                Tutorial.ShowHint("Open the army window");

                Tutorial.ShowArrow(new Vector2(troopsBtn.position.x + troopsBtn.width / 2,
                                        -(troopsBtn.position.y - troopsBtn.height / 2)), 90);
                cameraDisabled = true;
                break;

            // Lets time advance again but closes off the troops window while the army marches.
            case Tutorial.State.STEP_9:
                nextWeekEnabled = true;
                troopsWindowEnabled = false;

                Tutorial.ShowHint("Advance weeks until your army\nreaches its target");
                break;

            // Clears the highlight on the tile three columns left of and four rows below the first
            // city, then snaps the camera three rows below the selection.
            case Tutorial.State.STEP_10:
                Tutorial.CloseHint();

                mapTiles[(int)playerCities[0].cityArrayCoordinates.x - 3,
                            (int)playerCities[0].cityArrayCoordinates.y + 4].SetHighlighted(false);

                int cameraDis = 3;

                Scene.SetFocusedTileInstantly(mapTiles[(int)selectedTile.tileArrayCoordinates.x,
                                            (int)selectedTile.tileArrayCoordinates.y - cameraDis]);
                break;

            case Tutorial.State.STEP_10b:
                Tutorial.ShowMessage("But there it is: another city,\ngathering resources for the empire!\nYet, some food will unfortunately be lost\ndue to inefficiency and waste.\n\nBut it's the attack that matters. Advance a week!");
                break;

            case Tutorial.State.STEP_11:
                nextWeekEnabled = true;
                exploreEnabled = true;
                Tutorial.ShowHint("Advance a week or two");
                break;

            // Freezes the troops and deck windows and the camera while the Victory points message
            // is read.
            case Tutorial.State.STEP_21:
                troopsWindowEnabled = false;
                deckWindowEnabled = false;
                cameraDisabled = true;

                Tutorial.ShowMessage("We've won Victory points - tokens of\nour glorious victories, and the only true\nmeasure of our empire's success.\nRemember that you will receive no Victory\npoints when defending - attacking is much more\nglorious, and will grant many more points!");
                break;

            case Tutorial.State.STEP_21b:
                // The weekly yield shown in the text is read from
                // TuningParameters.MineStructureType.MaterialYield, so the message follows any
                // change to that value.
                Tutorial.ShowMessage("Sire, We need more\nmaterials for our future battles.\nI suggest we construct a mine. They can\nturn mountains into valuable sources of materials -\nproviding " + TuningParameters.MineStructureType.MaterialYield + " materials per week once the mine is\nfinished. Construct one on the nearby mountain now.");
                break;

            // Turns off attack, Next Week, Explore and city viewing, so building the mine is the
            // only action left.
            case Tutorial.State.STEP_22:
                launchAttackEnabled = false;
                nextWeekEnabled = false;
                exploreEnabled = false;
                viewCityEnabled = false;

                Tile nearbyMountainTile = null;

                // Uses the second city (playerCities[1]), the one founded earlier in the tutorial.
                // All nine tiles around it must be inside mapTiles.
                Vector2 playerCityPos = (Vector2)playerCities[1].cityArrayCoordinates;

                // Scans the 3x3 block around the city, including the city tile. Because i is the
                // outer loop and k the inner, the last Mountains tile found in that order wins.
                // The arrow below dereferences the result, so at least one mountain must be in the
                // block.
                for (int i = -1; i < 2; i++)
                    for (int k = -1; k < 2; k++)
                        if (mapTiles[(int)playerCityPos.x + i,
                                    (int)playerCityPos.y + k].currentType 
                                    == TuningParameters.Type.Mountains)
                            nearbyMountainTile = mapTiles[
                                (int)playerCityPos.x + i,
                                    (int)playerCityPos.y + k];

                Scene.SetFocusedTileInstantly( mapTiles[(int)playerCities[1].cityArrayCoordinates.x,
                                                            (int)playerCities[1].cityArrayCoordinates.y - 1]);
                cameraTargetPosition = Vector3.zero;
                cameraDisabled = true;

                Tutorial.ShowHint("Select the mountain near your\ncity and build a mine", 0.075f);

                // Projects the mountain to screen space and flips y for top-down GUI coordinates.
                Vector2 arrow2Position = Camera.main.WorldToScreenPoint(
                    nearbyMountainTile.transform.position);
                arrow2Position.y = Screen.height - arrow2Position.y;

                float rotation = 90;

                // On a square screen the arrow rotation is 270 instead of 90.
                if (Camera.main.aspect == 1)
                    rotation = 270;

                Tutorial.ShowArrow(arrow2Position, rotation);


                break;
            // The wait shown in the message is read from
            // TuningParameters.MineStructureType.BuildDelay.
            case Tutorial.State.STEP_23:
                Tutorial.CloseHint();
                Tutorial.HideArrow();
                cameraDisabled = false;

                string  message5 = "Good. In " + TuningParameters.MineStructureType.BuildDelay + " weeks, it will be ready.\n\nI think it's time to have a look at all\nyour cards - The deck window will show you.\n\nTap the deck button to get an overview."
;
            Tutorial.ShowMessage(message5);
                break;

            case Tutorial.State.STEP_24:
                Tutorial.CloseHint();
                Tutorial.HideArrow();
                string message6 = "You can scroll through cards\nwith your finger";
Tutorial.ShowHint(message6, 0.1f);
                break;

            case Tutorial.State.STEP_25:
                Tutorial.CloseHint();

                Tutorial.ShowMessage("As you can see, there are many\ndifferent types of card.\n\nThe yellow Tactical cards are most common.\nThey normally cost you 1 command point, but some\ncan be played for free. Their effects vary greatly...");
                break;

            case Tutorial.State.STEP_25b:
                Tutorial.ShowMessage("Spell cards are blue, powerful and\nusually cost 1 command to play.\n\nSpell cards can only be chosen after\nyou have built the Shaman's Hut\nin one of your empire's cities.");
                break;

            case Tutorial.State.STEP_25c:
                Tutorial.ShowMessage("Grit (green) and Valor (red) cards\nare very special.\nThey boost the defense and attack of all\nyour units, respectively, when you draw them.\nOnly one of either card can have an effect at a time.\nSo, drawing 4 at once will not make you invincible!");
                break;

            case Tutorial.State.STEP_25d:
                Tutorial.ShowMessage("Lastly, I have to mention Strife cards,\na terrible nuisance!\nThese cards are added to your deck each\ntime you lose in combat or your base is damaged.\nStrife cards can be removed by some spells or by\nbuilding a Keep, however.");
                break;

            // Snaps the camera three rows below the first city and points an arrow, rotation 180,
            // at a spot 100 world units left of the city.
            case Tutorial.State.STEP_26:
                Scene.SetFocusedTileInstantly(mapTiles[(int)playerCities[0].cityArrayCoordinates.x,
                                            (int)playerCities[0].cityArrayCoordinates.y - 3]);

                Vector2 arrow5Position = Camera.main.WorldToScreenPoint(
                    playerCities[0].transform.position - new Vector3(100, 0, 0));
                arrow5Position.y = Screen.height - arrow5Position.y;

                Tutorial.ShowArrow(arrow5Position, 180);
                Tutorial.ShowMessage("Oh no... This is not good.\nIt's happening already! Sire, I was sure\nyou would be spared of... I've neglected to\ntell you something very important.\n\nI'm deeply sorry - it's the land itself. It's dying...");

                break;

            case Tutorial.State.STEP_27:
                Tutorial.ShowMessage("Our first city is already suffering -\nmuch sooner that I feared!\nYou see, sire, as we draw resources from\nour lands, we... We drain them, too.\nThey do not last. They wither. And then they die.\nI'm afraid the city will soon be worthless to us...");

                break;

            case Tutorial.State.STEP_27b:
                Tutorial.ShowMessage("Fate's will is nothing if not fickle, sire.\n\nIt seems we cannot predict exactly how\nlong each tile of land will last, although we can\nsee when it is about to die - those ominous purple\ncracks herald the tile's inevitable depletion.");

                break;

            // Turns city viewing back on so the player can open the first city and abandon it.
            case Tutorial.State.STEP_27c:

                viewCityEnabled = true;

                Tutorial.ShowMessage("Do not despair, my lord.\n\nNo city is permanent, and a home can be\nrebuilt. We are nomads at heart, after all.\nWe should rebuild our city on fresh land.\nLet this city go. Abandon it...");

                break;
            // Gives the player one extra settler so they can found the replacement city the hint
            // asks for.
            case Tutorial.State.STEP_28:
                cameraDisabled = false;

                Profile.settlers += 1;
                Tutorial.ShowHint("Build a new city somewhere");
                break;

            // Snaps the camera three rows below the selected tile, which is expected to be the
            // newly built city.
            case Tutorial.State.STEP_29:
                Tutorial.CloseHint();
                Scene.SetFocusedTileInstantly(mapTiles[(int)selectedTile.tileArrayCoordinates.x,
                                                            (int)selectedTile.tileArrayCoordinates.y - 3]);

                Tutorial.ShowMessage("Flexibility is the mother\nof longevity, I'm sure you agree.\n\nYou're ready. Ready to command the empire proper.\nThere is nothing more I can show you now.\nFarewell, sire... I will miss you.");

                break;

        }
    }

    /// <summary>
    /// Only works when started as a coroutine. It waits one second, then closes the deck window
    /// (passing null) and the hint before showing the closing message.
    /// </summary>
    IEnumerator TutorialCloseDeckAndShowLastMessage()
    {
        yield return new WaitForSeconds(1);

        CloseDeckWindow(null);
        Tutorial.CloseHint();

        Tutorial.ShowMessage("Good riddance!\nManaging your deck is paramount to\nsuccess. Keep it lean and mean, I say.\n\nMy liege, I am most impressed...\nI think you are ready. Listen.");

    }

    /// <summary>
    /// Passing true hides the listed base UI and passing false shows it again. City bars and the
    /// nest bar get the inverted value because ShowInstantly takes a visibility flag, not a hide
    /// flag.
    /// </summary>
    private void HideBaseUI(bool state)
    {
        bgPanelLeft.hidden = state;
        bgPanelRight.hidden = state;
        settlersLabel.hidden = state;
        victoryPointsLabel.hidden = state;
        gemLabel.hidden = state;
        materialLabel.hidden = state;
        turnsLabel2.hidden = state;
        materialIcon3.hidden = state;
        focusedTileMaterialLabel.hidden = state;
        focusedTileFoodLabel.hidden = state;
        troopsBtn.hidden = state;
        armySizeLabel.hidden = state;
        deckBtn.hidden = state;
        deckSizeLabel.hidden = state;
        terrainGlass.hidden = state;

        // The emperor icon is only toggled when no tutorial is running. During the tutorial it
        // keeps whatever visibility it already has.
        if (Tutorial.state == Tutorial.State.NONE)
        {
            emperorIconBtn.hidden = state;
        }
        // Only bars linked to a city are shown or hidden, so unused bars stay as they are.
        foreach (var bar in cityBars)
            if (bar.IsLinkedToCity())
                bar.ShowInstantly(!state);

        // monsterNestBar may be null, so it is checked before use.
        if (monsterNestBar != null)
        {
            monsterNestBar.ShowInstantly(!state);
        }
    }

    /// <summary>
    /// Picks a nest army size from Profile.armySpawnCounter. The checks run top to bottom and
    /// Unity's integer Random.Range excludes its upper bound. Over 20 gives 8 to 11, 13 to 20 gives
    /// 8 to 10, exactly 9 gives 7, up to 2 gives 4, 3 to 5 gives 4 or 5, and any other value gives
    /// 5 or 6. For example, a counter of 15 gives 8, 9 or 10.
    /// </summary>
    private int ArmySizeForMonsterNest(MonsterNest nest)
    {

        if (Profile.armySpawnCounter > 20)
            return Random.Range(8, 12);

        if (Profile.armySpawnCounter > 12)
            return Random.Range(8, 11);

        if (Profile.armySpawnCounter == 9)
            return 7;

        if (Profile.armySpawnCounter <= 2)
            return 4;

        if (Profile.armySpawnCounter <= 5)
            return Random.Range(4, 6);

        return Random.Range(5, 7);
    }

    /// <summary>
    /// Holds one queued gathered-resource effect: the tile it comes from, the total amount, the
    /// largest amount one icon may carry, the resource type and how the icon is animated.
    /// </summary>
    class GatheredResourceQueueElement
    {
        public Tile tile;
        public int amount;

        public int maxAmountPerIcon;
        public GatheredResource.ResourceType resourceType;

        public MoveType moveType;

        /// <summary>
        /// SHOW_AND_MOVE and FADE_OUT are the two animation choices stored in moveType.
        /// </summary>
        public enum MoveType
        {
            SHOW_AND_MOVE,
            FADE_OUT
        }

        public GatheredResourceQueueElement(Tile tile, GatheredResource.ResourceType resourceType, int amount, int maxAmountPerIcon,
        MoveType moveType)
        {
            this.tile = tile;
            this.resourceType = resourceType;
            this.amount = amount;
            this.maxAmountPerIcon = maxAmountPerIcon;
            this.moveType = moveType;
        }
        
       
    }

    /// <summary>
    /// Holds one queued card effect; only the card type is stored.
    /// </summary>
    class GatheredCardFadeQueueElement
    {
        public Card.Type cardType;

        public GatheredCardFadeQueueElement(Card.Type cardType)
        {
            this.cardType = cardType;
        }
    }

    /// <summary>
    /// Returns the first army in AttackManager's monsterArmies whose currentTile is the given tile,
    /// or null if none matches. Player armies are not searched.
    /// </summary>
    private Army GetArmyOnTile(Tile tile)
    {
        foreach (Army army in AttackManager.Instance().monsterArmies)
        {
            if (army.currentTile == tile)
                return army;
        }

        return null;
    }

    /// <summary>
    /// Debug action: if the selected tile holds a nest, starts its destruction coroutine on master
    /// with false as the second argument. Nothing happens with no selection or no nest.
    /// </summary>
    public void DebugRemoveMonsterNest()
    {
        if (selectedTile != null)
        {
            MonsterNest nest = (MonsterNest)selectedTile.monsterNest;

            if (nest != null)
            {
                master.StartCoroutine(DestroyMonsterNest(nest, false));
            }
        }
    }

    /// <summary>
    /// Debug action that opens the pseudo-victory window directly.
    /// </summary>
    public void DebugVictoryWindow()
    {
        ShowPseudovictoryWindow();
    }

    public void DebugBugFixStuff()
    {
    }

    /// <summary>
    /// Debug action that adds one cavalry, one archer and one swordsman monster army on the
    /// selected tile. The owner is a random existing nest, or null when there are none.
    /// </summary>
    public void DebugAddArmy()
    {
        MonsterNest nest = monsterNests.Count == 0 ? null : monsterNests[Random.Range(0, monsterNests.Count)];
        List<UnitOutOfCombat> units = new List<UnitOutOfCombat>();
        units.Add(new UnitOutOfCombat(Unit.Type.Monster_Cavalry));
        units.Add(new UnitOutOfCombat(Unit.Type.Monster_Archer));
        units.Add(new UnitOutOfCombat(Unit.Type.Monster_Swordsman));
        AttackManager.Instance().AddArmy(nest, units, selectedTile, null, 0);
    }
}
