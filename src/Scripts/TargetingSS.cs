using UnityEngine;
using System.Collections.Generic;

public class TargetingSS : Subsystem 
{
	public Timer cleanupTimer;

	public List<ProjectileHoming> projectiles = new List<ProjectileHoming>();
	public List<Drone> drones = new List<Drone>();

	/// <summary>
	/// At full HP this gives 0.5, and at 20% HP it gives 0.8. It never goes below 0.5 or above 1.
	/// </summary>
	public float accuracy { get { return 1 - Mathf.Clamp(HPPercent, 0,0.5f); } }

	public float minRadiusFactor = 2, maxRadiusFactor = 5; // factor to lerp by
	/// <summary>
	/// With radius 10 and HPPercent 0.5, this is Lerp(20, 50, 0.5) = 35. Lerp clamps, so HP outside
	/// 0 to HPMax gives the end values.
	/// </summary>
	public float detectorRange { get { return Mathf.Lerp(ship.radius * minRadiusFactor, ship.radius * maxRadiusFactor, HPPercent);} }
	/// <summary>
	/// Runs from 0.25 at zero HP to 1 at full HP.
	/// </summary>
	public float targetRangeFactor { get { return Mathf.Lerp(0.25f, 1f, HPPercent);} }


	public override void OnDamageReceived(DamageEvent dmgEvent)
	{
		base.OnDamageReceived (dmgEvent);
	}

	/// <summary>
	/// Retruns a projectile included in this tracker that the given turret can look at
	/// </summary>
	public ProjectileHoming GetTargetableProjectile(Turret turret)
	{
		// Gated on the ship's targeting subsystem HP. Returns the first match in list order.
		if (projectiles.Count == 0 || ship.targeting.HPPercent <= 0) {
			return null;
		}

		foreach( ProjectileHoming projectile in projectiles) {
			if (projectile && projectile.enabled &&  turret.CanLookAt(projectile.transform.position) && Utility.Distance(ship, projectile.transform.position) < detectorRange) {
				return projectile;
			}
		}
		return null;
	}

	/// <summary>
	/// Retruns a drone included in this tracker that the given turret can look at
	/// </summary>
	public Drone GetTargetableDrone(Turret turret)
	{
		if (drones.Count == 0 || ship.targeting.HPPercent <= 0) {
			return null;
		}

		foreach( Drone drone in drones) {
			// Unlike projectiles, drones are not limited by detectorRange.
			if (drone && drone.enabled && turret.CanLookAt(drone.transform.position)) {
				return drone;
			}
		}
		return null;
	}

	#region Trackables

	/// <summary> If the given drone is not on this tracker list, adds it to the list </summary>
	public void Track(Drone d) {
		if (!IsTracking (d)) {
			drones.Add(d);
		}
	}
	/// <summary> Returns whether the supplied drone is included in this tracker list </summary>
	public bool IsTracking(Drone d) {
		return drones.Contains(d);
	}
	/// <summary> Removes the supplied drone from this tracker list if included</summary>
	public bool StopTracking(Drone d) {
		return drones.Remove(d);
	}

	/// <summary> If the given projectile is not on this tracker list, adds it to the list </summary>
	public void Track(ProjectileHoming proj) {
		if (!IsTracking (proj)) {
			projectiles.Add(proj);
		}
	}
	/// <summary> Returns whether the supplied projectile is included in this tracker list </summary>
	public bool IsTracking(ProjectileHoming proj) {
		return projectiles.Contains(proj);
	}
	/// <summary> Removes the supplied projectile from this tracker list</summary>
	public bool StopTracking(ProjectileHoming proj) {
		return projectiles.Remove(proj);
	}

	/// <summary> Removes all null entries from the projectile list due to destruction </summary>
	public void Clean(){
		// !x uses Unity's null check, so entries whose objects were destroyed are removed.
		var numRemoved = projectiles.RemoveAll (x => !x);
		if (numRemoved > 0) {
			Debug.Log ("Removed projectiles " + numRemoved, this);
		}

		numRemoved = drones.RemoveAll(x => !x);
		if (numRemoved > 0) {
			Debug.Log ("Removed drones " + numRemoved, this);
		}
	}

	#endregion

	public override void OnTimerEnd(Timer t) {
		// The base call runs first so the repair timer is still handled.
		base.OnTimerEnd(t);
		if (t == cleanupTimer) {
			Clean ();
			// Restarting the timer here makes cleanup repeat for as long as the subsystem lives.
			t.StartTimer ();
		}
	}
}
