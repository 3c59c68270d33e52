/*
 * Adds dmgBonus to the ship's damage bonus for one damage type while applied and subtracts it on
 * Revert.
 */
using System;
using UnityEngine;

public class UpgradeDamageType : Upgrade {
    public EDmgType dmgType;
    [Range(0.1f, 0.75f)]
    public float dmgBonus = 0.1f;

    public override string description
    {
        get
        {
            return "Increases all " + dmgType.ToString() + " damage by " + Mathf.RoundToInt(dmgBonus * 100) + "%";
        }
    }

    public override void Apply(Ship ship)
    {
        base.Apply(ship);

        // The enum's integer value indexes the bonus array, so enum order and array order must
        // agree.
        ship.statBonus.damage[(int)dmgType] += dmgBonus;
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);

        ship.statBonus.damage[(int)dmgType] -= dmgBonus;
    }
}
