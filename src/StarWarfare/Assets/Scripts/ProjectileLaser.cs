/*
 * Each OnFire overload runs the base fire and then parents the beam to the launch point, keeping
 * its world pose, so it moves with the gun. The first physics step after firing casts once (fired
 * blocks later casts), sets length to the hit distance and explodes at the hit. LateUpdate redraws
 * the line each frame from the current position along forward for that length.
 */
using UnityEngine;

//Beam: hits at once like a hit-scan shot, stays attached to its launch point and is drawn to what it hit until its lifetime ends.
public class ProjectileLaser : Projectile
{
	public float maxDistance = 2000f;
	public LineRenderer line;

	private bool fired;
	private float length;

	public override void OnFire (Turret turret, float damage, int force, EDmgType damageType, Transform launchPoint = null)
	{
		base.OnFire(turret, damage, force, damageType, launchPoint);
		Attach(launchPoint);
	}

	public override void OnFire (Ship ship, float damage, int force, EDmgType damageType, Transform launchPoint = null)
	{
		base.OnFire(ship, damage, force, damageType, launchPoint);
		Attach(launchPoint);
	}

	public override void OnFire (Drone drone, float damage, int force, EDmgType damageType, Transform launchPoint = null)
	{
		base.OnFire(drone, damage, force, damageType, launchPoint);
		Attach(launchPoint);
	}

	private void Attach (Transform launchPoint)
	{
		if(launchPoint)
		{
			transform.SetParent(launchPoint, true);
		}
	}

	public override void OnPop ()
	{
		base.OnPop();
		fired = false;
		// Reset on each reuse from the pool; a miss keeps length at maxDistance, so the beam is
		// drawn at full range.
		length = maxDistance;
	}

	internal override void OnFixedUpdate ()
	{
		if(timer.enabled && !fired)
		{
			fired = true;
			RaycastHit hit;

			if(Physics.Raycast(transform.position, transform.forward, out hit, maxDistance, layerMask))
			{
				length = hit.distance;
				Vector3 start = transform.position;
				Explode(hit);
				// Whatever Explode does to the position is undone, so the beam stays anchored at
				// its start.
				transform.position = start;
			}
		}
	}

	private void LateUpdate ()
	{
		if(line)
		{
			line.SetPosition(0, transform.position);
			line.SetPosition(1, transform.position + transform.forward * length);
		}
	}
}
