/*
 * Damages nearby ships in repeating pulses. Each time cooldownTimer ends, Pulse starts a coroutine
 * and restarts the timer at once, so the timer runs alongside the pulse sequence rather than after
 * it. The coroutine does pulseCount rounds, and each round hits every source in turn inside a
 * sphere sized by that source's scale. Non-station ships take a fixed fraction of their maximum
 * hull.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Anomaly : MonoBehaviour, IDamageSource
{
    public EDmgType damageType;

    public float damage = 0.25f;
    public float force = 5.0f;
    
    public int pulseCount = 1;

    public float pulseDelay = 1.0f;
    public float pulseSourceDelay = 0.1f;

    public Transform[] pulseSources;
    public Timer cooldownTimer;

    public FX pulseFX;
    public FX onTargetFX;

    /// <summary>
    /// Draws each source's hit sphere in the editor, using the same radius that PulseRoutine uses.
    /// </summary>
    private void OnDrawGizmos()
    {
        foreach(Transform t in pulseSources)
        {
            Gizmos.DrawWireSphere(t.position, Utility.Max(t.transform.localScale));
        }
    }

    public void OnWarpBegin()
    {

    }

    public void OnWarpExit()
    {

    }

    /// <summary>
    /// Only the cooldown timer triggers a pulse; other timers reporting here are ignored.
    /// </summary>
    public void OnTimerEnd(Timer t)
    {
        if (t == cooldownTimer)
        {
            Pulse();
        }
    }

    private void Pulse()
    {
        StartCoroutine(PulseRoutine());
        cooldownTimer.StartTimer();
    }

    private IEnumerator PulseRoutine()
    {
        // Total sequence time is pulseCount × (sources × pulseSourceDelay + pulseDelay). For
        // example, 1 round over 3 sources with the default delays takes 0.3 + 1.0 = 1.3 seconds.
        for (int i = 0; i < pulseCount; i++)
        {
            foreach (Transform t in pulseSources)
            {
                if (pulseFX)
                {
                    var fx = Pool.Pop(pulseFX.gameObject).GetComponent<FX>();
                    fx.transform.parent = t;
                    Utility.ResetCoordinates(fx.transform);
                    fx.Play();
                }

                var cols = Physics.OverlapSphere(t.position, Utility.Max(t.transform.localScale));
                // Collecting ships into a set means a ship with several colliders in range is
                // damaged once per source, not once per collider.
                var ships = new HashSet<Ship>();

                foreach (Collider col in cols)
                {
                    Ship s = col.GetComponentInParent<Ship>();
                    if (s)
                    {
                        ships.Add(s);
                    }
                }

                foreach (Ship s in ships)
                {
                    if (!s.isStation)
                    {
                        var vec = s.GetAimPoint() - t.position;

                        float dist = Mathf.Clamp(1.0f - (vec.magnitude / Utility.Max(t.transform.localScale)), 0.5f, 1.0f);
                        // Damage scales with maximum hull, not distance. With the default 0.25, a
                        // 400 HP hull loses 100 per hit, pushed along the direction from the
                        // source to the ship.
                        CombatManager.Damage(this, s.hull, s.hull.HPMax * damage, damageType, vec.normalized);

                        if (onTargetFX)
                        {
                            var fx = Pool.Pop(onTargetFX.gameObject).GetComponent<FX>();
                            fx.transform.SetParent(s.transform);
                            Utility.ResetCoordinates(fx.transform);
                            // The hit effect is parented to the ship and scaled to its radius, so
                            // it covers ships of any size.
                            fx.transform.localScale = s.radius * Vector3.one;
                            fx.Play();
                        }

                    }
                }

                yield return new WaitForSeconds(pulseSourceDelay);
            }

            yield return new WaitForSeconds(pulseDelay);
        }

        yield return null;
    }

    public void OnDamageDealt(DamageEvent dmg_event)
    {

    }

    public void OnKill(DamageEvent dmg_event)
    {

    }

    /// <summary>
    /// Explicit interface member that hands the damage system this component's GameObject.
    /// </summary>
    GameObject IDamageSource.gameObject
    {
        get
        {
            return this.gameObject;
        }
    }
}
