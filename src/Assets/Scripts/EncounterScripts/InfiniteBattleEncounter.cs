/*
 * Stages an ongoing battle between two factions, or one faction against pirates, that keeps
 * refilling with reinforcements until it burns out. Randomize picks the factions, Load spawns two
 * opposing fleets on opposite sides of the centre, and OnDeath warps in a new fleet whenever a
 * side is nearly gone. Each Simulate call counts down simsLeft. Once the count drops below zero,
 * the encounter is replaced in its sector by a randomized copy of afterEncounter. Only the count
 * and faction names are saved.
 */
using System.Linq;
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class InfiniteBattleEncounter : Encounter {

	public Faction factionA;
	public Faction factionB;
	/// <summary>
	/// Six counts down to the seventh Simulate call, which ends the battle.
	/// </summary>
	public int simsLeft = 6;
	public ShipWreckEncounter afterEncounter;

	public List<Fleet> fleets = new List<Fleet>();
	
	public override string description
	{
		get {
			string d = "Intense Battle Detected \n";
			// A null factionB stands for pirates.
			d += factionA.name + " vs " + (factionB ? factionB.name : "pirates");
			return d;
		}
	}
	
	public override XmlElement Serialize (XmlDocument doc)
	{
		XmlElement elem = base.Serialize (doc);
		elem.SetAttribute("simsLeft",simsLeft.ToString());
		if(factionA)
		elem.SetAttribute("factionA",factionA.name);
		else
			elem.SetAttribute("factionA",string.Empty);

		if(factionB)
		elem.SetAttribute("factionB",factionB.name);
		else
			elem.SetAttribute("factionB",string.Empty);
		
		return elem;
	}
	
	public override void LoadFromXML (System.Xml.XmlElement elem)
	{
		base.LoadFromXML (elem);
		this.simsLeft = int.Parse(elem.GetAttribute("simsLeft"));
		
	
		this.factionA = sector.world.GetOrAddFaction (elem.GetAttribute("factionA"));
		this.factionB = sector.world.GetOrAddFaction (elem.GetAttribute("factionB"));
	}
	
	public override void Load ()
	{
		base.Load ();

		this.fleets.Clear();
		// Spawns at least 200 units out, or 100 beyond twice the player ship's radius. The second
		// fleet goes to the mirrored point.
		Vector3 spawnLocation = Utility.OnDisk(Mathf.Max(Player.playerShip.radius*2 + 100, 200));

		// 10000 × 10000 is an integer budget of 100,000,000.
		Fleet a = new Fleet(10000 * 10000,spawnLocation,factionA,false);
		a.targetFaction = factionB;
		this.fleets.Add(a);

		spawnLocation = -spawnLocation;
		Fleet b = new Fleet(10000 * 10000,spawnLocation,factionB,false);
		b.targetFaction = factionA;
		this.fleets.Add(b);
	}

	public void WarpInNewFleet(Faction fact)
	{
		Vector3 spawnLocation = Utility.OnDisk(Mathf.Max(Player.playerShip.radius*2 + 100, 200));
		Fleet a = new Fleet(10000 * 10000,spawnLocation,fact,false);
		if(fact == factionA)
		a.targetFaction = factionB;
		else
		a.targetFaction = factionA;
		a.WarpIn();
		
		this.fleets.Add(a);
	}

	public override void Simulate ()
	{
		base.Simulate ();
		simsLeft--;
		if(simsLeft < 0)
		{
			// Destroy is deferred to the end of the frame, so sector still resolves for parenting
			// the replacement below.
			Object.Destroy(this.gameObject);
			ShipWreckEncounter spawned = Object.Instantiate(this.afterEncounter);
			spawned.transform.SetParent(sector.transform);
			spawned.transform.ResetCoordinates(true,true,true);
			spawned.Randomize();
		}

	}
	
	public override void Randomize ()
	{
		base.Randomize ();
		// Works on a copy of the world's factions so that removing factionA leaves the world's
		// list unchanged.
		List<Faction> facts = new List<Faction>(StarMap.world.factions);
		factionA = sector.faction;
		if(!factionA)
		factionA = facts.GetRandom();
		
		facts.Remove(factionA);
		
		factionB = facts.GetRandom();
		
		// B is pirates when no other faction exists, or with a 10% chance.
		if(!factionB || Random.value > 0.9f)
		factionB = null;
	}

	public override void OnPlayerWarpExit ()
	{
		base.OnPlayerWarpExit ();
		MusicManager.instance.PlayCombat();
	}

	public override void OnDeath (ShipController controller)
	{
		base.OnDeath (controller);
		
		foreach(Fleet fleet in fleets)
		{
			Faction faction = fleet.faction;
			// Counts fleets of this faction that still have ships. A fleet down to one ship or
			// none is reinforced only when its faction has fewer than two such fleets.
			int factCount = fleets.Count(x => x.faction == faction && x.Count > 0);
			if(fleet.Count <= 1 && factCount < 2)
			{
				WarpInNewFleet(faction);

				// Stops after one reinforcement per death. Adding to fleets while the foreach is
				// still enumerating it would throw.
				break;
			}
		}
		// Fleets with no ships are dropped after the loop, so later deaths no longer check them.
		fleets.RemoveAll(x=>x.Count == 0);
	}

	public override void OnCapture (ShipController controller)
	{
		OnDeath(controller);
	}
}
