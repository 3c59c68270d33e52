/*
 * Adds a bonus to one damage type's resistance slot on the ship and removes it on Revert. The enum
 * value's integer is used as the index into the resistance array.
 */
using UnityEngine;

public class UpgradeResistance : Upgrade
{
    public EDmgType resistType;
    [Range(0.1f, 0.75f)]
    public float resistBonus = 0.1f;

    public override string description
    {
        get
        {
            return "Increases all " + resistType.ToString() + " resistance by " + Mathf.RoundToInt(resistBonus * 100).ToString() + "%";
        }
    }
    public override void Apply(Ship ship)
    {
        base.Apply(ship);

        // Bonuses stack additively. For example, two 0.1 upgrades of the same type add 0.2.
        ship.statBonus.resistance[(int)resistType] += resistBonus;
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);

        ship.statBonus.resistance[(int)resistType] -= resistBonus;
    }
}
