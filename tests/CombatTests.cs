using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using UnityEngine;
using Xunit;

// Jobs 12 (targeting and combat) and 13 (subsystems and crew), played through the start program. Enemies come from the
// Cheats panel (random fleet, warp-in ship), switched on as a developer does in the scene.
public class CombatTests
{
	/// <summary>
	/// Shared by every test in the class, so each test clears it first. Lines gathered by one Watch
	/// stay visible to later Watch calls in the same test.
	/// </summary>
	static readonly HashSet<string> seen = new HashSet<string>();

	// The combat log as the player reads it, entry by entry, while the game runs.
	static void Watch(System.Func<bool> done, float seconds)
	{
		// Every entry is read at every step. The set drops duplicates, and a line that later
		// leaves the log still counts as seen.
		Playing.StepUntil(() => {
			foreach (Transform entry in Roots.instance.logEntries)
				seen.Add(entry.GetComponent<CombatLogEntry>().TextLabel.text);
			return done();
		}, seconds);
	}

	/// <summary>
	/// All parts must appear in one logged line. Parts spread over different entries do not match.
	/// </summary>
	static bool Seen(params string[] parts) { return seen.Any(x => parts.All(x.Contains)); }

	static bool ClickOnScreen(Ship ship)
	{
		// The z value is the depth in front of the camera.
		Vector3 p = Cameras.main.WorldToScreenPoint(ship.GetAimPoint());
		// A point behind the camera (z <= 0) has mirrored x and y, so it is not clicked. Returning
		// false lets the caller turn the camera and try again.
		if (p.z <= 0f || p.x < 0f || p.x > Screen.width || p.y < 0f || p.y > Screen.height)
			return false;
		// Invariant culture keeps a dot as the decimal point on any locale, so 812.5 is never
		// written as "812,5".
		Playing.Play(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", p.x, p.y), "mouseclick");
		// The click counts only if the context menu took this ship. A click on another ship, or on
		// empty space, gives false.
		return ContextMenu.targetShip == ship;
	}

	[Fact]
	public void EnemiesAreTargetedFoughtWithEveryWeaponAndKilled()
	{
		seen.Clear();
		FlightTests.ToTheSector("Gunner");
		Ship me = Player.playerShip;
		// the ship as a save holding a shield generator loads it (Game.LoadRoutine)
		me.Equip(Game.lootManager.GetItem("Shield Generator").subsystem, 0);
		me.OnEditEnd();

		// a mistake: Attack with nothing targeted only sounds the error
		Playing.Play("press Attack");
		Assert.True(Game.library.error.isPlaying);
		Assert.All(me.turretGroups, g => Assert.Null(g.target));

		// 1030 credits buy a Lancer (railguns, missiles, point defence) and a Raptor (lasers, missiles)
		Game.cheats.gameObject.SetActive(true);
		Playing.Play("type Warp In Fleet Value 1030", "click Warp In Random Fleet");
		List<Ship> enemies = Ship.allShips.FindAll(x => x != me);
		// Sorted by name so the check does not depend on the order the ships spawned in.
		Assert.Equal(new[] { "Lancer", "Raptor" }, enemies.Select(x => x.name).OrderBy(x => x));
		Playing.StepUntil(() => enemies.All(x => x.shipState == EShipState.Idle), 20f);   // warped in

		// Next Target picks the nearest, then the other; Cancel drops it; a click on screen picks one
		Playing.Play("press Next Target");
		Ship first = ContextMenu.targetShip;
		Assert.Contains(first, enemies);
		Playing.Play("press Next Target");
		Assert.Contains(ContextMenu.targetShip, enemies);
		Assert.NotEqual(first, ContextMenu.targetShip);
		Playing.Play("press Cancel");
		Assert.Null(Player.instance.target);
		Ship target = null;
		Playing.Play("axis Mouse ScrollWheel -20", "seconds 1", "axis Mouse ScrollWheel 0");   // zoomed out: our ship hides less
		// Find clicks each enemy in turn until one click lands. There are at most five tries, and
		// each miss is followed by a quarter turn of the camera.
		for (int turn = 0; turn < 5 && (target = enemies.Find(ClickOnScreen)) == null; turn++)
			Playing.Play("mousedown 1", "axis Mouse X 1", "seconds 0.36", "axis Mouse X 0", "mouseup 1", "seconds 0.5");   // a quarter turn of the camera
		Assert.NotNull(target);
		Assert.Contains("NameLabel: " + target.name, Commands.VisibleTexts());
		Assert.Null(Commands.FindActive("System Warp"));   // the menu shows a ship's buttons only

		// key 1 selects the autocannons (key 2: there is no second group); a click on the target's warp core sets them on it
		TurretGroup cannons = me.turretGroups.Find(g => g.turretType == ETurretType.Cannon);
		Playing.Play("key 1", "key 2");
		Assert.Equal(new[] { cannons }, Player.instance.selectedGroups);
		// with Left Ctrl held, 1 is the eleventh group's key: there is none, so the selection stays as it is
		Commands.Listen();
		// Counted before the shortcut so that only exceptions logged by it are checked.
		int shortcutLogged = Commands.Log.Count();
		Playing.Play("hold LeftControl", "key 1", "release LeftControl");
		Assert.DoesNotContain(Commands.Log.Skip(shortcutLogged), x => x.StartsWith("Exception"));
		Assert.Equal(new[] { cannons }, Player.instance.selectedGroups);
		Playing.Play("click Target Subsystems/Warp Core");
		Assert.Same(target.warpCore, cannons.target);
		Playing.Play("click Stop Attack");
		Assert.Null(cannons.target);
		Playing.Play("press Attack");
		Assert.Same(target.warpCore, cannons.target);
		Assert.True(cannons.autoFire);

		// shells, railgun slugs, laser beams and missiles fly, the guns reload; point defence shoots missiles down
		Timer reload = cannons.turrets[0].turret.reloadTimer;
		// A reload shows up as a drop of more than half in the timer's percent between two steps.
		// A fall from 0.9 to 0.1 counts as a volley; a steady rise does not.
		float lastReload = reload.percent;
		int volleys = 0;
		bool missileDown = false;
		List<ProjectileHoming> tracked = new List<ProjectileHoming>();
		Watch(() => {
			// A missile counts as shot down when it was tracked at the last step, now has HP <= 0,
			// and is gone from the targeting list.
			missileDown |= tracked.Any(m => m.HP <= 0f && !me.targeting.projectiles.Contains(m));
			// A copy, so the next step compares against this step's missiles and not the live
			// list.
			tracked = new List<ProjectileHoming>(me.targeting.projectiles);
			volleys += reload.percent < lastReload - 0.5f ? 1 : 0;
			lastReload = reload.percent;
			return missileDown && volleys >= 2 && Seen(target.name + " <b>Hull</b>", "Kinetic") &&
				Seen("Player <b>Hull</b>", "Kinetic") && Seen("Player <b>Hull</b>", "Thermal") && Seen("Player <b>Hull</b>", "Explosive");
		}, 90f);
		Assert.True(missileDown, "no missile shot down");
		Assert.True(volleys >= 2, "the autocannons did not fire again after reloading");
		Assert.True(Seen(target.name + " <b>Hull</b>", "Kinetic"), "the target took no hit");
		// The message is the whole log, so a failure shows what was seen.
		Assert.True(Seen("Player <b>Hull</b>", "Kinetic") && Seen("Player <b>Hull</b>", "Thermal") && Seen("Player <b>Hull</b>", "Explosive"), string.Join("\n", seen));

		// the shield takes the hits while it holds
		Playing.Play("click HUD/Subsystems/Shield Generator", "wait 2");
		Shield shield = me.GetComponentInChildren<Shield>();
		Assert.True(shield && shield.enabled);
		float hull = me.hull.HP;
		// Waits until the shield has lost at least 30 HP.
		Watch(() => shield.HP < shield.HPMax - 30f, 60f);
		Assert.True(Seen("Player <b>Shield</b> takes"));
		// The hull HP is taken before the shield starts taking hits. It must not drop while the
		// shield holds.
		Assert.True(me.hull.HP >= hull);

		// Salvage: the target's warp core goes, it explodes into debris, the kill pays and is logged
		int credits = Player.instance.credits;
		Playing.Play("click Salvage");
		Assert.Equal(EShipState.Dying, target.shipState);
		Assert.Null(ContextMenu.targetShip);
		Watch(() => !target, 10f);
		Assert.DoesNotContain(target, Ship.allShips);
		Assert.NotEmpty(Object.FindObjectsOfType<ShipDebris>());
		Assert.True(Player.instance.credits > credits);
		// The log must name the exact credit gain: the difference from the count taken before the
		// salvage.
		Assert.True(Seen("Gained <b>" + (Player.instance.credits - credits) + "</b> credits"));
		Assert.Contains("Ships Destroyed</b> 1", Player.playerFaction.GetMetadataDescription());
	}

	// A beam hits at once where it is aimed, so its group leads a moving target by nothing: the lasers alone, on
	// autofire, hit a pirate Raptor while it closes in.
	[Fact]
	public void LasersHitAShipThatMoves()
	{
		seen.Clear();
		FlightTests.ToTheSector("Lasers");
		Game.cheats.gameObject.SetActive(true);
		Playing.Play("type Load Ship Name Tempest", "click Load Ship", "type Warp In Fleet Value 400", "click Warp In Random Fleet");
		Ship raptor = Ship.allShips.Single(x => x != Player.playerShip);
		Playing.StepUntil(() => raptor.shipState == EShipState.Idle, 20f);
		Playing.Play("press Next Target", "key 2", "rclick Laser", "click Target Subsystems/Hull");
		Assert.Equal(ETurretType.Laser, Player.instance.selectedGroups.Single().turretType);
		Watch(() => Seen("Raptor <b>Hull</b> takes", "Thermal"), 30f);
		Assert.True(Seen("Raptor <b>Hull</b> takes", "Thermal"));
		// Checked after the hit: the Raptor was still moving faster than 10, so the beam hit
		// without leading.
		Assert.True(raptor.body.velocity.magnitude > 10f);
	}

	[Fact]
	public void SubsystemsShareDamageRepairAndKeepTheCrewAlive()
	{
		seen.Clear();
		FlightTests.ToTheSector("Engineer");
		Ship me = Player.playerShip;
		// clear of the spot where the Cheats panel warps a ship in; two upgrades as its Add Upgrade gives one
		Playing.Play("press Toggle Engines", "seconds 3", "press Toggle Engines");
		Game.cheats.gameObject.SetActive(true);
		Playing.Play("type Warp In Ship Name Raptor", "click Warp In Ship");
		Ship raptor = Ship.allShips.Find(x => x.name == "Raptor");
		Game.cheats.AddUpgrade(Game.lootManager.GetItem("Ablative Plating").upgrade);   // kinetic resistance 10 %
		Game.cheats.AddUpgrade(Game.lootManager.GetItem("Rear Armor").upgrade);         // back defence 50 %
		Vector3 ahead = me.transform.forward;   // a hit travelling ahead comes from behind
		System.Action<Subsystem, float, EDmgType, Vector3> hit = (s, dmg, type, dir) => CombatManager.Damage(raptor.controller, s, dmg, type, dir);

		// the hull above half takes the whole hit for a subsystem; its armour works by side and by type (the new game's
		// 12.5 % thermal, explosive and true resistance, the plating's 10 % kinetic)
		hit(me.engineCore, 100, EDmgType.Thermal, -ahead);
		Assert.Equal(100f, me.engineCore.HP);
		// The hull starts at 1000. The engine core's hit goes wholly to the hull at 12.5 % thermal
		// resistance: 100 × 0.875 = 87.5, so 1000 - 87.5 = 912.5.
		Assert.Equal(912.5f, me.hull.HP, 2);
		hit(me.hull, 100, EDmgType.Kinetic, ahead);
		// Coming from behind, the rear armour halves the hit after the plating: 100 × 0.9 × 0.5 =
		// 45, so 912.5 - 45 = 867.5.
		Assert.Equal(867.5f, me.hull.HP, 2);
		hit(me.hull, 100, EDmgType.Kinetic, -ahead);
		// From the front there is no side bonus: 100 × 0.9 = 90, so 867.5 - 90 = 777.5.
		Assert.Equal(777.5f, me.hull.HP, 2);
		// below half it blocks 75 % of a subsystem's hit, below a third 50 %; the share that gets through is resisted too
		hit(me.hull, 400, EDmgType.Thermal, -ahead);
		hit(me.engineCore, 100, EDmgType.Thermal, -ahead);
		// The hull takes 75 × 0.875 = 65.625 of this hit. The engine core gets 25 × 0.875 =
		// 21.875, leaving 78.125.
		Assert.Equal(78.125f, me.engineCore.HP, 2);
		hit(me.engineCore, 100, EDmgType.Kinetic, -ahead);
		hit(me.engineCore, 100, EDmgType.Kinetic, -ahead);
		// The first kinetic hit puts 75 × 0.9 on the hull, bringing it to 294.375, below a third.
		// So the first hit gives the engine core 22.5 and the second gives 50 × 0.9 = 45: 78.125 -
		// 67.5 = 10.625.
		Assert.Equal(10.625f, me.engineCore.HP, 2);
		// At 10.625 engine HP, max speed is 0.33 of 14.
		Assert.Equal(14f * 0.33f, me.maxSpeed, 2);
		// a destroyed engine core gives no thrust until its repair cooldown revives it
		hit(me.engineCore, 100, EDmgType.Explosive, -ahead);
		// The hull is still below a third, so 50 × 0.875 = 43.75 gets through. That exceeds the
		// 10.625 left on the engine core.
		Assert.False(me.engineCore.alive);
		Assert.Equal(0f, me.maxSpeed);
		Assert.Equal(60f, me.engineCore.repairCooldownTimer.duration);
		Watch(() => true, 1f);   // reads the log
		// The log shows the 50 the hull let through, before resistance.
		Assert.True(Seen("Player <b>Engine Core</b> takes <b>50</b>"));

		// a damaged targeting computer shortens the guns' range; repair toggled off (right click) and on again
		hit(me.targeting, 100, EDmgType.Kinetic, -ahead);
		Assert.Equal(331.25f, me.turrets[0].turret.range, 2);
		Playing.Play("rclick HUD/Subsystems/Targeting", "seconds 1");
		Assert.False(me.targeting.repair);
		// With the hull still below a third: 100 - 50 × 0.9 = 55. With repair off, the HP stays at
		// 55 for the second waited.
		Assert.Equal(55f, me.targeting.HP, 2);
		Playing.Play("rclick HUD/Subsystems/Targeting", "seconds 1");
		Assert.True(me.targeting.repair);
		// After one second with repair back on, the HP must have risen past 58.
		Assert.True(me.targeting.HP > 58f);

		// crew: hurt (as a crew-killing hit does), healed by life support, killed while life support is down
		me.DamageCrew(5);
		Watch(() => me.GetCrew() == 27, 5f);
		Assert.True(Seen("<b>5</b> crew incapacitated") && Seen("Healed <b>1</b> crew"));
		hit(me.lifeSupport, 300, EDmgType.Explosive, -ahead);
		Watch(() => me.GetCrew() < 27, 5f);
		Assert.False(me.lifeSupport.alive);
		Assert.True(me.GetCrew() < 27);

		// below its minimum crew the ship is empty: engines off, the player's end screen
		me.DamageCrew(me.GetCrew());
		Playing.Play("wait 2");
		Assert.Equal(EShipState.Empty, me.shipState);
		Assert.Equal(0, me.GetCrew());
		Assert.Equal(5, Player.ui.animState);
		// salvaging the (half-wrecked) Raptor brings its crew aboard: the ship is manned again
		CombatManager.Damage(Player.instance, raptor.hull, 600, EDmgType.Kinetic, ahead);
		Commands.Listen();
		// Counted before the salvage so that only its own exceptions are checked.
		int logged = Commands.Log.Count();
		Playing.Play("press Next Target", "click Salvage", "wait 2");
		Assert.DoesNotContain(Commands.Log.Skip(logged), x => x.StartsWith("Exception"));
		Assert.Equal(EShipState.Dying, raptor.shipState);
		Assert.Equal(raptor.minCrew, me.GetCrew());
		Assert.Equal(EShipState.Idle, me.shipState);

		// the player's warp core goes (as a scuttling charge does): the ship dies and explodes, the game is over
		CombatManager.Damage(null, me.warpCore, 1e6f, EDmgType.True, ahead);
		CombatManager.Damage(null, me.warpCore, 1e6f, EDmgType.True, ahead);
		Playing.Play("seconds 1");
		Assert.Equal(EShipState.Dying, me.shipState);
		Assert.False(Player.instance.enabled);
		// The dying ship has exploded: none of its parts remain.
		Assert.Empty(me.allParts);
	}

	// a design without blocks (the Raptor's file with its blocks taken out) dies and explodes; the game runs on
	[Fact]
	public void AShipWithoutBlocksDiesAndExplodes()
	{
		AbilityTests.NewGameInFlight("Breaker");
		Ship raptor = AbilityTests.WarpInRaptor();
		XmlDocument doc = new XmlDocument();
		doc.Load("Data/ShipLibrary/Corvettes/Raptor.ship");
		// The blocks are emptied while the rest of the design file is kept.
		doc.SelectSingleNode("Ship/Parts").InnerXml = string.Empty;
		raptor.LoadFromXml(doc.DocumentElement);
		Assert.Empty(raptor.hullParts);
		Commands.Listen();
		int logged = Commands.Log.Count();
		CombatManager.Damage(null, raptor.warpCore, 1e6f, EDmgType.True, Vector3.forward);   // the hull, above half, takes it
		// Run on a worker thread with a 20-second wait, so a call that never returns fails the
		// test instead of hanging it.
		Assert.True(Task.Run(() => CombatManager.Damage(null, raptor.warpCore, 1e6f, EDmgType.True, Vector3.forward)).Wait(20000));
		Playing.StepUntil(() => !raptor, 15f);
		Assert.False(raptor);
		// Only exceptions logged since the count, during the hits and the explosion, are checked.
		Assert.DoesNotContain(Commands.Log.Skip(logged), x => x.StartsWith("Exception"));
	}
}
