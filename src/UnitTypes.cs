/*
 * Defines the seven concrete unit types, each overriding SetUnitParameters to fill in attack grid,
 * move pattern, damage, secondary damage, HP and type. Since the hitPoints setter copies the first
 * assignment into startHP, the HP set here becomes the unit's maximum for the HP bar. None of the
 * overrides calls the base version, so its Idle animation call does not run from here.
 * HasReachedEndZone takes half the grid width as reach: 2 for the 5x5 archer grids and 1 for the
 * 3x3 grids.
 */
using UnityEngine;
using System;

public class Monster_Archer : Unit
{
    public Monster_Archer() : base() { }

    public override void SetUnitParameters()
    {
        // Same grid, damage and secondary damage as Archer, but only 1 HP against the Archer's 3.
        attackArea = new int[,] { 
                                    { 1, 0, 0, 0, 1 },
                                    { 0, 0, 2, 0, 0 },
                                    { 0, 2, 0, 2, 0 },
                                    { 0, 0, 2, 0, 0 },
                                    { 1, 0, 0, 0, 1 }
                                };
        movePattern = new int[] { 1, 0 };
        damage = 3;
        secondaryDamage = 1;
        hitPoints = 1;
        type = Type.Monster_Archer;
    }
}

public class Monster_Cavalry : Unit
{
    public Monster_Cavalry() : base() { }

    public override void SetUnitParameters()
    {
        attackArea = new int[,] { 
                                    { 1, 0, 1 },
                                    { 2, 0, 2 },
                                    { 1, 0, 1 }
                                };
        movePattern = new int[] { 1, 0 };
        damage = 2;
        secondaryDamage = 1;
        // Shares the Cavalry grid and damage, but with 2 HP instead of 6.
        hitPoints = 2;
        type = Type.Monster_Cavalry;
    }
}

public class Monster_SuperSwordsman : Unit
{
    public Monster_SuperSwordsman() : base() { }

    public override void SetUnitParameters()
    {
        attackArea = new int[,] { 
                                    { 0, 1, 0 },
                                    { 1, 0, 1 },
                                    { 0, 1, 0 }
                                };
        movePattern = new int[] { 1, 0 };
        damage = 3;
        // Swordsman grid with 3 damage and 6 HP; secondaryDamage is never set, so it stays 0.
        hitPoints = 6;
        type = Type.Monster_SuperSwordsman;
    }
}

public class Monster_Swordsman : Unit
{
    public Monster_Swordsman() : base() { }

    public override void SetUnitParameters()
    {
        attackArea = new int[,] { 
                                    { 0, 1, 0 },
                                    { 1, 0, 1 },
                                    { 0, 1, 0 }
                                };
        movePattern = new int[] { 1, 0 };
        damage = 2;
        hitPoints = 3;
        type = Type.Monster_Swordsman;
    }
}

public class Swordsman : Unit
{
    public Swordsman() : base() { }

    public override void SetUnitParameters()
    {
        attackArea = new int[,] {
                                    { 0, 1, 0 },
                                    { 1, 0, 1 },
                                    { 0, 1, 0 }
                                };
        movePattern = new int[] { 1, 0 };
        damage = 2;
        // The only type whose HP comes from EmperorManager instead of a fixed number.
        hitPoints = EmperorManager.Instance().SwordsmanHP();
        type = Type.Swordsman;
    }
}

public class Archer : Unit
{
    public Archer() : base() { }

    public override void SetUnitParameters()
    {
        // Full damage two diagonal spaces away, secondary damage on the four neighbours.
        attackArea = new int[,] {
                                    { 1, 0, 0, 0, 1 },
                                    { 0, 0, 2, 0, 0 },
                                    { 0, 2, 0, 2, 0 },
                                    { 0, 0, 2, 0, 0 },
                                    { 1, 0, 0, 0, 1 }
                                };
        movePattern = new int[] { 1, 0 };
        damage = 3;
        secondaryDamage = 1;
        hitPoints = 3;
        type = Type.Archer;
    }
}

public class Cavalry : Unit
{
    public Cavalry() : base() { }

    public override void SetUnitParameters()
    {
        // Full damage on the four corners, secondary damage directly ahead and behind.
        attackArea = new int[,] {
                                    { 1, 0, 1 },
                                    { 2, 0, 2 },
                                    { 1, 0, 1 }
                                };
        movePattern = new int[] { 1, 0 };
        damage = 2;
        secondaryDamage = 1;
        hitPoints = 6;
        type = Type.Cavalry;
    }
}
