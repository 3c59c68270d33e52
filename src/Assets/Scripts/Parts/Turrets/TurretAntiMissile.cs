using UnityEngine;

//Point defence: picks its own targets among the missiles and drones tracked by the ship's TargetingSS.
public class TurretAntiMissile : Turret {

	internal override void OnUpdate() {
		if (ship && ship.targeting && ship.shipState == EShipState.Idle) {
			if (!IsValidTarget(target)) {
				ProjectileHoming missile = ship.targeting.GetTargetableProjectile(this);
				OnSetTarget(missile ? (IDamageable)missile : ship.targeting.GetTargetableDrone(this));
			}
			authorized = target != null;
		}
		base.OnUpdate();
	}

	bool IsValidTarget(IDamageable tgt) {
		return tgt != null && ((MonoBehaviour)tgt).isActiveAndEnabled && tgt.HP > 0 && CanLookAt(tgt.position) && IsInRange();
	}
}
