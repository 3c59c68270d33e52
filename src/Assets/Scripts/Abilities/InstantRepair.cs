/*
 * On cast, ends the repair cooldown of each non-hull subsystem, required and optional, and
 * restores half its maximum HP to it.
 */
using UnityEngine;

public class InstantRepair : Ability {
	
	internal override void Cast() {
		base.Cast();
		//repair all damaged parts
		foreach(Subsystem subsystem in caster.ship.subsystems) {
			if(subsystem != caster.ship.hull) {
				subsystem.repairCooldownTimer.TimerEnd();
				//repair partially
				subsystem.HP += subsystem.HPMax * 0.5f;
			}
		}
		// Entries in the optional list may be null or destroyed, so they are skipped.
		foreach(Subsystem subsystem in caster.ship.optionalSubsystems) {
			if(subsystem && subsystem != caster.ship.hull) {
				subsystem.repairCooldownTimer.TimerEnd();
				//repair partially
				subsystem.HP += subsystem.HPMax * 0.5f;
			}
		}
	}
}
