/*
 * Sets crewCanIncapacitate to false while the upgrade is applied, and Revert sets it back to true
 * rather than restoring an earlier value.
 */
using UnityEngine;

public class UpgradeRobotCrew : Upgrade
{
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
        ship.crewCanIncapacitate = false;
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);

        ship.crewCanIncapacitate = true;
    }
}
