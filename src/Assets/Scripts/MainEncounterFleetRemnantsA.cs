/*
 * Stages a story fight: Randomize picks enemy ships within budget, Load spawns them as a fleet far
 * enough away that the player starts out of their reach, and OnPlayerReady offers "Fight". When
 * the fleet is empty, OnDeath shows the post-fight dialog with "Investigate", which spawns
 * nextEncounter, points the warp targeter at it and removes this encounter. Only the prefab list
 * is saved.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml;
public class MainEncounterFleetRemnantsA : Encounter {
	public Encounter nextEncounter;

	[TextArea(5,5)]
	public string introDialogue = string.Empty;
	[TextArea(5,5)]
	public string postFightDialogue = string.Empty;

	public List<ShipLibraryEntry> prefabs = new List<ShipLibraryEntry>();
	Fleet fleet;

	public float budget = 1500;

	public override string description {
		get {
			return "Main Story - Distress Signal";
		}
	}

	public override void Load ()
	{
		base.Load ();
		// First() requires prefabs to be non-empty.
		float maxRange = prefabs.OrderByDescending(x => x.prefab.maxRange).First().prefab.maxRange;
		maxRange += Player.playerShip.minRange;
		// Example: enemy max range 800, player min range 50 and max speed 100 give a spawn
		// distance of 800 + 50 + 300 = 1150.
		maxRange += Player.playerShip.maxSpeedAtFullHealth*3f;
		Vector3 spawnCenter = Utility.OnDisk(maxRange);
		fleet = new Fleet(ref prefabs, spawnCenter);
	}

	public override void Randomize ()
	{
		base.Randomize();
		showMarker = true;

		// The third argument passes 200 to ShipLibrary.GetRandomShips.
		prefabs = ShipLibrary.GetRandomShips(budget, null, 200);
	}

	public override void OnPlayerReady ()
	{
		base.OnPlayerReady ();
		List<string> options = new List<string>(new string[]{"Fight"});
		ModalDialog.instance.Init("Salvagers", introDialogue, ref options);
		ModalDialog.instance.encounter = this;
	}

	public override void OnPlayerWarpExit ()
	{
		
	}

	public override void OnResponse (int response, string responseString)
	{
		base.OnResponse (response, responseString);

		switch (responseString) {
		case "Fight":
		// Because default shares the "Fight" branch, any answer other than "Investigate" just
		// closes the dialog and starts combat music.
		default:
			ModalDialog.instance.Dismiss();
			Game.musicManager.PlayCombat();
			break;
		case "Investigate":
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
			break;
		}
	}

	public override void OnDeath (ShipController controller)
	{
		base.OnDeath (controller);
		// Captures also come through here, so captured ships count toward clearing the fleet.
		if (fleet.Count == 0) {
			List<string> options = new List<string>(new string[]{"Investigate"});
			ModalDialog.instance.Init("Salvagers", postFightDialogue, ref options);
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
		elem.AppendChild(Utility.Serialize(prefabs, "Prefabs", doc));
		return elem;
	}

	public override void LoadFromXML (XmlElement elem)
	{
		base.LoadFromXML(elem);
		prefabs.Clear();
		Utility.LoadFromXml(prefabs, elem.SelectSingleNode("Prefabs") as XmlElement);
		// A save with no prefabs left removes the encounter instead of loading an empty fight.
		if (prefabs.Count == 0) {
			Destroy(gameObject);
		}
	}
}
