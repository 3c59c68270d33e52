/*
 * Presents itself as a distress beacon, then ambushes the player with a fleet that warps in once
 * the player is ready. Only the optional faction is saved. OnPlayerWarpExit is overridden so the
 * base ambient music and primary-encounter autosave don't run on arrival. OnDeath clears the
 * encounter and autosaves once the ambush fleet has no ships.
 */
using System.Linq;
using UnityEngine;


public class DistressTrap : Encounter {

	public Faction faction;
	private Fleet fleet;
	
	public override string description
	{
		get {
			return "Distress beacon";
		}
	}

	public override void Randomize ()
	{
		base.Randomize ();
		// Half the time there is no faction, and Serialize then writes an empty name.
		if(Random.value > 0.5)
		this.faction = Utility.GetRandom(sector.world.factions);
	}
	
	public override System.Xml.XmlElement Serialize (System.Xml.XmlDocument doc)
	{
		System.Xml.XmlElement elem = base.Serialize(doc);
		elem.SetAttribute("faction",this.faction ? this.faction.name : string.Empty);
		return elem;
	}

	public override void LoadFromXML (System.Xml.XmlElement elem)
	{
		base.LoadFromXML (elem);
		this.faction = sector.world.factions.Find(x=>x.name == elem.GetAttribute("faction"));
	}

	public override void OnPlayerWarpExit ()
	{ /*don't play ambient music as part of this fleet is not visible on radar until attacking*/ }

	public override void OnPlayerReady ()
	{
		// Spawns the ambush at least 150 units away, or at twice the player ship's radius if that
		// is larger.
		Vector3 spawnLocation = Utility.OnDisk(Mathf.Max(150,Player.playerShip.radius*2));
		// The ambush budget equals the player's current fleet cost.
		this.fleet = new Fleet(Player.instance.fleet.GetCost(),spawnLocation,faction,true);
		this.fleet.WarpIn();
		MusicManager.instance.PlayCombat();
	}

	public override void OnDeath (ShipController controller)
	{
		base.OnDeath (controller);
		
		//this was an ambush so play ambient music and destroy encounter
		if(fleet.GetShips().Count == 0)
		{
			MusicManager.instance.PlayAmbient();
			Object.Destroy(gameObject);
			Game.Autosave();
		}
	}

	public override void OnCapture (ShipController controller)
	{
		OnDeath(controller);
	}
}
