/*
 * Stages a defence mission: an enemy fleet attacks a non-selectable station, and destroying or
 * capturing every ship in that fleet ends the encounter. Randomize picks the station, an optional
 * faction and a fleet sized against the player's fleet cost, which Serialize and LoadFromXML
 * persist. Load positions the fleet outside weapon and escape range and places the station beside
 * the sector centre. Each kill or capture routes through OnDeath, which opens the success dialog
 * once the fleet is empty. OnResponse then grants an item, removes the encounter and autosaves.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;


public class DistressStationDefense : Encounter {

	public Faction faction;
	public List<ShipLibraryEntry> prefabs = new List<ShipLibraryEntry>();
	public ShipLibraryEntry stationPrefab;
	private Fleet fleet;
	private Ship station;
	[TextArea(5,10)]
	public string successDialogue = string.Empty;

	private Item reward;

	public override string description
	{
		get {
			return "Distress signal";
		}
	}

	public override void Randomize ()
	{
		base.Randomize ();
		this.stationPrefab = Game.shipLibrary.GetRandomStationEntry();
		// Half the time a random world faction is picked; otherwise the faction already on the
		// field is kept.
		if(Random.value > 0.5)
		this.faction = Utility.GetRandom(sector.world.factions);
		// The fleet budget is 0.5 to 2 times the player's fleet cost, with a floor of 1000. The
		// third argument is three times the player's ship count.
		float cost = Mathf.Max(1000,Player.instance.fleet.GetCost() * Random.Range(0.5f, 2f));
		this.prefabs = ShipLibrary.GetRandomShips (cost, faction,Player.instance.fleet.GetShips().Count * 3);
	}
	
	public override System.Xml.XmlElement Serialize (System.Xml.XmlDocument doc)
	{
		System.Xml.XmlElement elem = base.Serialize(doc);
		// A missing faction is written as an empty string, which LoadFromXML later matches by name
		// against the world's factions.
		elem.SetAttribute("faction",this.faction ? this.faction.name : string.Empty);
		elem.SetAttribute("stationPrefab",this.stationPrefab.name);
		elem.AppendChild(Utility.Serialize(this.prefabs,"Prefabs",doc));
		return elem;
	}

	public override void LoadFromXML (System.Xml.XmlElement elem)
	{
		base.LoadFromXML (elem);
		this.faction = sector.world.factions.Find(x=>x.name == elem.GetAttribute("faction"));
		
		ShipLibraryEntry prefab = Game.shipLibrary.GetStationEntry(elem.GetAttribute("stationPrefab"));
		// When the station name isn't found, the previous stationPrefab stays in place and only a
		// warning is logged.
		if(prefab)
		stationPrefab = prefab;
		else Debug.LogWarning("Could not find station " + elem.GetAttribute("stationPrefab"),this);
		Utility.LoadFromXml(this.prefabs,elem.SelectSingleNode("Prefabs") as System.Xml.XmlElement);
	}
	
	public override void Load ()
	{
		base.Load ();

		//figure out a decent spawning distance
		float radius = prefabs.OrderByDescending(x=>x.prefab.maxRange).First().radius; //radius of the longest-ranged ship in the enemy fleet
		radius += Player.playerShip.minRange; //plus our minimum range
		radius += Player.playerShip.maxSpeedAtFullHealth * 3f; //plus enough room to run away
		Vector3 spawnLocation = Utility.OnDisk(radius);
		
		//spawn the enemy fleet
		this.fleet = new Fleet(ref prefabs,spawnLocation,faction);
		fleet.routine = Fleet.AIRoutine.ROAMING;

		//spawn the station
		station = Object.Instantiate(stationPrefab.prefab);
		station.gameObject.AddComponent<NPC>();
		station.gameObject.SetActive(true);
		station.transform.SetParent(StarMap.sectorRoot.transform);
		station.ToStation();
		station.selectable = false;

		float angle = Random.Range(0,Mathf.PI*2f);
		// Places the station just outside its own radius in a random horizontal direction.
		// distance.y becomes the world z below.
		Vector2 distance = station.radius * 1.25f * new Vector2(Mathf.Cos(angle),Mathf.Sin(angle));
		//clamp x to at least 700m plus the station radius away from center
		if(distance.x < 0)
		distance.x = Mathf.Min(distance.x,-700f-station.radius);
		else
		distance.x = Mathf.Max(distance.x,700f+station.radius);
		
		station.transform.localPosition = new Vector3(distance.x,Random.Range(-100f,100f),distance.y);
	}

	public override void OnDeath (ShipController controller)
	{
		base.OnDeath (controller);
		
		//the attacking fleet has been defeated
		if(fleet.GetShips().Count == 0)
		{
			MusicManager.instance.PlayAmbient();
			
			string title = "Distress Call";
			string message;
			List<string> responses=new List<string>();

			// successDialogue comes from the inspector, and "Leave" is the only choice, so
			// OnResponse needs no branching.
			message = successDialogue;
			responses.Add("Leave");

			
			ModalDialog.instance.Init(title,message,ref responses);
			ModalDialog.instance.encounter = this;
		}
	}

	public override void OnPlayerWarpExit ()
	{
		MusicManager.instance.PlayCombat();
	}

	public override void OnResponse (int response, string responseString)
	{
		base.OnResponse (response, responseString);
		ModalDialog.instance.Dismiss();

		// The reward is one random item unlock, granted before the encounter object is destroyed
		// and the game autosaved.
		Player.UnlockRandomItem(1,true);
		
		Object.Destroy(this.gameObject);
		Game.Autosave();
	}

	public override void OnCapture (ShipController controller)
	{
		// A captured ship counts toward clearing the fleet exactly like a destroyed one.
		OnDeath(controller);
	}
}
