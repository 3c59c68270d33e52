using System.Collections.Generic;
using UnityEngine;

public class NPC : ShipController {
	public NPCUI widget;

	[Header("AI")]
	public bool aiActive;
	[SerializeField]
	private Timer aiResetTargetListTimer;
	[SerializeField]
	private Timer aiChangeTargetTimer;
	// AI Fleet knows the list of subsystems we are going to target on our Target
	public List<IDamageable> targetList = new List<IDamageable>();

	Vector3 tgtUp, tgtForward;

	/// <summary>
	/// Rebuilds targetList from scratch. Random.Range with int bounds excludes 4, so 0 to 3 extra
	/// subsystems are chosen. Fewer are chosen if the target has too few besides warp core and
	/// hull.
	/// </summary>
	public override void Attack(Ship tgtShip) {
		base.Attack(tgtShip);
		targetList.Clear();
		if (tgtShip) {
			// randomly select 0-3 subsystems to target + WarpCore
			List<Subsystem> availableTargetables = new List<Subsystem>(tgtShip.subsystems);
			availableTargetables.Remove(tgtShip.warpCore);
			availableTargetables.Remove(tgtShip.hull);
			int targetCount = UnityEngine.Random.Range(0, 4);
			for (int i = 0; i < targetCount && availableTargetables.Count > 0; i++) {
				Subsystem subsys = Utility.GetRandom<Subsystem>(availableTargetables);
				targetList.Add(subsys);
				availableTargetables.Remove(subsys);
			}
			// make sure you always target warpcore
			targetList.Add(tgtShip.warpCore);
		}
	}

	public override void Attack(IDamageable dmgable) {
		base.Attack(dmgable);
		targetList.Clear();
		// The MonoBehaviour cast uses Unity's equality, so a null or destroyed target leaves
		// targetList empty.
		if (dmgable as MonoBehaviour != null) {
			targetList.Add(dmgable);
		}
	}
	public override void StopAttack() {
		base.StopAttack();
		targetList.Clear();
	}

	/// <summary>
	/// Timers assigned in the inspector are reused, but their durations are always overwritten from
	/// gameVars.
	/// </summary>
	void Awake() {
		// Setup our AI Timer for changing the target
		if (!aiChangeTargetTimer) {
			aiChangeTargetTimer = gameObject.AddComponent<Timer>();
			aiChangeTargetTimer.description = "AI Change Target Timer";
		}
		aiChangeTargetTimer.duration = Game.gameVars.aiChangeTargetTime;
		aiChangeTargetTimer.StartTimer();
		// and AI timer for resetting the targetlist
		if (!aiResetTargetListTimer) {
			aiResetTargetListTimer = gameObject.AddComponent<Timer>();
			aiResetTargetListTimer.description = "AI Reset Target List Timer";
		}
		aiResetTargetListTimer.duration = Game.gameVars.aiResetTargetListTime;
		aiResetTargetListTimer.StartTimer();
	}

	void FixedUpdate() {
		// The AI runs first so tgtForward is current before PIDUpdate steers with it.
		AIUpdate();
		if (ship.shipState == EShipState.Idle) {
			// While Idle with a warp target, the warp direction replaces whatever heading the AI
			// chose.
			if (warpTarget) {
				tgtForward = warpTargetDirection;
				tgtUp = transform.up;
			}
			PIDUpdate(tgtForward, Vector3.up);
		} else if (ship.shipState == EShipState.Empty) {
			// Repeated every physics step while Empty, which keeps engines and turrets off even if
			// something re-enables them.
			ship.enginesActive = false;
			targetList.Clear();
			foreach (TurretGroup turretGroup in ship.turretGroups) {
				turretGroup.autoFire = false;
				turretGroup.Stop();
			}
		}

	}

	void AIUpdate() {
		// Stays inert until aiActive is set, e.g. by OnPlayerReady. Range and formation are
		// measured from the fleet's main ship, so none is done without one.
		if (!aiActive) { return; }
		if (fleet == null || !fleet.mainShip) { return; }
		switch (fleet.routine) {
			case Fleet.AIRoutine.STATIONARY:
				if (!target) {
					// request a target from the fleet
					Attack(fleet.RequestTarget(ship));
				} else if (target) {
					// check to see if we should stop attacking our target
					float d = targetShip ? Utility.Distance(ship, targetShip) : Utility.Distance(ship, target.transform.position);
					// Disengage distance is the sum of both ranges. Example: main ship 500 plus
					// own 300 gives 800.
					float range = fleet.mainShip.maxRange + ship.maxRange;
					if (d > range) {
						StopAttack();
					} else if (targetShip && targetShip.shipState == EShipState.Empty) { // in the event the target is Empty, we want to stop attacking this ship
						StopAttack();
					} else if (targetShip && gameObject.tag == "Ally" && Player.instance.IsAttacking(targetShip.lifeSupport)) { // in the event we are a Ally, and we are attacking the player, we want to stop
						StopAttack();
					}
				}
				// choose our maneuvers in attack
				if (target) {
					IDamageable dmgable = GetFirstAvailableDamageableInTarget();
					if (dmgable != null) {
						foreach (TurretGroup turretGroup in ship.turretGroups) {
							turretGroup.autoFire = true;
							turretGroup.Attack(dmgable);
						}
					} else if (_target) {
						StopAttack();
					}
					// default to ORBIT
					if (fleet.Count == 1 || ship != fleet.mainShip) {
						if (targetShip) {
							// set our appropriate range in our attack vector direction
							float range = Mathf.Lerp((ship.minRange * 0.75f) + targetShip.radius, (ship.radius * 1.5f) + targetShip.radius, ship.hull.HPPercent);
							tgtForward = Utility.GetOrbitDirection(ship.center, targetShip.center, range);
							// update attack vector of our ship
							tgtUp = Vector3.Project(transform.TransformDirection(ship.attackVector), (target.transform.position - transform.position));

							// make sure we are at an appropriate height
							if (transform.position.y > targetShip.GetAimPoint().y + targetShip.radius) {
								tgtForward -= Vector3.up;
							} else if (transform.position.y < targetShip.GetAimPoint().y - targetShip.radius) {
								tgtForward += Vector3.up;
							}
						} else {
							tgtForward = transform.forward;
							tgtUp = Vector3.up;
						}

						tgtForward += ShipAvoidance();
						ship.enginesActive = true;
					} else {
						ship.enginesActive = false;
					}

					// check for our maneuvers
					foreach (Subsystem subsys in ship.subsystems) {
						if (subsys && subsys.ability && subsys.ability.ShouldUse()) {
							subsys.ability.Use();
						}
					}
					foreach (Subsystem subsys in ship.optionalSubsystems) {
						if (subsys && subsys.ability && subsys.ability.ShouldUse()) {
							subsys.ability.Use();
						}
					}
				} else {
					// we are not attacking but we still want to move in formation
					if (fleet.Count == 1 || ship != fleet.mainShip) {
						// The formation slot is fleetPos rotated by the main ship's orientation
						// and offset from its localPosition.
						Vector3 fPos = fleet.mainShip.transform.TransformDirection(fleetPos) + fleet.mainShip.transform.localPosition;
						tgtUp = Vector3.up;
						// The tolerance is radius plus maxSpeed. Example: 10 + 20 means within 30
						// units the ship stops its engines and matches the main ship's heading.
						if (Vector3.Distance(fPos, transform.position) > ship.radius + ship.maxSpeed) {
							// point us towards our fleet
							tgtForward = Vector3.Normalize(fPos - transform.position);
							ship.enginesActive = true;
						} else {
							// in formation
							ship.enginesActive = false;
							tgtForward = fleet.mainShip.transform.forward;
						}
						// ship avoidance part
						tgtForward += ShipAvoidance();
					}
				}
				break;
			case Fleet.AIRoutine.ROAMING:
				if (!target) {
					// request a target from the fleet
					Attack(fleet.RequestTarget(ship));
				} else if (target) {
					// check to see if we should stop attacking our target
					float d = targetShip ? Utility.Distance(ship, targetShip) : Utility.Distance(ship, target.transform.position);
					float range = fleet.mainShip.maxRange + ship.maxRange;
					if (d > range) {
						StopAttack();
					} else if (targetShip && targetShip.shipState == EShipState.Empty) { // in the event the target is Empty, we want to stop attacking this ship
						StopAttack();
					} else if (targetShip && gameObject.tag == "Ally" && Player.instance.IsAttacking(targetShip.lifeSupport)) { // in the event we are a Ally, and we are attacking the player, we want to stop
						StopAttack();
					}
				}
				// choose our maneuvers in attack
				if (target) {
					IDamageable dmgable = GetFirstAvailableDamageableInTarget();
					if (dmgable != null) {
						foreach (TurretGroup turretGroup in ship.turretGroups) {
							turretGroup.autoFire = true;
							turretGroup.Attack(dmgable);
						}
					} else if (_target) {
						StopAttack();
					}

					// default to ORBIT
					if (targetShip) {
						// set our appropriate range in our attack vector direction
						float range = Mathf.Lerp((ship.minRange * 0.75f) + targetShip.radius, (ship.radius * 1.5f) + targetShip.radius, ship.hull.HPPercent);
						tgtForward = Utility.GetOrbitDirection(ship.center, targetShip.center, range);
						// update attack vector of our ship
						tgtUp = Vector3.Project(transform.TransformDirection(ship.attackVector), (target.transform.position - transform.position));

						// make sure we are at an appropriate height
						if (transform.position.y > targetShip.GetAimPoint().y + targetShip.radius) {
							tgtForward -= Vector3.up;
						} else if (transform.position.y < targetShip.GetAimPoint().y - targetShip.radius) {
							tgtForward += Vector3.up;
						}
					} else {
						tgtForward = transform.forward;
						tgtUp = Vector3.up;
					}

					tgtForward += ShipAvoidance();
					ship.enginesActive = true;


					// check for our maneuvers
					foreach (Subsystem subsys in ship.subsystems) {
						if (subsys && subsys.ability && subsys.ability.ShouldUse()) {
							subsys.ability.Use();
						}
					}
					foreach (Subsystem subsys in ship.optionalSubsystems) {
						if (subsys && subsys.ability && subsys.ability.ShouldUse()) {
							subsys.ability.Use();
						}
					}
				} else {
					// we are not attacking but we still want to move in formation
					if (fleet.Count == 1 || ship != fleet.mainShip) {
						Vector3 fPos = fleet.mainShip.transform.TransformDirection(fleetPos) + fleet.mainShip.transform.localPosition;
						tgtUp = Vector3.up;
						if (Vector3.Distance(fPos, transform.position) > ship.radius + ship.maxSpeed) {
							// point us towards our fleet
							tgtForward = Vector3.Normalize(fPos - transform.position);
							ship.enginesActive = true;
						} else {
							// in formation
							ship.enginesActive = false;
							tgtForward = fleet.mainShip.transform.forward;
						}
						// ship avoidance part
						tgtForward += ShipAvoidance();
					}
				}
				break;
			case Fleet.AIRoutine.SWARM:
				// SWARM has no range check, so targets are chased at any distance. The main ship
				// also follows its own formation slot.
				if (!target) {
					// request a target from the fleet
					Attack(fleet.RequestTarget(ship));
				} else if (target) {
					// check to see if we should stop attacking our target
					// in the event the target is Empty, we want to stop attacking this ship
					if (targetShip && targetShip.shipState == EShipState.Empty) {
						StopAttack();
					} else if (targetShip && gameObject.tag == "Ally" && Player.instance.IsAttacking(targetShip.lifeSupport)) { // in the event we are a Ally, and we are attacking the player, we want to stop
						StopAttack();
					}
				}
				// choose our maneuvers in attack
				if (target) {
					IDamageable dmgable = GetFirstAvailableDamageableInTarget();
					if (dmgable != null) {
						foreach (TurretGroup turretGroup in ship.turretGroups) {
							turretGroup.autoFire = true;
							turretGroup.Attack(dmgable);
						}
					} else if (_target) {
						StopAttack();
					}
					// default to ORBIT
					if (targetShip) {
						// set our appropriate range in our attack vector direction
						float range = Mathf.Lerp((ship.minRange * 0.75f) + targetShip.radius, (ship.radius * 1.5f) + targetShip.radius, ship.hull.HPPercent);
						tgtForward = Utility.GetOrbitDirection(ship.center, targetShip.center, range);
						// update attack vector of our ship
						tgtUp = Vector3.Project(transform.TransformDirection(ship.attackVector), (target.transform.position - transform.position));

						// make sure we are at an appropriate height
						if (transform.position.y > targetShip.GetAimPoint().y + targetShip.radius) {
							tgtForward -= Vector3.up;
						} else if (transform.position.y < targetShip.GetAimPoint().y - targetShip.radius) {
							tgtForward += Vector3.up;
						}
					} else {
						tgtForward = transform.forward;
						tgtUp = Vector3.up;
					}

					tgtForward += ShipAvoidance();
					ship.enginesActive = true;


					// check for our maneuvers
					foreach (Subsystem subsys in ship.subsystems) {
						if (subsys && subsys.ability && subsys.ability.ShouldUse()) {
							subsys.ability.Use();
						}
					}
					foreach (Subsystem subsys in ship.optionalSubsystems) {
						if (subsys && subsys.ability && subsys.ability.ShouldUse()) {
							subsys.ability.Use();
						}
					}
				} else {
					// we are not attacking but we still want to move in formation
					Vector3 fPos = fleet.mainShip.transform.TransformDirection(fleetPos) + fleet.mainShip.transform.localPosition;
					tgtUp = Vector3.up;
					if (Vector3.Distance(fPos, transform.position) > ship.radius + ship.maxSpeed) {
						// point us towards our fleet
						tgtForward = Vector3.Normalize(fPos - transform.position);
						ship.enginesActive = true;
					} else {
						// in formation
						ship.enginesActive = false;
						tgtForward = fleet.mainShip.transform.forward;
					}
					// ship avoidance part
					tgtForward += ShipAvoidance();
				}
				break;
		}
	}

	/// <summary>
	/// Returns the average unit vector pointing away from every other ship within maxSpeed,
	/// excluding the current target. Max(1, …) keeps the division valid when none are near, giving
	/// a zero vector.
	/// </summary>
	private Vector3 ShipAvoidance() {
		int shipsInfront = 0;
		Vector3 avoidanceDirection = Vector3.zero;
		foreach (Ship ship in Ship.allShips) {
			if (ship != this.ship) {
				if (Utility.Distance(this.ship, ship) <= this.ship.maxSpeed && ship != targetShip) {
					avoidanceDirection += (transform.position - ship.transform.position).normalized;
					shipsInfront++;
				}
			}
		}
		avoidanceDirection /= Mathf.Max(1, shipsInfront);
		return avoidanceDirection;
	}

	// This Timer End function is for getting the fleet a Target
	public void OnTimerEnd(Timer t) {
		// The reset timer re-rolls the subsystem list on the same ship. The change timer drops the
		// target so the next AIUpdate asks the fleet for a new one. Both restart every time.
		if (t == aiResetTargetListTimer) {
			if (targetShip) {
				Attack(targetShip);
			}
			t.StartTimer();
		} else if (t == aiChangeTargetTimer) {
			StopAttack();
			t.StartTimer();
		}
	}

	public void Apply(Difficulty diff) {
		// An unlisted difficulty leaves statBonus unchanged.
		switch (diff) {
			case Difficulty.Easy:
				statBonus.globalDamage = 0.7f;
				statBonus.repairRate = 0.5f;
				statBonus.reloadSpeed = 1.25f;
				break;
			case Difficulty.Normal:
				statBonus.globalDamage = 1f;
				statBonus.repairRate = 0.7f;
				statBonus.reloadSpeed = 1f;
				break;
			case Difficulty.Hard:
				statBonus.globalDamage = 1.1f;
				statBonus.repairRate = 1f;
				statBonus.reloadSpeed = 1f;
				break;
		}
	}

	// Old NPC AI code
	Ship FindTarget(Faction targetFaction = null) {
		Ship target = null;
		// Try to find a target of a specified faction
		if (targetFaction != null) {
			foreach (Ship ship in Ship.allShips) {
				if (ship.killable && ship.controller.faction != faction && ship.controller.faction == targetFaction && !whitelist.Contains(ship) && ship.targetable) {
					if (faction == Player.playerFaction && Player.instance.IsAttacking(ship.lifeSupport)) {
						continue;
					}
					target = ship;
					break;
				}
			}
		}

		// If none present, just look for a faction enemy
		if (target == null) {
			foreach (Ship ship in Ship.allShips) {
				if (ship.killable && ship.controller.faction != faction && !whitelist.Contains(ship) && ship.targetable) {
					if (faction == Player.playerFaction && Player.instance.IsAttacking(ship.lifeSupport)) {
						continue;
					}
					target = ship;
					break;
				}
			}
		}

		return target;
	}

	/// <summary>
	/// Same filters as FindTarget, but keeps the nearest. On equal distance the earlier ship stays.
	/// </summary>
	Ship FindClosestTarget(Faction targetFaction = null) {
		Ship target = null;
		// Try to find a target of a specified faction
		if (targetFaction != null) {
			foreach (Ship ship in Ship.allShips) {
				if (ship.killable && ship.controller.faction != faction && ship.controller.faction == targetFaction && !whitelist.Contains(ship) && ship.targetable) {
					if (faction == Player.playerFaction && Player.instance.IsAttacking(ship.lifeSupport)) {
						continue;
					}
					if (!target) {
						target = ship;
					} else {
						if (Utility.Distance(target, this.ship) > Utility.Distance(ship, this.ship)) {
							// target is closer, set the target to the found Ship target
							target = ship;
						}
					}
				}
			}
		}

		// If none present, just look for a faction enemy
		if (target == null) {
			foreach (Ship ship in Ship.allShips) {
				if (ship.killable && ship.controller.faction != faction && !whitelist.Contains(ship) && ship.targetable) {
					if (faction == Player.playerFaction && Player.instance.IsAttacking(ship.lifeSupport)) {
						continue;
					}
					if (!target) {
						target = ship;
					} else {
						if (Utility.Distance(target, this.ship) > Utility.Distance(ship, this.ship)) {
							// target is closer, set the target to the found Ship target
							target = ship;
						}
					}
				}
			}
		}

		return target;
	}

	private IDamageable GetFirstAvailableDamageableInTarget() {
		// List order is priority, so the order built in Attack decides what the turrets hit first.
		foreach (IDamageable d in targetList) {
			if (d != null && d.HPPercent > 0) {
				return d;
			}
		}
		return null;
	}

	// OVERRIDDES
	public override void OnEmpty() {
		base.OnEmpty();
		// An Ally that becomes Empty has its warp core destroyed with true damage.
		if (gameObject.CompareTag("Ally")) {
			CombatManager.Damage(null, ship.warpCore, 9999999, EDmgType.True, Vector3.one);
			CombatManager.Damage(null, ship.warpCore, 9999999, EDmgType.True, Vector3.one);
		}
	}

	public override void OnDeath() {
		base.OnDeath();
		// Releases the ally from the player before its widget is destroyed.
		if (Player.instance.allies.Contains(ship)) {
			Player.instance.Abandon(this);
		}
		if (widget) {
			Destroy(widget.gameObject);
		}
	}
	public override void OnRemove() {
		Destroy(gameObject);
	}
	public override void OnCaptured() {
		base.OnCaptured();
		StopAttack();
	}

	public override void OnPlayerWarpBegin() {
		StopAttack();
		if (body) {
			// Interpolation is off during the player's warp and restored on warp exit.
			body.interpolation = RigidbodyInterpolation.None;
		}
	}

	public override void OnPlayerWarpExit() {
		if (body) {
			body.interpolation = RigidbodyInterpolation.Interpolate;
		}
		if (ship.widget) {
			ship.widget.Ping();
		}
	}
	public void OnPlayerReady() {
		aiActive = true;
	}

	public override void OnDamageReceived(DamageEvent dmgEvent) {
		base.OnDamageReceived(dmgEvent);
		// Only damage from a live Unity object is traced back to a controller in its parents.
		if (dmgEvent.source as MonoBehaviour != null) {
			ShipController controller = dmgEvent.source.gameObject.GetComponentInParent<ShipController>();
			if (controller && controller.faction != faction) {
				if (target == null) {
					Attack(controller.ship);
				}
				// start a wider faction nuetcleaer war on the target ship
				foreach (Ship ship in Ship.allShips) {
					// The player ship is excluded so its controller is never redirected. Ships
					// that already have a target keep it.
					if (ship.controller.faction == faction && ship.controller.target == null && ship != Player.playerShip) {
						ship.controller.Attack(controller.ship);
					}
				}
			}
		}
	}
}
