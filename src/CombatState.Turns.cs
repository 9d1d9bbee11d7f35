/*
 * Runs the combat turn cycle as a mode machine. ChangeMode is the central transition: entering a
 * movement mode pushes units forward, entering Player_Cards refills actions and cards and starts
 * the player's turn, and entering an attack mode calls StartAttack. StartAttack launches the
 * FindTargetAndAttackIt coroutine, which resolves each unit's attack pattern against combatTiles,
 * hits units or the opposing end zone, and clears unitsAttacking when it finishes. EndAttack and
 * ChangeModeIfPossible consult CheckIfBattleIsOver, whose CalculateSurvivors writes survivors and
 * revived casualties into Profile, shows the result and tears down the UI. The shared state is
 * currentMode, the two unit lists, both end-zone hit points and the one-shot bonus counters that
 * are consumed and zeroed.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

public partial class CombatState : GameState
{
    /// <summary>
    /// Starts one attack phase for the side whose attack mode is current. unitsAttacking is raised
    /// here and lowered only at the end of FindTargetAndAttackIt, so other code can poll it to
    /// learn when the attack is finished.
    /// </summary>
    void StartAttack()
    {
        int attacks = 1;

        this.unitsAttacking = true;

        if (currentMode == Mode.Player_Attack)
        {
            // Bonus attacks are used up by this phase: with additionalPlayerAttacks at 2 the
            // coroutine runs 3 passes, and the counter is back to 0 for the next turn.
            attacks += additionalPlayerAttacks;
            additionalPlayerAttacks = 0;
            master.StartCoroutine(FindTargetAndAttackIt(playerUnits, attacks));
        }
        else if (currentMode == Mode.Enemy_Attack)
        {
            attacks += additionalEnemyAttacks;
            additionalEnemyAttacks = 0;
            master.StartCoroutine(FindTargetAndAttackIt(enemyUnits, attacks));
        }
    }

    /// <summary>
    /// Advances the turn after an attack. The player's attack hands over to enemy movement through
    /// ChangeModeIfPossible, which can skip that phase. The enemy's attack goes straight to the
    /// player's card phase through ChangeMode.
    /// </summary>
    void EndAttack()
    {
        // CheckIfBattleIsOver can switch currentMode to battleDone through CalculateSurvivors,
        // which is why the mode is read again right after the call.
        CheckIfBattleIsOver();
        if (currentMode != Mode.battleDone)
        {
            if (currentMode == Mode.Player_Attack)
            {
                ChangeModeIfPossible(Mode.Move_Enemy_Units);
            }
            else if (currentMode == Mode.Enemy_Attack)
            {
                ChangeMode(Mode.Player_Cards);
            }
        }
    }

    /// <summary>
    /// Resets per-turn state for the side whose turn begins. ChangeMode calls this with false when
    /// entering Move_Enemy_Units and with true when entering Player_Cards.
    /// </summary>
    private void OnStartTurn(bool player)
    {
        if (player)
        { // Destroy any shield effects in the player tiles
            // Shield effect objects exist only for the player's side here; they are destroyed and
            // the list emptied so none carry into the new turn.
            foreach (GameObject shieldEffect in this.shieldEffects)
            {
                UnityEngine.Object.Destroy(shieldEffect);
            }
            shieldEffects.Clear();
        }

        // Reset unit properties
        foreach (Unit unit in player ? playerUnits : enemyUnits)
        {
            // Invulnerability, the moved flag and the hold-still flag last a single turn, so they
            // are cleared for this side only.
            unit.isInvulnerable = false;
            unit.HasMovedThisTurn = false;
            unit.WillNotMoveOneTurn(false);
        }

        // Reduce double damage by one turn
        if (player)
        {
            // Mathf.Max stops the counter at zero: 2 becomes 1, 1 becomes 0, and 0 stays 0. Only
            // the player counter counts down here, matching the attack code that reads it only for
            // player units.
            playerDoubleDamage = Mathf.Max(0, playerDoubleDamage - 1);
            UpdateDoubleDamageIcons();
        }

        // Reduce paralysis by one turn
        foreach (Unit unit in player ? enemyUnits : playerUnits)
        {
            // Paralysis belongs to the opposing side and is counted down whenever this side's turn
            // starts.
            unit.paralyzedForTurns--;
        }

        if (player)
        { // Save at the beginning of the combat turn, so we prevent "save scumming", i.e. undo moves that didn't end well
            // The combat is written and flushed before any card of the new turn can be played, so
            // reloading restores the state from the start of the turn.
            Profile.SaveCombat(this);
            Profile.Flush();
        }
    }

    /// <summary>
    /// Coroutine that performs `attacks` passes over the given units. Each pass waits 0.2 s, then
    /// every unit that CanAttack scans its attackArea. Each opposing unit found on a marked cell is
    /// attacked one at a time, and the loop waits for the unit's attack to end before moving to the
    /// next target. Afterwards, if the unit stands close enough to the opposing end zone, it also
    /// strikes that zone. The method ends with a 0.7 s wait and then clears unitsAttacking.
    /// </summary>
    IEnumerator FindTargetAndAttackIt(List<Unit> units, int attacks)
    {
        int variance = 0;
        string attackSound = string.Empty;
        int attackCount = 0;

        while (attackCount < attacks)
        {
            yield return new WaitForSeconds(0.2f);

            foreach (Unit unit in units)
            {
                // The clip name depends on the unit type; the monster types add a random numeric
                // suffix.
                if (unit.type == Unit.Type.Swordsman)
                {
                    attackSound = "Sword Attack";
                }
                else if (unit.type == Unit.Type.Cavalry)
                {
                    attackSound = "Spear Attack";
                }
                else if (unit.type == Unit.Type.Archer)
                {
                    attackSound = "Arrow Shoot";
                }
                else if (unit.type == Unit.Type.Monster_Archer)
                {
                    attackSound = "Arrow Shoot";
                }
                else if (unit.type == Unit.Type.Monster_Cavalry)
                {
                    // Random.Range with int arguments excludes the upper bound, so variance is 1
                    // or 2 and the clip is "Monster Attack1" or "Monster Attack2".
                    variance = UnityEngine.Random.Range(0x01, 3);
                    attackSound = "Monster Attack" + variance;
                }
                else if (unit.type == Unit.Type.Monster_Swordsman)
                {
                    variance = UnityEngine.Random.Range(0x01, 3);
                    attackSound = "Monster Attack" + variance;
                }
                else if (unit.type == Unit.Type.Monster_SuperSwordsman)
                {
                    variance = UnityEngine.Random.Range(0x01, 3);
                    attackSound = "Monster Attack" + variance;
                }

                if (unit.CanAttack())
                { // Make the unit rotate to face the direction of the attack, iterating into its attack range

                    // Grid coordinates are stored as floats in tileArrayCoordinates and are
                    // truncated to ints for indexing combatTiles.
                    int unitX = (int)unit.currentTile.tileArrayCoordinates.x;
                    int unitY = (int)unit.currentTile.tileArrayCoordinates.y;

                    int y = 0;
                    // attackArea is indexed [row y, column x] and centred on the unit: index
                    // GetLength/2 in each dimension is the unit's own tile. For a 3-row, 5-column
                    // area, y runs over unitY-1..unitY+1 and columns over unitX-2..unitX+2.
                    while (y < unit.attackArea.GetLength(0))
                    {
                        int x = 0;
                        while (x < unit.attackArea.GetLength(1))
                        {
                            // For enemy units the tile offset is mirrored while the cell read
                            // stays attackArea[y, x], so the same pattern faces the other way.
                            // With 5 columns, enemy cell x=0 maps to tile unitX+2, whereas for a
                            // player unit it maps to unitX-2.
                            int actualX = unit.playerUnit ? x : unit.attackArea.GetLength(1) - x - 1;
                            int combatTilesX = unitX + actualX - unit.attackArea.GetLength(1) / 2;
                            int combatTilesY = unitY + y - unit.attackArea.GetLength(0) / 2;

                            // Cells that fall outside the combat grid are ignored, so units at the
                            // edge simply have a partial pattern.
                            if (combatTilesX < 0 || combatTilesX >= combatTiles.GetLength(0) ||
                                 combatTilesY < 0 || combatTilesY >= combatTiles.GetLength(1))
                            {
                                // Skip this tile if outside the combat tiles
                            }
                            else if (unit.attackArea[y, x] == 1
                                || unit.attackArea[y, x] == 2)
                            {
                                Unit targetUnit = combatTiles[combatTilesX, combatTilesY].unitOnThisTile;
                                // A target must exist, belong to the other side and pass
                                // CanBeAttacked; allies and untargetable units on marked cells are
                                // passed over.
                                if (targetUnit != null
                                    && targetUnit.playerUnit != unit.playerUnit
                                    && targetUnit.CanBeAttacked())
                                {
                                    // Rotation runs as its own coroutine, concurrently with the
                                    // animation and damage started below.
                                    master.StartCoroutine(unit.RotateToTarget(combatTiles[combatTilesX, combatTilesY].tileArrayCoordinates));

                                    //Playing attack animation
                                    //We check if its a melee or ranged attack
                                    bool melee = false;
                                    // A grid distance under 2 covers orthogonal neighbours (1.0)
                                    // and diagonal neighbours (about 1.41). Archers at that range
                                    // play the Melee animation and shoot no arrow; every other
                                    // case plays Attack.
                                    if (Vector2.Distance(combatTiles[combatTilesX, combatTilesY].tileArrayCoordinates, unit.currentTile.tileArrayCoordinates) < 2)
                                    {
                                        if (unit.type == Unit.Type.Archer || unit.type == Unit.Type.Monster_Archer)
                                        {
                                            melee = true;
                                            unit.PlayAnimation(Unit.AnimationType.Melee);
                                        }
                                    }
                                    if (!melee)//Play attack animation
                                    {
                                        unit.PlayAnimation(Unit.AnimationType.Attack);
                                        if (unit.type == Unit.Type.Archer || unit.type == Unit.Type.Monster_Archer)
                                        {
                                            //Make it shoot an arrow to the tile
                                            var waitTime = .50f;
                                            if (unit.type == Unit.Type.Archer)
                                            {
                                                // The arrow launch delay differs by type: 0.65 s for
                                                // Archer and 0.5 s for Monster_Archer.
                                                waitTime = .65f;
                                            }
                                            master.StartCoroutine(unit.ShootArrow(waitTime, combatTiles[combatTilesX, combatTilesY].unitOnThisTile.transform.position));
                                        }
                                    }


                                    // The clip picked above for this unit is played after a 0.5 s
                                    // delay.
                                    SoundManager.Instance().PlayDelayedSoundClip(attackSound, true, 0.5f);

                                    int damage = unit.damage;
                                    int secondaryDamage = unit.secondaryDamage;

                                    // extraDamage is the card bonus plus 1 for player units while
                                    // playerDoubleDamage is positive. For example, a
                                    // CardAttackBonus of 1 with playerDoubleDamage at 2 gives 2;
                                    // an enemy unit gets only the card bonus.
                                    int extraDamage = CardAttackBonus() + (unit.playerUnit && playerDoubleDamage > 0 ? 1 : 0);
                                    if (cavalryTypes.Contains(unit.type) && unit.HasMovedThisTurn)
                                    {
                                        extraDamage += 0;
                                    }
                                    if (unit.attackArea[y, x] == 1)
                                    {
                                        // Damage is applied by a separate LowerHP coroutine, so
                                        // this loop does not wait for the hit points to change.
                                        master.StartCoroutine(LowerHP(combatTiles[combatTilesX, combatTilesY].unitOnThisTile, damage, extraDamage, 0.7f, false));
                                    }
                                    if (unit.attackArea[y, x] == 2)
                                    {
                                        master.StartCoroutine(LowerHP(combatTiles[combatTilesX, combatTilesY].unitOnThisTile, secondaryDamage, extraDamage, 0.7f, false));
                                    }

                                    // After a fixed 0.45 s the loop polls each frame until the
                                    // unit stops attacking, or until it is gone by Unity's null
                                    // check. Only then does it rotate the unit back, which keeps
                                    // several targets in range from overlapping.
                                    yield return new WaitForSeconds(.45f); //attack animation
                                    do { yield return null; }
                                    while (unit != null && unit.IsAttacking()); // wait for the unit to not be attacking anymore before rotating to its initial facing position
                                    RotateBackToFrontDelayed(unit);
                                }
                            }
                            x++;
                        }
                        y++;

                    } // End of attack for this enemy, check damaging the HP limit now

                    // The end-zone strike below uses the unit's base damage only: neither
                    // extraDamage nor secondaryDamage is added.
                    int damages = unit.damage;
                    string damageString = damages.ToString();
                    int finalDamage = damages;

                    // Handle the damaging if not a "bladed attack"
                    if (archerTypes.Contains(unit.type))
                    {
                        if (unit.playerUnit)
                        { // Player archer or monster archer that has finished moving
                            // Player units advance toward higher x, as TryMoveForwardIfNoTarget
                            // shows. With a 3-row area (half is 1), a player archer at x=9 strikes
                            // because 10-9=1 <= 1, but one at x=8 does not.
                            if (10 - unit.currentTile.tileArrayCoordinates.x <= unit.attackArea.GetLength(0) / 2)
                            { // Monster end zone
                                // The aim point moves distanceToNest tiles forward and the same
                                // number of tiles diagonally: down in y from y>=5, up otherwise.
                                // From (9,6) the distance is 1 and the target is (10,5); both
                                // coordinates are clamped to the grid.
                                int distanceToNest = Mathf.RoundToInt(10 - unit.currentTile.tileArrayCoordinates.x);
                                Vector3 nestTargetPosition = Vector3.zero;
                                if (unit.currentTile.tileArrayCoordinates.y >= 5)
                                {
                                    nestTargetPosition = new Vector3(Mathf.Clamp(unit.currentTile.tileArrayCoordinates.x + distanceToNest, 0, 11), Mathf.Clamp(unit.currentTile.tileArrayCoordinates.y - distanceToNest, 0, 9), unit.currentTile.tileArrayCoordinates.z);
                                }
                                else
                                {
                                    nestTargetPosition = new Vector3(Mathf.Clamp(unit.currentTile.tileArrayCoordinates.x + distanceToNest, 0, 11), Mathf.Clamp(unit.currentTile.tileArrayCoordinates.y + distanceToNest, 0, 9), unit.currentTile.tileArrayCoordinates.z);
                                }

                                // The computed tile only drives facing, the arrow and the label
                                // position; the damage itself goes to EnemyEndZoneHitPoints.
                                master.StartCoroutine(unit.RotateToTarget(combatTiles[Mathf.RoundToInt(nestTargetPosition.x), Mathf.RoundToInt(nestTargetPosition.y)].tileArrayCoordinates));
                                unit.PlayAnimation(Unit.AnimationType.Attack);
                                //Make it shoot an arrow to the tile
                                var waitTime = .50f;
                                if (unit.type == Unit.Type.Archer)
                                {
                                    waitTime = .65f;
                                }

                                master.StartCoroutine(unit.ShootArrow(waitTime, combatTiles[Mathf.RoundToInt(nestTargetPosition.x), Mathf.RoundToInt(nestTargetPosition.y)].transform.position));
                                SoundManager.Instance().PlayDelayedSoundClip(attackSound, true, 0.5f);
                                SoundManager.Instance().PlayDelayedSoundClip("Monster Nest Hit", true, 0.7f);
                                yield return new WaitForSeconds(.4f);

                                // The hit points are subtracted first and clamped to 0..1000
                                // afterwards, so they can't stay negative once the label has been
                                // queued.
                                EnemyEndZoneHitPoints -= finalDamage;

                                // The label sits on the tile one column before the target, shifted
                                // 25 world units in x; for the target (10,5) that is tile (9,5).
                                Vector3 damageLabelPosition = combatTiles[Mathf.RoundToInt(nestTargetPosition.x - 1), Mathf.RoundToInt(nestTargetPosition.y)].transform.position;
                                damageLabelPosition.x += 25f;
                                master.StartCoroutine(AddDamageLabel(0f, damageString.ToString(), damageLabelPosition));
                                EnemyEndZoneHitPoints = Mathf.Clamp(EnemyEndZoneHitPoints, 0, 1000);

                                RotateBackToFrontDelayed(unit);
                                // The hit-point bars are refreshed after each end-zone hit so they
                                // show the new total.
                                UpdateHPBarMaterials();
                            }
                        }

                        if (!unit.playerUnit)// Enemy archer that has finished moving
                        {
                            // Enemy units advance toward lower x. With a 3-row area, an enemy
                            // archer at x=1 strikes because 1 <= 1.
                            if (unit.currentTile.tileArrayCoordinates.x <= unit.attackArea.GetLength(0) / 2) // Player end zone
                            {
                                // Since distanceToCity equals the unit's x, the target x always
                                // becomes 0. From (1,3) the aim point is (0,4).
                                int distanceToCity = Mathf.RoundToInt(unit.currentTile.tileArrayCoordinates.x);
                                Vector3 cityTargetPosition = Vector3.zero;
                                if (unit.currentTile.tileArrayCoordinates.y >= 5)
                                {
                                    cityTargetPosition = new Vector3(Mathf.Clamp(unit.currentTile.tileArrayCoordinates.x - distanceToCity, 0, 11), Mathf.Clamp(unit.currentTile.tileArrayCoordinates.y - distanceToCity, 0, 9), unit.currentTile.tileArrayCoordinates.z);
                                }
                                else
                                {
                                    cityTargetPosition = new Vector3(Mathf.Clamp(unit.currentTile.tileArrayCoordinates.x - distanceToCity, 0, 11), Mathf.Clamp(unit.currentTile.tileArrayCoordinates.y + distanceToCity, 0, 9), unit.currentTile.tileArrayCoordinates.z);
                                }

                                master.StartCoroutine(unit.RotateToTarget(combatTiles[Mathf.RoundToInt(cityTargetPosition.x), Mathf.RoundToInt(cityTargetPosition.y)].tileArrayCoordinates));
                                unit.PlayAnimation(Unit.AnimationType.Attack);
                                //Make it shoot an arrow to the tile
                                var waitTime = .50f;
                                if (unit.type == Unit.Type.Archer)
                                {
                                    waitTime = .65f;
                                }
                                master.StartCoroutine(unit.ShootArrow(waitTime, combatTiles[Mathf.RoundToInt(cityTargetPosition.x), Mathf.RoundToInt(cityTargetPosition.y)].transform.position));
                                SoundManager.Instance().PlayDelayedSoundClip(attackSound, true, 0.5f);
                                SoundManager.Instance().PlayDelayedSoundClip("City Hit", true, 0.7f);
                                yield return new WaitForSeconds(.4f);
                                // DamagePlayerBase is used instead of subtracting directly, so the
                                // first hit on the player's end zone can also award a strife card.
                                DamagePlayerBase(finalDamage, unit);

                                Vector3 damageLabelPosition = combatTiles[Mathf.RoundToInt(cityTargetPosition.x), Mathf.RoundToInt(cityTargetPosition.y)].transform.position;
                                master.StartCoroutine(AddDamageLabel(0f, damageString.ToString(), damageLabelPosition));
                                PlayerEndZoneHitPoints = Mathf.Clamp(PlayerEndZoneHitPoints, 0, 1000);

                                RotateBackToFrontDelayed(unit);
                                UpdateHPBarMaterials();
                            }
                        }
                    }
                    else
                    {
                        // Non-archer units don't rotate or fire. They animate where they stand,
                        // and the label is offset from their own position: +25 in x on the player
                        // side and -100 in x on the enemy side.
                        if (unit.playerUnit)
                        { // Player bladed unit that has finished moving
                            if (10 - unit.currentTile.tileArrayCoordinates.x <= unit.attackArea.GetLength(0) / 2)
                            { // Monster end zone
                                unit.PlayAnimation(Unit.AnimationType.Attack);

                                SoundManager.Instance().PlayDelayedSoundClip(attackSound, true, 0.5f);
                                SoundManager.Instance().PlayDelayedSoundClip("Monster Nest Hit", true, 0.7f);
                                yield return new WaitForSeconds(.4f);

                                EnemyEndZoneHitPoints -= finalDamage;

                                Vector3 damageLabelPosition = unit.transform.position;
                                damageLabelPosition.x += 25f;
                                master.StartCoroutine(AddDamageLabel(0f, damageString.ToString(), damageLabelPosition));
                                EnemyEndZoneHitPoints = Mathf.Clamp(EnemyEndZoneHitPoints, 0, 1000);

                                UpdateHPBarMaterials();
                            }
                        }

                        if (!unit.playerUnit)
                        { // Enemy bladed unit that has finished moving
                            if (unit.currentTile.tileArrayCoordinates.x <= unit.attackArea.GetLength(0) / 2)
                            { // Player end zone
                                unit.PlayAnimation(Unit.AnimationType.Attack);

                                SoundManager.Instance().PlayDelayedSoundClip(attackSound, true, 0.5f);
                                SoundManager.Instance().PlayDelayedSoundClip("City Hit", true, 0.7f);
                                yield return new WaitForSeconds(.4f);

                                DamagePlayerBase(finalDamage, unit);

                                Vector3 damageLabelPosition = unit.transform.position;
                                damageLabelPosition.x -= 100f;
                                master.StartCoroutine(AddDamageLabel(0f, damageString.ToString(), damageLabelPosition));
                                PlayerEndZoneHitPoints = Mathf.Clamp(PlayerEndZoneHitPoints, 0, 1000);

                                UpdateHPBarMaterials();
                            }
                        }
                    }
                }
            }
            // A pass is counted only after every unit in the list has been processed, including
            // each unit's waits for its animation.
            attackCount++;
        }

        // The final wait covers the last delayed damage and sounds before unitsAttacking tells the
        // rest of the state that the attack is over.
        yield return new WaitForSeconds(0.7f);
        this.unitsAttacking = false;
    }

    /// <summary>
    /// Awards a strife card only while PlayerEndZoneHitPoints equals 8, or 12 with
    /// GUARD_TOWER_PLAYER. For example, with the guard tower the hit at 12 grants a card and a
    /// later hit at 11 does not. The card flies from the attacker's tile as a GatheredResource kept
    /// in gatheredResources. The subtraction is unclamped here; callers clamp afterwards.
    /// </summary>
    private void DamagePlayerBase(int damage, Unit unit)
    {
        if (PlayerEndZoneHitPoints == 8 + (GUARD_TOWER_PLAYER ? 4 : 0))
        { // First hit on the undamaged city gives a strife card
            strifeCardsGained++;
            strifeCardsNotYetVisible++;
            GatheredResource resource = new GatheredResource(GatheredResource.ResourceType.STRIFES, 1, unit.currentTile.gameObject, GatheredResource.StartPosition.MEDIUM, Camera.main, null);
            resource.ShowAndMoveTo(strifeResourceTargetPosition);

            gatheredResources.Add(resource);
        }
        PlayerEndZoneHitPoints -= damage;
    }

    bool UnitHasATarget(Unit unit)
    {
        // Uses the same centring and enemy mirroring as the attack loop, and returns on the first
        // opposing unit found on a cell marked 1 or 2.
        for (int y = 0; y < unit.attackArea.GetLength(0); y++)
        {
            for (int x = 0; x < unit.attackArea.GetLength(1); x++)
            {
                // This check mirrors the pattern for enemy units like the attack loop, but it
                // ignores whether the target can be attacked.
                int actualX = unit.playerUnit ? x : unit.attackArea.GetLength(1) - x - 1;
                int combatTilesX = (int)unit.currentTile.tileArrayCoordinates.x + actualX - unit.attackArea.GetLength(1) / 2;
                int combatTilesY = (int)unit.currentTile.tileArrayCoordinates.y + y - unit.attackArea.GetLength(0) / 2;

                if (combatTilesX >= 0 && combatTilesX < combatTiles.GetLength(0) &&
                     combatTilesY >= 0 && combatTilesY < combatTiles.GetLength(1) &&
                    combatTiles[combatTilesX, combatTilesY].unitOnThisTile != null &&
                    combatTiles[combatTilesX, combatTilesY].unitOnThisTile.playerUnit != unit.playerUnit)
                {
                    if (unit.attackArea[y, x] == 1 || unit.attackArea[y, x] == 2)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Starts a one-tile advance and returns true only if movement began. A unit that has a target,
    /// has reached its end zone or is already moving stays put. If an ally blocks the way, the ally
    /// is asked to advance first and this unit follows into its tile only if that succeeds. For
    /// player units at x=3, 4 and 5 with an empty x=6, the call on x=3 recurses so 5 moves, then 4,
    /// then 3. An enemy in the way stops the chain.
    /// </summary>
    bool TryMoveForwardIfNoTarget(Unit unit)
    {
        if (UnitHasATarget(unit) || unit.HasReachedEndZone(unit) || unit.isMoving)
        {
            return false;
        }

        // Forward is +1 in x for player units and -1 for enemy units.
        int forwardX = (int)(unit.currentTile.tileArrayCoordinates.x + (unit.playerUnit ? 1 : -1));
        int tileY = (int)unit.currentTile.tileArrayCoordinates.y;
        if (IsValidCombatCoordinate(forwardX, tileY))
        {
            Tile forwardTile = combatTiles[forwardX, tileY];
            Unit unitInWay = forwardTile.unitOnThisTile;
            // A tile whose occupant is already moving counts as free, because that occupant is
            // leaving it.
            if (unitInWay == null || unitInWay.isMoving)
            { // No unit in front, can move at least one tile forward
                return unit.TryStartMoving(forwardTile);
            }
            else if (unit.playerUnit == unitInWay.playerUnit && TryMoveForwardIfNoTarget(unitInWay))
            {  // Some unit in the way, but the unit in the way will move by itself, so move to its previous position
                return unit.TryStartMoving(forwardTile);
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true and ends the battle when either side is out of units or end-zone hit points.
    /// The win test runs first, so when both sides reach zero at once the player wins. After
    /// CalculateSurvivors has set battleDone, later calls return true at once without saving again.
    /// </summary>
    private bool CheckIfBattleIsOver()
    {
        if (currentMode == Mode.battleDone)
        {
            return true;
        }

        if (enemyUnits.Count == 0 || EnemyEndZoneHitPoints <= 0)
        {
            // Player won
            Profile.SaveCombat(this);
            // When CardManager reports no cards for spoils, LockSpoils is called; otherwise the
            // saved combat is flushed here.
            if (!CardManager.Instance().HasCardsForSpoils())
            {
                this.LockSpoils();
            }
            else
            {
                Profile.Flush();
            }

            playerWon = true;
            // startedBattleWith1Unit gates the achievement only on a win.
            if (startedBattleWith1Unit)
            {
                AchievementManager.Instance().UnlockAchievement(AchievementManager.AchievementType.achievement_army_of_one);
            }
            CalculateSurvivors();
            return true;
        }
        else if (playerUnits.Count == 0 || PlayerEndZoneHitPoints <= 0)
        {
            Profile.SaveCombat(this);
            Profile.Flush();
            playerWon = false;
            CalculateSurvivors();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Rebuilds the Profile rosters from the units still on the field. Player units keep hit points
    /// healed by HealthGainAfterCombat but capped at startHP: with startHP 5, hitPoints 2 and a
    /// gain of 2 the saved value is 4, and with hitPoints 4 it is 5. Both lists are emptied and
    /// every unit destroyed.
    /// </summary>
    private void SaveRemainingUnitsToProfile()
    {
        Profile.playerUnits.Clear();
        foreach (Unit unit in playerUnits)
        {
            int maxHp = Mathf.Min(unit.startHP, unit.hitPoints + EmperorManager.Instance().HealthGainAfterCombat());
            Profile.playerUnits.Add(new UnitOutOfCombat(unit.type, maxHp));
            unit.Destroy(); // Destroy unit to ensure not being visible when returning to campaign
        }
        playerUnits.Clear();

        Profile.enemyMonsters.Clear();
        foreach (Unit unit in enemyUnits)
        {
            // Monsters are saved by type only, with no hit-point argument.
            Profile.enemyMonsters.Add(new UnitOutOfCombat(unit.type));
            unit.Destroy(); // Destroy unit to ensure not being visible when returning to campaign
        }
        enemyUnits.Clear();
    }

    // Randomly select one or more fallen unit, up to a certain point; add these back to the Profile
    private int RevivePlayerCasualtiesToProfile(int upToRemainingCasualties)
    {
        // Revives random casualties until only upToRemainingCasualties are left, each one at 1 HP.
        // With 5 casualties and a limit of 3, two are revived; if the count is already at or below
        // the limit, none are.
        int totalRevived = 0;
        while (playerCasualties.Count > upToRemainingCasualties)
        {
            int casualtyIndex = UnityEngine.Random.Range(0, playerCasualties.Count);
            Casualty casualty = playerCasualties[casualtyIndex];
            Profile.playerUnits.Add(new UnitOutOfCombat(casualty.type, 1));
            playerCasualties.RemoveAt(casualtyIndex);
            totalRevived++;
        }
        return totalRevived;
    }

    // Select monsters highest up the city walls first, then randomly among those who died
    private int ReviveMonsterCasualtiesToProfile(int amountToRevive)
    {
        // Each loop revives one casualty and lowers remaining by that type's unit count. The loop
        // stops when remaining reaches zero, the casualty list runs out, or nothing can be picked.
        int remaining = amountToRevive;
        while (remaining > 0 && enemyCasualties.Count > 0)
        {
            Func<Casualty, float> getWeightFunction;
            // When fewer Monster_Swordsman casualties exist than are still needed, the weight is
            // the raw profile count for the tile where each died; otherwise the weight goes
            // through SelectionHelp.IsUnlucky.
            if (enemyCasualties.Where(c => c.type == Unit.Type.Monster_Swordsman).Count() < remaining)
            {
                // Don't want to lose the Monsters on top of the city walls, so get higher value for monsters on the higher walls first
                getWeightFunction = c => TuningParameters.GetMonsterProfileCount(c.tile);
            }
            else
            {
                // Fallback to annoying; the higher up the walls the monster survived, the more chance of it getting to the nest
                getWeightFunction = c => SelectionHelp.IsUnlucky(TuningParameters.GetMonsterProfileCount(c.tile));
            }
            // The selection is given a predicate that matches Monster_Swordsman casualties only,
            // so a null result leads to the SuperSwordsman split below.
            Casualty casualty = SelectionHelp.SelectRandomElementWithHighestWeight(enemyCasualties, diedUnit => diedUnit.type == Unit.Type.Monster_Swordsman, getWeightFunction);
            if (casualty == null)
            {
                // A SuperSwordsman casualty is replaced by GetUnitCount(type) Monster_Swordsman
                // casualties on the same tile. casualty holds the last one added, and that one is
                // revived in this same iteration.
                Casualty monsterSuperSwordsman = enemyCasualties.Find(diedUnit => diedUnit.type == Unit.Type.Monster_SuperSwordsman);
                if (monsterSuperSwordsman != null)
                {
                    enemyCasualties.Remove(monsterSuperSwordsman);
                    for (int i = TuningParameters.GetUnitCount(monsterSuperSwordsman.type); i > 0; i--)
                    { // Add two weaklings in the place of a SuperSwordsman
                        casualty = new Casualty(Unit.Type.Monster_Swordsman, monsterSuperSwordsman.tile);
                        enemyCasualties.Add(casualty);
                    }
                }
                else
                {
                    break;
                }
            }

            int killCount = TuningParameters.GetUnitCount(casualty.type);
            Profile.enemyMonsters.Add(new UnitOutOfCombat(casualty.type));
            enemyCasualties.Remove(casualty);
            remaining -= killCount;
        }

        // The result is how much of the requested amount was used up: requesting 3 and reviving
        // three casualties that count 1 each returns 3.
        return amountToRevive - remaining;
    }

    /// <summary>
    /// Finishes the battle. The mode switches first, the remaining enemy count is taken before
    /// SaveRemainingUnitsToProfile empties the lists, and monsters may then be revived. After that
    /// the result window is shown, achievements are checked and the UI is removed.
    /// </summary>
    private void CalculateSurvivors()
    {
        // battleDone is set first so that any later CheckIfBattleIsOver call returns early instead
        // of running this again.
        ChangeMode(Mode.battleDone);
        if (!playerWon)
        { // Player lost - give a strife card
            strifeCardsGained++;
        }
        int enemyUnitCountRemaining = TuningParameters.GetUnitCount(enemyUnits);
        SaveRemainingUnitsToProfile(); // empties enemyUnits and playerUnits

        // Handle revival of dead units after battle
        if (!playerWon || !PLAYER_IS_ATTACKING)
        { // Monster's revival depends both on who is winning and if the player is attacking
            int enemyTroopLimit = TuningParameters.MONSTER_NEST_TROOPS_PER_UPGRADE[0] + MonsterNest.ExtraMonsters();
            // Revival fills up to the nest's troop limit. With a limit of 6, 2 survivors and
            // casualties worth 5, amountToRevive is min(4, 5) = 4. If the survivors already meet
            // the limit, the value is 0 or less and nothing is revived.
            int amountToRevive = Mathf.Min(enemyTroopLimit - enemyUnitCountRemaining, TuningParameters.GetUnitCount(enemyCasualties));
            if (amountToRevive > 0)
            {
                enemyUnitCountRemaining += ReviveMonsterCasualtiesToProfile(amountToRevive);
            }
        }

        if (Tutorial.state == Tutorial.State.STEP_20)
        { // The Tutorial battle was already won, rush the tooltip animation
            Tutorial.CloseHint();
        }
        ShowVictoryWindow(enemyUnitCountRemaining);
        if (damageLabels.Count != 0)
        {
            DestroyDamageLabels();
        }

        // unitsLostHealth and playerBountyCardsPlayed are read here only after the battle has been
        // decided.
        if (!unitsLostHealth && playerWon)
        {
            AchievementManager.Instance().UnlockAchievement(AchievementManager.AchievementType.achievement_tactician);
        }
        if (playerWon && playerBountyCardsPlayed >= 3)
        {
            AchievementManager.Instance().UnlockAchievement(AchievementManager.AchievementType.achievement_spoils_of_war);
        }

        CleanUI();
    }

    /// <summary>
    /// Destroys the combat HUD elements and cleans the card deck. endTurnBtn serves as the marker:
    /// once it is null the method returns at once, so a second call does nothing.
    /// </summary>
    private void CleanUI()
    {
        if (endTurnBtn == null)
        {
            return;
        }
        if (pauseBtn != null)
        {
            pauseBtn.destroy();
        }
        pauseBtn = null;
        endTurnBtnLbl.destroy();
        endTurnBtn.destroy();
        endTurnBtn = null;
        sideLeftDeck.destroy();
        sideRightDiscard.destroy();
        deckNumber.destroy();
        deckNumber = null;
        discardNumber.destroy();
        discardNumber = null;
        remainingActionsLbl.destroy();
        remainingActionsLbl = null;
        remainingDiscardsLbl.destroy();
        remainingDiscardsLbl = null;
        UnityEngine.Object.Destroy(leftEndZoneHP);
        UnityEngine.Object.Destroy(rightEndZoneHP);
        endZoneHPdots.Clear();
        zoomBtn.destroy();
        deckLbn.destroy();
        discardLbl.destroy();
        CardManager.Instance().CleanDeck();
    }

    /// <summary>
    /// Mode change that first stops if the battle has ended, then skips phases. A negative
    /// forward-movement counter for a side is reset to 0, and that side's movement phase is
    /// replaced by its attack. Enemy_Cards always redirects to Move_Enemy_Units. The redirects go
    /// through this method again, so each one re-checks the battle state before ChangeMode runs.
    /// </summary>
    void ChangeModeIfPossible(Mode nextMode)
    {
        if (CheckIfBattleIsOver())
        {
            return;
        }

        if (nextMode == Mode.Move_Enemy_Units && CheckIfBattleIsOver())
        {
            return;
        }

        if (nextMode == Mode.Move_Enemy_Units && additionalEnemyForwardMovements < 0)
        {
            additionalEnemyForwardMovements = 0;
            ChangeModeIfPossible(Mode.Enemy_Attack);
        }
        else if (nextMode == Mode.Move_Player_Units && additionalPlayerForwardMovements < 0)
        {
            additionalPlayerForwardMovements = 0;
            ChangeModeIfPossible(Mode.Player_Attack);
        }
        else if (nextMode == Mode.Enemy_Cards)
        {
            ChangeModeIfPossible(Mode.Move_Enemy_Units); // Skips cards phase from the enemy, as they don't play cards yet
        }
        else
        {
            ChangeMode(nextMode);
        }
    }

    /// <summary>
    /// Performs the transition. Side effects tied to nextMode run while currentMode still holds the
    /// old mode, which lets the card-disable and tutorial checks compare old and new. currentMode
    /// is assigned near the end, and only then can StartAttack read it.
    /// </summary>
    void ChangeMode(Mode nextMode)
    {
        // Re-entering the same mode only logs a warning; the transition still runs.
        if (nextMode == currentMode)
        {
            Debug.LogWarning("nextMode can't be " + currentMode + " again");
        }

        if (currentMode == Mode.Move_Enemy_Units && nextMode == Mode.Player_Cards && Tutorial.state != Tutorial.State.NONE)
        { // tutorial message reminding the player to play a card when the move card phase is over
            Tutorial.ShowMessage("Play the Mounted move card");
        }

        // Units are pushed forward in list order. TryMoveForwardIfNoTarget skips units already
        // moving, so an ally advanced through a chain is not moved twice.
        if (nextMode == Mode.Move_Player_Units)
        {
            foreach (Unit unit in playerUnits)
            {
                TryMoveForwardIfNoTarget(unit);
            }
        }
        else if (nextMode == Mode.Move_Enemy_Units)
        {
            // The enemy turn begins here, so its per-turn reset runs before its units move.
            OnStartTurn(false);
            foreach (Unit unit in enemyUnits)
            {
                TryMoveForwardIfNoTarget(unit);
            }
        }

        if (currentMode == Mode.Player_Cards)
        {
            // End of turn, disable cards
            CardManager.Instance().Enabled = false;
            CardManager.Instance().UpdatePlayableCards(c => false);
            CardManager.Instance().DisableVisibleCards();
        }

        if (nextMode == Mode.Player_Cards)
        {
            CardManager.Instance().EnableVisibleCards();

            // Allow to play 1 card per turn
            remainingPlayerActions += 1 + additionalPlayerActions;
            additionalPlayerActions = 0;
            // Limit card usage to EmperorManager.Instance().MaxCommand()
            remainingPlayerActions = Mathf.Clamp(remainingPlayerActions, 0, EmperorManager.Instance().MaxCommand());

            CardManager.Instance().Enabled = true;

            // The first entry comes from Initial, when the cards already exist; no draw happens
            // either when a side has no units left.
            if (currentMode != Mode.Initial && enemyUnits.Count > 0 && playerUnits.Count > 0)
            { // Cards already created the first time the Combat state is loaded; save cards here after being drawn
                if (playerTacticsEffectEnabled)
                { // Draw only cards necessary to fill up hand, and save to the Profile
                    // The tactics flag is one-shot: the next turn draws only enough to refill the
                    // hand, and later turns go back to drawing 4 new cards.
                    master.StartCoroutine(DrawCardsToFillGapsAndSaveCards());
                    playerTacticsEffectEnabled = false;
                }
                else
                { // Draw 4 new cards
                    master.StartCoroutine(Draw4NewCardsAndSaveCards());
                }
            }

            // OnStartTurn(true) saves the combat at once; the draw coroutine started above saves
            // again once its cards are drawn.
            cardEffectsBusy = 0;
            OnStartTurn(true);
        }

        // Passive cards flash only outside the player's card phase
        CardManager.Instance().PassiveCardsFlash = nextMode != Mode.Player_Cards;

        if (Tutorial.state == Tutorial.State.STEP_12b && nextMode == Mode.Move_Player_Units && currentMode != Mode.Initial)
        { // tutorial is telling to play the move card; close after moving to next card phase
            Tutorial.CloseHint();
        }
        if (Tutorial.state == Tutorial.State.STEP_12b && nextMode == Mode.Player_Cards && currentMode != Mode.Initial)
        {
            ChangeTutorialState(Tutorial.State.STEP_13);
        }
        if (Tutorial.state == Tutorial.State.STEP_17b && nextMode == Mode.Player_Cards && currentMode != Mode.Initial)
        {
            ChangeTutorialState(Tutorial.State.STEP_18);
        }

        // StartAttack reads currentMode to choose the side, so the assignment has to come first.
        currentMode = nextMode;

        if (nextMode == Mode.Enemy_Attack || nextMode == Mode.Player_Attack)
        {
            StartAttack();
        }
    }

    /// <summary>
    /// Waits for the deck to be built, loaded from the saved combat when requested, before updating
    /// the card counts.
    /// </summary>
    IEnumerator InitCardManager(bool loadSavedCombat)
    {
        yield return master.StartCoroutine(CardManager.Instance().InitDeck(this, loadSavedCombat));
        UpdateGritAndValorCardCount();
    }

    void UpdateGritAndValorCardCount()
    {

    }


    /// <summary>
    /// Refills the hand up to 4 cards, then saves the cards and the combat. The order matters: the
    /// save happens only after the draw coroutine completes.
    /// </summary>
    IEnumerator DrawCardsToFillGapsAndSaveCards()
    {
        yield return master.StartCoroutine(CardManager.Instance().DrawCardsToFillHand(4));
        UpdateGritAndValorCardCount();
        CardManager.Instance().SaveCards();

        Profile.SaveCombat(this);
        Profile.Flush();
    }

    /// <summary>
    /// Same sequence as the method above, but draws a fresh set of 4 cards instead of filling gaps.
    /// </summary>
    IEnumerator Draw4NewCardsAndSaveCards()
    {
        yield return master.StartCoroutine(CardManager.Instance().Draw4NewCards());
        UpdateGritAndValorCardCount();
        CardManager.Instance().SaveCards();

        Profile.SaveCombat(this);
        Profile.Flush();
    }

    #region helper for clicking debugging
    void DisplayInfo()
    {
        // Mouse button 1 is the right button. Clicks in the bottom 20% or top 10% of the screen
        // are ignored, and only hits on objects named "tile(Clone)" or "Swordsman" are logged.
        if (Input.GetMouseButtonDown(1))
        {
            if (Input.mousePosition.y < Screen.height * 0.2f || Input.mousePosition.y >= Screen.height * 0.9f)
            {
                // Out of bounds
            }
            else
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit))
                {
                    if (hit.transform.gameObject.name == "tile(Clone)")
                    {
                        Debug.Log("Array: " + hit.transform.gameObject.GetComponent<Tile>().tileArrayCoordinates + " And World: " + hit.transform.position + " Occupied: " + hit.transform.gameObject.GetComponent<Tile>().occupied);
                    }
                    else if (hit.transform.gameObject.name == "Swordsman")
                    {
                        Debug.Log(hit.transform.gameObject.GetComponent<Unit>().hitPoints);
                    }
                }
            }
        }
    }
    #endregion
}
