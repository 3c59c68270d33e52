using UnityEngine;

/// <summary>
/// The radius of the EMP is increased by the friendly ship's size.
/// </summary>
public class EMP : Ability {

	public Explosion explosionPrefab = null;
	public FX targetFX = null;
	public float radius = 1000.0f;

	#region properties
	/// <summary>
	/// Description of ability, this can be a function.
	/// </summary>
	public override string description {
		get {
			return "Disables mines and drones and unloads all enemy turrets within " + Mathf.RoundToInt(radius);
		}
	}
	#endregion

	#region methods

	internal override void Cast() {
		base.Cast();
		// The effective radius grows with the caster's size, e.g. 1000 + 60 = 1060. This local
		// value shadows the field for the rest of Cast.
		float radius = this.radius + caster.ship.radius;
		//effect
		Explosion instance = Object.Instantiate(explosionPrefab);
		instance.transform.SetParent(transform.parent);
		Utility.ResetCoordinates(instance.transform, true, true, false);
		instance.radius = radius;
		//find all enemy ships in range
		foreach(Ship ship in Ship.allShips) {
			// Every enemy ship within range has all its turrets unloaded and gets a targetFX
			// attached.
			if(ship.controller.faction != caster.faction && Utility.Distance(ship, caster.ship) <= radius) {
				//unload turrets
				foreach(TurretPart part in ship.turrets) {
					part.turret.Unload();
				}
				//create effect
				FX fx = Pool.Pop(targetFX.gameObject).GetComponent<FX>();
				fx.transform.SetParent(ship.transform);
				Utility.ResetCoordinates(fx.transform, true, true, true);
				fx.SetShip(ship);
				fx.Play();
			}
		}
		//find all mines and drones in range
		foreach(Collider col in Physics.OverlapSphere(transform.position, radius, 8192)) {
			Mine mine = col.GetComponentInParent<Mine>();
			// Any mine found in the overlap is destroyed, whatever its faction.
			if(mine) {
				//effect
				FX fx = Pool.Pop(targetFX.gameObject).GetComponent<FX>();
				fx.transform.SetParent(mine.transform.root);
				Utility.ResetCoordinates(fx.transform, true, true, true);
				fx.transform.position = mine.transform.position;
				fx.transform.localScale = 10 * Vector3.one;
				fx.Play();
				//destroy mine
				Object.Destroy(mine.gameObject);
			} else {
				Drone drone = col.GetComponentInParent<Drone>();
				//is drone targeting us?
				if(drone && drone.targetShip == caster.ship) {
					//kill drone
					CombatManager.Damage(caster, drone, 9999999.0f, EDmgType.True, Vector3.zero, false);
				}
			}

		}
	}
	#endregion methods
}
