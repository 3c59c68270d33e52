/*
 * While the player is in the sector, it waits cooldown seconds, plays a flare effect on the sun,
 * then for duration seconds damages and pushes every ship once per physics step, and repeats.
 * OnPlayerWarpExit restarts the loop and Unload stops it.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Solar flare encounter handling
/// </summary>
public class SolarFlareEncounter : Encounter, IDamageSource
{
    public FX fxPrefab;

    /// <summary>
    /// This fraction of hull max HP is dealt per second. With duration 5, the default 0.2 adds up
    /// to about the full max HP per flare (0.2 × 5 = 1).
    /// </summary>
    public float damagePercent = .2f; // % player max HP flare will deal itself
    public EDmgType dmgType = EDmgType.Thermal;

    public float duration = 5f;
    public float cooldown = 60f;

    public override string description
    {
        get
        {
            return "Hazardous";
        }
    }

    private IEnumerator Explode()
    {
        while (true)
        {
            yield return new WaitForSeconds(cooldown);

            var fx = Instantiate(fxPrefab);
            fx.transform.parent = StarMap.sun.spheres[0];
            Utility.ResetCoordinates(fx.transform);
            fx.Play();

            // Points from the system centre to this sector, so the force and torque push ships
            // away from the sun.
            Vector3 dir = sector.transform.position - sector.system.transform.position;

            for (float t = 0f; t <= duration; t += Time.fixedDeltaTime)
            {
                foreach (var ship in Ship.allShips)
                {
                    CombatManager.Damage(this, ship.hull, ship.hull.HPMax * damagePercent * Time.fixedDeltaTime, dmgType, dir.normalized * ship.mass * 10f, false);
                    ship.body.AddTorque(-Vector3.Cross(dir.normalized, ship.transform.forward) * ship.mass * 10f);
                }

                yield return new WaitForFixedUpdate();
            }
        }
    }

    public override void OnPlayerWarpExit()
    {
        // Stops any running loop first, so repeated warp exits never run two loops at once.
        StopAllCoroutines();
        StartCoroutine(Explode());
    }

    public override void Unload()
    {
        base.Unload();

        StopAllCoroutines();
    }

    public void OnDamageDealt(DamageEvent dmgEvent) { }

    public void OnKill(DamageEvent dmgEvent) { }

    GameObject IDamageSource.gameObject
    {
        get
        {
            return gameObject;
        }
    }
}
