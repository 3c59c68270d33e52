/*
 * Raises the ship's back damage stat by damageBonus and removes it again on Revert.
 */
using UnityEngine;

public class UpgradeBackstabDamage : Upgrade {
    public float damageBonus = 1;

    public override string description
    {
        get
        {
            // The text shows the total multiplier, truncated: a bonus of 1 reads 200%.
            return "Increases damage done when targeting the back of a ship by " + (int)(damageBonus * 100 + 100) +"%";
        }
    }

    public override void Apply(Ship ship)
    {
        base.Apply(ship);
        ship.statBonus.backDmg += damageBonus;
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);
        ship.statBonus.backDmg -= damageBonus;
    }
}
