using System.Collections.Generic;
using UnityEngine;

public class Board : Ability {
	/// <summary>
	/// The craft to spawn.
	/// </summary>
	public BoardingCraft boardingPrefab = null;
	/// <summary>
	/// The number of crew each craft should hold.
	/// </summary>
	public int crewPerCraft = 10;
	/// <summary>
	/// List of crafts spawned this session.
	/// </summary>
	public List<BoardingCraft> craftList = new List<BoardingCraft>();
	/// <summary>
	/// Number of crafts currently active.
	/// </summary>
	int activeCraft = 0;

	#region properties
	/// <summary>
	/// Description of ability, this can be a function.
	/// </summary>
	public override string description {
		get {
			if(caster && caster.targetShip) {
				if(caster.targetShip.shipState == EShipState.Empty) {
					//do we have enough crew to launch boarding craft
					if(caster.ship.GetCrew() - caster.ship.minCrew > caster.targetShip.minCrew) {
						if(caster.fleet != null && caster.fleet.GetShips().Count < Game.gameVars.maxShips) {
							if(caster.targetShip.captureable) {
								return "Launch " + caster.targetShip.minCrew + " crew to board target ship";
							} else {
								return "Cannot capture this ship";
							}
						} else {
							return "You cannot capture any more ships!";
						}
					} else {
						return "Not enough crew to board ship - " + caster.targetShip.minCrew + " required";
					}
				} else {
					//give extra guidance
					return "Target ship is not empty - destroy Life Support system";
				}
			}
			return "Launch crew to board target ship";
		}
	}
	#endregion

	#region methods
	public override bool CanCharge() {
		//do we have a ship, enemy, and crew
		if(caster && caster.targetShip && caster.targetShip.controller != caster && caster.targetShip.shipState == EShipState.Empty && caster.targetShip.captureable) {
			//do we have enough crew to launch boarding craft
			int crew = caster.targetShip.minCrew;
			// The caster must keep more than its own minCrew after sending the target's minCrew.
			// For example, 50 crew, own minimum 20 and target minimum 25 gives 25 > 20, so it can
			// charge.
			if(caster.ship.GetCrew() - crew > caster.ship.minCrew) {
				return base.CanCharge();
			}
		}
		return false;
	}

	internal override void Cast() {
		//launch crew to board ship
		base.Cast();
		int crew = caster.targetShip.minCrew;
		// The whole boarding party is removed from the caster up front. It is then split across
		// crafts.
		caster.ship.RemoveCrew(crew);
		while(crew > 0) {
			//pick a point
			Vector3 pos = caster.ship.hull.GetRandomPointOnSurface();
			BoardingCraft instance = Pool.Pop(boardingPrefab.gameObject, pos, Quaternion.LookRotation((pos - transform.position).normalized)).GetComponent<BoardingCraft>();
			instance.transform.SetParent(caster.transform.root);
			instance.origin = caster.ship;
			instance.startPos = instance.transform.position;
			instance.lastPos = instance.startPos;
			instance.time = 0.0f;
			// Each craft takes at most crewPerCraft and never fewer than 1, so the loop always
			// ends. For example, 25 crew with 10 per craft gives crafts of 10, 10 and 5.
			crew -= instance.crew = Mathf.Max(1, Mathf.Min(crewPerCraft, crew));
			//attack random module on enemy ship
			instance.targetShip = caster.targetShip;
			instance.target = Utility.GetRandom(caster.targetShip.hullParts).transform;
			craftList.Add(instance);
			activeCraft++;
		}
	}

	/// <summary>
	/// Capture the target ship once all crafts have arrived.
	/// </summary>
	void Update() {
		// Once every launched craft has been counted off, the caster captures the ship targeted by
		// the first craft, and the list is cleared.
		if(activeCraft <= 0 && craftList.Count > 0) {
			caster.Capture(craftList[0].targetShip.controller);
			craftList.Clear();
		} else {
			foreach(BoardingCraft craft in craftList) {
				// A pooled craft is no longer active and enabled, so each craft is counted down
				// only once.
				if(craft.isActiveAndEnabled && craft.time > craft.maxTime) {
					craft.GetComponent<PoolObject>().Pool();
					activeCraft--;
				}
			}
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
