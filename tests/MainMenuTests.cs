using System.Linq;
using UnityEngine;
using Xunit;

// Job 1: the main menu's background ships warp in, now and then duel, and warp out.
public class MainMenuTests
{
	static float Health(MainMenuNPC npc)
	{
		return npc.ship.GetComponentsInChildren<Subsystem>().Sum(s => s.HP);
	}

	static bool Attacks(MainMenuNPC a, MainMenuNPC b)
	{
		// One auto-firing turret group aimed at b's warp core counts as an attack.
		return a.ship.turretGroups.Exists(g => g.autoFire && g.target == (IDamageable)b.ship.warpCore);
	}

	[Fact]
	public void BackgroundShipsWarpInDuelAndWarpOut()
	{
		Playing.BootInTempHome();
		// a seed whose draws have the second ship to arrive pick the first for a duel (whatever designs come)
		Random.InitState(8);
		Playing.StepUntil(() => Object.FindObjectsOfType<MainMenuNPC>().Length > 0, 3f);
		MainMenuNPC first = Object.FindObjectOfType<MainMenuNPC>();
		Assert.Equal(EShipState.Warping, first.ship.shipState);
		Playing.StepUntil(() => first.ship.shipState == EShipState.Idle, 10f);
		Assert.Equal(EShipState.Idle, first.ship.shipState);
		Assert.Empty(first.ship.turretGroups.FindAll(g => g.autoFire));

		// The duel is set up only when the second ship arrives, so the wait lasts until it is
		// idle, not just present.
		Playing.StepUntil(() => Object.FindObjectsOfType<MainMenuNPC>().Length == 2 && Object.FindObjectsOfType<MainMenuNPC>()[1].ship.shipState == EShipState.Idle, 15f);
		MainMenuNPC second = Object.FindObjectsOfType<MainMenuNPC>()[1];
		Assert.True(Attacks(first, second) && Attacks(second, first));
		float health = Health(first) + Health(second);
		// The sum over all subsystems of both ships drops on any hit from either side.
		Playing.StepUntil(() => Health(first) + Health(second) < health, 10f);
		Assert.True(Health(first) + Health(second) < health);

		// its flight across the view over (600 / speed + warp seconds, fast-forwarded), the first warps out and is gone
		first.Set("time", 1000f);
		Playing.Play("wait");
		Assert.DoesNotContain(first, MainMenuNPC.npcs);
		Assert.Empty(first.ship.turretGroups.FindAll(g => g.autoFire));
		// The ship leaves npcs at once but is destroyed later; a destroyed Unity object tests
		// false.
		Playing.StepUntil(() => !first, 20f);
		Assert.False(first);
		Assert.True(second);
	}
}
