/*
 * Adds salvageBonus to the ship's salvage-rate stat bonus on Apply and subtracts it on Revert.
 * With the default of 0, it changes nothing until it is set in the inspector.
 */
using UnityEngine;

public class UpgradeSalvageRate : Upgrade
{
    public float salvageBonus = 0f;

    [TextArea(5, 10), SerializeField]
    string _description = string.Empty;
    public override string description
    {
        get
        {
            return _description;
        }
    }

    public override void Apply(Ship ship)
    {
        base.Apply(ship);
        ship.statBonus.salvageRate += salvageBonus;
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);

        ship.statBonus.salvageRate -= salvageBonus;
    }
}
