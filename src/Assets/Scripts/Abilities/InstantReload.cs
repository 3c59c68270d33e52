/*
 * Ability whose cast calls Reload on every turret of the caster's ship.
 */
using UnityEngine;

public class InstantReload : Ability {

	internal override void Cast() {
		base.Cast();
		//reload all turrets
		foreach(TurretPart turret in caster.ship.turrets) {
			turret.turret.Reload();
		}
	}
}
