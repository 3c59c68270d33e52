/*
 * Multiplies the base range of every turret on the ship whose name matches one of the target
 * turret parts, and Revert divides it back. A turret matching several entries in targets is scaled
 * once per match. For example, a range of 400 with a factor of 1.3 becomes 520 on Apply and 400
 * again on Revert.
 */
using UnityEngine;

public class UpgradeRange : Upgrade
{
    public TurretPart[] targets;
    public float rangeFactor = 1.3f;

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

        foreach (var tp in ship.turrets)
        {
            foreach (var target in targets)
            {
                if (tp.name == target.name)
                {
                    tp.turret.baseRange *= rangeFactor;
                }
            }
        }
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);

        foreach (var tp in ship.turrets)
        {
            foreach (var target in targets)
            {
                if (tp.name == target.name)
                {
                    tp.turret.baseRange /= rangeFactor;
                }
            }
        }
    }
}
