using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 19-20: warps in a system and through a warp gate, charged, flown and arrived as a player does.
public class WarpTests
{
	// The log from now on, as the console shows it.
	public static List<string> Record()
	{
		List<string> lines = new List<string>();
		// The handler is never removed, so the list keeps growing for the rest of the run. Non-Log
		// entries get their type as a prefix, such as "Error: ...", which is what the final
		// StartsWith checks rely on.
		Application.logMessageReceived += (text, stack, type) => lines.Add(type == LogType.Log ? text : type + ": " + text);
		return lines;
	}

	/// <summary>
	/// Invariant culture keeps the decimal point in command strings, so 0.5 stays "0.5" and never
	/// becomes "0,5".
	/// </summary>
	static string Number(float x) { return x.ToString(CultureInfo.InvariantCulture); }

	// Picks a sector of the player's system on the map by its number key and warps with Return; waits till arrival.
	static void WarpTo(Sector target)
	{
		// Number keys count from 1, so the sector at index 0 is key 1.
		Playing.Play("click Map", "click Center", "key " + (StarMap.system.sectors.IndexOf(target) + 1), "key Return", "wait");
		Assert.Equal(target, Player.instance.warpTarget);
		// First wait for the charge to turn into a warp, then for the warp to end. Each wait has
		// its own time limit.
		Playing.StepUntil(() => StarMap.warping, 30f);
		Playing.StepUntil(() => !StarMap.warping, 15f);
		Assert.Equal(target, StarMap.sector);
	}

	[Fact]
	public void AWarpChargesUnloadsTheOldSectorAndLoadsTheNewOne()
	{
		Playing.NewGame("Cy");
		List<string> log = Record();
		StarMapTests.WaitForStoryDialog();
		Playing.Play("click Choice 1", "wait", "key Escape");
		Sector start = StarMap.sector;
		Transform[] startGates = StarMap.sectorRoot.GetComponentsInChildren<WarpGate>().Select(g => g.transform).ToArray();
		// the neutral hub a new game puts in the start system
		Sector target = StarMap.system.sectors.First(s => s.GetComponentInChildren<NeutralHubEncounter>());

		// Warp from the map: the map closes, the warp charges; steering cancels it
		Playing.Play("click Map", "click Center", "key " + (StarMap.system.sectors.IndexOf(target) + 1), "click Warp", "wait");
		Assert.False(StarMap.open);
		Assert.Equal(target, Player.instance.warpTarget);
		Assert.Equal("Warping to " + target.fullName, Player.ui.WarpingToLabel.text);
		Assert.Equal(11, Player.ui.animState);
		Playing.Play("axis Yaw 1", "wait 2", "axis Yaw 0", "wait");
		Assert.Null(Player.instance.warpTarget);
		Assert.Equal(0, Player.ui.animState);
		Playing.Play("click Map", "click Warp", "wait", "press Cancel", "wait");
		Assert.Null(Player.instance.warpTarget);
		// what a warp's simulation step wears down: wrecks and traders that leave after some warps
		Func<Encounter, int> simsLeft = e => e is ShipWreckEncounter ? ((ShipWreckEncounter)e).simsLeft : e is ShipTradeEncounter ? ((ShipTradeEncounter)e).simsLeft : ((ShipSalesmanEncounter)e).simsLeft;
		Encounter[] worn = StarMap.system.GetComponentsInChildren<Encounter>().Where(e => e is ShipWreckEncounter || e is ShipTradeEncounter || e is ShipSalesmanEncounter).ToArray();
		// Counts are taken before the warp, so each can be compared against its value one
		// simulation step later.
		int[] sims = worn.Select(simsLeft).ToArray();

		WarpTo(target);
		Assert.True(log.Contains("Beginning warp."));
		Assert.Equal(start, StarMap.prevSector);
		Assert.Equal(1, Player.playerFaction.nbJumps);
		Assert.Equal(0, Player.playerFaction.nbSystemJumps);
		// the old sector is gone with its gates; the new one has its own gates, planets, belt and encounter, loaded
		Assert.All(startGates, g => Assert.True(g == null));
		Assert.Equal(Player.playerShip.transform.parent, StarMap.sectorRoot);
		Assert.Equal(target.warpGateTargets.Select(s => s.system.name + " Gate").OrderBy(n => n),
			StarMap.sectorRoot.GetComponentsInChildren<WarpGate>().Select(g => g.name).OrderBy(n => n));
		Assert.Equal(target.planetPrefabs.Count, Roots.instance.backgroundSystem.GetComponentsInChildren<Planet>().Count(p => p.sector == target));
		Assert.Equal(target.orbit.asteroidType != EAsteroidType.None, StarMap.sectorRoot.Find("Asteroids") != null);
		Assert.True(log.Contains("Loading Encounter " + target.encounters[0].name));
		for (int i = 0; i < worn.Length; i++)
			Assert.True(!worn[i] || simsLeft(worn[i]) == sims[i] - 1, worn[i].name);
		// the arrival's intro, then the encounter greets the player (PlayerReady)
		Assert.Equal(10, Player.ui.animState);
		Assert.Equal(StarMap.system.name, Player.ui.sectorIntroPanel.systemLabel.text);
		Assert.Equal("Sector " + target.name, Player.ui.sectorIntroPanel.sectorLabel.text);
		// The time scale drops to 0 while the modal dialog holds the game.
		Playing.StepUntil(() => Time.timeScale == 0f, 5f);
		Assert.Equal("Neutral Hub", ModalDialog.instance.Header.text);
		Assert.Equal(target, StarMap.instance.mapSpaceIndicator.sectorMemory.Last());
		Assert.DoesNotContain(log, l => l.StartsWith("Exception") || l.StartsWith("Error"));
	}

	[Fact]
	public void ASystemWarpTakesTheGatesRouteToTheNeighbouringSystem()
	{
		Playing.NewGame("Dee");
		List<string> log = Record();
		StarMapTests.WaitForStoryDialog();
		Playing.Play("click Choice 1", "wait", "key Escape");
		// another sector of the start system with a warp gate, the hub's else any, with a minefield laid there (its mines'
		// triggers, all around the ship, take no clicks)
		Sector start = StarMap.sector;
		Sector hub = StarMap.system.sectors.First(s => s.GetComponentInChildren<NeutralHubEncounter>());
		// The hub is put first so it wins whenever it has a gate and isn't the start. Its repeat
		// later in the list does no harm to First.
		Sector gateSector = new[] { hub }.Concat(StarMap.system.sectors).First(s => s != start && s.warpGateTargets.Count > 0);
		Sectors.Place<MinefieldEncounter>(gateSector, false);
		WarpTo(gateSector);
		Playing.StepUntil(() => Player.ui.animState != 10, 5f);
		// A dialog may or may not pause the game on arrival. The choice clicked is numbered by the
		// count of interactable buttons.
		if (Time.timeScale == 0f)
			Playing.Play("click Choice " + ModalDialog.instance.buttonRoot.GetComponentsInChildren<Button>().Count(b => b.interactable));
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<Mine>());
		int jumps = Player.playerFaction.nbJumps;
		SolarSystem home = StarMap.system;
		Sun homeSun = StarMap.sun;
		Transform ship = Player.playerShip.transform;
		WarpGate gate = StarMap.sectorRoot.GetComponentsInChildren<WarpGate>()[0];
		Sector arrival = gate.route.A == gateSector ? gate.route.B : gate.route.A;

		// turn the camera (right mouse button held) till the gate is in sight beside the ship, and click it: too far yet
		Playing.Play("mousedown 1");
		// The loop is capped at 600 steps, so a gate that never comes into view fails at the click
		// assertions instead of hanging.
		for (int i = 0; i < 600; i++)
		{
			Vector3 s = Cameras.main.WorldToScreenPoint(gate.transform.position);
			bool inX = s.z > 0f && s.x > 1300f && s.x < 1700f, inY = s.z < 0f || s.y > 200f && s.y < 880f;
			if (inX && inY) break;
			Playing.Play("axis Mouse X " + (inX ? "0" : "0.5"), "axis Mouse Y " + (inY ? 0 : s.y > 540f ? 1 : -1));
		}
		Playing.Play("axis Mouse X 0", "axis Mouse Y 0", "mouseup 1");
		StarMapTests.ClickAt(Cameras.main, gate.transform.position);
		Assert.Equal(gate.gameObject, ContextMenu.target);
		Assert.Equal(arrival.system.name + " Gate", ContextMenu.instance.HeaderLabel.text);
		Assert.Equal("Warp to " + arrival.system.name + " - you are too far to activate", ContextMenu.instance.SystemWarpLabel.text);
		Playing.Play("click System Warp", "wait");
		Assert.Null(Player.instance.warpTarget);

		// engines on, steer toward the gate, full throttle till it is in reach
		Playing.Play("click Engines");
		for (int i = 0; i < 600; i++)
		{
			Vector3 to = ship.InverseTransformDirection(gate.transform.position - ship.position).normalized;
			// 0.98 means the gate is within about 11 degrees of straight ahead.
			if (to.z > 0.98f) break;
			// Proportional steering: an offset of 0.2 gives a yaw of 0.6, and anything past ±0.33
			// is clamped to full.
			Playing.Play("axis Yaw " + Number(Mathf.Clamp(to.x * 3f, -1f, 1f)), "axis Pitch " + Number(Mathf.Clamp(-to.y * 3f, -1f, 1f)));
		}
		Playing.Play("axis Yaw 0", "axis Pitch 0", "axis Engine Force 1");
		Playing.StepUntil(() => ContextMenu.instance.SystemWarpButton.interactable, 30f);
		// Throttle is cut once the gate is in reach.
		Playing.Play("axis Engine Force 0");
		Assert.Equal("Warp to " + arrival.system.name, ContextMenu.instance.SystemWarpLabel.text);

		Playing.Play("click System Warp", "wait");
		Assert.Equal(arrival, Player.instance.warpTarget);
		Playing.StepUntil(() => StarMap.warping, 30f);
		Playing.StepUntil(() => !StarMap.warping, 15f);
		Assert.Contains("Beginning SYSTEM warp.", log);
		Assert.Equal(arrival, StarMap.sector);
		Assert.Equal(arrival.system, StarMap.system);
		Assert.Equal(jumps + 1, Player.playerFaction.nbJumps);
		Assert.Equal(1, Player.playerFaction.nbSystemJumps);
		// the new system's sun replaces the old one; its sectors got encounters, and the arrival's are loaded
		Assert.True(homeSun == null);
		Assert.Equal(arrival.system.sunPrefab.name, StarMap.sun.name);
		Assert.All(arrival.system.sectors, s => Assert.True(s.stayClear || s.encounters.Length > 0, s.fullName));
		Assert.All(arrival.encounters, e => Assert.Contains("Loading Encounter " + e.name, log));
		Assert.Contains(gateSector.system.name + " Gate", StarMap.sectorRoot.GetComponentsInChildren<WarpGate>().Select(g => g.name));
		Assert.Equal(arrival.system.name, Player.ui.sectorIntroPanel.systemLabel.text);
	}
}
