/*
 * On a kill, reloads every turret on the upgrade's ship if the killed target has a WarpCoreSS
 * component on itself or a parent.
 */
using UnityEngine;

public class UpgradeReloadOnKill : Upgrade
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

    public override void OnKill(DamageEvent dmgEvent)
    {
        base.OnKill(dmgEvent);
        // GetComponentInParent also checks the target's own object before walking up its parents.
        var w = dmgEvent.target.gameObject.GetComponentInParent<WarpCoreSS>();
        if (w)
        {
            foreach (var t in ship.turrets)
            {
                t.turret.Reload();
            }
        }
    }
}
