/*
 * Against an enemy target, this plays an effect at the target ship and deals true damage equal to
 * the caster's mass to one random subsystem.
 */
using UnityEngine;

public class MassBomb : Ability {
	public FX targetFX;

	public override bool CanCharge() {
		//need enemy target
		return base.CanCharge() && caster.targetShip && caster.targetShip.controller.faction != caster.faction;
	}

	internal override void Cast() {
		base.Cast();

		if(targetFX) {
			FX instance = Pool.Pop(targetFX.gameObject, caster.targetShip.transform.position, caster.targetShip.transform.rotation).GetComponent<FX>();
			// The effect is parented to the caster's parent, so it stays where it was spawned
			// instead of following the target.
			instance.transform.SetParent(caster.transform.parent);
			instance.Play();
		}
		//damage a subsystem
		CombatManager.Damage(caster, Utility.GetRandom(caster.targetShip.subsystems), caster.ship.mass, EDmgType.True, Vector3.zero, true);
	}
}
