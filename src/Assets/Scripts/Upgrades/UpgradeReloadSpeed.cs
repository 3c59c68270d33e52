/*
 * Multiplies reloadSpeedFactor on every turret whose name matches a target part, and Revert
 * divides by the same factor. Applying twice stacks: 1 × 0.25 × 0.25 = 0.0625, and each Revert
 * undoes one step.
 */
using UnityEngine;

public class UpgradeReloadSpeed : Upgrade
{
    public TurretPart[] targets;
    public float reloadFactor = 0.25f;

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
                    tp.turret.reloadSpeedFactor *= reloadFactor;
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
                    // Divides by the same factor, so a reloadFactor of 0 cannot be reverted.
                    tp.turret.reloadSpeedFactor /= reloadFactor;
                }
            }
        }
    }
}
