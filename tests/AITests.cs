using System.Linq;
using UnityEngine;
using Xunit;

// Job 17: an NPC fleet picks its targets, retaliates when hit, uses its abilities, orbits at a range that follows its health,
// drops a target out of range and picks again when its timers end.
public class AITests
{
	/// <summary>
	/// Measured between the ships' centers, not their transform origins.
	/// </summary>
	static float Gap(Ship a, Ship b)
	{
		return Vector3.Distance(a.center.position, b.center.position);
	}

	[Fact]
	public void NpcFleetsPickRetaliateUseAbilitiesOrbitDropAndRepickTargets()
	{
		AlliesTests.StartPlaying("Hunter");
		Player player = Player.instance;
		// in god mode the player can't be killed: a fleet has nothing to pick
		Game.cheats.gameObject.SetActive(true);
		Playing.Play("toggle God Mode on");
		Ship[] fleet = AlliesTests.WarpInFleet(1400);
		Assert.Equal(new[] { "Tempest", "Trader" }, fleet.Select(s => s.name));
		Ship tempest = fleet[0], trader = fleet[1];
		NPC tempestAI = (NPC)tempest.controller, traderAI = (NPC)trader.controller;
		tempest.Equip(Game.lootManager.GetItem("Shield Generator").subsystem, 0);
		ShieldGenerator generator = tempest.GetComponentInChildren<ShieldGenerator>();
		// One second lets the AI run before its state is checked: active, no target, shield not
		// yet raised.
		Playing.Play("seconds 1");
		Assert.True(tempestAI.aiActive);
		Assert.Null(tempestAI.target);
		Assert.Null(traderAI.target);
		Assert.False(generator.cooldownTimer.enabled);

		// a hit from the player: the Trader turns on it and so does the idle Tempest of its side, raising its shield
		CombatManager.Damage(player, trader.hull, 10f, EDmgType.Kinetic, Vector3.zero);
		Playing.Play("seconds 1");
		Assert.Equal(player.ship, traderAI.targetShip);
		Assert.Equal(player.ship, tempestAI.targetShip);
		// The player's warp core is expected as the last entry of the Trader's target list.
		Assert.Equal(player.ship.warpCore, traderAI.targetList.Last());
		Assert.All(trader.turretGroups, g => Assert.True(g.autoFire));
		Assert.True(generator.cooldownTimer.enabled);
		Assert.Equal(generator.HP, generator.shield.HPMax);

		// healthy, the Trader closes in on the player; badly damaged, it keeps its distance
		player.ship.transform.position = trader.center.position + 150f * Vector3.right;
		float closest = 150f;
		// The lambda keeps the smallest gap over every step, so an approach that overshoots and
		// moves away again still counts.
		Playing.StepUntil(() => (closest = Mathf.Min(closest, Gap(trader, player.ship))) < 60f, 15f);
		Assert.True(closest < 60f);
		// At 10 % of its hull the Trader is expected to keep its distance instead.
		trader.hull.HP = trader.hull.HPMax * 0.1f;
		Playing.StepUntil(() => Gap(trader, player.ship) > 200f, 25f);
		Assert.True(Gap(trader, player.ship) > 200f);

		// out of range the player is dropped, and picked again once back in range and killable
		player.ship.transform.position = tempest.transform.position + 5000f * Vector3.forward;
		Playing.Play("wait 2");
		Assert.Null(tempestAI.target);
		Assert.Null(traderAI.target);
		player.ship.transform.position = tempest.transform.position + 300f * Vector3.forward;
		// God Mode goes off before the wait, so the player is killable again when the fleet picks.
		Playing.Play("toggle God Mode off", "wait 2");
		Assert.Equal(player.ship, tempestAI.targetShip);

		// the target list is drawn again on its timer, the target itself on the longer one
		Timer change = tempest.GetComponents<Timer>().Single(t => t.description == "AI Change Target Timer");
		Timer reset = tempest.GetComponents<Timer>().Single(t => t.description == "AI Reset Target List Timer");
		Assert.Equal(Game.gameVars.aiChangeTargetTime, change.duration);
		Assert.Equal(Game.gameVars.aiResetTargetListTime, reset.duration);
		Assert.True(change.enabled && reset.enabled);
		// Ending the timer directly avoids waiting out its duration. Redrawing the list keeps the
		// same target, and the timer runs again.
		reset.TimerEnd();
		Assert.Equal(player.ship, tempestAI.targetShip);
		Assert.Equal(player.ship.warpCore, tempestAI.targetList.Last());
		Assert.True(reset.enabled);
		// Ending the change timer clears the target, and two seconds later the player is picked
		// again.
		change.TimerEnd();
		Assert.Null(tempestAI.target);
		Assert.True(change.enabled);
		Playing.Play("wait 2");
		Assert.Equal(player.ship, tempestAI.targetShip);
	}
}
