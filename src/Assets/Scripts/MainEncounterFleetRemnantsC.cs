/*
 * Stages an escorted fight: Randomize picks one type for three ally ships and one type for five
 * enemy ships, and Load spawns both groups on opposite sides and hands the allies to the player
 * with massively inflated HP. Killing or capturing every enemy sets enemiesDead and swaps the
 * dialog to "Leave sector". Answering that scales the ally HP back down, repairs the ships, spawns
 * nextEncounter and removes this encounter. The same OnResponse serves both dialogs, with
 * enemiesDead choosing the branch.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using System.Xml;
public class MainEncounterFleetRemnantsC : Encounter {
	public Encounter nextEncounter;

	[TextArea(5,5)]
	public string introDialogue = string.Empty;
	[TextArea(5,5)]
	public string postFightDialogue = string.Empty;

	public Fleet enemyFleet;
	public List<ShipLibraryEntry> enemyPrefabs = new List<ShipLibraryEntry>();
	public float enemyBudget = 3000;
	public bool enemiesDead = false;

	public List<ShipLibraryEntry> allyPrefabs = new List<ShipLibraryEntry>();
	public int allyShipCategoryIndex = 1;

	public List<Ship> allyShips = new List<Ship>();

	public override string description {
		get {
			return "Main Story - Distress Signal";
		}
	}

	public override void Randomize ()
	{
		base.Randomize();
		showMarker = true;

		var possibleShips = Game.shipLibrary.GetAllShips().FindAll(x => x.category.index == allyShipCategoryIndex);
		var selectedShip = possibleShips.GetRandom();
		// When no ship matches, only an error is logged, and selectedShip is still added to the
		// list below.
		if (!selectedShip) {
			Debug.LogError("NO VALID SHIP FOUND");
		}
		allyPrefabs.Clear();
		for (int i = 0; i < 3; i++) {
			allyPrefabs.Add(selectedShip);
		}

		possibleShips = Game.shipLibrary.GetAllShips().FindAll(x => x.category.index == allyShipCategoryIndex);
		selectedShip = possibleShips.GetRandom();
		if (!selectedShip) {
			Debug.LogError("NO VALID SHIP FOUND");
		}
		enemyPrefabs.Clear();
		for (int i = 0; i < 5; i++) {
			enemyPrefabs.Add(selectedShip);
		}
	}

	public override void Load ()
	{
		base.Load ();

		// Example: a fleet radius of 40 gives max(180, 200) = 200, and a radius of 100 gives 300.
		Vector3 enemySpawn = Utility.OnDisk(Mathf.Max(Player.instance.fleet.radius*2+100f, 200));
		enemyFleet = new Fleet(ref enemyPrefabs, enemySpawn);

		// The allies spawn at the mirror point, so the player sits between the two groups.
		Fleet allies = new Fleet(ref allyPrefabs, -enemySpawn);

		// The loop always reads index 0 and ends only if Player.instance.Capture takes the ship
		// out of allies; otherwise Count never drops.
		while (allies.Count > 0) {
			var ship = allies.GetShips()[0];
			// The warp core is scaled by 10000 and subsystems by 10000000, and OnResponse divides
			// by the same factors, so an HPMax of 50 becomes 500000000 and then 50 again.
			ship.warpCore.HPMax *= 10000;
			ship.warpCore.HP = ship.warpCore.HPMax;
			foreach (Subsystem subsystem in ship.GetAllSubsystems()) {
				subsystem.HPMax *= 10000000f;
				subsystem.HP = subsystem.HPMax;
			}
			allyShips.Add(allies.GetShips()[0]);
			Player.instance.Capture(allies.GetShips()[0].GetComponent<NPC>());
		}
	}

	public override void OnPlayerReady ()
	{
		base.OnPlayerReady ();
		List<string> options = new List<string>(new string[]{"Fight"});
		ModalDialog.instance.Init("Fleet Remnants", introDialogue, ref options);
		ModalDialog.instance.encounter = this;
	}

	public override void OnPlayerWarpExit ()
	{
		
	}

	public override void OnResponse (int response, string responseString)
	{
		base.OnResponse (response, responseString);

		// Before the enemies are dead, any answer just starts the fight.
		if (!enemiesDead) {
			ModalDialog.instance.Dismiss();
			Game.musicManager.PlayCombat();
		} else {
			foreach (Ship ship in allyShips) {
				ship.warpCore.HPMax /= 10000;
				foreach (Subsystem subsystem in ship.GetAllSubsystems()) {
					subsystem.HPMax /= 10000000f;
					subsystem.HP = subsystem.HPMax;
				}
				// FullRepair runs after HPMax is restored, bringing the ships back to normal
				// health.
				ship.FullRepair();
			}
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
	}

	public override void OnDeath (ShipController controller)
	{
		base.OnDeath (controller);
		if (enemyFleet.Count == 0) {
			enemiesDead = true;
			List<string> options = new List<string>(new string[]{"Leave sector"});
			ModalDialog.instance.Init("Fleet Remnants", postFightDialogue, ref options);
			ModalDialog.instance.encounter = this;
			Game.musicManager.PlayAmbient();
		}
	}

	public override void OnCapture (ShipController controller)
	{
		OnDeath(controller);
	}

	public override XmlElement Serialize (XmlDocument doc)
	{
		XmlElement elem = base.Serialize(doc);
		elem.AppendChild(Utility.Serialize(enemyPrefabs, "enemyPrefabs", doc));
		elem.AppendChild(Utility.Serialize(allyPrefabs, "allyPrefabs", doc));
		return elem;
	}

	public override void LoadFromXML (XmlElement elem)
	{
		base.LoadFromXML(elem);
		enemyPrefabs.Clear();
		Utility.LoadFromXml(enemyPrefabs, elem.SelectSingleNode("enemyPrefabs") as XmlElement);
		allyPrefabs.Clear();
		Utility.LoadFromXml(allyPrefabs, elem.SelectSingleNode("allyPrefabs") as XmlElement);
		// The encounter is removed if either saved list comes back empty.
		if (enemyPrefabs.Count == 0 || allyPrefabs.Count == 0) {
			Destroy(gameObject);
		}
	}
}
