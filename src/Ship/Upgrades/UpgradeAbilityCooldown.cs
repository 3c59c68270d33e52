/*
 * Lowers the ship's ability cast speed stat by reduction while applied, and Revert adds the same
 * amount back; the default 0.25 is described as 25%.
 */
using UnityEngine;

public class UpgradeAbilityCooldown : Upgrade
{
    public float reduction = 0.25f;
    public override string description
    {
        get
        {
            return "Reduces ability cooldown by " + Mathf.RoundToInt(reduction*100) + "%";
        }
    }

    public override void Apply(Ship ship)
    {
        base.Apply(ship);
        ship.statBonus.abilityCastSpeed -= reduction;
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);
        ship.statBonus.abilityCastSpeed += reduction;
    }
}
