/*
 * OnFixedUpdate steers toward the target before the base movement runs, and explodes once the
 * target is within one step's travel. SetTarget registers the missile with the targeted ship's
 * targeting component. SetTarget, Remove, OnPool and OnDestroy all call StopTracking first, so no
 * ship keeps a missile that has left it. OnPop restores HP and redirected for reuse from the pool.
 */
using UnityEngine;
using System.Collections;

//A missile: turns toward its target, can be shot down, and registers with the target ship's TargetingSS so point defence sees it.
public class ProjectileHoming : Projectile, IDamageable
{
	[Header("Homing")]
	public float turnRate = 90f;

	[SerializeField, Header("Damageable")]
	private float _HP = 10f;

	[SerializeField]
	private float _HPMax = 10f;

	private bool _redirected;

	private Ship _trackedBy;

	public float HP
	{
		get { return _HP; }
		set { _HP = value; }
	}

	public float HPMax
	{
		get { return _HPMax; }
		set { _HPMax = value; }
	}

	public float HPPercent
	{
		get { return Mathf.Clamp(HP / HPMax, 0f, 1f); }
	}

	/// <summary>
	/// A missile belongs to no ship, so damage code gets null here.
	/// </summary>
	public Ship ship
	{
		get { return null; }
	}

	public Vector3 position
	{
		get { return transform.position; }
	}

	public bool redirected
	{
		get { return _redirected; }
		set { _redirected = value; }
	}

	internal override void OnFixedUpdate ()
	{
		if(timer.enabled && target != null)
		{
			Vector3 dir = target.position - transform.position;

			// Within one step's travel the missile explodes instead of passing the target: speed
			// 100 and a 0.02 step give 2 units.
			if(dir.magnitude <= speed * Time.fixedDeltaTime)
			{
				ExplodeWithHit();
				StartCoroutine(Remove());
				return;
			}

			// The firing ship's projTrack scales the turn: turnRate 90 with track 1.5 turns at
			// most 2.7 degrees per 0.02 step.
			float track = sourceShip ? sourceShip.statBonus.projTrack : 1f;
			transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir), turnRate * track * Time.fixedDeltaTime);
		}

		base.OnFixedUpdate();
	}

	public override void SetTarget (IDamageable tgt)
	{
		// The old target's tracker has to drop this missile before the new target's tracker
		// registers it.
		StopTracking();
		base.SetTarget(tgt);

		if(targetShip && targetShip.targeting)
		{
			targetShip.targeting.Track(this);
			_trackedBy = targetShip;
		}
	}

	/// <summary> Turns the missile against another target, on behalf of the given ship. Without a target it goes back to the ship that fired it. </summary>
	public void Redirect (Ship newSource, IDamageable newTarget)
	{
		// The old source is kept so that a null target sends the missile back at its original
		// shooter's hull; the turret link is cleared.
		Ship oldSource = sourceShip;
		_sourceShip = newSource;
		_turret = null;

		if(newTarget == null && oldSource)
		{
			newTarget = oldSource.hull;
		}

		SetTarget(newTarget);
		redirected = true;
	}

	public override void OnPop ()
	{
		base.OnPop();
		HP = HPMax;
		redirected = false;

		// A reused missile gets its HP back and its collider enabled again.
		if(GetComponent<Collider>())
		{
			GetComponent<Collider>().enabled = true;
		}
	}

	internal override IEnumerator Remove ()
	{
		StopTracking();
		return base.Remove();
	}

	public override void OnPool ()
	{
		base.OnPool();
		StopTracking();
	}

	private void OnDestroy ()
	{
		StopTracking();
	}

	private void StopTracking ()
	{
		if(_trackedBy && _trackedBy.targeting)
		{
			_trackedBy.targeting.StopTracking(this);
		}

		// Cleared even when the ship has no tracker any more, so repeated calls do nothing.
		_trackedBy = null;
	}

	public void OnDamageReceived (DamageEvent dmgEvent)
	{
		HP -= dmgEvent.damage;
	}

	public void OnKilledBy (DamageEvent dmgEvent)
	{
		// Only an enabled missile explodes, so a kill reported after it stopped doesn't explode it
		// again.
		if(enabled)
		{
			Explode(true);
			StartCoroutine(Remove());
		}
	}

	GameObject IDamageable.gameObject
	{
		get { return gameObject; }
	}
}
