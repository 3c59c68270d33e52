/*
 * Lowers the ship's miss chance stat by accuracyBonus while applied and restores it on Revert; the
 * default 0.5 is described as 50%.
 */
using UnityEngine;

public class UpgradeAccuracy : Upgrade
{
    public float accuracyBonus = 0.5f;
    public override string description
    {
        get
        {
            return "Increases accuracy by " + Mathf.RoundToInt(accuracyBonus * 100) + "%";
        }
    }

    public override void Apply(Ship ship)
    {
        base.Apply(ship);
        ship.statBonus.missChance -= accuracyBonus;
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);
        ship.statBonus.missChance += accuracyBonus;
    }
}
