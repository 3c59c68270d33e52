using UnityEngine;

public class UpgradeRamTarget : Upgrade
{
    [SerializeField]
    [TextArea(5,10)]
    private string _description = string.Empty;
    public override string description
    {
        get{ return _description; }
    }

    public override void Apply(Ship ship)
    {
        base.Apply(ship);
        // Revert sets this to false unconditionally.
        ship.ramDamagesWarpCore = true;
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);
        ship.ramDamagesWarpCore = false;
    }
}
