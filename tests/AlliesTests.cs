using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 16: an emptied enemy ship boarded and captured; allies follow, fight the player's target, stop, leave an ignored ship
// alone, go home to the station.
public class AlliesTests
{
	// A new game past its first dialog, the map closed: time runs.
	internal static void StartPlaying(string name, string seed = null)
	{
		Playing.NewGame(name, seed);
		Playing.StepUntil(() => Player.ui.animState == 4, 20f);
		Playing.Play("click Choice 1", "click Close Map", "wait");
	}

	// A random pirate fleet worth VALUE from the Cheats panel (switched on as a developer does); its ships once warped in.
	internal static Ship[] WarpInFleet(int value)
	{
		// A snapshot taken before, so only ships that are new afterwards are returned.
		Ship[] before = Ship.allShips.ToArray();
		Game.cheats.gameObject.SetActive(true);
		Playing.Play("type Warp In Fleet Value " + value, "click Warp In Random Fleet");
		Ship[] fleet = Ship.allShips.Except(before).ToArray();
		// Returns once every new ship is idle, after at most 10 s.
		Playing.StepUntil(() => fleet.All(s => s.shipState == EShipState.Idle), 10f);
		return fleet;
	}

	// Next Target until SHIP is the context menu's target.
	internal static void Target(Ship ship)
	{
		// At most five presses. The assert fails if the cycle never reaches SHIP.
		for (int i = 0; i < 5 && ContextMenu.targetShip != ship; i++)
			Playing.Play("press Next Target");
		Assert.Equal(ship, ContextMenu.targetShip);
	}

	[Fact]
	public void AnEmptiedShipIsBoardedAndAlliesFollowFightStopIgnoreAndGoHome()
	{
		StartPlaying("Admiral");
		Player player = Player.instance;
		AbilityTests.Equip("Boarding Bay");
		Ship trader = WarpInFleet(300).Single();
		Assert.Equal("Trader", trader.name);

		// boarding a crewed ship is refused; emptied, it is boarded by craft flying over and joins the player's fleet
		Target(trader);
		int crew = player.ship.GetCrew();
		Playing.Play("click HUD/Subsystems/Boarding Bay");
		// Unchanged crew shows the boarding was refused.
		Assert.Equal(crew, player.ship.GetCrew());
		Playing.Play("click Empty Target", "click HUD/Subsystems/Boarding Bay", "wait");
		Assert.Equal(crew - trader.minCrew, player.ship.GetCrew());
		BoardingCraft craft = Object.FindObjectsOfType<BoardingCraft>().Single();
		Playing.Play("seconds 1");
		// One second in, the craft has moved more than 10 units from where it started.
		Assert.True(Vector3.Distance(craft.transform.position, craft.startPos) > 10f);
		Playing.StepUntil(() => player.allies.Contains(trader), 15f);
		Assert.False(craft.gameObject.activeSelf);
		Assert.Equal(new[] { trader }, player.allies);
		Assert.Equal("Ally", trader.tag);
		Assert.Same(player.fleet, trader.controller.fleet);
		Assert.Equal(EShipState.Idle, trader.shipState);

		// with no enemy left the ally flies to its place in the player's formation
		NPC ally = (NPC)trader.controller;
		// The formation slot in world space: fleetPos rotated by the player ship plus its
		// position.
		System.Func<float> fromSlot = () => Vector3.Distance(player.ship.transform.TransformDirection(ally.fleetPos) + player.ship.transform.position, trader.transform.position);
		Playing.Play("seconds 1");
		float gap = fromSlot();
		Playing.Play("seconds 3");
		Assert.Null(ally.target);
		// The ally must have come at least 20 units closer over three seconds.
		Assert.True(fromSlot() < gap - 20f);

		// it takes on an enemy fleet as it warps in; focus fire turns it on the other ship, Stop Ally lets it pick the nearest
		Ship[] enemies = WarpInFleet(1900);
		Assert.Equal(new[] { "Tempest", "Lancer" }, enemies.Select(s => s.name));
		// Evaluated on each call, since the ships keep moving.
		System.Func<Ship> nearest = () => enemies.OrderBy(s => Utility.Distance(s, player.ship)).First();
		Assert.Contains(ally.targetShip, enemies);
		Ship other = enemies.First(s => s != ally.targetShip);
		Target(other);
		Playing.Play("click Focus Fire", "wait");
		Assert.Equal(other, ally.targetShip);
		Playing.Play("click Info", "click My Fleet", "click Fleet Ship Entry(Clone)", "click Stop Ally", "wait");
		// Stopping the ally from the fleet list leaves the ally as the context menu's target.
		Assert.Equal(trader, ContextMenu.targetShip);
		Assert.Equal(nearest(), ally.targetShip);

		// an ignored ship is left out of the allies' next pick: stopped, the ally turns to the other one; no longer ignored, it is
		// picked again after a Stop
		Ship first = nearest();
		Target(first);
		Playing.Play("click Ignore", "click Stop All", "wait 2");
		Assert.Equal(enemies.First(s => s != first), ally.targetShip);
		// A second Ignore click clears the ignore.
		Playing.Play("click Ignore", "press Stop", "wait 2");
		Assert.Equal(nearest(), ally.targetShip);

		// Send Home needs a home station; with one built here, the ally is stored there and warps out
		Playing.Play("click Fleet Ship Entry(Clone)", "click Send Home");
		// No home station yet, so the ally stays.
		Assert.Contains(trader, player.allies);
		Playing.Play("click Build Station", "wait");
		StationEncounter station = Player.stationEncounter;
		int stationCrew = station.station.GetCrew();
		Playing.Play("click Fleet Ship Entry(Clone)", "click Send Home");
		Assert.Empty(player.allies);
		// Only one ship is left in the fleet.
		Assert.Equal(1, player.fleet.Count);
		Assert.Equal(new[] { "Trader" }, station.GetStoredShips().Select(s => s.entry.name));
		Assert.Equal(stationCrew + trader.minCrew, station.station.GetCrew());
		// The bool check on a Unity object is false once it is destroyed: the ally has warped out.
		Playing.StepUntil(() => !trader, 10f);
		Assert.False(trader);
	}

	// Jobs 4 and 16: a ship captured in the sector a saved game loaded into stays an ally through the first warp.
	[Fact]
	public void AShipCapturedAfterALoadStaysThroughTheFirstWarp()
	{
		StartPlaying("Zed");
		// Quick save, back to the main menu, then load the same game.
		Playing.Play("click HUD/Quick Save", "wait 6", "click Options", "click Main Menu", "wait 3", "click Zed", "click Load");
		Playing.StepUntil(() => Game.level == Level.Game && !Game.instance.loadingScreenActive, 150f);
		Playing.StepUntil(() => Player.ui.animState != 10, 5f);   // the sector's intro
		Ship trader = WarpInFleet(300).Single();
		Target(trader);
		Playing.Play("click Capture Target", "wait");
		Assert.Equal(new[] { trader }, Player.instance.allies);

		List<string> log = WarpTests.Record();
		// Limited to nine sectors because the sector is picked by the digit key of its index + 1.
		// The one with the fewest encounters is chosen.
		Sector target = StarMap.system.sectors.Take(9).Where(s => s != StarMap.sector).OrderBy(s => s.encounters.Length).First();
		Playing.Play("click Map", "key " + (StarMap.system.sectors.IndexOf(target) + 1), "click Warp");
		Playing.StepUntil(() => StarMap.sector == target && !StarMap.warping, 60f);
		Assert.Equal(target, StarMap.sector);
		Assert.True(trader);   // not left behind in the old sector, which the warp destroyed
		Assert.Equal(new[] { trader }, Player.instance.allies);
		// Any exception or error logged during the warp fails the test.
		Assert.DoesNotContain(log, line => line.StartsWith("Exception") || line.StartsWith("Error"));
	}
}
