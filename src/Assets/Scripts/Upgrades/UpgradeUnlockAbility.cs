/*
 * Turns on an ability by finding the ship's subsystem with the same name as target and assigning
 * it the first Ability component under it. Revert clears that ability.
 */
using UnityEngine;

public class UpgradeUnlockAbility : Upgrade
{
    public Subsystem target;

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
        // Matching is by object name, and only the first subsystem with that name is changed.
        var sub = ship.GetAllSubsystems().Find(x => x.name == target.name);
        if (sub)
        {
            // GetComponentInChildren also checks the subsystem's own object, so an ability placed
            // there is found too.
            sub.ability = sub.GetComponentInChildren<Ability>();
        }
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);

        var sub = ship.GetAllSubsystems().Find(x => x.name == target.name);
        if (sub)
        {
            sub.ability = null;
        }
    }
}
