/*
 * Start runs once and handles both the damage and the camera shake. After that, FixedUpdate pushes
 * bodies on every physics step with a force that fades as intensity drops, and destroys the object
 * once time reaches duration. Damage, push and shake all weaken with distance.
 */
using System.Collections.Generic;
using UnityEngine;

//Area effect: deals its damage once to the ships in its radius (sparing ignoreFaction), pushes bodies with its force over its duration,
//shakes the camera when close enough, then removes itself.
public class Explosion : MonoBehaviour, IDamageSource
{
	public float duration = 1f;
	public float radius = 50f;
	public float force = 100f;
	public float damage = 0f;
	public EDmgType damageType = EDmgType.Explosive;
	public float maxShakeDistance = 500f;
	public float maxSunShaftsIntensity = 1f;

	public Faction ignoreFaction;
	public IDamageSource delegateSource;

	private float time = 0f;

	public float intensity
	{
		// Falls linearly from 1 to 0 over the duration: with duration 1 and time 0.25 it is 0.75.
		get { return Mathf.Clamp01(1f - time / duration); }
	}

	private void Start ()
	{
		if(damage > 0)
		{
			// The set keeps a ship with several colliders from being damaged once per collider.
			// The source is checked through MonoBehaviour so Unity's equality treats a destroyed
			// owner as null, and the explosion becomes the source then or when the owner is not a
			// MonoBehaviour.
			HashSet<Ship> hits = new HashSet<Ship>();
			//the owner of the explosion deals the damage when there is one
			IDamageSource source = (delegateSource as MonoBehaviour) != null ? delegateSource : this;

			foreach(Collider c in Physics.OverlapSphere(transform.position, radius))
			{
				Ship s = c.GetComponentInParent<Ship>();

				if(s && !hits.Contains(s) && (ignoreFaction == null || s.controller.faction != ignoreFaction))
				{
					hits.Add(s);
					Vector3 dir = s.transform.position - transform.position;
					// Distance is measured to the ship's transform: with radius 50 a ship 20 away
					// gets falloff 0.6, so damage 100 becomes 60, and one at 50 or more gets
					// nothing.
					float falloff = Mathf.Clamp01(1f - dir.magnitude / radius);
					CombatManager.Damage(source, s.hull, damage * falloff, damageType, dir.normalized * force * falloff);
				}
			}
		}

		if(Cameras.mouseOrbit && Cameras.main)
		{
			float distance = Vector3.Distance(Cameras.main.transform.position, transform.position);

			if(distance < maxShakeDistance)
			{
				// Strength 1 at the camera, falling to 0 at maxShakeDistance: 100 away with the
				// default 500 gives 0.8.
				Cameras.mouseOrbit.Shake(1f - distance / maxShakeDistance);
			}
		}
	}

	private void FixedUpdate ()
	{
		if(force != 0)
		{
			// Each rigidbody is pushed at most once per step; the faction check only sees a Ship
			// on the rigidbody's own object.
			HashSet<Rigidbody> bodies = new HashSet<Rigidbody>();

			foreach(Collider c in Physics.OverlapSphere(transform.position, radius))
			{
				Rigidbody rb = c.GetComponentInParent<Rigidbody>();

				if(rb && !rb.isKinematic && bodies.Add(rb))
				{
					Ship s = rb.GetComponent<Ship>();

					if(s && ignoreFaction != null && s.controller.faction == ignoreFaction)
					{
						continue;
					}

					Vector3 dir = rb.position - transform.position;
					float falloff = Mathf.Clamp01(1f - dir.magnitude / radius);
					rb.AddForce(dir.normalized * force * falloff * intensity);
				}
			}
		}

		// Time advances after the push, so with duration 1 and a 0.02 fixed step the object pushes
		// on 50 steps and is then destroyed.
		time += Time.fixedDeltaTime;

		if(time >= duration)
		{
			Destroy(gameObject);
		}
	}

	public void OnDamageDealt (DamageEvent dmgEvent)
	{
	}

	public void OnKill (DamageEvent dmgEvent)
	{
	}

	GameObject IDamageSource.gameObject
	{
		get { return gameObject; }
	}
}
