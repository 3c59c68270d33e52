using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Jobs 3-5 (save, load, back to the main menu), played through the start program's scenes with the player's commands.
public class SaveLoadTests
{
	/// <summary>
	/// Every save file of the game named Carol is in a folder of that name under the save path. The
	/// argument is appended as is, so it must carry its extension.
	/// </summary>
	static string Read(string file) { return File.ReadAllText(Game.instance.savePath + "Carol/" + file); }

	/// <summary>
	/// One string per subsystem, its name followed by its repair flag, in the ship's own order.
	/// Comparing the arrays therefore also checks that the order survives a load.
	/// </summary>
	static string[] Repairs() { return Player.playerShip.GetAllSubsystems().Select(s => s.name + s.repair).ToArray(); }

	/// <summary>
	/// Sorted so that the order in which the world's children come back doesn't matter. A trap with
	/// no faction gives only its sector name, because the null from ?. concatenates as empty.
	/// </summary>
	static string[] Traps() { return StarMap.world.GetComponentsInChildren<DistressTrap>().Select(t => t.sector.fullName + t.faction?.name).OrderBy(x => x).ToArray(); }

	[Fact]
	public void SavedGameComesBackAsItWasSavedAndTheMenuStartsAnotherInTheSameRun()
	{
		Playing.BootInTempHome();
		Playing.Play("click Load", "wait 90");  // nothing selected: refused
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		// Autosave has to be on before New Game, since the first dialog choice is what writes the
		// world file checked below.
		Playing.Play("click Options", "toggle Autosave on", "click Save Options", "click Close Options");
		Playing.Play("type Game Name Carol", "slide Hue 0.5", "click Easy", "click New Game");
		Playing.StepUntil(() => Game.level == Level.Game && !Game.instance.loadingScreenActive, 60f);
		Assert.Equal(3000, Player.instance.credits);
		int startCrew = Player.playerShip.GetCrew();

		// autosave: following the story's first dialog saves its next encounter into the world
		Playing.StepUntil(() => Player.ui.animState == 4, 20f);
		// Deleting the world first means the Contains check proves this click wrote it, and not an
		// earlier save.
		File.Delete(Game.instance.savePath + "Carol/Carol.world");
		Playing.Play("click Choice 1");
		Assert.Contains("Main Encounter Fleet Remnants A", Read("Carol.world"));

		// on the map that opened, warp to another sector of the system (a number key picks it), the quietest first: the
		// system's neutral hub
		Sector target = StarMap.system.sectors.Take(9).Where(s => s != StarMap.sector && !s.GetComponentInChildren<MainEncounterFleetRemnantsA>())
			.OrderBy(s => s.encounters.Length).First();
		// Key numbers are one-based: the sector at index 3 is picked with "key 4".
		Playing.Play("key " + (StarMap.system.sectors.IndexOf(target) + 1), "wait 2", "key Return");
		Playing.StepUntil(() => !StarMap.warping && StarMap.instance.mapSpaceIndicator.currentSector == target, 40f);
		Assert.Equal(target, StarMap.sector);
		Playing.StepUntil(() => Player.ui.animState != 10, 5f);   // the sector's intro

		// a looted upgrade turned off in the expertise tab, a captured ship, repair and autofire flags
		Item upgrade = Game.lootManager.items.Find(x => x.upgrade);
		Player.playerFaction.Unlock(upgrade);
		Ship ally = Object.Instantiate(Game.library.npcPrefab).GetComponent<Ship>();
		ally.LoadFromXml(Game.shipLibrary.GetAllShips()[0].path);
		ally.OnEditEnd();
		Player.instance.Capture(ally.gameObject.AddComponent<NPC>());
		// an ambush of a faction waiting in another system
		DistressTrap trap = Object.Instantiate(WorldBuilder.instance.allEncounters.OfType<DistressTrap>().First());
		StarMap.world.sectors.Last().encounter = trap;
		trap.faction = StarMap.world.factions[0];
		// a home station from the Cheats panel (switched on as in the scene), with crew sent home from the station tab
		Game.cheats.gameObject.SetActive(true);
		Playing.Play("click Build Station");
		Game.cheats.gameObject.SetActive(false);
		StationEncounter home = Player.stationEncounter;
		// a subsystem equipped in the third slot from the ship editor, at the shipyard of the hub there
		Playing.Play("click Access Shipyard", "click Edit Ship", "click Slot 3", "click Available Subsystems/Shield Generator", "click Finish");
		Assert.NotNull(Commands.FindActive("HUD/Subsystems/Shield Generator"));
		Playing.Play("rclick HUD/Subsystems/Life Support", "rclick Turret Group Control(Clone)",
			"click Info", "click Expertise", "click Expertise Entries/" + upgrade.name,
			"click My Station", "type Crew To Send Home 5", "click Send Crew Home", "click Close Info");
		Assert.DoesNotContain(upgrade.upgrade, Player.playerShip.upgrades);
		Assert.Equal(startCrew - 5, Player.playerShip.GetCrew());
		// each way of saving writes once (holding the quick save key too)
		int saves = 0;
		// Counts saves by a log line ending " as deactivated". The total of 3 below holds only if
		// each way of saving logs it exactly once.
		Application.LogCallback onSave = (text, stack, type) => { if (text.EndsWith(" as deactivated")) saves++; };
		Application.logMessageReceived += onSave;
		foreach (string[] save in new[] { new[] { "click Options", "click Options Menu/Save", "click Close Options" }, new[] { "click HUD/Quick Save" }, new[] { "holdbutton Quick Save" } })
		{
			// Both files are deleted before every way, so the checks after it prove that this save
			// wrote them again.
			File.Delete(Game.instance.savePath + "Carol/Carol.save");
			File.Delete(Game.instance.savePath + "Carol/Img.png");
			Playing.Play(save);
			// The release runs after every way, so the held key is let go before the next round
			// starts.
			Playing.Play("wait 6", "releasebutton Quick Save");
			Assert.True(File.Exists(Game.instance.savePath + "Carol/Img.png"));
			Assert.Contains("<DeactivatedUpgrade name=\"" + upgrade.name + "\"", Read("Carol.save"));
		}
		Application.logMessageReceived -= onSave;
		Assert.Equal(3, saves);
		Assert.Contains("<Station>", Read("Carol.faction"));
		Assert.Contains("sector=\"" + target.fullName + "\"", Read("Carol.save"));
		string[] files = { "ship.ship", "Carol.faction", "Carol.save" };
		// A snapshot of the three files, compared unchanged after the quick save following the
		// load.
		string[] saved = files.Select(Read).ToArray();
		string[] repairs = Repairs(), traps = Traps();
		bool[] autofire = Player.playerShip.turretGroups.Select(t => t.autoFire).ToArray();
		string[] trail = StarMap.instance.mapSpaceIndicator.sectorMemory.Select(s => s.fullName).ToArray();
		string[] story = StarMap.world.GetComponentsInChildren<Encounter>().Select(e => e.sector.fullName + e.name).OrderBy(x => x).ToArray();
		int[] regions = StarMap.world.regions.Select(r => r.systems.Count).ToArray();
		string sector = StarMap.sector.fullName, allyName = ally.name;
		Color color = Player.playerFaction.color, engine = Player.playerShip.engineColor;
		int credits = Player.instance.credits, crew = Player.playerShip.GetCrew(), recoverable = Player.playerShip.GetRecoverableCrew(), homeCrew = home.station.GetCrew(), sectors = StarMap.world.sectors.Count;

		// The resistances followed by the repair rate, so one array comparison covers the whole
		// difficulty bonus.
		float[] bonus = Player.instance.statBonus.resistance.Append(Player.instance.statBonus.repairRate).ToArray();  // Easy's
		List<string> errors = new List<string>();
		// Only errors and exceptions are collected, and only for as long as the load takes.
		Application.LogCallback onLog = (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); };
		Application.logMessageReceived += onLog;
		// Turning autosave off is saved in the options, so it still holds for the second game,
		// whose world file must then not appear.
		Playing.Play("click Options", "toggle Autosave off", "click Save Options", "click Main Menu", "wait 3", "click Carol", "click Load");
		Playing.StepUntil(() => Game.level == Level.Game && !Game.instance.loadingScreenActive, 150f);
		Application.logMessageReceived -= onLog;
		Assert.Empty(errors);
		Assert.Equal("Carol", Player.playerFaction.name);
		Assert.Equal(color, Player.playerFaction.color);
		Assert.Equal(engine, Player.playerShip.engineColor);
		Assert.Equal("Trader", Player.playerShip.name);
		Assert.Equal(sector, StarMap.sector.fullName);
		Assert.Equal(trail, StarMap.instance.mapSpaceIndicator.sectorMemory.Select(s => s.fullName));
		Assert.Equal(sectors, StarMap.world.sectors.Count);
		Assert.Equal(regions, StarMap.world.regions.Select(r => r.systems.Count));
		Assert.Equal(story, StarMap.world.GetComponentsInChildren<Encounter>().Select(e => e.sector.fullName + e.name).OrderBy(x => x));
		Assert.Equal(credits, Player.instance.credits);
		Assert.Equal(bonus, Player.instance.statBonus.resistance.Append(Player.instance.statBonus.repairRate));
		Assert.Equal(crew, Player.playerShip.GetCrew());
		Assert.Equal(EShipState.Idle, Player.playerShip.shipState);  // manned, not emptied while the world loaded
		Assert.Equal(recoverable, Player.playerShip.GetRecoverableCrew());
		Assert.Equal(homeCrew, Player.stationEncounter.station.GetCrew());
		Assert.Equal(traps, Traps());
		Assert.Equal(repairs, Repairs());
		// Index 2 is slot 3, where the Shield Generator was fitted in the ship editor.
		Assert.Equal("Shield Generator", Player.playerShip.optionalSubsystems[2].name);
		Playing.StepUntil(() => Player.ui.animState == 4, 10f);   // the intro, then the hub's dialog
		// The hub's dialog is left first, so that the HUD and turret groups being checked are the
		// ones in play.
		Playing.Play("click Leave");
		Assert.NotNull(Commands.FindActive("HUD/Subsystems/Shield Generator"));
		Assert.Equal(autofire, Player.playerShip.turretGroups.Select(t => t.autoFire));
		// Unlocked but not on the ship: the deactivated state came back from the save, not just
		// the blueprint.
		Assert.Contains(Player.playerFaction.GetUnlockedUpgrades(), u => u.name == upgrade.name);
		Assert.DoesNotContain(Player.playerShip.upgrades, u => u.name == upgrade.name);
		// Single also fails if loading added the captured ally twice.
		Assert.Equal(allyName, Assert.Single(Player.instance.allies).name);
		// saving at once writes back what was read
		Playing.Play("click HUD/Quick Save");
		Assert.Equal(saved, files.Select(Read));

		// back in the menu, a second game: a taken name is refused; autosave off, the story's dialog saves nothing
		Playing.Play("click Options", "click Main Menu", "wait 3", "type Game Name Carol", "click New Game", "wait 90");
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		Playing.Play("type Game Name Dave", "click New Game");
		Playing.StepUntil(() => Game.level == Level.Game && !Game.instance.loadingScreenActive, 60f);
		Assert.Equal("Dave", Player.playerFaction.name);
		Assert.Empty(Player.instance.allies);
		Playing.StepUntil(() => Player.ui.animState == 4, 20f);
		// Deleted first, so its absence shows that the choice saved nothing with autosave off.
		File.Delete(Game.instance.savePath + "Dave/Dave.world");
		Playing.Play("click Choice 1");
		Assert.True(StarMap.open);
		Assert.False(File.Exists(Game.instance.savePath + "Dave/Dave.world"));
	}

	// On a machine that writes numbers with a decimal comma, a loaded world has its systems and sectors where they were
	[Fact]
	public void WorldComesBackInPlaceUnderACommaDecimalCulture()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try {
			FlightTests.ToTheSector("Lena");
			// Systems and sectors are joined as Components and sorted by name and position, so the
			// order they load in doesn't matter.
			string[] places = StarMap.world.systems.Concat<Component>(StarMap.world.sectors).Select(c => c.name + c.transform.position).OrderBy(x => x).ToArray();
			Playing.Play("click Options", "click Main Menu", "wait 3", "click Lena", "click Load");
			Playing.StepUntil(() => Game.level == Level.Game && !Game.instance.loadingScreenActive, 150f);
			Assert.Equal(places, StarMap.world.systems.Concat<Component>(StarMap.world.sectors).Select(c => c.name + c.transform.position).OrderBy(x => x));
		}
		finally {
			// Restored even when the test fails, so that later tests don't run under de-DE.
			CultureInfo.CurrentCulture = culture;
		}
	}
}
