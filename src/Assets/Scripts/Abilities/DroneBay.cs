using System.Collections.Generic;
using UnityEngine;

public class DroneBay : Ability {
	/// <summary>
	/// The prefab to spawn.
	/// </summary>
	public Drone prefab;
	/// <summary>
	/// The number of drones to spawn.
	/// </summary>
	public int count = 5;
	/// <summary>
	/// How much health should spawned drones receive?
	/// </summary>
	public float droneHPBonus = 1.0f;
	/// <summary>
	/// List of spawned drones.
	/// </summary>
	List<Drone> drones = new List<Drone>();

	#region properties
	/// <summary>
	/// Description of ability, this can be a function.
	/// </summary>
	public override string description {
		get {
			// The text reads the prefab's values. Only the HP line applies droneHPBonus.
			string txt = "Launches " + count + " " + prefab.name + "s at the target ship.\n\n";
			txt += "Damage \t\t<color=" + DamageEvent.GetHexColor(prefab.dmgType) + ">" + Mathf.RoundToInt(prefab.damage) + " " + prefab.dmgType + "</color>"; txt += "\n";
			if(prefab.projectilePrefab.crewDamage > 0)
			{
				txt += "Damage \t\t" + prefab.projectilePrefab.crewDamage + " crew"; txt += "\n";
			}
			txt += "Reload \t\t" + prefab.reloadTimer.duration + "s";txt += "\n";
			txt += "HP \t\t\t\t" + Mathf.RoundToInt(prefab.HPMax * droneHPBonus);txt += "\n";
			return txt;
		}
	}
	#endregion

	#region methods
	public override bool CanCharge() {
		//need enemy target
		if(caster && caster.targetShip) {
			return base.CanCharge();
		}
		return false;
	}

	internal override void Cast() {
		//spawn drones
		base.Cast();
		//destroy previous drone spawn!
		DestroyAllDrones();
		//spawn new ones
		for(int i = 0; i < count; i++) {
			// Drones spawn on a sphere at 1.1 × ship radius around the centre of mass, facing
			// outward. For example, radius 50 gives distance 55.
			Vector3 pos = Random.onUnitSphere * caster.ship.radius * 1.1f;
			Drone drone = Pool.Pop(prefab.gameObject, caster.body.worldCenterOfMass + pos, Quaternion.LookRotation(pos)).GetComponent<Drone>();
			drone.sourceShip = caster.ship;
			drone.targetShip = caster.targetShip;
			drone.targetShip.targeting.Track(drone);
			// HP is scaled from baseHP, e.g. 200 × 1.5 = 300, and the drone starts at full HP.
			drone.HPMax = drone.baseHP * droneHPBonus;
			drone.HP = drone.HPMax;
			drones.Add(drone);
		}
	}

	/// <summary>
	/// Destroy spawned drones.
	/// </summary>
	void DestroyAllDrones() {
		//destroy all existing drones
		foreach(Drone drone in drones) {
			drone.Explode();
		}
		drones.Clear();
	}

	public override void OnKilledBy(DamageEvent dmgEvent) {
		//destroy all existing drones
		base.OnKilledBy(dmgEvent);
		DestroyAllDrones();
	}
	#endregion
}
