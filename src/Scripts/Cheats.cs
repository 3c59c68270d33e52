/*
 * Debug actions that act directly on the player, their faction, ship, target, station and the
 * current sector through the static Player, Game and StarMap entry points. Most methods act on
 * their own and assume those globals are already set up. loadShip first runs FillInventory and
 * FillShipLibrary and then replaces the player ship's layout. The Text fields supply the ship name
 * and fleet size that loadShip, WarpInShip and WarpInRandomFleet read.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

/// <summary>
/// SANDBOX
/// </summary>
[DisallowMultipleComponent]
public class Cheats : MonoBehaviour {

	public Encounter addEncounter;
	public Text loadShipName, warpInShipName, warpInFleetValue;

	public void AddUpgrade(Upgrade upgrade) {
		if (upgrade) {
			Player.playerFaction.Unlock(upgrade.item, true);
		}
	}

	// Player
	public void KillTarget() {
		if (Player.instance.target) {
			// Goes through CombatManager.Damage with the player as source, so the warp core's
			// normal damage and death handling run, including WarpCoreSS starting the ship's death
			// if it is killable.
			CombatManager.Damage( Player.instance, Player.instance.targetShip.warpCore, 1E+8f, EDmgType.Kinetic, Vector3.one);
		}
	}
	public void Log() {
		CombatLogEntry.Log("ECH");
	}
	public void CaptureTarget() {
		if (Player.instance.target) {
			Player.instance.Capture(Player.instance.targetShip.controller);
		}
	}
	public void AddCredits (int amount) {
		Player.instance.credits += amount;
	}
	public void UnlockRandomItem (int count) {
		Player.UnlockRandomItem(count, true);
	}
	public void FillInventory() {
		Player.instance.credits += 9999999;
		Player.playerFaction.UnlockAllItems();
		Player.instance.ship.AddCrew( 9999999);
		// Crew and ships are added to the station only when a station encounter exists; otherwise
		// only credits, items and ship crew are added.
		if (Player.stationEncounter) {
			Player.stationEncounter.station.AddCrew(999999);
			var shipLibEntries = Game.shipLibrary.GetAllShips(true);
			foreach(ShipLibraryEntry entry in shipLibEntries) {
				var ss = new StoredShip { entry = entry};
				Player.stationEncounter.AddShip(ss);
			}
		}
	}
	public void FillShipLibrary() {
		var shipLibEntries = Game.shipLibrary.GetAllShips(true);
		foreach(ShipLibraryEntry entry in shipLibEntries) {
			// The Contains check keeps repeated calls from adding the same entry twice.
			if (!Player.playerFaction.availableShips.Contains(entry)) {
				Player.playerFaction.availableShips.Add(entry);
			}
		}
	}
	public void EmptyTarget() {
		if (Player.instance.targetShip) {
			Player.instance.targetShip.Empty();
		}
	}
	public void BuildStation() {
		StationEncounter encounter = Instantiate(WorldBuilder.instance.stationEncounter);
		encounter.transform.SetParent(StarMap.sector.transform);
		encounter.transform.ResetCoordinates(true, true, true);
		encounter.Init(Game.shipLibrary.GetRandomStationEntry());
	}

	public void CreateMission() {
		var mission = Utility.GetOrAddComponent<MiningMission>(new GameObject("Mining Mission"));
		Player.ui.missionBuilder.Init (mission);
	}

	// player ship
	public bool godmode {
		// There is only a setter: any assignment fully repairs the ship, and true makes it
		// unkillable, so a destroyed warp core drops to 1 HP instead of the ship dying.
		set { 
			Player.playerShip.FullRepair();
			Player.playerShip.killable = !value;
		}
	}

	public void loadShip() {
		FillInventory ();
		FillShipLibrary ();
		ShipLibraryEntry entry = Game.shipLibrary.GetShipEntry (loadShipName.text);
		// An unknown name gives a null entry and only plays the error sound.
		if (entry) {
			Player.playerShip.LoadFromXml(entry.path);
			Player.playerShip.AddCrew(999999999);
			Player.playerShip.OnEditEnd ();
		} else {
			Game.library.error.Play();
		}
	}

	public void WarpInShip() {
		ShipLibraryEntry entry = Game.shipLibrary.GetShipEntry (warpInShipName.text);
		if (entry) {
			var ship = entry.Spawn();
			ship.PlayWarpIn();
		}  else {
			Game.library.error.Play();
		}
	}

	public void WarpInRandomFleet() {
		// int.Parse throws if the text is not a whole number.
		var ships = ShipLibrary.GetShips(int.Parse(warpInFleetValue.text),null, 200);
		// The radius passed is the player fleet radius plus the new fleet's radius plus 500, for
		// example 1000 + 800 + 500 = 2300.
		Vector3 pos = Utility.OnDisk (Player.instance.fleet.radius + Fleet.GetRadius(ref ships) + 500f);
		var fleet = new Fleet( ref ships, pos, (Faction)null);
		fleet.WarpIn ();
	}

	// fx
	public void EmitHullParticles() {
		Player.playerShip.hull.EmitParticlesSurface(1);
	}
	public void EmitWarpParticles() {
		Player.playerShip.engineCore.EmitParticlesWarp ();
	}

	public void ToggleCameraMode() {
		// Switches between a free orbit camera (null target) and one orbiting the player ship.
		if (Cameras.mouseOrbit.target) {
			Cameras.mouseOrbit.target = null;
		} else {
			Cameras.mouseOrbit.target = Player.playerShip.transform;
		}
	}

	public void AddEncounter() {
		if (addEncounter) {
			var enc = Instantiate(addEncounter);
			enc.transform.SetParent(StarMap.instance.warpTargeter.sector.transform);
			Utility.ResetCoordinates (enc.transform, true, true, true);
			enc.Randomize();
			// Points the warp targeter at the new encounter so it can be selected straight away.
			StarMap.instance.warpTargeter.target = enc.sector.transform;
			StarMap.instance.warpTargeter.sector.system.RefreshQuestMarkers();
		}
	}

	public void ClearEncounters() {
		// Loops over a copy so it does not depend on the sector's list staying the same while
		// encounters are destroyed.
		var encs = new List<Encounter>( StarMap.instance.warpTargeter.sector.encounters);
		foreach (Encounter e in encs) {
			Destroy(e.gameObject);
		}
		StarMap.instance.warpTargeter.sector.system.RefreshQuestMarkers();
	}
}
