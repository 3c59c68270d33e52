/*
 * Runs the finale: Randomize picks a station type and builds the enemy ship list from
 * fleetPrefabEntries, and Load spawns that fleet under the sector's faction with the station
 * placed beyond it, matching the current warp state. Clearing the fleet sets enemiesDead and
 * offers "Capture Station". Answering that replaces this encounter and the hostile station with a
 * StationEncounter built from the same station prefab in the current sector. The station prefab
 * name and the ship list are saved.
 */
using System.Collections.Generic;

using UnityEngine;
using System.Xml;
public class MainEncounterStation : Encounter {

	[TextArea(5,5)]
	public string introDialogue = string.Empty;
	[TextArea(5,5)]
	public string postFightDialogue = string.Empty;

	public ShipLibraryEntry stationPrefab;
	public Ship station;

	Fleet fleet;
	public List<FleetPrefabEntry> fleetPrefabEntries = new List<FleetPrefabEntry>();
	public List<ShipLibraryEntry> shipPrefabs = new List<ShipLibraryEntry>();
	[System.Serializable]
	public class FleetPrefabEntry {
		public int categoryIndex = 1;
		public int count = 3;
	}
	public int itemRewards = 3;

	bool enemiesDead = false;

	public override string description {
		get {
			return "Main Story - Finale";
		}
	}

	public override void Randomize ()
	{
		base.Randomize();
		showMarker = true;

		stationPrefab = Game.shipLibrary.GetRandomStationEntry();

		shipPrefabs.Clear();
		foreach (var fpe in fleetPrefabEntries) {
			var possibleShips = Game.shipLibrary.GetAllShips().FindAll(x => x.category.index == fpe.categoryIndex);
			var selectedShip = possibleShips.GetRandom();
			// A category with no ships logs an error and adds nothing, so the fleet can come out
			// smaller than the entries ask for.
			if (!selectedShip) {
				Debug.LogError("NO VALID SHIP FOUND FOR CATEGORY " + fpe.categoryIndex);
			} else {
				for (int i = 0; i < fpe.count; i++) {
					shipPrefabs.Add(selectedShip);
				}
			}
		}
	}

	public override void Load ()
	{
		base.Load ();
		// The fleet is centred two player-fleet radii out in a random disk direction.
		Vector3 enemySpawn = Player.instance.fleet.radius * 2f * Utility.GetRandomDisk();
		fleet = new Fleet(ref shipPrefabs, enemySpawn, sector.faction);

		station = GameObject.Instantiate(stationPrefab.prefab);
		station.gameObject.SetActive(true);
		station.GetOrAddComponent<NPC>();
		station.ToStation();
		station.selectable = false;

		// Example: a fleet at (300,0,0) with a station radius of 150 moves the station 400 further
		// out along the same direction, to (700,0,0).
		enemySpawn += enemySpawn.normalized * (stationPrefab.radius * 2f + 100f);

		station.transform.SetParent(StarMap.sectorRoot);
		station.transform.localPosition = enemySpawn;
		// Looking along its own position vector turns the station to face away from the sector
		// centre.
		station.transform.localRotation = Quaternion.LookRotation(station.transform.localPosition);

		// The broadcast lets the station's components follow the current warp state, as if they
		// had received the warp event themselves.
		if (StarMap.warping) {
			station.shipState = EShipState.Warping;
			station.BroadcastMessage("OnPlayerWarpBegin");
		} else {
			station.shipState = EShipState.Idle;
			station.BroadcastMessage("OnPlayerWarpExit");
		}
	}

	public override void OnPlayerReady ()
	{
		base.OnPlayerReady ();
		List<string> options = new List<string>(new string[]{"Fight"});
		ModalDialog.instance.Init("Enemy Homeworld", introDialogue, ref options);
		ModalDialog.instance.encounter = this;
	}


	public override void OnResponse (int response, string responseString)
	{
		base.OnResponse (response, responseString);

		if (!enemiesDead) {
			ModalDialog.instance.Dismiss();
			Game.musicManager.PlayCombat();
		} else {
			showMarker = false;
			sector.system.RefreshQuestMarkers();
			Destroy(gameObject);
			// The hostile station ship is destroyed here because the StationEncounter created next
			// builds its own from stationPrefab.
			Destroy(station.gameObject);
			StationEncounter encounter = Instantiate(WorldBuilder.instance.stationEncounter);
			encounter.transform.SetParent(StarMap.sector.transform);
			encounter.transform.ResetCoordinates(true, true, true);
			encounter.Init(stationPrefab);

			ModalDialog.instance.Dismiss();

			Game.Autosave();
		}
	}

	public override void OnDeath (ShipController controller)
	{
		base.OnDeath (controller);
		if (fleet.Count == 0) {
			enemiesDead = true;
			Game.musicManager.PlayAmbient();
			List<string> options = new List<string>(new string[]{"Capture Station"});
			ModalDialog.instance.Init("Enemy Homeworld", postFightDialogue, ref options);
			ModalDialog.instance.encounter = this;
		}
	}

	public override void OnCapture (ShipController controller)
	{
		OnDeath(controller);
	}

	public override XmlElement Serialize (XmlDocument doc)
	{
		XmlElement elem = base.Serialize(doc);
		elem.AppendChild(Utility.Serialize(shipPrefabs, "shipPrefabs", doc));
		elem.SetAttribute("stationPrefab", stationPrefab.name);
		return elem;
	}

	public override void LoadFromXML (XmlElement elem)
	{
		base.LoadFromXML(elem);
		Utility.LoadFromXml(shipPrefabs, elem.SelectSingleNode("shipPrefabs") as XmlElement);
		stationPrefab = Game.shipLibrary.GetStationEntry(elem.GetAttribute("stationPrefab"));
		if (!stationPrefab) {
			Debug.LogError("Could not find station with name " + elem.GetAttribute("stationPrefab"));
			// An unknown station name falls back to a random station, so a save still loads.
			stationPrefab = Game.shipLibrary.GetRandomStationEntry();
		}

		if (shipPrefabs.Count == 0) {
			Destroy(gameObject);
		}
	}
}
