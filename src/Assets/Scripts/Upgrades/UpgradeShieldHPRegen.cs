/*
 * Overwrites the HPRegen of each shield generator in the ship's optional subsystems with a fixed
 * value, and Revert writes back the value saved by Apply. Only one old value is kept, taken from
 * the last matching generator.
 */
using UnityEngine;

public class UpgradeShieldHPRegen : Upgrade
{
    public float HPRegen = 5f;
    /// <summary>
    /// Starts at 1 and holds whatever Apply last read, so Revert without a prior Apply writes 1.
    /// </summary>
    private float oldHPRegen = 1f;

    public override string description
    {
        get
        {
            // States an absolute rate rather than a bonus, because Apply replaces the value
            // instead of adding to it.
            return "Increases Shield HP Regeneration to " + Mathf.RoundToInt(HPRegen).ToString() + " per second.";
        }
    }

    public override void Apply(Ship ship)
    {
        base.Apply(ship);
        foreach (var sub in ship.optionalSubsystems)
        {
            if (sub && sub.ability && sub.ability.GetType() == typeof(ShieldGenerator))
            {
                oldHPRegen = (sub.ability as ShieldGenerator).HPRegen;
                (sub.ability as ShieldGenerator).HPRegen = HPRegen;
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
                (sub.ability as ShieldGenerator).HPRegen = oldHPRegen;
            }
        }
    }
}
