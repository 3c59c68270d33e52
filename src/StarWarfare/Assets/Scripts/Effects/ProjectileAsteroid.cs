/*
 * Skips the base per-step raycast movement and reacts to physics collisions instead. Hitting any
 * part of a ship damages that ship's warp core, plays the death effect and pools the asteroid;
 * other collisions do nothing.
 */
using UnityEngine;

public class ProjectileAsteroid : Projectile
{
	internal override void OnFixedUpdate ()
	{

	}

	private void OnCollisionEnter (Collision col)
	{
		Explode(col);
	}

	private void Explode (Collision col)
	{
		Ship ship = col.collider.GetComponentInParent<Ship>();
		if(ship)
		{
			CombatManager.Damage(this, ship.warpCore, damage, damageType, body.velocity, false);
			FX fx = Pool.Pop(deathFX.gameObject, body.position, body.rotation).GetComponent<FX>();

			fx.transform.SetParent(transform.parent);
			fx.Play(false);
			poolObject.Pool();
		}
	}
}
