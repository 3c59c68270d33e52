/*
 * Moves the caster's ship straight to its current target in one step, with engine warm-up effects
 * while charging. The AI never uses it on its own because ShouldUse is always false.
 */
using UnityEngine;

public class InstantWarp : Ability {

	public FX warmupFX = null;

	#region methods
	/// <summary>
	/// Refuses to charge when the target is closer than one ship radius, since the warp would
	/// barely move the ship.
	/// </summary>
	public override bool CanCharge() {
		//can't warp if already at target
		if(caster.target && Utility.Distance(caster.ship, caster.target.transform.position) < caster.ship.radius) {
			return false;
		}
		return base.CanCharge();
	}

	public override void OnChargeBegin() {
		base.OnChargeBegin();
		//handle FX
		foreach(Engine engine in caster.ship.engines) {
			//effect
			FX instance = Pool.Pop(warmupFX.gameObject).GetComponent<FX>();
			instance.transform.SetParent(engine.center.transform);
			instance.transform.localPosition = new Vector3(0.0f, 0.0f, -2.0f);
			instance.transform.localRotation = Quaternion.identity;
			// The scale grows with the engine's largest world axis; a lossy scale of 2 gives (2 +
			// 1) * 20 = 60.
			instance.transform.localScale = Vector3.one * (engine.center.transform.lossyScale.Max() + 1.0f) * 20.0f;
			instance.color = caster.ship.engineColor;
			instance.Play();
		}
	}

	internal override void Cast() {
		//warp
		base.Cast();
		// The target can be lost during the cast delay; in that case the cast effect still plays
		// but the ship does not move.
		if(!caster.target) {
			return;
		}
		Vector3 direction = caster.target.transform.position - caster.transform.position;
		Vector3 newPos = caster.transform.position + direction;
		// newPos is exactly the target position. Unless ramDamagesWarpCore is set, the ship stops
		// two radii short, so a radius of 50 stops 100 units away.
		if(!caster.ship.ramDamagesWarpCore) {
			newPos -= direction.normalized * caster.ship.radius * 2.0f;
		}
		//aim towards target
		caster.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
		//emit warp particles
		if(caster.ship.engineCore) {
			// Particles are emitted once before and once after the move, so they appear at both
			// the old and the new position.
			caster.ship.engineCore.EmitParticlesWarp();
		}
		caster.transform.position = newPos;
		// The ship arrives moving toward the target at four times its full-health top speed.
		caster.body.velocity = direction.normalized * caster.ship.maxSpeedAtFullHealth * 4.0f;
		//emit warp particles
		if(caster.ship.engineCore) {
			caster.ship.engineCore.EmitParticlesWarp();
		}
		if(caster.ship == Player.playerShip) {
			StarMap.instance.warpStartFX.Play();
		}
		//warp exit sound
		if(Game.level != Level.None && Game.library.warpExit) {
			AudioSource audio = Pool.Pop(Game.library.warpExit.gameObject).GetComponent<AudioSource>();
			audio.transform.position = newPos;
			audio.Play();
		}
	}

	/// <summary>
	/// Custom AI stops the AI from running the ability automatically.
	/// </summary>
	/// <returns></returns>
	public override bool ShouldUse() {
		return false;
	}
	#endregion
}
