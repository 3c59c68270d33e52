/*
 * Drives decorative ships on the main menu. Each ship warps in on Start and joins a shared static
 * list. When a warp ends, it may trade fire with another listed ship. It warps out once its time
 * limit passes while idle. Destroyed entries are pruned from the list on Start, and entries are
 * removed on warp-out or explosion, so random target picks only see ships still present.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

public class MainMenuNPC : ShipController {
	public static List<MainMenuNPC> npcs = new List<MainMenuNPC>();
	[SerializeField]
	private float _timeMax = 1;

	/// <summary>
	/// The limit scales inversely with top speed: a max speed of 60 gives 600/60 = 10 seconds plus
	/// the warp duration.
	/// </summary>
	private float timeMax { get { _timeMax = (600f / ship.maxSpeedAtFullHealth) + Game.gameVars.warpDuration; return _timeMax; } }
	private float time;

	private bool warpingOut;
	private IDamageable targetDmgable;

	void Start() {
		time = 0;
		ship.statBonus.engineForce = 0.5f;
		ship.engineCore.HPMax = 9999999f;
		ship.engineCore.HP = 9999999f;
		ship.PlayWarpIn();
		body.constraints = RigidbodyConstraints.FreezeRotation;
		// Entries destroyed by Unity compare false, so this drops them before adding.
		npcs.RemoveAll(x => !x);
		npcs.Add(this);
	}

	public override void OnWarpExit() {
		ship.enginesActive = true;
		// some warp-outs do an attack
		if (UnityEngine.Random.value < 0.25f) {
			MainMenuNPC t = Utility.GetRandom<MainMenuNPC>(npcs);
			// The random pick may return this ship itself, and then no attack happens.
			if (t && t != this) {
				targetDmgable = t.ship.warpCore;
				foreach (TurretGroup turretGroup in ship.turretGroups) {
					turretGroup.autoFire = true;
					turretGroup.Attack(targetDmgable);
				}

				t.targetDmgable = ship.warpCore;
				foreach (TurretGroup turretGroup in t.ship.turretGroups) {
					turretGroup.autoFire = true;
					turretGroup.Attack(ship.warpCore);
				}
			}
		} else {
			targetDmgable = null;
		}
	}

	void Update() {
		time += Time.deltaTime;

		// warpout after a certain amount of time
		if (time > timeMax && !warpingOut && ship.shipState == EShipState.Idle) {
			warpingOut = true;
			ship.PlayWarpOut();
			npcs.Remove(this);
			Destroy(gameObject, 15);
			foreach (TurretGroup turretGroup in ship.turretGroups) {
				turretGroup.autoFire = false;
				turretGroup.Stop();
			}
			enabled = false;
		}
	}

	public override void OnExplode() {
		base.OnExplode();
		npcs.Remove(this);
		Destroy(gameObject);
	}
}
