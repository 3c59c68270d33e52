/*
 * Adds speedBonus to engine force and mobilityBonus to rotation speed in the ship's stat bonuses,
 * removing both on Revert; by default only rotation speed gains 0.2.
 */
using UnityEngine;

public class UpgradeMobility : Upgrade
{

    [SerializeField]
    [TextArea(5, 10)]
    private string _description = string.Empty;
    public override string description
    {
        get { return _description; }
    }


    public float speedBonus = 0;
    public float mobilityBonus = 0.2f;

    public override void Apply(Ship ship)
    {
        base.Apply(ship);
        ship.statBonus.engineForce += speedBonus;
        ship.statBonus.rotationSpeed += mobilityBonus;
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);
        ship.statBonus.engineForce -= speedBonus;
        ship.statBonus.rotationSpeed -= mobilityBonus;
    }

}
