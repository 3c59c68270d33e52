/*
 * Changes every DroneBay under the ship: it adds to the drone HP bonus and multiplies the drone
 * count, and Revert undoes both.
 */
using UnityEngine;

public class UpgradeDrones : Upgrade
{
    [SerializeField]
    [TextArea(5,10)]
    private string _description = string.Empty;
    public override string description
    {
        get{ return _description; }
    }

    public int droneCountFactor = 1;
    public float droneHPFactorBonus = 1;

    public override void Apply(Ship ship)
    {
        base.Apply(ship);

        foreach (DroneBay dbay in ship.GetComponentsInChildren<DroneBay>())
        {
            dbay.droneHPBonus += droneHPFactorBonus;
            dbay.count *= droneCountFactor;
        }
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);


        foreach (DroneBay dbay in ship.GetComponentsInChildren<DroneBay>())
        {
            dbay.droneHPBonus -= droneHPFactorBonus;
            // Integer division undoes the multiply exactly; for example, factor 2 turns 3 into 6
            // and back into 3.
            dbay.count /= droneCountFactor;
        }
    }
}
