using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

// Jobs 25-26: the home station (stored ships, crew, moving it, its shipyard) and its missions, played from the station's
// panel, the mission builder and warps.
public class StationTests
{
	public static bool Logged(string part)
	{
		// A substring match over every entry in the combat log.
		return Roots.instance.logEntries.GetComponentsInChildren<CombatLogEntry>().Any(e => e.TextLabel.text.Contains(part));
	}

	// A new game with a home station built here (Cheats panel), and a random pirate fleet worth VALUE captured and sent home
	// from the fleet panel: their designs stored, their crew added to the station's.
	static StationEncounter HomeWithStoredShips(string name, int value, bool asteroids = false)
	{
		AlliesTests.StartPlaying(name, asteroids ? "3" : null);
		if (asteroids) {   // at the system's sector with an asteroid field, to mine (world 3: its neutral hub, left at once)
			StoryTests.Arrive(StarMap.system.sectors.First(s => s.orbit.asteroidType != EAsteroidType.None));
			Playing.Play("click Leave");
		}
		// The cheat panel is shown only around its own clicks.
		Game.cheats.gameObject.SetActive(true);
		Playing.Play("click Build Station", "wait");
		StationEncounter home = Player.stationEncounter;
		Ship[] fleet = AlliesTests.WarpInFleet(value);
		foreach (Ship s in fleet) {
			AlliesTests.Target(s);
			// Each ship is emptied before it is captured.
			Playing.Play("click Empty Target", "click Capture Target", "wait");
		}
		Game.cheats.gameObject.SetActive(false);
		// Crew is read after the captures and before any ship goes home, so the check at 270
		// counts only the minCrew each sent ship brings.
		int crew = home.station.GetCrew();
		// Each pass sends home the first fleet entry, until no ally is left.
		while (Player.instance.allies.Count > 0)
			Playing.Play("click Info", "click My Fleet", "click Fleet Ship Entry(Clone)", "click Send Home", "wait");
		// Both lists are sorted, so the order of storage doesn't matter.
		Assert.Equal(fleet.Select(s => s.name).OrderBy(n => n), home.GetStoredShips().Select(s => s.entry.name).OrderBy(n => n));
		Assert.Equal(crew + fleet.Sum(s => s.minCrew), home.station.GetCrew());
		return home;
	}

	// Picks another sector of the system on the map (its number key), clears it (Cheats panel) and warps there.
	internal static Sector ToClearedSector(Sector from)
	{
		// The neutral hub is skipped. First throws if the system has no other sector.
		Sector there = from.system.sectors.First(x => x != from && !x.GetComponentInChildren<NeutralHubEncounter>());
		Game.cheats.gameObject.SetActive(true);
		// Number keys count from 1, so the sector at index 2 is "key 3". Clear Encounters acts on
		// the picked sector.
		Playing.Play("click Map", "click Center", "key " + (from.system.sectors.IndexOf(there) + 1), "click Clear Encounters", "click Close Map", "wait");
		Assert.Empty(there.encounters);
		Game.cheats.gameObject.SetActive(false);
		StoryTests.Arrive(there);
		return there;
	}

	[Fact]
	public void StoredShipsWarpInOrAreSalvagedCrewGoesBothWaysTheStationMovesAndGetsAShipyard()
	{
		StationEncounter home = HomeWithStoredShips("Keeper", 1900);
		Player player = Player.instance;
		Ship ship = player.ship;
		Playing.Play("click Info", "click My Station", "wait");
		Assert.Equal(StarMap.sector.fullName, Player.ui.HomeSectorLabel.text);
		Assert.Equal("2", Player.ui.CurrentShipsLabel.text);

		// stored ships, listed by crew: the first warps in beside the player and joins the fleet (its crew leaves the
		// station), the other is salvaged for credits
		Playing.Play("click Stored Ships", "wait");
		// The list is sorted by crew, so the first row's buttons act on the ship with the fewest
		// crew.
		StoredShip first = home.GetStoredShips().OrderBy(s => s.entry.minCrew).First(), second = home.GetStoredShips().Single(s => s != first);
		int crew = home.station.GetCrew(), credits = player.credits;
		Playing.Play("click Stored Ship(Clone)/Warp In Stored Ship", "wait");
		Assert.Equal(first.entry.name, player.allies.Single().name);
		Assert.Equal(crew - first.entry.minCrew, home.station.GetCrew());
		Assert.Equal(new[] { second }, home.GetStoredShips());
		Playing.Play("click Stored Ship(Clone)/Salvage Stored Ship", "wait");
		Assert.Empty(home.GetStoredShips());
		// Salvage pays the prefab's salvageValueMax.
		Assert.Equal(credits + second.entry.prefab.salvageValueMax, player.credits);

		// crew: sending home more than leaves the ship manned is refused (the field offers the most it can), then 10 go
		// home and 5 come back; taking out more than the ship holds is refused
		crew = home.station.GetCrew();
		int aboard = ship.GetCrew();
		Playing.Play("click Station Overview", "type Crew To Send Home " + aboard, "click Send Crew Home");
		Assert.Equal(aboard, ship.GetCrew());
		// The field offers aboard - minCrew - 1, which keeps the ship above its minimum: 30 aboard
		// with minCrew 12 offers 17.
		Assert.Equal((aboard - ship.minCrew - 1).ToString(), Player.ui.sendCrewHomeInput.text);
		// 10 go home and 5 come back, so the ship ends 5 down and the station 5 up.
		Playing.Play("type Crew To Send Home 10", "click Send Crew Home", "type Crew To Take Out 5", "click Take Out Crew", "wait");
		Assert.Equal(aboard - 5, ship.GetCrew());
		Assert.Equal(crew + 5, home.station.GetCrew());
		Playing.Play("type Crew To Take Out " + ship.maxCrew, "click Take Out Crew", "wait");
		Assert.Equal(aboard - 5, ship.GetCrew());

		// a shipyard is built for its cost, once
		Game.cheats.gameObject.SetActive(true);
		Playing.Play("click Add Credits", "click Add Credits", "click Add Credits");
		Game.cheats.gameObject.SetActive(false);
		credits = player.credits;
		// Two clicks, one cost taken.
		Playing.Play("click Station Overview", "click Build Shipyard", "click Build Shipyard", "wait");
		Assert.True(home.shipyard);
		Assert.True(ShipEditor.instance.shipyard);
		Assert.Equal(credits - home.shipyardCost, player.credits);
		// where a captured design is built into storage from the ship library
		credits = player.credits;
		Playing.Play("click Build Ships", "wait", "click entryRoot/" + second.entry.name, "click buildButton", "click Close Library");
		Assert.Equal(new[] { second.entry }, home.GetStoredShips().Select(s => s.entry));
		Assert.Equal(credits - second.entry.cost, player.credits);

		// the station can't move onto its own sector; from a clear one it is moved there (10 s, no warping meanwhile, the
		// engines cut and running again after)
		Sector old = home.sector;
		Playing.Play("click Station Overview", "click Move Station", "wait");
		// Moving onto its own sector is refused, and only a log entry tells of it.
		Assert.True(Logged("Cannot place station"));
		Sector there = ToClearedSector(old);
		credits = player.credits;
		Playing.Play("press Toggle Engines", "click Info", "click My Station", "click Move Station", "wait");
		// A move costs the starter station's price.
		Assert.Equal(credits - Game.gameVars.starterStationCost, player.credits);
		Assert.False(StarMap.instance.canWarp);
		Assert.False(ship.enginesActive);
		// 11 seconds covers the 10-second move with one to spare.
		Playing.Play("seconds 11");
		Assert.Equal(there, home.sector);
		Assert.True(StarMap.instance.canWarp);
		Assert.True(ship.enginesActive);
		Assert.True(home.station.gameObject.activeInHierarchy);
		Assert.True(ShipEditor.instance.shipyard);

		// the old sector is empty now; the panel's Warp Home takes the player home, which opens the station's panel; the
		// move's effect is gone
		StoryTests.Arrive(old);
		Assert.Empty(old.encounters);
		Playing.Play("click Info", "click My Station", "click Warp Home");
		Assert.Equal(there, player.warpTarget);
		Playing.StepUntil(() => StarMap.sector == there && Player.ui.animState == 3, 60f);
		Assert.Equal(3, Player.ui.animState);
		Assert.True(Player.ui.MyStationToggle.isOn);
		Assert.DoesNotContain(Object.FindObjectsOfType<FX>(), f => f.name.StartsWith("Station Warp FX"));
	}

	[Fact]
	public void MissionsTakeStoredShipsAndCrewRunOneStepPerWarpAndCompleteOrAreCancelled()
	{
		StationEncounter home = HomeWithStoredShips("Prospector", 3000, true);
		int stored = home.shipCount;
		// Research, exploration and mining each take a stored ship, so three are needed.
		Assert.True(stored >= 3);
		MissionBuilder builder = Player.ui.missionBuilder;
		// Each click moves the first available ship over to the sent list.
		const string available = "click Mission Builder/availableShipsRoot/Mission Ship(Clone)";

		// a mission given up in the builder puts its ships back
		Playing.Play("click Info", "click My Station", "click Missions", "click New Research Mission", available, "wait");
		// A picked ship leaves storage at once, before the mission starts.
		Assert.Equal(stored - 1, home.shipCount);
		Playing.Play("click Cancel New Mission", "wait");
		Assert.Equal(stored, home.shipCount);
		Assert.Equal(0, home.missionCount);
		// The builder pauses the game (see 387); giving up unpauses it.
		Assert.Equal(1f, Time.timeScale);

		// research: refused without a ship and with a second one; its length follows the ship's category
		Playing.Play("click Info", "click My Station", "click Missions", "click New Research Mission", "wait");
		Assert.Equal(8, Player.ui.animState);
		Assert.Equal(0f, Time.timeScale);
		Assert.False(builder.startMissionButton.interactable);
		// Start Mission does nothing without a ship, and the second pick is refused: one ship at
		// most.
		Playing.Play("click Start Mission", available, "wait", available, "wait");
		Assert.Equal(0, home.missionCount);
		Assert.Equal(1, builder.sentShipsRoot.childCount);
		int crew = home.station.GetCrew();
		Playing.Play("click Start Mission", "wait");
		ResearchMission research = home.GetMissions().OfType<ResearchMission>().Single();
		StoredShip researcher = research.GetShips().Single();
		// A ship of category index 2 gives 13 steps.
		Assert.Equal(15 - researcher.entry.category.index, research.stepsMax);
		Assert.Equal(research.stepsMax, research.stepsLeft);
		Assert.Equal(crew - researcher.entry.minCrew, home.station.GetCrew());
		Assert.Equal(1f, Time.timeScale);

		// exploration: two ships picked, one taken back; then mining (the asteroid's menu) with the next stored ship
		Playing.Play("click Info", "click My Station", "click Missions", "click New Exploration Mission", available, "wait", available, "wait");
		Assert.Equal(2, builder.sentShipsRoot.childCount);
		// Clicking a sent ship returns it, which leaves one.
		Playing.Play("click Mission Builder/sentShipsRoot/Mission Ship(Clone)", "wait", "click Start Mission");
		// Mining is started from an asteroid's own menu.
		Playing.ClickOn(t => t.GetComponent<Asteroid>(), Object.FindObjectsOfType<Asteroid>().Select(a => a.transform.position).ToArray());
		Playing.Play("click Start Mining Mission", available, "wait", "click Start Mission", "wait");
		Assert.Equal(3, home.missionCount);
		Assert.Equal(stored - 3, home.shipCount);

		// the missions tab lists them; the first one (exploration, fewest jumps left) is cancelled: ship and crew return
		crew = home.station.GetCrew();
		Playing.Play("click Info", "click My Station", "click Missions", "wait");
		Assert.Equal(3, Player.ui.ActiveMissionsRoot.childCount);
		// The tab's first row is expected to be the mission with the fewest steps left, with ties
		// broken by name.
		Mission cancelled = home.GetMissions().OrderBy(m => m.stepsLeft).ThenBy(m => m.name).First();
		StoredShip explorer = cancelled.GetShips().Single();
		Playing.Play("click Mission View(Clone)/Cancel Mission", "wait");
		Assert.Equal(2, home.missionCount);
		Assert.Contains(explorer, home.GetStoredShips());
		Assert.Equal(crew + explorer.entry.minCrew, home.station.GetCrew());

		// saved as they are, and read back
		Playing.Play("click Quick Save", "wait");
		XmlDocument doc = new XmlDocument();
		doc.Load(Game.instance.savePath + Player.playerFaction.name + "/" + Player.playerFaction.name + ".world");
		foreach (Mission m in home.GetMissions()) {
			XmlElement elem = (XmlElement)doc.SelectSingleNode("//Encounter[@prefabName='Station Encounter']/Missions/Mission[@prefabName='" + m.name + "']");
			// A fresh copy from the prefab, loaded from the save, compared, then destroyed.
			Mission copy = Object.Instantiate(WorldBuilder.instance.missions.Find(x => x.name == m.name));
			copy.LoadFromXml(elem);
			Assert.Equal(m.stepsLeft, copy.stepsLeft);
			Assert.Equal(m.stepsMax, copy.stepsMax);
			Assert.Equal(m.GetShips().Select(s => s.entry), copy.GetShips().Select(s => s.entry));
			Object.Destroy(copy.gameObject);
		}

		// each warp is a step; at the last step they complete: mining sells its ore, research unlocks an item, ships and
		// crew come home
		Sector old = StarMap.sector;
		MiningMission mining = home.GetMissions().OfType<MiningMission>().Single();
		StoredShip miner = mining.GetShips().Single();
		ToClearedSector(old);
		// The one warp took one step off each mission.
		Assert.Equal(research.stepsMax - 1, research.stepsLeft);
		Assert.Equal(mining.stepsMax - 1, mining.stepsLeft);
		research.stepsLeft = mining.stepsLeft = 1;   // stands for the jumps in between
		int credits = Player.instance.credits, locked = Player.playerFaction.GetLockedItems().Count;
		crew = home.station.GetCrew();
		// This warp is the last step for both missions.
		StoryTests.Arrive(old);
		Assert.Equal(0, home.missionCount);
		Assert.Equal(stored, home.shipCount);
		Assert.Equal(crew + researcher.entry.minCrew + miner.entry.minCrew, home.station.GetCrew());
		// Ore sells for salvageValueMax times the factor, rounded: 400 × 1.5 = 600.
		Assert.Equal(credits + Mathf.RoundToInt(miner.entry.prefab.salvageValueMax * mining.creditRewardFactor), Player.instance.credits);
		// Research unlocks exactly one item.
		Assert.Equal(locked - 1, Player.playerFaction.GetLockedItems().Count);
		Assert.True(Logged("Mining Mission complete - 1 ship and " + miner.entry.minCrew + " crew returned to station"));
		Assert.Equal(3, Player.ui.animState);
	}
}
