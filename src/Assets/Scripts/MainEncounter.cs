/*
 * Opens the main story: when the player arrives, it shows a dialog with the system name filled in,
 * and any answer spawns nextEncounter in the closest free sector. The star map then opens with
 * that sector as the warp target, and this encounter removes itself and autosaves.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
public class MainEncounter : Encounter {
	public Encounter nextEncounter;

	[TextArea(5,5)]
	public string dialogue = string.Empty;

	public override string description {
		get {
			return "Main Story";
		}
	}

	public override void Load ()
	{
		base.Load ();
	}

	public override void Randomize ()
	{
		base.Randomize();
		showMarker = true;


    }

	public override void OnPlayerReady ()
	{
		base.OnPlayerReady ();
		List<string> options = new List<string>(new string[]{"Follow the distress signal"});
		// Each "SYSTEM_NAME" in the dialogue text is replaced with the current system's name.
		ModalDialog.instance.Init("Faulty Warp", dialogue.Replace("SYSTEM_NAME", sector.system.name), ref options);
		ModalDialog.instance.encounter = this;
	}

	public override void OnResponse (int response, string responseString)
	{
		base.OnResponse (response, responseString);
		// The sector is chosen even when nextEncounter is unset, so the warp target is still set.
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
		return base.Serialize (doc);
	}

	public override void LoadFromXML (XmlElement elem)
	{
		base.LoadFromXML (elem);
		
	}
}
