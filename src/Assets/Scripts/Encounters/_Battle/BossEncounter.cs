/*
 * Sets up a boss fight. Randomize picks a main ship priced at least 500 above the player's ship, a
 * cheap support ship type and a set of random upgrades. These are saved by prefab name and
 * restored by LoadFromXML. Load spawns the main ship with those upgrades into a shared fleet and
 * starts a coroutine that keeps warping support ships into that fleet. Killing or capturing the
 * main ship pays its salvage value, warps every fleet ship out, stops the coroutine and destroys
 * the encounter with serialize cleared.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using UnityEngine;

public class BossEncounter : Encounter
{
	[Header("Serialized values")]
	public Fleet fleet;
	public ShipLibraryEntry mainShipPrefab;
	public ShipLibraryEntry supportShipPrefab;
	[SerializeField]
	float supportRespawnTime = 30f;
	[SerializeField]
	int maxSupportCount = 6;
	[SerializeField]
	int maxSupportSpawnCount = 2;


	[SerializeField]
	[Header("Runtime values")]
	Ship mainShip;

	public List<Upgrade> upgrades = new List<Upgrade>();

	public override string description
	{
		get
		{
			return "Last whereabouts of dangerous pirate";
		}
	}

	public override void Randomize()
	{
		base.Randomize();
		// Ships sorted most expensive first, so the walk below moves from the top price downwards.
		System.Linq.IOrderedEnumerable<ShipLibraryEntry> entriesByCost = from x in Game.shipLibrary.GetAllShips() orderby x.cost descending select x;
		this.mainShipPrefab = entriesByCost.ElementAt(0);
		int costMargin = 500;
		// Keeps the cheapest ship still costing at least the player's ship cost plus 500. With a
		// player ship of 2000 and ships at 5000, 3000, 2600 and 2400, the walk stops at 2400 and
		// keeps 2600. If even the top ship fails, the top ship stays.
		foreach(ShipLibraryEntry entry in entriesByCost)
		{
			if(entry.cost - costMargin < Player.playerShip.cost) break;
			this.mainShipPrefab = entry;
		}

		// Support candidates cost at most 500, or 10% of the player's ship cost if that is higher.
		List<ShipLibraryEntry> cheapEntries = Game.shipLibrary.GetAllShips().FindAll(x => x.cost <= Mathf.Max(500, Player.playerShip.cost * 0.1f));
        this.supportShipPrefab = Utility.GetRandom(cheapEntries);

		this.upgrades.Clear();
		List<Upgrade> allUpgrades = Game.lootManager.GetAllUpgrades();
		// Upgrades essential to the main ship's category are removed from the pool.
		foreach(Upgrade essentialUpgrade in this.mainShipPrefab.category.essentialUpgrades)
		{
			allUpgrades.Remove(essentialUpgrade);
		}
		// Draws category index + 1 upgrades, capped by the pool size; each pick is removed, so the
		// draw is without replacement.
		for(int i = Mathf.Min(this.mainShipPrefab.category.index + 1, allUpgrades.Count); i > 0; i--)
		{
			Upgrade u = Utility.GetRandom(allUpgrades);
			this.upgrades.Add(u);
			allUpgrades.Remove(u);
		}
		
	}

	public override void Simulate()
	{
		base.Simulate();
	}

	public override void Load()
	{
		base.Load();
		fleet = new Fleet();

		mainShip = mainShipPrefab.Spawn();
		NPC c = Utility.GetOrAddComponent<NPC>(mainShip.gameObject);
		c.fleet = fleet;
		mainShip.transform.SetParent(StarMap.sectorRoot);
		// A random unit disk direction plus twice the player's forward vector, scaled by twice the
		// main ship's radius, places the boss largely ahead of the player.
		mainShip.transform.localPosition = (Utility.GetRandomDisk().normalized + (Player.playerShip.transform.forward * 2f))* mainShip.radius * 2f;
		mainShip.transform.localRotation = Quaternion.LookRotation(mainShip.transform.localPosition.normalized);

        foreach (Upgrade u in this.upgrades)
        {
            this.mainShip.AddUpgrade(u);
        }

		StartCoroutine(SpawnAdds());
	}

	public override void OnPlayerWarpExit()
	{
		base.OnPlayerWarpExit();

		mainShip.controller.Attack(Player.playerShip);
		Game.musicManager.PlayCombat();
	}

	IEnumerator SpawnAdds()
	{
		// The first wave waits one full respawn interval.
		yield return new WaitForSeconds(supportRespawnTime);
		while(true)
		{
			// Spawning pauses only while the fleet has more than maxSupportCount + 1 members,
			// rechecking every 3 seconds. A wave that starts below the cap can push past it.
			if(fleet.Count > maxSupportCount + 1)
			{
				yield return new WaitForSeconds(3f);
				continue;
			}
			// Wave size is 1 to maxSupportSpawnCount inclusive.
			int nbSpawn = UnityEngine.Random.Range(1, maxSupportSpawnCount + 1);
			for(int i = 0; i < nbSpawn; i++)
			{
				Ship s = supportShipPrefab.Spawn();
				NPC c = Utility.GetOrAddComponent<NPC>(s.gameObject);
				c.fleet = fleet;
				c.aiActive = true;
				s.transform.SetParent(StarMap.sectorRoot);
				// Each support ship appears at twice the summed radii from the main ship.
				s.transform.localPosition = mainShip.transform.localPosition + (Utility.GetRandomDisk().normalized * (s.radius + mainShipPrefab.radius) * 2f);
				s.transform.localRotation = Quaternion.LookRotation(mainShip.transform.localPosition.normalized);
				s.PlayWarpIn();
			}
			CombatLogEntry.Log("Enemy reinforcements warping in");
			// The pause grows with wave size: 2 ships at 30 seconds each wait 60 seconds.
			yield return new WaitForSeconds(nbSpawn * supportRespawnTime);
		}
	}

	public override void OnDeath(ShipController controller)
	{
		base.OnDeath(controller);
		// Only the main ship's death ends the fight; support losses do nothing here.
		if(controller == mainShip.controller)
		{
			Player.instance.credits += controller.ship.salvageValueMax;
			List<Ship> allShips = fleet.GetShips();
			foreach(Ship s in allShips)
			{
				// Ships are made unkillable before warping out, so no further deaths occur during
				// the exit.
				s.killable = false;
				s.PlayWarpOut(0f);
			}
			StopAllCoroutines();
			Game.musicManager.PlayAmbient();
			Destroy(gameObject);
			serialize = false;
			Game.Autosave();
		}
	}

	public override void OnCapture(ShipController controller)
	{
		this.OnDeath(controller);
	}

	public override void LoadFromXML(XmlElement elem)
	{
		base.LoadFromXML(elem);
		string mainID = elem.GetAttribute("mainShipPrefab");
		this.mainShipPrefab = Game.shipLibrary.GetShipEntry(mainID);
		string supportID = elem.GetAttribute("supportShipPrefab");
		this.supportShipPrefab = Game.shipLibrary.GetShipEntry(supportID);

		XmlNode upgradeRoot = elem.SelectSingleNode("UpgradeRoot");
		foreach(XmlElement upgradeElem in upgradeRoot.SelectNodes("Upgrade"))
		{
			Upgrade u = Game.lootManager.GetItem(upgradeElem.GetAttribute("prefabName")).upgrade;
			// Unknown upgrade names are logged and skipped.
			if(!u)
			{
				Debug.LogError(upgradeElem.GetAttribute("prefabName") + " upgrade could not be found", this);
				continue;
			}
			this.upgrades.Add(u);
		}

		// A missing prefab triggers a full reroll; Randomize clears the upgrades just loaded and
		// picks new ones.
		if(!mainShipPrefab)
		{
			Debug.LogError(mainID + " main ship prefab could not be found", this);
			this.Randomize();
		}
		if(!supportShipPrefab)
		{
			Debug.LogError(supportID + " support ship prefab could not be found", this);
			this.Randomize();
		}
	}

	public override XmlElement Serialize (XmlDocument doc)
	{
		XmlElement parent = base.Serialize(doc);
		parent.SetAttribute("mainShipPrefab", mainShipPrefab.name);
		parent.SetAttribute("supportShipPrefab", supportShipPrefab.name);

		// Upgrades are written as Upgrade children under UpgradeRoot, each with the prefabName
		// that LoadFromXML reads back.
		XmlElement root = parent.AppendChild(doc.CreateElement("UpgradeRoot")) as XmlElement;
        foreach(Upgrade u in this.upgrades)
        {
            XmlElement elem = root.AppendChild(doc.CreateElement("Upgrade")) as XmlElement;
            elem.SetAttribute("prefabName", u.name);
        }

        return parent;
	}

	/// <summary>
	/// Clears serialize on any destruction, so it is cleared even when the object is destroyed by
	/// something other than OnDeath.
	/// </summary>
	void OnDestroy()
	{
		serialize = false;
	}
}
