/*
 * Represents a hostile or faction fleet that the player fights until every listed ship is
 * destroyed or captured. Randomize chooses the faction, AI routine and ship list. Serialize and
 * LoadFromXML persist them, and LoadFromXML can also mark the sector as the faction's homeworld,
 * which Unload clears again. Load spawns the fleet at a safe distance. OnDeath removes each lost
 * ship's entry, and the encounter is destroyed and the game autosaved once the list is empty.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class FleetEncounter : Encounter {
	
	public Faction faction;

	public Fleet fleet;
	public List<ShipLibraryEntry> prefabs = new List<ShipLibraryEntry>();
	[Range(0,1)]
	public float factionFleetChance = 0.75f;

	public Fleet.AIRoutine AIRoutine = Fleet.AIRoutine.ROAMING;

	public override string description
	{
		get {
			string description = string.Empty;
			// With no faction, the fleet is described as pirates.
			if(this.faction)
				description+= this.faction.name + " fleet";
			else
				description += "Pirate fleet";
			
			// Counts ships per category in the game's category order and appends only non-zero
			// counts, adding a plural "s" above one. For example: "Pirate fleet\n2 Frigates\n1
			// Cruiser".
			Dictionary<ShipCategory,int> counts = new Dictionary<ShipCategory, int>();
			
			foreach(ShipCategory cat in Game.gameVars.shipCategories)
			{
				counts[cat] = 0;
			}
			
			foreach(ShipLibraryEntry sle in this.prefabs)
			{
				counts[sle.category] ++;
			}
			
			foreach(ShipCategory cat in Game.gameVars.shipCategories)
			{
				if(counts[cat] != 0)
				{
					description += "\n" + counts[cat] + " " + cat.name;
					if(counts[cat] > 1)
						description += "s";
				}
			}
			return description;
		}
	}
	
	public override System.Xml.XmlElement Serialize (System.Xml.XmlDocument doc)
	{
		XmlElement elem = base.Serialize (doc);
		if(this.faction)
		elem.SetAttribute("faction",this.faction.name);
		else
		elem.SetAttribute("faction",string.Empty);
		elem.AppendChild(Utility.Serialize(this.prefabs,"Prefabs",doc));
		// The routine is stored as its integer value.
		elem.SetAttribute("AIRoutine",((int)this.AIRoutine).ToString());
		return elem;
	}
	
	
	public override void LoadFromXML (System.Xml.XmlElement elem)
	{
		base.LoadFromXML (elem);
		this.prefabs.Clear ();
		this.faction = sector.world.GetOrAddFaction (elem.GetAttribute("faction"));
		// A "homeworld" attribute of "true" claims this sector as the faction's homeworld, but
		// only if the faction has none yet.
		if(this.faction && elem.GetAttribute("homeworld") == "true" && !this.faction.homeworld)
			this.faction.homeworld = this.sector;

		int r = 0;
		string routine = elem.GetAttribute("AIRoutine");
		// A missing or non-numeric routine keeps the current value.
		if(int.TryParse(routine,out r))
		this.AIRoutine = (Fleet.AIRoutine)r;

		Utility.LoadFromXml (this.prefabs, elem.SelectSingleNode("Prefabs") as XmlElement);

		// A saved fleet with no ships left is removed instead of spawned.
		if(prefabs.Count == 0)
		Destroy(this.gameObject);
	}

	public override void Load ()
	{
		base.Load ();

		//figure out a decent spawning distance
		float radius = prefabs.OrderByDescending(x=>x.prefab.maxRange).First().radius; //radius of the longest-ranged ship in the enemy fleet
		radius += Player.playerShip.minRange; //plus our minimum range
		radius += Player.playerShip.maxSpeedAtFullHealth * 3f; //plus enough room to run away
		Vector3 spawnLocation = Utility.OnDisk(radius);
		
		//spawn the fleet
		this.fleet = new Fleet(ref prefabs,spawnLocation,faction);
		fleet.routine = AIRoutine;
	}

	public override void Unload ()
	{
		base.Unload ();
		// Releases the homeworld claim only if this sector holds it.
		if(faction && faction.homeworld == this.sector)
		faction.homeworld = null;
	}

	public override void OnPlayerWarpExit ()
	{
		MusicManager.instance.PlayCombat();
	}

	public override void Randomize ()
	{
		base.Randomize ();
		// With the default 0.75 the sector's faction is used three times in four; otherwise the
		// existing faction is kept, which may be none.
		if(UnityEngine.Random.value <= this.factionFleetChance)
		{
			this.faction = sector.faction;
		}
		// The integer Random.Range gives 0, 1 or 2.
		this.AIRoutine = (Fleet.AIRoutine)UnityEngine.Random.Range(0,3);
		float cost = Mathf.Max(500,Player.instance.fleet.GetCost() * UnityEngine.Random.Range(0.5f, 2f));
		this.prefabs = ShipLibrary.GetRandomShips (cost, faction,Player.instance.fleet.GetShips().Count * 3);
	}

	public override void OnDeath (ShipController controller)
	{
		base.OnDeath (controller);
		
		// Entries are matched by name, so the controller's name must equal the library entry's
		// name for the kill to count. Removing the entry also keeps that ship out of later saves.
		ShipLibraryEntry entry = prefabs.Find(x=>x.name == controller.name);
		if(entry)
		prefabs.Remove(entry);
		
		//defeated the enemy fleet
		if(prefabs.Count == 0)
		{
			MusicManager.instance.PlayAmbient();
			Destroy(this.gameObject);
			Game.Autosave();
		}
	}

	public override void OnCapture (ShipController controller)
	{
		OnDeath(controller);
	}
}
