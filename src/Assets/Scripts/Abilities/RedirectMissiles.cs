/*
 * Redirects every homing missile that targets the caster, is not yet redirected, and lies within
 * radius plus the ship's radius, playing an effect on each.
 */
using UnityEngine;

public class RedirectMissiles : Ability {

	public LayerMask layerMask;
	public float radius = 1000.0f;
	public FX targetFX = null;

	internal override void Cast() {
		base.Cast();
		//find all missiles
		foreach(Collider col in Physics.OverlapSphere(transform.position, radius + caster.ship.radius, layerMask)) {
			ProjectileHoming missile = col.GetComponent<ProjectileHoming>();
			if(missile && !missile.redirected && missile.targetShip == caster.ship) {
				//redirect missile and play effect
				missile.Redirect(caster.ship, null);
				if(targetFX) {
					FX instance = Pool.Pop(targetFX.gameObject, missile.transform.position, Quaternion.identity).GetComponent<FX>();
					instance.Play();
				}
			}
		}
	}

	public override bool ShouldUse() {
		if(!base.ShouldUse()) {
			return false;
		}

		// The AI uses this only when the ship's targeting tracks more than six projectiles, that
		// is seven or more.
		if(caster.ship.targeting.projectiles.Count > 6) {
			return true;
		}
		return false;
	}
}
