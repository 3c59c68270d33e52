using System.Linq;
using UnityEngine;
using Xunit;

// Job 29: the sandbox Cheats panel, switched on by WARFLEET_CHEATS, each button played.
public class CheatsTests
{
	static int Unlocked(Faction f)
	{
		// Counts every kind of unlocked item, so one number covers all three unlock cheats.
		return f.GetUnlockedTurrets().Count + f.GetUnlockedSubsystems().Count + f.GetUnlockedUpgrades().Count;
	}

	static int Particles(Ship ship)
	{
		// Inactive systems are included, so emitters switched off still count.
		return ship.GetComponentsInChildren<ParticleSystem>(true).Sum(p => p.particleCount);
	}

	[Fact]
	public void EachCheatDoesWhatItSays()
	{
		// switched on as the start program is, before it starts
		System.Environment.SetEnvironmentVariable("WARFLEET_CHEATS", "1");
		try { Playing.NewGame("Cheater"); }
		finally { System.Environment.SetEnvironmentVariable("WARFLEET_CHEATS", null); }
		Playing.StepUntil(() => Player.ui.animState == 4, 20f);
		Playing.Play("click Choice 1", "click Close Map", "wait");
		Assert.True(Game.cheats.gameObject.activeInHierarchy);
		Player player = Player.instance;
		Faction faction = Player.playerFaction;

		// nothing targeted: the target cheats do nothing
		int credits = player.credits, unlocked = Unlocked(faction);
		Playing.Play("click Kill Target", "click Capture Target", "click Empty Target", "click Add Credits", "click Add Upgrade", "click Unlock Random Item");
		// Only Add Credits changes credits, by 10000. The three target cheats did nothing.
		Assert.Equal(credits + 10000, player.credits);
		Assert.Contains(faction.GetUnlockedUpgrades(), u => u.name == "Reinforced Hull");
		// Two more unlocks: the upgrade and the random item, which opens UI state 9. Next Item
		// closes it and time runs at 1 again.
		Assert.Equal(unlocked + 2, Unlocked(faction));
		Assert.Equal(9, Player.ui.animState);
		Playing.Play("click Next Item", "wait");
		Assert.Equal(1f, Time.timeScale);

		// a random fleet worth 1500 warps in: the first target emptied and captured, the next one killed
		Playing.Play("type Warp In Fleet Value 1500", "click Warp In Random Fleet");
		// Waits until at least two NPC ships are idle, so there are two targets.
		Playing.StepUntil(() => Object.FindObjectsOfType<NPC>().Count(n => n.ship.shipState == EShipState.Idle) >= 2, 15f);
		Playing.Play("press Next Target", "wait");
		Ship captured = ContextMenu.targetShip;
		Playing.Play("click Empty Target", "wait");
		Assert.Equal(EShipState.Empty, captured.shipState);
		// After the capture, Next Target moves to a different ship, as asserted below.
		Playing.Play("click Capture Target", "press Next Target", "wait");
		Assert.Contains(captured, player.allies);
		Ship killed = ContextMenu.targetShip;
		Assert.NotEqual(captured, killed);
		// while above half, the hull takes every blow for the subsystems: the first kill wrecks it, the second the warp core
		Playing.Play("click Kill Target");
		Assert.Equal(EShipState.Idle, killed.shipState);
		Playing.Play("click Kill Target");
		Assert.Equal(EShipState.Dying, killed.shipState);
		Playing.StepUntil(() => !killed, 15f);
		Assert.False(killed);

		// a design warps in by name; an unknown name is refused
		int ships = Object.FindObjectsOfType<Ship>().Length;
		Playing.Play("type Warp In Ship Name Nonesuch", "click Warp In Ship", "type Warp In Ship Name Raptor", "click Warp In Ship", "wait");
		// Only one ship is added: the Raptor. The unknown name added none.
		Assert.Equal(ships + 1, Object.FindObjectsOfType<Ship>().Length);

		// effects and the camera
		int particles = Particles(Player.playerShip);
		Playing.Play("click Emit Hull Particles", "click Emit Warp Particles", "click Toggle Camera Mode");
		Assert.True(Particles(Player.playerShip) > particles);
		// The other camera mode has no orbit target. Toggling back follows the player ship again.
		Assert.Null(Cameras.mouseOrbit.target);
		Playing.Play("click Toggle Camera Mode");
		Assert.Equal(Player.playerShip.transform, Cameras.mouseOrbit.target);

		// on the map, an encounter added to the sector picked there (this one) and made the warp target; then the sector cleared
		Sector sector = StarMap.sector;
		int encounters = sector.encounters.Length;
		// Center selects the current sector, so the encounter is added here.
		Playing.Play("click Map", "click Center", "click Add Encounter", "wait");
		Assert.Equal(encounters + 1, sector.encounters.Length);
		Assert.Equal(sector.transform, StarMap.instance.warpTargeter.target);
		Playing.Play("click Clear Encounters", "click Close Map", "wait");
		Assert.Empty(sector.encounters);

		// a home station here, a mission at it
		Playing.Play("click Build Station", "wait");
		Assert.Equal(StarMap.sector, Player.stationEncounter.sector);
		Assert.True(Player.stationEncounter.station);
		Playing.Play("click Create Mission", "wait");
		Assert.Equal(8, Player.ui.animState);
		Assert.Equal("Mining Mission", Player.ui.missionBuilder.missionHeader.text);
		Playing.Play("click Cancel New Mission", "wait");

		// everything unlocked, every design available and stored at the station, god mode, then another design flown
		Playing.Play("click Fill Inventory", "click Fill Ship Library", "toggle God Mode on");
		int designs = Game.shipLibrary.GetAllShips(true).Count;
		// Fill Inventory unlocks exactly as many items as Prefabs.items holds.
		Assert.Equal(Prefabs.items.Count, Unlocked(faction));
		Assert.Equal(designs, faction.availableShips.Count);
		Assert.Equal(designs, Player.stationEncounter.shipCount);
		// God mode makes the player ship not killable.
		Assert.False(Player.playerShip.killable);
		Playing.Play("type Load Ship Name Tempest", "click Load Ship", "wait");
		Assert.Equal("Tempest", Player.playerShip.name);
	}
}
