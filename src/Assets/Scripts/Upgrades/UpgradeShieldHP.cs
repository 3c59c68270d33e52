/*
 * Raises hullHPFactorBonus on every shield generator in the ship's optional subsystems and lowers
 * it again on Revert.
 */
using UnityEngine;

public class UpgradeShieldHP : Upgrade
{
    public float multHPBonus = 0.2f;

    public override string description
    {
        get
        {
            // For example, 0.2 is described as 20% of the hull's max HP.
            return "Increases Shield HP by " + Mathf.RoundToInt(multHPBonus * 100).ToString() + "% of your ship's hull max HP.";
        }
    }

    public override void Apply(Ship ship)
    {
        base.Apply(ship);
        foreach (var sub in ship.optionalSubsystems)
        {
            // The exact type check skips subclasses of ShieldGenerator, as well as empty subsystem
            // slots and subsystems without an ability.
            if (sub && sub.ability && sub.ability.GetType() == typeof(ShieldGenerator))
            {
                (sub.ability as ShieldGenerator).hullHPFactorBonus += multHPBonus;
            }
        }
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);

        foreach (var sub in ship.optionalSubsystems)
        {
            if (sub && sub.ability && sub.ability.GetType() == typeof(ShieldGenerator))
            {
                (sub.ability as ShieldGenerator).hullHPFactorBonus -= multHPBonus;
            }
        }
    }
}
