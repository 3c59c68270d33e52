using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds every item (turret, subsystem, upgrade blueprint) that can be unlocked,
/// and the ones the player has not unlocked yet.
/// </summary>
[DisallowMultipleComponent]
public class LootManager : MonoBehaviour
{
	public List<Item> items = new List<Item>();
	public List<Item> startingItems = new List<Item>();

	List<Item> unlockedItems = new List<Item>();

	public List<Item> GetAllItems()
	{
		return new List<Item>(items);
	}

	public List<Item> GetAvailableItems()
	{
		return items.FindAll(x => !unlockedItems.Contains(x));
	}

	public List<Upgrade> GetAllUpgrades()
	{
		List<Upgrade> upgrades = new List<Upgrade>();
		foreach(Item item in items)
		{
			if(item.upgrade)
				upgrades.Add(item.upgrade);
		}
		return upgrades;
	}

	public Item GetItem(string name)
	{
		return items.Find(x => x.name == name
			|| (x.turretPart && x.turretPart.name == name)
			|| (x.subsystem && x.subsystem.name == name)
			|| (x.upgrade && x.upgrade.name == name)
			|| (x.modulePart && x.modulePart.name == name));
	}

	public void OnUnlock(Item item)
	{
		if(!unlockedItems.Contains(item))
			unlockedItems.Add(item);
	}
}
