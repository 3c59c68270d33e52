using System.Linq;
using UnityEngine;
using Xunit;

// Job 14: each ability used from its subsystem button on the HUD, its subsystem equipped in a slot of the ship editor.
public class AbilityTests
{
	// A new game, its first story dialog answered (that opens the star map: closed again) so the game runs on.
	internal static void NewGameInFlight(string name)
	{
		Playing.NewGame(name);
		// Runs at most 20 s until the UI reaches state 4 for the first story dialog.
		Playing.StepUntil(() => Player.ui.animState == 4, 20f);
		Playing.Play("click Choice 1", "click Close Map");
		Assert.Equal(1f, Time.timeScale);
	}

	// Unlocks the subsystems (as loot does) and puts them in the ship's slots, in this order, as a saved ship holds them
	// (equipping at a shipyard's editor is played in ShipEditorTests and AlliesTests).
	internal static void Equip(params string[] names)
	{
		Ship ship = Player.playerShip;
		// Every slot is emptied first, so the slots afterwards hold exactly NAMES.
		for (int i = 0; i < ship.optionalSubsystems.Length; i++)
			if (ship.optionalSubsystems[i]) {
				Object.Destroy(ship.optionalSubsystems[i].gameObject);
				// Object.Destroy takes effect only at the end of the frame, so the slot is nulled
				// as well or the check below would still see it.
				ship.optionalSubsystems[i] = null;
			}
		for (int i = 0; i < names.Length; i++) {
			Item item = Game.lootManager.GetItem(names[i]);
			Player.playerFaction.Unlock(item, false);
			// Slot i gets names[i], so the order of NAMES is the slot order.
			ship.Equip(item.subsystem, i);
		}
		ship.OnEditEnd();
		Playing.Play("wait");
		// Checks both which subsystems are equipped and their order, with empty slots skipped.
		Assert.Equal(names, ship.optionalSubsystems.Where(s => s).Select(s => s.name));
	}

	// Left click on the subsystem's HUD button, then a frame for the cast.
	internal static Ability Use(string name)
	{
		// The ability is returned even when the click is refused, so callers can check that no
		// cooldown started.
		Playing.Play("click HUD/Subsystems/" + name, "wait 1");
		return Player.playerShip.optionalSubsystems.First(s => s && s.name == name).ability;
	}

	// A pirate Raptor warped in from the cheat panel (switched on as a developer does; a fleet value just above the Raptor's
	// cost), then targeted with Next Target.
	internal static Ship WarpInRaptor()
	{
		Game.cheats.gameObject.SetActive(true);
		// The cost plus one is just enough for a Raptor. The newest ship is taken as the one
		// warped in, so the name is asserted.
		Playing.Play("type Warp In Fleet Value " + (Game.shipLibrary.GetShipEntry("Raptor").cost + 1), "click Warp In Random Fleet");
		Ship raptor = Ship.allShips.Last();
		Assert.StartsWith("Raptor", raptor.name);
		Playing.Play("seconds 4", "press Next Target");
		Assert.Equal(raptor, Player.instance.targetShip);
		return raptor;
	}

	// An enemy missile on its way to the player's hull, launched as the Raptor's launcher launches one.
	static ProjectileHoming Missile(Ship from)
	{
		// Throws if the ship has no turret that fires homing projectiles.
		Turret launcher = from.turrets.Select(t => t.turret).First(t => t.projectilePrefab is ProjectileHoming);
		Projectile missile = Pool.Pop(launcher.projectilePrefab.gameObject, launcher.transform.position, Quaternion.LookRotation(Player.playerShip.transform.position - launcher.transform.position)).GetComponent<Projectile>();
		missile.OnFire(launcher, launcher.damage, launcher.force, launcher.damageType, launcher.transform);
		missile.SetTarget(Player.playerShip.hull);
		return (ProjectileHoming)missile;
	}

	[Fact]
	public void ShieldLoaderRepairRamJammerAndFlaresWorkFromTheirButtons()
	{
		NewGameInFlight("Ann");
		Ship ship = Player.playerShip;
		Equip("Shield Generator", "Auto Loader", "Repair Bay", "Ram Plating", "Missile Jammer");

		ShieldGenerator generator = (ShieldGenerator)Use("Shield Generator");
		Assert.True(generator.shield.enabled);
		Assert.Equal("Shield", generator.shield.col.tag);
		// Shield HP is baseHP + hull HPMax × hullHPFactor. For example, 100 + 1000 × 0.2 = 300.
		Assert.Equal(generator.baseHP + ship.hull.HPMax * generator.hullHPFactor, generator.shield.HP);
		Assert.True(generator.cooldownTimer.enabled);
		// used again while it cools down: refused with the error sound, the cooldown runs on
		float left = generator.cooldownTimer.time;
		// The error sound is stopped first, so isPlaying can only come from this click.
		Game.library.error.Stop();
		Playing.Play("click HUD/Subsystems/Shield Generator", "wait 1");
		Assert.True(Game.library.error.isPlaying);
		// One second later the cooldown has dropped by only about a frame, 0.01 to 0.1 s. The
		// refused use neither restarted nor stopped it.
		Assert.InRange(generator.cooldownTimer.time, left - 0.1f, left - 0.01f);

		// turrets emptied by a volley are loaded at once
		foreach (TurretPart t in ship.turrets)
			t.turret.Unload();
		Use("Auto Loader");
		Assert.All(ship.turrets, t => Assert.True(t.turret.loaded));

		// hits wear the hull down, then destroy the life support: it comes back at once (its repair cooldown ends at 15 % HP),
		// half its HP on top
		CombatManager.Damage(Player.instance, ship.hull, ship.hull.HPMax * 0.6f, EDmgType.Kinetic, Vector3.zero);
		CombatManager.Damage(Player.instance, ship.lifeSupport, 500f, EDmgType.Kinetic, Vector3.zero);
		Assert.False(ship.lifeSupport.alive);
		Use("Repair Bay");
		Assert.True(ship.lifeSupport.alive);
		// The life support returns at 15 % and gains half its HP on top: 0.15 + 0.5 = 0.65 of
		// HPMax, with the band up to 0.66 allowing for rounding.
		Assert.InRange(ship.lifeSupport.HP, ship.lifeSupport.HPMax * 0.65f, ship.lifeSupport.HPMax * 0.66f);

		Ramming ram = (Ramming)Use("Ram Plating");
		Assert.Equal(1f + ram.ramDmg, ship.statBonus.ramDmg);
		Assert.Equal(0.5f, ship.statBonus.ramDef);
		// Half a second past the effect, the bonuses are back to 1 and 0.
		Playing.Play("seconds " + (ram.duration + 0.5f));
		Assert.Equal(1f, ship.statBonus.ramDmg);
		Assert.Equal(0f, ship.statBonus.ramDef);

		// an incoming missile turned back against the ship that fired it
		Ship raptor = WarpInRaptor();
		ProjectileHoming missile = Missile(raptor);
		Use("Missile Jammer");
		Assert.True(missile.redirected);
		Assert.Same(raptor.hull, missile.target);
		Assert.Equal(ship, missile.sourceShip);

		// flares: decoys thrown around the ship draw the next missile (once the first has hit its ship)
		Playing.StepUntil(() => !missile.gameObject.activeSelf, 10f);
		Equip("Flare Launcher");
		missile = Missile(raptor);
		RigidbodyLauncher flares = (RigidbodyLauncher)Use("Flare Launcher");
		// Every flare in the scene is counted, so only this launcher's flares may exist.
		Assert.Equal(flares.count, Object.FindObjectsOfType<MissileFlare>().Length);
		Playing.StepUntil(() => missile.target is MissileFlare, 8f);
		Assert.IsType<MissileFlare>(missile.target);
		Assert.True(missile.redirected);
	}

	[Fact]
	public void JumpDronesHackGasBombEmpMinesAndBoardingWorkOnTheTarget()
	{
		NewGameInFlight("Bob");
		Ship ship = Player.playerShip;
		Equip("Jump Drive", "Drone Bay", "Hacking Array", "Nerve Gas", "Mass Bomb");
		// no target yet: refused with the error sound
		Game.library.error.Stop();
		Assert.False(Use("Nerve Gas").cooldownTimer.enabled);
		Assert.True(Game.library.error.isPlaying);
		Ship raptor = WarpInRaptor();

		Assert.True(Vector3.Distance(ship.transform.position, raptor.transform.position) > 300f);
		Use("Jump Drive");
		// The ship starts more than 300 units from the Raptor and ends within three of its own
		// radii.
		Assert.True(Vector3.Distance(ship.transform.position, raptor.transform.position) < 3f * ship.radius);

		DroneBay bay = (DroneBay)Use("Drone Bay");
		Drone[] drones = Object.FindObjectsOfType<Drone>();
		Assert.Equal(bay.count, drones.Length);
		Assert.All(drones, d => Assert.Equal(raptor, d.targetShip));
		// A drone whose reload timer runs has fired.
		Playing.StepUntil(() => drones.Any(d => d.reloadTimer.enabled), 5f);
		Assert.Contains(drones, d => d.reloadTimer.enabled);
		// a drone that ends, taken back by its pool, lets go of the beam it has just fired
		Drone shooter = drones.First(d => d.reloadTimer.enabled);
		Assert.NotNull(shooter.GetComponentInChildren<ProjectileLaser>());
		shooter.Explode();
		Playing.Play("wait");
		// The check includes inactive children, so the beam is no longer under the drone at all,
		// not just hidden.
		Assert.Null(shooter.GetComponentInChildren<ProjectileLaser>(true));

		float reload = raptor.statBonus.reloadSpeed;
		Hack hack = (Hack)Use("Hacking Array");
		// Compared to three decimal places.
		Assert.Equal(reload + hack.reloadSpeedAdd, raptor.statBonus.reloadSpeed, 3);

		int crew = raptor.GetCrew();
		Use("Nerve Gas");
		// At least 10 crew are lost. With 30 crew, max(10, 15) = 15 go and 15 remain; with 12
		// crew, max(10, 6) = 10 go and 2 remain.
		Assert.Equal(crew - Mathf.Max(10, Mathf.RoundToInt(crew * 0.5f)), raptor.GetCrew());

		float hp = raptor.subsystems.Sum(s => s.HP);
		Use("Mass Bomb");
		// The HP lost across all subsystems must fall between the ship's mass − 5 and mass + 50.
		Assert.InRange(hp - raptor.subsystems.Sum(s => s.HP), ship.mass - 5f, ship.mass + 50f);

		// re-equipping drops the hacking array: the hacked stats come back
		Equip("Boarding Bay", "EMP", "Mine Layer");
		// Equip destroyed the Hacking Array together with the other subsystems.
		Assert.Equal(reload, raptor.statBonus.reloadSpeed, 3);
		Playing.Play("press Next Target");

		Use("EMP");
		Assert.All(raptor.turrets, t => Assert.False(t.turret.loaded));

		float hull = raptor.hull.HP;
		RigidbodyLauncher layer = (RigidbodyLauncher)Use("Mine Layer");
		Assert.Equal(layer.count, Object.FindObjectsOfType<Mine>().Length);
		Playing.StepUntil(() => Object.FindObjectsOfType<Mine>().Length == 0, 6f);
		// The mines must take more than a fifth of the hull.
		Assert.True(raptor.hull.HP < hull - raptor.hull.HPMax * 0.2f);

		// a crewed ship can't be boarded: refused, and the tooltip says why
		Board board = (Board)Use("Boarding Bay");
		// Refused: no cooldown started.
		Assert.False(board.cooldownTimer.enabled);
		Playing.Play("hover HUD/Subsystems/Boarding Bay");
		Assert.Contains(Commands.VisibleTexts(), t => t.Contains("Target ship is not empty"));
		Playing.Play("click Empty Target");
		crew = ship.GetCrew();
		Use("Boarding Bay");
		Assert.Equal(crew - raptor.minCrew, ship.GetCrew());
		Playing.StepUntil(() => raptor.controller.faction == Player.playerFaction, 10f);
		Assert.Equal(Player.playerFaction, raptor.controller.faction);
		Playing.Play("wait 2");
		Assert.Empty(Object.FindObjectsOfType<Drone>());
	}

	// Mines dropped next to an enemy fleet, one of its ships captured: the mines spare the ally. Ram Plating given a cooldown
	// shorter than its effect, used again while it lasts: its bonus counts once and is gone when it ends.
	[Fact]
	public void MinesSpareAlliesAndRamPlatingUsedAgainAddsOnce()
	{
		NewGameInFlight("Eve");
		Ship ship = Player.playerShip;
		Equip("Jump Drive", "Mine Layer", "Ram Plating");
		Ship[] enemies = AlliesTests.WarpInFleet(1900);
		// Relies on WarpInFleet's order: the second ship is captured as the ally.
		Ship ally = enemies[1], enemy = enemies[0];
		AlliesTests.Target(ally);
		Playing.Play("click Capture Target", "wait");
		Assert.Equal(new[] { ally }, Player.instance.allies);
		AlliesTests.Target(enemy);
		Use("Jump Drive");
		float hull = enemy.hull.HP, allyHull = ally.hull.HP;
		Use("Mine Layer");
		Playing.StepUntil(() => Object.FindObjectsOfType<Mine>().Length == 0, 6f);
		Assert.True(enemy.hull.HP < hull - enemy.hull.HPMax * 0.2f);
		// Exact equality: the mines did no damage at all to the ally.
		Assert.Equal(allyHull, ally.hull.HP);

		// Slot 2 follows the Equip order above.
		Ramming ram = (Ramming)ship.optionalSubsystems[2].ability;
		ram.cooldown = 4f;
		Use("Ram Plating");
		// Five seconds is past the 4 s cooldown, so the second use is accepted while the first
		// effect still runs.
		Playing.Play("seconds 5");
		Use("Ram Plating");
		// The bonus counts once: 1 + ramDmg, not 1 + 2 × ramDmg.
		Assert.Equal(1f + ram.ramDmg, ship.statBonus.ramDmg);
		Assert.Equal(0.5f, ship.statBonus.ramDef);
		Playing.Play("seconds " + (ram.duration + 0.5f));
		Assert.Equal(1f, ship.statBonus.ramDmg);
		Assert.Equal(0f, ship.statBonus.ramDef);
	}
}
