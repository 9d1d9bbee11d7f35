using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class CombatState : GameState
{
    #region Meteor effect (global wrapper)
    private System.Collections.IEnumerator Meteor( bool playerCard )
    {
        // The counter is reset per cast, and meteorStriking tells LowerHP to count enemy kills
        // toward this meteor's achievement check.
        enemiesHitByMeteor = 0;
        meteorStriking = true;

        Unit selectedUnit = null;

        //Find target location
        if (playerCard)
        {
            //Wait for player to select a unit
            yield return master.StartCoroutine(PlayerSelectUnit( enemyUnits, CanUnitBeMeteored, "Select an enemy unit to\nlaunch a meteor at" ));

            //Extract Which unit
            selectedUnit = lastPlayerSelectedUnit;
        }
        else
        {
            // For the AI the target comes from the player's units, so a null result (no valid
            // unit) makes the card fail.
            selectedUnit = SelectRandomUnit(playerUnits, CanUnitBeMeteored);
        }

        if (selectedUnit != null)
        {
            SoundManager.Instance().PlayDelayedSoundClip("Meteorite 3");   //Sound when meteor is about to spawn

            yield return new WaitForSeconds(0.5f); //Give time for meteor Sound

            // The meteor spawns off-screen above and to the left of the camera so it can fly in
            // diagonally.
            var meteor = (GameObject)UnityEngine.Object.Instantiate( Resources.Load("Prefabs/Meteor"), Camera.main.transform.position + new Vector3(-300, 1000, -10), Quaternion.identity);
            
            //Scale particle effect with screen resolution
            
            meteor.transform.GetChild( 0 ).particleEmitter.minSize = Screen.width*0.1f;
            // Particle sizes are a fraction of screen width. Example: at 1000 px wide, the size
            // range is 100 to 200.
            meteor.transform.GetChild( 0 ).particleEmitter.maxSize = Screen.width*0.2f;
            meteor.transform.GetChild( 1 ).particleEmitter.minSize = Screen.width*0.1f;
            meteor.transform.GetChild( 1 ).particleEmitter.maxSize = Screen.width*0.2f;

            //Move meteor towards target
            Vector3 startPosition = meteor.transform.position;
            Vector3 targetPostion = selectedUnit.transform.position;
            float timer = 0;
            do
            {
                meteor.transform.GetChild(2).Rotate(Vector3.forward, 460 * Time.deltaTime);
                meteor.transform.position = Vector3.Lerp(startPosition, targetPostion, timer);
                // Time is doubled, so the lerp runs from 0 to 1 over about half a second at any
                // frame rate.
                timer += Time.deltaTime * 2;
                yield return null;
            }while (timer < 1);

            //Explode top dazzle sparks particles in all directions, scaled to screen resolution
            var explosionFX = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/Combatstate/FlashBangMeteor"), targetPostion, Quaternion.identity);
            var pes = explosionFX.transform.GetComponentsInChildren<ParticleEmitter>();
            foreach (var pe in pes)
            {
                pe.minSize = Screen.width * 0.1f;
                pe.maxSize = Screen.width * 0.2f;
            }
            //Damage / destroy all units in a cross pattern around impact

            //Get coordinates of the center of cross
            int centerRow = (int)selectedUnit.currentTile.tileArrayCoordinates.x;
            // tileArrayCoordinates.x is the first index into combatTiles and .y is the second. The
            // names targetCol and targetRow below are swapped relative to this but are used
            // consistently.
            int centerCol = (int)selectedUnit.currentTile.tileArrayCoordinates.y;

            for (int xOffset = -1;  xOffset <= 1; xOffset++)
            {
                var targetCol = centerRow + xOffset;     //Horizontal arm of the cross

                for (int yOffset = -1; yOffset <= 1; yOffset++)
                {
                    // Keeping only offsets where one component is zero gives the centre plus four
                    // orthogonal tiles, five in all; diagonals are skipped.
                    if (xOffset == 0 || yOffset == 0)         //Limit this loop to just either horizontal or vertical offsets  (+ pattern)
                    {
                        var targetRow = centerCol + yOffset;

                        // Tiles on the board edge drop the arms that fall off the grid instead of
                        // indexing out of range.
                        if (IsValidCombatCoordinate(targetCol, targetRow ))
                        {
                            var u = combatTiles[targetCol, targetRow].unitOnThisTile;

                            if (u != null )
                            {
                                //Do damage or destroy this unit
                                master.StartCoroutine(LowerHP(u, TuningParameters.METEOR_DAMAGE, 0, 0, false));
                            }
                        }
                    }
                }
            }

            //Poof the meteor out
            UnityEngine.Object.Destroy(meteor);

            //Wait for damage animation before ending this card
            yield return new WaitForSeconds(0.625f);

            //Effect resolved
            cardEffectSuccess = true;
        }
        else
        {
            //Cancelled or no valid unit could be targeted
            cardEffectSuccess = false;
        }

        //Check if player swiped at least three units, as that's an achievemnent
        if (enemiesHitByMeteor >= 3)
        {
            AchievementManager.Instance().UnlockAchievement(AchievementManager.AchievementType.achievement_meteor_strike);
        }

        //Tell destructors of units that we are done with the card
        meteorStriking = false;
    }
    #endregion Meteor effect

    #region Resurrect card (global wrapper)
    private IEnumerator Resurrect(bool playerCard)
    {
        Unit.Type ressurectType = Unit.Type.Initial;
        Casualty casualtyToResurrect = null;

        // The player card starts at phase 1 (choose a type); the AI skips straight to phase 2.
        // Phase 0 means cancelled and ends the loop with failure, and phase 4 means done.
        int phase = playerCard ? 1 : 2;     //Start by asking which type AI should summon, but ask player for position
        bool isDone = false;
        while (!isDone)
        {
            int previousPhase = phase;

            #region phase == 1  Centralized player input
            if (phase == 1)
            {
                //Decide which type of unit will be resurrected
                if (playerCard)
                {
                    //Create a filter func for unit type
                    Predicate<Unit.Type> typeFilter = (Unit.Type t) =>
                    {
                        //Go over casualties and see if any of them is of type t
                        foreach (var f in playerCasualties)
                        {
                            if (t == f.type)
                            {
                                //Found a casualty of type t
                                return true;
                            }
                        }

                        //If we've gotten this far, the chosen type has no casualties to resurrect
                        return false;
                    };

                    // A type is offered only if at least one player casualty has that type.
                    yield return master.StartCoroutine(PlayerSelectUnitType(typeFilter, "Resurrect"));
                    ressurectType = lastPlayerSelectedUnitType;
                }
            
                //Proceed only if the player didn't cancel
                if (lastPlayerSelectedUnitType != Unit.Type.Initial)
                {
                    phase++;
                }
                else
                {
                    // Cancelling type selection drops to phase 0, which leaves the loop with
                    // cardEffectSuccess false.
                    phase--;
                }
            }
            #endregion phase == 1

            #region phase == 2  Position args
            else if (phase == 2)
            {
                //Enforce isPlayerCard by taking from list
                if (playerCard)
                {
                    //Find out where to resurrect
                    Predicate<Tile> tileFilter = (Tile t) =>
                    {
                        //See if there's a casualty of type ressurectType on tile t
                        foreach (var f in playerCasualties)
                        {
                            if (t == f.tile)
                            {
                                if (ressurectType == f.type)
                                {
                                    //Found a casualty of desired type located at the chosen tile
                                    return true;
                                }
                            }
                        }

                        //No casualty of ressurectType exists at tile t
                        return false;
                    };

                    // Only tiles that hold a casualty of the chosen type can be picked.
                    yield return master.StartCoroutine(PlayerSelectTile(tileFilter, "Resurrect at"));

                    //Find out what unit is at lastPlayerSelectedTile, and make sure type match
                    Tile tile = lastPlayerSelectedTile;
                    if (tile != null)
                    {
                        foreach (var f in playerCasualties)
                        {
                            if (tile == f.tile)
                            {
                                //Found a type of unit that could be on tile
                                if (ressurectType == f.type)
                                {
                                    //We got a winner
                                    casualtyToResurrect = f;
                                    // Only the first matching casualty on the tile is revived;
                                    // others of the same type on that tile stay in the list.
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    //This is not a player card -  centralized player input is skipped
                    casualtyToResurrect = enemyCasualties[UnityEngine.Random.Range(0, enemyCasualties.Count)];
                }

                //Proceed only if the player didn't cancel or no casualties are possible
                if (casualtyToResurrect != null)
                {
                    phase++;
                }
                else
                {
                    // With no casualty chosen, the player goes back to type selection. For the AI
                    // this would not advance, so the stuck check below ends the loop.
                    phase--;
                }
            }
            #endregion phase == 2

            #region phase == 3 Backs, apply position
            else if (phase == 3)
            {
                int x = (int)casualtyToResurrect.tile.tileArrayCoordinates.x;
                int y = (int)casualtyToResurrect.tile.tileArrayCoordinates.y;

                //FIRST, if new tile is occupied, move enemy there away from this tile, quickly!
                Unit alreadyOccupant = combatTiles[x, y].unitOnThisTile;
                if (alreadyOccupant != null)
                {
                    // The occupant is first pushed toward its own side's rear, then the opposite
                    // way, then up, then down. If every push fails it is killed.
                    int directionX = alreadyOccupant.playerUnit ? -1 : 1;     //Player units to be pushed back and enemy units pushed forwards. We mess with X

                    var pushedUnits = new List<Unit>();
                    if (TryPushUnits(x, y, directionX, 0, true, true, true, pushedUnits) == false)           //Try pushDirection first
                    {
                        // The list is cleared after each failed attempt so no partly collected
                        // units are moved.
                        pushedUnits.Clear();
                        directionX *= (-1);                                                             //Try reversed pushDirection then
                        if (TryPushUnits(x, y, directionX, 0, true, true, true, pushedUnits) == false)
                        {
                            pushedUnits.Clear();
                            if (TryPushUnits(x, y, 0, 1, true, true, true, pushedUnits) == false)            //Try pushing upwards
                            {
                                pushedUnits.Clear();
                                if (TryPushUnits(x, y, 0, -1, true, true, true, pushedUnits) == false)        //Try pushing downwards
                                {
                                    pushedUnits.Clear();
                                    //No luck we'll just have to go kill it
                                    master.StartCoroutine(LowerHP(alreadyOccupant, alreadyOccupant.hitPoints, CardDefenseBonus(), 0));
                                }
                            }
                        }
                    }
                    //Wait for pushbacks to complete before proceeding
                    while (!MoveUnitsOneFrame(pushedUnits))
                    {
                        yield return null;
                    }
                

                }

                //Remove casualty from appropriate list
                (playerCard ? playerCasualties : enemyCasualties).Remove(casualtyToResurrect);

                //Add units at the right position
                Unit resurrectedUnit = AddUnitToBattlefield(casualtyToResurrect.type, 2, x, y, playerCard);

                //Add double damage marker if needed
                if (playerDoubleDamage > 0)
                    AddDoubleDamageIcon(resurrectedUnit);

                //Display the effect
                resurrectedUnit.CreateHPBar();
                resurrectedUnit.RefreshHPBarScale();

                UnityEngine.Object.Instantiate(Resources.Load("Prefabs/CombatState/ResurrectParticle"), resurrectedUnit.transform.position - new Vector3(0, 0, 75), Quaternion.Euler(new Vector3(0, 0, 0)));

                //Proceed to next phase
                phase++;
            }
            #endregion phase == 3

            else  //Done
            {
                isDone = true;
            }

            //This function is being run in parallell and will refuse to tick if it becomes stuck
            if (previousPhase >= phase && playerCard == false && isDone == false)
            {
                Debug.LogError("AI got stuck in phase " + previousPhase + " of Card Resurrect");
                isDone = true;
            }
        }

        //End
        cardEffectSuccess = phase > 0;
    }
    #endregion Resurrect effect


    #region Damage label
    void UpdateDoubleDamageIcons()
    {
        foreach (var u in playerUnits)
        {
            //If units don't have the marker, but should - add it
            if (u.doubleDamageIcon == null && playerDoubleDamage > 0)
            {
                // Icons are added or destroyed to match whether playerDoubleDamage is still
                // active.
                AddDoubleDamageIcon(u);
            }
            //If units have the marker but shouldn't - remove it
            else if (u.doubleDamageIcon != null && playerDoubleDamage <= 0)
            {
                UnityEngine.Object.Destroy(u.doubleDamageIcon);
            }
        }
    }

    void AddDoubleDamageIcon(Unit u)
    {
        //Instantiate marker above unit, also child it so it will move with the unit
        u.doubleDamageIcon = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/CombatState/DoubleDamage"), new Vector3(u.transform.position.x, u.transform.position.y + (u.willNotMoveOneTurn ? 0 : 50), u.transform.position.z - 150), Quaternion.Euler(90, 180, 0));
        // Parenting makes the icon follow the unit and be destroyed with it.
        u.doubleDamageIcon.transform.parent = u.transform;
        u.doubleDamageIcon.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
    }

    IEnumerator AddDamageLabel(float waitTime, string text, Vector3 position)
    {
        yield return new WaitForSeconds(waitTime);

        var hitDamage = Master.FONT1.addTextInstance(text, 0, 0, 1.1f * Master.uiScale2, 0, Color.white);
        Vector3 hitDamageOffset = new Vector3(0, 100, 0);
        Vector3 tempPos = Camera.main.WorldToScreenPoint(position + hitDamageOffset);
        // Screen y is flipped and negated to match the text system's top-down coordinates.
        hitDamage.position = new Vector3( tempPos.x, -(Screen.height - tempPos.y), 0);

        // A three-character label can only be a one-digit base plus a signed one-digit bonus, such
        // as "2+1" or "2-1". Labels of any other length keep the plain colour, so two-digit values
        // never get the bonus colouring.
        if (hitDamage.text.Length == 3)
        {
            Color[] hitDamageColors = new Color[3];
            hitDamageColors[0] = Color.white;
            // A '+' in the middle marks extra damage and gets the damage colour; anything else is
            // taken as a defence reduction.
            if (hitDamage.text[1] == '+')
            {
                hitDamageColors[1] = damageBonusColor;
                hitDamageColors[2] = damageBonusColor;
            }
            else
            {
                hitDamageColors[1] = defenseBonusColor;
                hitDamageColors[2] = defenseBonusColor;
            }
            hitDamage.colors = hitDamageColors;
            hitDamage.setColorPerLetter(hitDamageColors);
        }
        damageLabels.Add(new DamageLabel(hitDamage, 1.5f));
    }
    #endregion Damage label

    #region Ressurect effect


    void RotateBackToFrontDelayed(Unit unit)
    {
        //Proceed only if unit is still alive
        if (unit != null)
        {
            //Calculate target position. Targeting is the same no matter who the unit belongs to ( so it's merged in this implementation )
            Vector3 assumeFrontDirection = new Vector3(unit.playerUnit ? 1 : -1, 0, 0);

            //Face back at the midle of our side of the battlefield, played for cosmetic purposes
            master.StartCoroutine(unit.RotateToTarget(unit.currentTile.tileArrayCoordinates + assumeFrontDirection));
        }
    }
    #endregion Ressurect effect

    /// <summary>
    /// The guard towers near the battle open it with a volley from the player's base: 1 damage to
    /// each of up to count different enemy units.
    /// </summary>
    IEnumerator FireArrowsToUnits(int count)
    {
        //Give the grid time to drop into place
        yield return new WaitForSeconds(1f);

        List<Unit> targets = new List<Unit>();
        for (int i = 0; i < count; i++)
        {
            Unit target = SelectRandomUnit(enemyUnits, u => !targets.Contains(u));
            if (target == null)
                break;

            targets.Add(target);
            master.StartCoroutine(target.ShootArrow(0, target.transform.position, baseLeft.transform.position, 1.5f));
            master.StartCoroutine(LowerHP(target, 1, 0, 0.7f));
        }
    }

    #region LowerHP (global wrapper)
    IEnumerator LowerHP( Unit unit, int damage, int extraDamage, float waitTime, bool predictedDamage = false )
    {
        if (!unit.CanBeDamaged())
        {
            damage = 0; extraDamage = 0; 
        }

        string hitSound = string.Empty;
        string deathSound = string.Empty;
        bool killedUnit = false;
        // The bonus is the caller's extra damage minus the card defence bonus and may be negative;
        // it is forced to zero when the unit cannot be damaged. Example: damage 2, extraDamage 1,
        // defence bonus 2 gives bonus -1, actualDamage 1 and the label "2-1".
        int bonus = unit.CanBeDamaged() ? extraDamage - CardDefenseBonus() : 0;
        // Damage never goes below zero, so a defence bonus larger than the hit only zeroes it and
        // never heals the unit.
        int actualDamage = Mathf.Max(damage + bonus, 0);

        if (waitTime > 0)
        {
            yield return new WaitForSeconds(waitTime);
        }

        if (unit != null)
        {
            string damageString = damage.ToString();
            if (bonus > 0)
                damageString = damageString + '+' + bonus;
            else if (bonus < 0)
                damageString = damageString + bonus;

            if (actualDamage > 0 && unit.playerUnit)
            {
                unitsLostHealth = true;
            }
            if (actualDamage > 0)
            {
                //First we have to check if the hitpoints would go to zero from being damaged
                killedUnit = unit.hitPoints > 0;

                unit.Damage( actualDamage, predictedDamage);

                //Then we check if hitpoint would still be more than zero to see if the unit got killed
                killedUnit = killedUnit && !(unit.hitPoints > 0);

                //Add sound info
                int variance = 0;
                if (unit.playerUnit)
                {
                    variance = UnityEngine.Random.Range(1, 4);
                    hitSound = "Man Hit " + variance;

                    variance = UnityEngine.Random.Range(1, 3);
                    deathSound = "Man Dying " + variance;

                }
                else
                {
                    variance = UnityEngine.Random.Range(1, 3);
                    hitSound = "Monster Hit " + variance;

                    variance = UnityEngine.Random.Range(1, 3);
                    deathSound = "Monster Dying " + variance;
            }
                SoundManager.Instance().PlayDelayedSoundClip(hitSound);

                GameObject bloodHit = null;
                //When fighting Monsters we use different particles when damaged
                if (enemyUnits.Contains(unit) && FIGHTING_MONSTER)
                {
                    //Use other particle
                    bloodHit = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/CombatState/Slash2"), unit.transform.position - new Vector3(0, 0, 70), Quaternion.identity);
                    bloodHit.transform.eulerAngles = new Vector3(314, 180, 180);
                }
                else
                {
                    //Use another one
                    bloodHit = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/CombatState/Slash1"), unit.transform.position - new Vector3(0, 0, 70), Quaternion.identity);
                    bloodHit.transform.eulerAngles = new Vector3(314, 180, 180);
                    }
                UnityEngine.Object.Destroy(bloodHit, 2.0f);
            }
            //Spawn Damage label
            master.StartCoroutine(AddDamageLabel(0, damageString.ToString(), unit.transform.position));
        }

        //Remove unit if it died AND play end animation
        if (unit != null && killedUnit)
        {
            // The unit turns toward its own tile coordinates before the death animation plays.
            master.StartCoroutine(unit.RotateToTarget(unit.currentTile.tileArrayCoordinates));        

            unit.PlayAnimation(Unit.AnimationType.Die);
            
            //Reward emperor for killing enemy
            if (!unit.playerUnit)
            {
                // Kill rewards add command and redraw points, then clamp to the emperor's maximums
                // so extra kills cannot push them past the cap.
                remainingPlayerActions += EmperorManager.Instance().CommandRewardForKill();
                remainingPlayerDiscardActions += EmperorManager.Instance().RedrawRewardForKill();
                remainingPlayerActions = Mathf.Clamp(remainingPlayerActions, 0, EmperorManager.Instance().MaxCommand());
                remainingPlayerDiscardActions = Mathf.Clamp(remainingPlayerDiscardActions, 0, EmperorManager.Instance().MaxRedraws());
            }

            //Play sound clip 'when man/monster' dies
            SoundManager.Instance().PlayDelayedSoundClip(deathSound, true, 0.5f);
        }

        //Fetch death status  in reference to the sides so we can run same subsequent code regardless of victim origin
        bool wasPlayerKilled = unit != null && killedUnit && playerUnits.Contains(unit);
        // These flags are computed before the unit is removed from its team list below, so
        // Contains still reflects which side it was on.
        bool wasEnemyKilled = unit != null && killedUnit && enemyUnits.Contains(unit);

        if (wasPlayerKilled)
        {
            playerUnits.Remove(unit);   //Remove from respective team list

            //Unclaim tile location in array
            if (unit.currentTile != null && unit.currentTile.unitOnThisTile == unit)
            {
                unit.currentTile.unitOnThisTile = null;
            }

            // The casualty keeps the tile it died on; Resurrect later uses this tile as the
            // revival spot.
            playerCasualties.Add(new Casualty(unit.type, unit.currentTile));
        }
        else if (wasEnemyKilled)
        {
            enemyUnits.Remove(unit);

            //Unclaim tile location in array
            if (unit.currentTile != null && unit.currentTile.unitOnThisTile == unit)
            {
                unit.currentTile.unitOnThisTile = null;
            }

            enemyCasualties.Add(new Casualty(unit.type, unit.currentTile));
        }

        //End
        yield return new WaitForSeconds(0.4f);

        //Destroy corpses after a delay, also spawn ghost particle effect
        if (unit != null && wasPlayerKilled)
        {
            yield return new WaitForSeconds(0.2f);

            // Checked again after the wait because the object may have been destroyed elsewhere
            // while this coroutine was suspended.
            if(unit != null)
            {
               if(Quality.LEVEL == Quality.QualityType.Medium || Quality.LEVEL == Quality.QualityType.High)
               {
                  UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/CombatState/EnemySoul"), unit.transform.position - new Vector3(0, 0, 70), Quaternion.identity);    
               }
               unit.Destroy();
            }
        }

        if (unit != null && wasEnemyKilled)
        {
            if(Quality.LEVEL == Quality.QualityType.Medium || Quality.LEVEL == Quality.QualityType.High)
            {
               GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/CombatState/EnemyDie"), unit.transform.position - new Vector3(0, 0, 70), Quaternion.identity);
               go.transform.eulerAngles = new Vector3(314, 180, 180);
               UnityEngine.Object.Destroy(go, go.GetComponent<ParticleSystem>().duration);
            }
            yield return new WaitForSeconds(0.2f);

            //Count enemies hit by the meteor
            if (meteorStriking)
            {
                // This counter is only read by Meteor after its own 0.625 s wait. An enemy kill
                // resolves after 0.4 s + 0.2 s = 0.6 s, so it is counted just before Meteor reads
                // the total.
                enemiesHitByMeteor++;
            }

            if (unit != null)
                unit.Destroy();
        }
    }
    #endregion LowerHP

    #region Generic stuff
    //Simple function to fetch units surrounding a tile
    List<Tile> GetAdjacentTiles(Tile tile, bool includeDiagonalOnes)
    {
        //Array to return units within
        List<Tile> units = new List<Tile>(includeDiagonalOnes ? 8 : 4);

        //Tiles of the combat grid are addressed with an X and Y coordinate. Let's loop the offsets around the center tile

        int centerRow = (int)tile.tileArrayCoordinates.x;
        // Same index convention as the meteor cross: x is the first array index.
        int centerCol = (int)tile.tileArrayCoordinates.y;

        for (int xOffset = -1; xOffset <= 1; xOffset++)
        {
            var targetRow = centerRow + xOffset;

            for (int yOffset = -1; yOffset <= 1; yOffset++)
            {
                var targetCol = centerCol + yOffset;

                //The target position is the center - don't include that one...
                if (xOffset == 0 && yOffset == 0)
                {
                    continue;
                }

                //If target position is valid
                if (IsValidCombatCoordinate(targetRow, targetCol))
                {

                    //Unit is in next to target on whole numbers basis and can be included. or is it diagonal to target?
                    if (includeDiagonalOnes || (Mathf.Abs(xOffset) != 1 || Mathf.Abs(yOffset) != 1))
                    {
                        units.Add(combatTiles[targetRow, targetCol]);
                    }
                }
            }
        }

        return units;
    }
    #endregion Generic stuff

    #region Tutorial

    void TutorialBehaviour()
    {
        if (Tutorial.CheckForMessageCLosedAndReset())
        {
            if (Tutorial.state == Tutorial.State.STEP_11b)
            {
                ChangeTutorialState(Tutorial.State.STEP_12);
    }
            else if (Tutorial.state == Tutorial.State.STEP_12)
            {
                ChangeTutorialState(Tutorial.State.STEP_12b); 
            }
            else if (Tutorial.state == Tutorial.State.STEP_12b)
            {
                string message = "Tap Next turn";
                Tutorial.ShowHint(message);
            }
            else if (Tutorial.state == Tutorial.State.STEP_13)
            {
                ChangeTutorialState(Tutorial.State.STEP_13b); 
            }
            else if (Tutorial.state == Tutorial.State.STEP_13b)
            {
                master.StartCoroutine(TutorialSelectMountedMove());
            }
            else if (Tutorial.state == Tutorial.State.STEP_17)
            {
                ChangeTutorialState(Tutorial.State.STEP_17a);
            }
            else if (Tutorial.state == Tutorial.State.STEP_17a)
            {
                ChangeTutorialState(Tutorial.State.STEP_17b);
            }
            else if (Tutorial.state == Tutorial.State.STEP_18)
            {
                master.StartCoroutine(TutorialSelectBountyCard());
            }
            else if (Tutorial.state == Tutorial.State.STEP_19b)
            {
                ChangeTutorialState(Tutorial.State.STEP_19c);
            }
            else if (Tutorial.state == Tutorial.State.STEP_19d)
            {
                ChangeTutorialState(Tutorial.State.STEP_20);
            }
            else if (Tutorial.state == Tutorial.State.STEP_20b)
            {
                ChangeTutorialState(Tutorial.State.STEP_20c);
            }
            else if (Tutorial.state == Tutorial.State.STEP_20c)
            {
                SelectSpoils();
            }
        }
    }

    IEnumerator TutorialSelectMountedMove()
    {
        while (CardManager.Instance().CardsAreMoving())
        {
            yield return null;
        }

        int index = -1;
        // The hand is scanned over four slots; every card except the target type is disabled so
        // the player can only play the taught card.
        for (int i = 0; i < 4; i++)
        {
            Card card = CardManager.Instance().GetCardInHand(i);
            if (card != null)
            {
                if (card.CardType == Card.Type.Mounted_move)
                {
                    card.TutorialDisabled = false;
                    index = i;
                }
                else
                {
                    card.TutorialDisabled = true;
                }
            }
        }
        string message = "Tap and then play the\nCavalry Move card";
        Tutorial.ShowHint(message);

        // This assumes a Mounted_move card is in the hand; the tutorial deal in STEP_11b makes
        // sure it is. With index still -1, GetCardInHand gets -1.
        Vector2 position = GameObject.Find("DeckCamera").camera.WorldToScreenPoint(CardManager.Instance().GetCardInHand(index).go.transform.position);
        // The arrow is placed just above the card: the y is flipped to the top-down screen space
        // and shifted up by 5% of screen height.
        position.y = Screen.height - position.y - Screen.height * 0.05f;
        Tutorial.ShowArrow(position, 90);

        yield return null;
    }

    IEnumerator TutorialSelectBountyCard()
    {
        while (CardManager.Instance().CardsAreMoving())
        {
            yield return null;
        }

        string message = "Tap and then play the\nMagical Bounty card.";
        Tutorial.ShowHint(message);

        int index = -1;
        for (int i = 0; i < 4; i++)
        {
            Card card = CardManager.Instance().GetCardInHand(i);
            if (card != null)
            {
                if (card.CardType == Card.Type.Bounty)
                {
                    card.TutorialDisabled = false;
                    index = i;
                }
                else
                {
                    card.TutorialDisabled = true;
                }
            }
        }

        // Relies on the Bounty card dealt in STEP_11b still being in the hand.
        Vector2 position = GameObject.Find("DeckCamera").camera.WorldToScreenPoint(CardManager.Instance().GetCardInHand(index).go.transform.position);
        position.y = Screen.height - position.y - Screen.height * 0.05f;
        Tutorial.ShowArrow(position, 90);

        yield return null;
    }

    void ChangeTutorialState(Tutorial.State nextState)
    {
        Tutorial.state = nextState;
        switch (nextState)
        {
            case Tutorial.State.STEP_11b:
                string message = "Ah, glorious combat!\nBattles are essential to our survival;\nthis one is not the last one we will see.\nCombat is a highly tactical affair. Only with\nsuperior insight and wit can we hope to\nlimit our losses - and live to fight another day!";
                Tutorial.ShowMessage(message);

                // The enemy roster and the hand are fixed so the scripted steps (cavalry charge,
                // archer kill, bounty) always happen the same way.
                Profile.enemyMonsters = new List<UnitOutOfCombat>();
                Profile.enemyMonsters.Add(new UnitOutOfCombat(Unit.Type.Monster_Archer));
                Profile.enemyMonsters.Add(new UnitOutOfCombat(Unit.Type.Monster_Cavalry));  //Make sure the second monster is a walking target

                CardManager.Instance().RemoveAllCards();
                CardManager.Instance().AddCard(Card.Type.Bounty);
                CardManager.Instance().AddCard(Card.Type.Mounted_move);
                CardManager.Instance().AddCard(Card.Type.Grit);
                CardManager.Instance().AddCard(Card.Type.Strife);

                // Every card starts disabled; later steps enable only the card being taught.
                foreach (Card card in CardManager.Instance().cards)
                {
                    card.TutorialDisabled = true;
                }
                break;
            case Tutorial.State.STEP_12:
                message = "But I do not take you for a fool, my\nlord - I know you are well aware of the\nrealities of war. We will lose men. We\nwill lose cities. And we will, eventually, all\nlose our lives. I say we show them - through strength\nof steel - that we will not go down without a fight!";
                Tutorial.ShowMessage(message);
                break;
            case Tutorial.State.STEP_12b:
                message = "Have faith in your troops, sire.\nThey are highly trained and able, and\nwill move and attack on their own\naccord.\n\nYou can see for yourself. Tap Next turn now.";
                Tutorial.ShowMessage(message);
                break;
            case Tutorial.State.STEP_13:
                message = "Simply charging forward without\nguidance will obviously not be enough.\nIt is up to you to command your troops,\nand lead them to victory. That's why we use cards.\nEach card represents a special command, tactical\nbonus or powerful spell.";
                Tutorial.ShowMessage(message);
                break;
            case Tutorial.State.STEP_13b:
                message = "Luck favors the bold, sire. We must\ncharge ahead!\nIf we command our cavalry to charge -\nusing our Cavalry Move card - it can make short\nwork of that enemy archer!\nPlay the Cavalry Move card to give the command.";
                Tutorial.ShowMessage(message);
                break;
            case Tutorial.State.STEP_14:
                Tutorial.HideArrow();
                Tutorial.CloseHint();
                CardManager.Instance().DisableBackButton();
                break;
            case Tutorial.State.STEP_15:
                // Fixed tiles [3,3] and [5,5] assume the scripted layout; the arrow sits 25 units
                // below the tile centre.
                Vector2 arrowPos = Camera.main.WorldToScreenPoint(combatTiles[3, 3].transform.position - new Vector3(0, 25, 0));
                arrowPos.y = Screen.height - arrowPos.y;
                Tutorial.ShowArrow(arrowPos, 270);
                break;
            case Tutorial.State.STEP_16:
                arrowPos = Camera.main.WorldToScreenPoint(combatTiles[5, 5].transform.position - new Vector3(0, 25, 0));
                arrowPos.y = Screen.height - arrowPos.y;
                Tutorial.ShowArrow(arrowPos, 270);
                break;
            case Tutorial.State.STEP_17:
                Tutorial.HideArrow();
                message = "You have commanded, spent the\npoint, and your soldier obeyed!\nEvery turn, you get one command point\nback. Most cards cost 1 command point.\nNote how we have just spent one for Cavalry Move,\nand have one left.";
                Tutorial.ShowMessage(message);
                break;
            case Tutorial.State.STEP_17a:
                message = "You have a whole deck of cards!\nEach turn, you draw four new cards\nfrom this deck, while played cards are\nplaced in the discard pile. If you have no more cards\nto draw from, the cards in the discard are shuffled\nand turned into a new deck for you.";
                Tutorial.ShowMessage(message);
                break;
            case Tutorial.State.STEP_17b:
                string hint = "Tap Next turn and\nwitness the melee";
                Tutorial.ShowHint(hint);
                break;
            case Tutorial.State.STEP_18:
                Tutorial.CloseHint();
                message = "Spectacular! Glorious!\n\nThe other one is in range of our archer\nand victory is assured. I suggest you play the\nMagical Bounty Spell card now. Since victory is\ncertain, we will get extra material after the battle!";
                Tutorial.ShowMessage(message);
                break;
            case Tutorial.State.STEP_19:
                CardManager.Instance().DisableBackButton();
                Tutorial.CloseHint();
                Tutorial.HideArrow();
                break;
            case Tutorial.State.STEP_19b:
                hint = "That will give us 25 materials and 1 Gem\nafter the battle to further boost our\neconomy. Each unit behaves differently.\nThe archer, for instance, can deliver a powerful\nblow from afar. I can show you - tap on the archer\nto see the way it will behave!";
                Tutorial.ShowMessage(hint);
                break;
            case Tutorial.State.STEP_19c:
                arrowPos = Camera.main.WorldToScreenPoint(combatTiles[4, 1].transform.position);
                arrowPos.y = Screen.height - arrowPos.y;
                Tutorial.ShowArrow(arrowPos, 90);
                hint = "Select the archer and\ninspect his attack pattern";
                Tutorial.ShowHint(hint);
                break;
            case Tutorial.State.STEP_19d:
                Tutorial.HideArrow();
                Tutorial.CloseHint();
                message = "He will not move, sire, since he\nalready has a target in his sights!\n\nThe enemy cavalry is a guaranteed kill -\nthe archer does 3 damage at range, easily\noverpowering the enemy's measly 2 hitpoints.";
                // This overload takes an extra first argument, 0.088, which the other messages do
                // not pass.
                Tutorial.ShowMessage(0.088f, message);
                break;
            case Tutorial.State.STEP_20:
                Tutorial.HideArrow();
                hint = "Tap Next turn and\nthe archer will fire";
                Tutorial.ShowHint(hint);
                break;
            case Tutorial.State.STEP_20b:
                message = "Your first victory!\nLet us hope that it will not be your last...\n\nAfter each victory, you will get the\nprivilege of choosing a new card to add to your deck.\nChoose wisely - using the right cards in battle\nis essential in defeating the monsters.";
                Tutorial.ShowMessage(message);
                break;

            case Tutorial.State.STEP_20c:
                message = "Your first victory!\nLet us hope that it will not be your last...\nAfter each victory, you will get the\nprivilege of choosing a new card to add to your deck.\nChoose wisely - using the right cards in battles\nis essential in defeating the monsters.";
                Tutorial.ShowMessage(message);
                break;

        }
    }
    #endregion Tutorial
}
