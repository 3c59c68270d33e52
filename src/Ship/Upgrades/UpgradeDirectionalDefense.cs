/*
 * Adds separate bonuses to the ship's back and front defence stats while applied and removes both
 * on Revert; by default only the back gains 0.5.
 */
using UnityEngine;

public class UpgradeDirectionalDefense : Upgrade
{
    [SerializeField]
    [TextArea(5,10)]
    private string _description = string.Empty;
    public override string description
    {
        get{ return _description; }
    }

    public float frontDefBns = 0.0f;
    public float backDefBns = 0.5f;

    public override void Apply(Ship ship)
    {
        base.Apply(ship);
        ship.statBonus.backDef += backDefBns;
        ship.statBonus.frontDef += frontDefBns;
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);
        ship.statBonus.backDef -= backDefBns;
        ship.statBonus.frontDef -= frontDefBns;
    }
}
