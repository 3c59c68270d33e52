/*
 * Halves the range of matching turrets and raises their damageBonusAtMaxRange by one, and Revert
 * doubles the range and lowers the bonus again. A turret matching several target entries is
 * changed once per match. For example, 400 → 200 → 400.
 */
using UnityEngine;

public class UpgradeShortLasers : Upgrade
{
    public TurretPart[] targets;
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
                    tp.turret.baseRange *= 0.5f;
                    // Incremented by a whole step, so each match adds exactly one to the bonus.
                    tp.turret.damageBonusAtMaxRange++;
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
                    tp.turret.baseRange *= 2;
                    tp.turret.damageBonusAtMaxRange--;
                }
            }
        }
    }
}
