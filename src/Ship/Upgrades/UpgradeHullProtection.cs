/*
 * Divides the hull's dmgThresholdA by factor while applied and multiplies it back on Revert; with
 * factor 2, a threshold of 10 becomes 5 and then 10 again.
 */
using UnityEngine;

public class UpgradeHullProtection : Upgrade
{
    [SerializeField]
    [TextArea(5, 10)]
    private string _description = string.Empty;
    public override string description
    {
        get { return _description; }
    }

    public float factor = 2;

    public override void Apply(Ship ship)
    {
        base.Apply(ship);

        ship.hull.dmgThresholdA /= factor;
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);
        ship.hull.dmgThresholdA *= factor;
    }
}
