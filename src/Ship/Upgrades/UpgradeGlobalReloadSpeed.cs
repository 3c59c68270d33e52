/*
 * Subtracts reloadReduc from the ship's reload speed stat while applied and adds it back on
 * Revert; the default is 0.25.
 */
using UnityEngine;

public class UpgradeGlobalReloadSpeed : Upgrade
{
    [SerializeField]
    [TextArea(5,10)]
    private string _description = string.Empty;
    public override string description
    {
        get{ return _description; }
    }


    public float reloadReduc = 0.25f;

    public override void Apply(Ship ship)
    {
        base.Apply(ship);

        ship.statBonus.reloadSpeed -= reloadReduc;
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);

        ship.statBonus.reloadSpeed += reloadReduc;
    }
}
