/*
 * Swaps one projectile type on the ship's turrets. Apply switches each turret firing oldProjectile
 * to newProjectile and overwrites its damage, force, reload time, damage type, shots per volley
 * and fire time, saving the previous values in fields. Revert finds turrets firing newProjectile
 * and writes the saved values back.
 */
using UnityEngine;

public class UpgradeProjectile : Upgrade
{
    [TextArea(5,10)]
    [SerializeField]
    private string _description = string.Empty;
    public override string description
    {
        get{ return _description; }
    }
    public Projectile oldProjectile;
    public Projectile newProjectile;
    /// <summary>
    /// The old* fields hold a single set of values that each matched turret overwrites, so Revert
    /// gives every turret the stats of the last turret matched in Apply.
    /// </summary>
    EDmgType oldDamageType;
    public EDmgType newDamageType = EDmgType.True;

    float oldBaseDamage;
    public float newBaseDamage;
    int oldForce;
    public int newBaseForce;
    float oldReloadTime;
    public float newReloadTime = 1;
    private int oldProjPerVolley = 1;
    public int newProjPerVolley = 1;
    private float oldFireTime = .1f;
    public float newFireTime = .1f;

    public override void Apply(Ship ship)
    {
        base.Apply(ship);

        foreach(TurretPart t in ship.turrets)
        {
            if (t.turret.projectilePrefab == oldProjectile)
            {
                t.turret.projectilePrefab = newProjectile;

                oldBaseDamage = t.turret.damage;
                t.turret.damage = newBaseDamage;

                oldForce = t.turret.force;
                t.turret.force = newBaseForce;

                oldReloadTime = t.turret.baseReloadTime;
                t.turret.baseReloadTime = newReloadTime;

                oldDamageType = t.turret.damageType;
                t.turret.damageType = newDamageType;

                oldProjPerVolley = t.turret.projPerVolley;
                t.turret.projPerVolley = newProjPerVolley;

                oldFireTime = t.turret.fireTime;
                t.turret.fireTime = newFireTime;
            }
        }
    }

    public override void Revert(Ship ship)
    {
        base.Revert(ship);

        foreach (TurretPart t in ship.turrets)
        {
            // Turrets are found by their current prefab, so a turret that already fired
            // newProjectile before Apply is also switched to oldProjectile.
            if (t.turret.projectilePrefab == newProjectile)
            {
                t.turret.projectilePrefab = oldProjectile;
                t.turret.damage = oldBaseDamage;
                t.turret.force = oldForce;
                t.turret.baseReloadTime = oldReloadTime;
                t.turret.damageType = oldDamageType;
                t.turret.projPerVolley = oldProjPerVolley;
                t.turret.fireTime = oldFireTime;
            }
        }
    }
}
