using UnityEngine;

public class UpgradeRam : Upgrade
{
    [SerializeField]
    [TextArea(5,10)]
    private string _description = string.Empty;
    public override string description
    {
        get{ return _description; }
    }

    public float ramBns = 2f;

    public override void Apply(Ship ship)
    {
        base.Apply(ship);
        // Adds ram damage, and Revert subtracts the same amount.
        ship.statBonus.ramDmg += ramBns;
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);
        ship.statBonus.ramDmg -= ramBns;
    }
}
