/*
 * Runs a repeatable boss fight: each load spawns an altar and a fleet sized by budgets[level], and
 * when that fleet is wiped out GrantAnim plays a pull-and-flash sequence, unlocks items[level] for
 * the player, advances level and moves the encounter to a free sector in a random neighbouring
 * system. The level value is what persists in saves, and the encounter removes itself once level
 * reaches items.Count.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml;
using UnityEngine.UI;

public class MachineGodEncounter : Encounter {
	public GameObject altarPrefab;
	GameObject altar;
	Fleet fleet;

	/// <summary>
	/// items and budgets are read in parallel by level, so budgets needs at least as many entries
	/// as items.
	/// </summary>
	public List<Item> items = new List<Item>(4);
	public List<float> budgets = new List<float>(4);

	/// <summary>
	/// Index of the next reward; it is saved and restored by Serialize and LoadFromXML.
	/// </summary>
	int level = 0;
	
	public override string description {
		get {
			return "Massive Energy Spike Detected";
		}
	}


	public override void Load ()
	{
		base.Load ();

		// Once every item has been granted, no altar or fleet is spawned.
		if (level >= items.Count) {
			return;
		}

		altar = Instantiate(altarPrefab);
		altar.transform.SetParent(StarMap.sectorRoot);
		// Example: with a ship radius of 100 this puts the altar at a height of 210 - 3500 =
		// -3290.
		altar.transform.localPosition = Player.playerShip.radius*2.1f*Vector3.up + 3500*Vector3.down;
		altar.GetOrAddComponent<LookAt>().target = Player.playerShip.transform;
		enabled = true;

		Vector3 spawnCenter = Player.playerShip.radius*2*Vector3.up;
		float budget = budgets[level];

		fleet = new Fleet(budget, spawnCenter);

		//Configure ships to avoid leaking
		foreach (var ship in fleet.GetShips()) {
			ship.description = "?";
			ship.captureable = false;
			ship.lifeSupport.healMaxTime = 0.1f;
		}
	}

	/// <summary>
	/// Sequence: lock warp and player control, ramp the overlay from 0 to 2 over about 6 s, grant
	/// the item and relocate, fade the overlay from 1 to 0 over about 1.5 s, then restore control,
	/// show the loot dialog and autosave.
	/// </summary>
	IEnumerator GrantAnim () {
		StarMap.instance.canWarp = false;
		StarMap.Close();
		Player.instance.enabled = false;
		Player.playerShip.enginesActive = false;

		// This is opposite in sign to the 25000 force set in OnPlayerWarpExit, and it scales with
		// the player ship's mass.
		altar.GetComponent<Explosion>().force = -Player.playerShip.mass*100;
		altar.GetComponent<Explosion>().radius = 999999f;

		float time = 0f;
		float maxDuration = 6f;
		float tick = 0.02f;

		// WaitForSeconds waits at least one frame, so the real duration can run longer than 6 s
		// even though time only counts ticks of 0.02.
		while (time < maxDuration) {
			// time/maxDuration runs from 0 to 1, so this shake value stays between 0 and 0.02.
			Cameras.mouseOrbit.ShakeWithBlur(Mathf.InverseLerp(0, 50, time/maxDuration), altar.transform.position);
			Cameras.instance.fullbrightoverlayforeground.intensity = Mathf.Lerp(0, 2, time/maxDuration);
			time += tick;
			yield return new WaitForSeconds(tick);
		}

		Debug.Log("ASCENDED");
		Player.playerShip.transform.localPosition = Vector3.zero;
		Item item = items[level];
		Player.playerFaction.Unlock(item, true);

		// The item is read before level advances, so each kill grants the current entry exactly
		// once.
		level++;

		transform.SetParent(sector.system.neighbours.GetRandom().sectors.GetRandom().GetClosestSectorWithoutEncounter().transform);
		transform.localPosition = Vector3.zero;

		Destroy(altar.gameObject);

		time = 0f;
		maxDuration = 1.5f;
		while (time < maxDuration) {
			Cameras.instance.fullbrightoverlayforeground.intensity = Mathf.Lerp(1f, 0, time/maxDuration);
			time += tick;
			yield return new WaitForSeconds(tick);
		}
		Cameras.instance.fullbrightoverlayforeground.intensity = 0;
		Debug.Log("ASCENDED DONE");
		Player.instance.enabled = true;
		StarMap.instance.canWarp = true;
		enabled = false;

		List<Item> itList = new List<Item>();
		itList.Add(item);
		Player.ui.lootDialog.Init(ref itList);

		Game.Autosave();
	}

	public override void OnPlayerWarpExit() {
		base.OnPlayerWarpExit();
		if (altar) {
			altar.GetComponent<Explosion>().maxSunShaftsIntensity = 0.5f;
			altar.GetComponent<Explosion>().force = 25000;
		}

		if (level >= items.Count) {
			Destroy(gameObject);
		}
	}

	public override void OnDeath (ShipController controller)
	{
		base.OnDeath (controller);
		// OnCapture also routes here, so the sequence starts once the last ship is either
		// destroyed or captured.
		if (fleet.GetShips().Count == 0) {
			Debug.Log("ASCEND");
			StartCoroutine(GrantAnim());
		}
	}

	public override void OnCapture (ShipController controller)
	{
		OnDeath(controller);
    }

	public override void LoadFromXML (XmlElement elem)
	{
		base.LoadFromXML (elem);
		level = int.Parse(elem.GetAttribute("level"));
		// A save made after the final grant loads with no encounter left.
		if (level == items.Count) {
			Destroy(gameObject);
		}
	}

	public override XmlElement Serialize (XmlDocument doc)
	{
		var elem = base.Serialize (doc);
		elem.SetAttribute("level", $"{level}");
		return elem;
	}
}
