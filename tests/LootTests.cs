using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

// Job 28: rewards unlock items shown one by one in the loot dialog, credits instead once everything is unlocked; and the
// faction's materials they rest on.
public class LootTests
{
	[Fact]
	public void RewardsUnlockItemsShownOneByOneAndCreditsOnceAllIsUnlocked()
	{
		AlliesTests.StartPlaying("Looter");
		Faction faction = Player.playerFaction;
		LootDialog loot = Player.ui.lootDialog;
		Game.cheats.gameObject.SetActive(true);
		Playing.Play("click Build Station", "wait");
		Game.cheats.gameObject.SetActive(false);
		StationEncounter home = Player.stationEncounter;

		// away from home, an exploration mission of a loaded game, done at the next jump (home) with two finds, credits and recruits
		Sector away = StationTests.ToClearedSector(home.sector);
		XmlDocument doc = new XmlDocument();
		// With one step left, the mission ends at the next jump. The stored Trader comes home too,
		// and its minCrew is added to the station's crew.
		doc.LoadXml("<Mission prefabName='Exploration Mission' stepsLeft='1' stepsMax='5' itemCount='2' creditReward='300' crewReward='4'>"
			+ "<Ships><StoredShip entryName='Trader' config='Combat'/></Ships></Mission>");
		// The prefab is cloned, so loading the XML changes only this copy, not the one in the
		// missions list.
		ExplorationMission mission = (ExplorationMission)Object.Instantiate(WorldBuilder.instance.missions.Find(x => x is ExplorationMission));
		mission.LoadFromXml(doc.DocumentElement);
		Assert.Equal(4, mission.crewReward);
		home.AddMission(mission);
		// Taken before the jump, so the differences below come from the mission's return alone.
		int locked = faction.GetLockedItems().Count, credits = Player.instance.credits, crew = home.station.GetCrew();
		StoryTests.Arrive(home.sector);
		// (the last step may add to the finds before they come home)
		Assert.Equal(0, home.missionCount);
		Assert.True(mission.creditReward >= 300 && mission.crewReward >= 4);
		Assert.Equal(credits + mission.creditReward, Player.instance.credits);
		// For example, 4 recruits plus the Trader's minCrew.
		Assert.Equal(crew + mission.crewReward + mission.GetShips().Sum(s => s.entry.minCrew), home.station.GetCrew());
		Assert.True(StationTests.Logged("Exploration Mission has returned with new technological discoveries"));

		// the sector's intro ends though the dialog holds the game, and the station's welcome (State 3) gives way to the finds,
		// shown one by one; then play goes on
		Playing.StepUntil(() => Player.ui.animState != 10, 10f);
		Assert.Equal(9, Player.ui.animState);
		Assert.Equal(0f, Time.timeScale);
		Item[] found = loot.itemQueue.ToArray();
		// Two finds from itemCount, plus the one the last step may add.
		Assert.InRange(found.Length, 2, 3);
		Assert.Equal(locked - found.Length, faction.GetLockedItems().Count);
		Assert.All(found, i => Assert.True(faction.IsUnlocked(i)));
		// Every item but the last leaves the game paused after Next Item; the last one's click
		// closes the dialog.
		foreach (Item item in found.Take(found.Length - 1)) {
			Assert.Equal(item.name, loot.title.text);
			Assert.Equal(item.description, loot.description.text);
			Playing.Play("click Next Item");
			Assert.Equal(0f, Time.timeScale);
		}
		Assert.Equal(found.Last().name, loot.title.text);
		Playing.Play("click Next Item", "wait");
		Assert.Empty(loot.itemQueue);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(0, Player.ui.animState);
		StoryTests.Arrive(away);

		// everything unlocked (Cheats panel): a reward is paid in credits, with no dialog
		Game.cheats.gameObject.SetActive(true);
		Playing.Play("click Fill Inventory");
		Assert.Empty(faction.GetLockedItems());
		credits = Player.instance.credits;
		Playing.Play("click Unlock Random Item", "wait");
		Game.cheats.gameObject.SetActive(false);
		Ship ship = Player.playerShip;
		// For example, category index 0 with cost 2000 pays 100 + 50 to 100 + 200, so 150 to 300
		// credits.
		int bonus = 100 * (ship.category.index + 1);
		Assert.InRange(Player.instance.credits - credits, bonus + Mathf.RoundToInt(ship.cost * 0.025f), bonus + Mathf.RoundToInt(ship.cost * 0.1f));
		Assert.Empty(loot.itemQueue);
		Assert.Equal(1f, Time.timeScale);
	}

	// The faction's four materials: stored up to their storage, removed down to zero; a type out of range is refused.
	[Fact]
	public void MaterialsFillUpToTheirStorageAndAreRemovedDownToZero()
	{
		Faction faction = new GameObject("Faction").AddComponent<Faction>();
		faction.AddStorage(EMaterial.Dark_Matter, 10);
		faction.AddMaterial(EMaterial.Dark_Matter, 4);
		// 4 + 9 = 13 is held to the storage of 10.
		faction.AddMaterial(EMaterial.Dark_Matter, 9);
		Assert.Equal(10, faction.GetMaterialCount(EMaterial.Dark_Matter));
		Assert.True(faction.IsFilled(EMaterial.Dark_Matter));
		faction.RemoveMaterial(EMaterial.Dark_Matter, 3);
		Assert.Equal(7, faction.GetMaterialCount(EMaterial.Dark_Matter));
		// Removing 20 from 7 stops at 0 rather than going negative.
		faction.RemoveMaterial(EMaterial.Dark_Matter, 20);
		Assert.Equal(0, faction.GetMaterialCount(EMaterial.Dark_Matter));
		Assert.Equal(0, faction.GetMaterialCount(EMaterial.Fuel));
		// COUNT names no material, so storage and material added for it are dropped; it reads as
		// filled because 0 of 0 is full.
		faction.AddStorage(EMaterial.COUNT, 5);
		faction.AddMaterial(EMaterial.COUNT, 5);
		Assert.Equal(0, faction.GetMaterialCount(EMaterial.COUNT));
		Assert.Equal(0, faction.GetMaxMaterialCount(EMaterial.COUNT));
		Assert.True(faction.IsFilled(EMaterial.COUNT));
		Object.DestroyImmediate(faction.gameObject);
	}
}
