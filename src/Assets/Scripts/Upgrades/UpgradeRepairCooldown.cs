/*
 * Lowers the ship's repairCooldownSpeed stat bonus by a fixed amount on Apply and adds it back on
 * Revert, so each Apply must be paired with one Revert.
 */
using UnityEngine;

public class UpgradeRepairCooldown : Upgrade
{
    public float reduction = 0.25f;
    public override string description
    {
        get
        {
            // Shown as a whole percentage. For example, 0.25 is shown as 25%.
            return "Reduces subsystem repair cooldown by " + Mathf.RoundToInt(reduction * 100).ToString() + "%";
        }
    }

    public override void Apply(Ship ship)
    {
        base.Apply(ship);
        ship.statBonus.repairCooldownSpeed -= reduction;
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);
        ship.statBonus.repairCooldownSpeed += reduction;
    }
}
