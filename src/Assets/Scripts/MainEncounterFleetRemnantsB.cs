/*
 * Lays out a trail of empty wrecks: Randomize sizes a wreck list from the player's fleet, Load
 * spawns each wreck as an emptied hulk with every subsystem at 1 HP, and OnPlayerReady offers to
 * follow a distress signal. Answering spawns nextEncounter in the closest free sector and removes
 * this encounter. Each wreck lost is also taken out of prefabs, which is what gets saved, and the
 * encounter removes itself when none are left.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using System.Xml;
public class MainEncounterFleetRemnantsB : Encounter {
	public Encounter nextEncounter;

	[TextArea(5,5)]
	public string dialogue = string.Empty;

	public List<ShipLibraryEntry> prefabs = new List<ShipLibraryEntry>();
	public List<Ship> ships = new List<Ship>();

	public override string description {
		get {
			return "Main Story";
		}
	}

	public override void Randomize ()
	{
		base.Randomize();
		showMarker = true;

		// Example: a fleet cost of 400 with a factor of 0.5 gives 200, which is raised to the 500
		// floor.
		float budget = Mathf.Max(500, Player.instance.fleet.GetCost() * Random.Range(0.5f, 2f));
		// The third argument is three times the player's ship count.
		prefabs = ShipLibrary.GetRandomShips(budget, null, Player.instance.fleet.GetShips().Count*3);
	}

	public override void Load ()
	{
		base.Load ();
		// The chain starts 150 units out in a random horizontal direction; the integer
		// Random.Range gives a whole-number height from -25 to 24.
		Vector2 loc = Random.insideUnitCircle.normalized * 150;
		Vector3 shipSpawnLoc = new Vector3(loc.x, Random.Range(-25, 25), loc.y);

		ships.Clear();

		foreach (ShipLibraryEntry prefab in prefabs) {
			Ship ship = prefab.Spawn();
			ships.Add(ship);
			ship.description = "Empty Wreck";
			ship.Empty();
			foreach (Subsystem subsystem in ship.GetAllSubsystems()) {
				subsystem.HP = 1;
			}
			ship.transform.SetParent(StarMap.sectorRoot);
			// Each wreck is placed 2–3 of its own radii from the previous one, so the wrecks form
			// a wandering chain.
			ship.transform.localPosition = shipSpawnLoc + Random.onUnitSphere*ship.radius*Random.Range(2,3f);
			shipSpawnLoc = ship.transform.localPosition;
			ship.transform.localRotation = Quaternion.LookRotation(Random.onUnitSphere, Random.onUnitSphere);
		}
	}

	public override void OnPlayerReady ()
	{
		base.OnPlayerReady ();
		List<string> options = new List<string>(new string[]{"Follow the distress signal"});
		ModalDialog.instance.Init("Fleet Remnants", dialogue.Replace("SYSTEM_NAME", sector.system.name), ref options);
		ModalDialog.instance.encounter = this;
		
	}

	public override void OnPlayerWarpExit ()
	{
		
	}

	public override void OnDeath (ShipController controller)
	{
		base.OnDeath (controller);
		ships.Remove(controller.ship);
		// Prefabs are matched by name to the controller, and only the first match is removed, so
		// duplicate types drop one entry per loss.
		var prefab = prefabs.Find(x => x.name == controller.name);

		if (prefab) {
			prefabs.Remove(prefab);
		}
		if (prefabs.Count == 0) {
			Destroy(gameObject);
		}
	}

	public override void OnCapture (ShipController controller)
	{
		OnDeath(controller);
    }

	public override void OnResponse (int response, string responseString)
	{
		base.OnResponse (response, responseString);
		// Runs for any answer, since the only option is to follow the signal.
		Sector sectorToSpawnIn = sector.GetClosestSectorWithoutEncounter();
		if (nextEncounter) {
			var encounter = Instantiate(nextEncounter);
			encounter.transform.SetParent(sectorToSpawnIn.transform);
			encounter.transform.ResetCoordinates(true,true,true);
			encounter.Randomize();
			sectorToSpawnIn.system.RefreshQuestMarkers();
		}
		

		
		ModalDialog.instance.Dismiss();
		StarMap.Open();
		StarMap.instance.warpTargeter.target = sectorToSpawnIn.transform;
		showMarker = false;
		sector.system.RefreshQuestMarkers();
		Destroy(gameObject);

		Game.Autosave();
	}

	public override XmlElement Serialize (XmlDocument doc)
	{
		XmlElement elem = base.Serialize(doc);
		elem.AppendChild(Utility.Serialize(prefabs, "Prefabs", doc));
		return elem;
	}

	public override void LoadFromXML (XmlElement elem)
	{
		base.LoadFromXML(elem);
		prefabs.Clear();
		Utility.LoadFromXml(prefabs, elem.SelectSingleNode("Prefabs") as XmlElement);
		if (prefabs.Count == 0) {
			Destroy(gameObject);
		}
	}
}
