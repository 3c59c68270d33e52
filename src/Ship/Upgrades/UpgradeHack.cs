/*
 * Strengthens the ship's Hack subsystem by adding four amounts to its reload, move speed, repair
 * cooldown and ability cooldown values, and subtracts them on Revert.
 */
using UnityEngine;

public class UpgradeHack : Upgrade
{

    [SerializeField]
    [TextArea(5, 10)]
    private string _description = string.Empty;
    public override string description
    {
        get { return _description; }
    }


    /// <summary>
    /// All four amounts default to 0, so each must be set in the inspector to have any effect.
    /// </summary>
    public float reloadSpeedAdd = 0;
    public float moveSpeedReduction = 0;
    public float repairCooldownAdd = 0;
    public float abilityCooldownAdd = 0;

    public override void Apply(Ship ship)
    {
        base.Apply(ship);
        // Only the first Hack under subsystemRoot is changed; without one, only the base behaviour
        // runs.
        Hack h = ship.subsystemRoot.GetComponentInChildren<Hack>();
        if (h)
        {
            h.reloadSpeedAdd += reloadSpeedAdd;
            h.moveSpeedReduction += moveSpeedReduction;
            h.repairCooldownAdd += repairCooldownAdd;
            h.abilityCooldownAdd += abilityCooldownAdd;

        }
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);
        Hack h = ship.subsystemRoot.GetComponentInChildren<Hack>();
        if (h)
        {
            h.reloadSpeedAdd -= reloadSpeedAdd;
            h.moveSpeedReduction -= moveSpeedReduction;
            h.repairCooldownAdd -= repairCooldownAdd;
            h.abilityCooldownAdd -= abilityCooldownAdd;

        }
    }
}
