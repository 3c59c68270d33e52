/*
 * Adds a flat amount of max HP to every subsystem except the hull, keeping each one's current HP
 * at the same percentage. Revert subtracts the amount the same way.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpgradeSubsystemHP : Upgrade
{
    public float HPBonus = 100f;

    public override string description
    {
        get
        {
            return "Adds " + Mathf.RoundToInt(HPBonus).ToString() + " HP to all subsystems";
        }
    }

    public override void Apply(Ship ship)
    {
        base.Apply(ship);
        List<Subsystem> allSubsystems = ship.GetAllSubsystems();
        foreach (var sub in allSubsystems)
        {
            if (sub != ship.hull)
            {
                // The percentage is read before max HP changes and reapplied after. For example,
                // 50 of 200 (25%) becomes 75 of 300 after a +100 bonus.
                var hpP = sub.HPPercent;
                sub.HPMax += HPBonus;
                sub.HP = hpP * sub.HPMax;
            }
        }
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);
        List<Subsystem> allSubsystems = ship.GetAllSubsystems();
        foreach (var sub in allSubsystems)
        {
            if (sub != ship.hull)
            {
                var hpP = sub.HPPercent;
                sub.HPMax -= HPBonus;
                sub.HP = hpP * sub.HPMax;
            }
        }
    }
}
