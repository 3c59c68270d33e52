using UnityEngine;

/// <summary>
/// Makes turrets whose name matches an entry in targets deal triple damage at minimum range and a
/// quarter at maximum range.
/// </summary>
public class UpgradeCloseCombat : Upgrade
{
    [TextArea(5,10)]
    [SerializeField]
    private string _description = string.Empty;
    public override string description
    {
        get{ return _description; }
    }

    public TurretPart[] targets;

    public override void Apply(Ship ship)
    {
        base.Apply(ship);

        foreach(TurretPart t in ship.turrets)
        {
            foreach(TurretPart target in targets)
            {
                // Parts are matched by name, so the entries in targets need not be the ship's own
                // objects.
                if (t.name == target.name)
                {
                    t.turret.damageBonusAtMinRange = 3;
                    t.turret.damageBonusAtMaxRange = 0.25f;
                }
            }
        }
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);
        foreach (TurretPart t in ship.turrets)
        {
            foreach (TurretPart target in targets)
            {
                if (t.name == target.name)
                {
                    // Revert sets both factors to 1 rather than restoring the values held before
                    // Apply.
                    t.turret.damageBonusAtMinRange = 1;
                    t.turret.damageBonusAtMaxRange = 1;
                }
            }
        }
    }
}
