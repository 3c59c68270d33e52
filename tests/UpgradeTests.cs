using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 15: upgrades unlocked (the cheat panel's Add Upgrade, as loot does) go onto the player's ship and change what they
// say; the expertise panel turns them off and on; incompatible upgrades exclude each other.
public class UpgradeTests
{
	// Every value an upgrade changes, in one line.
	static string Values(Ship ship)
	{
		StatBonus b = ship.statBonus;
		List<object> values = new List<object> { b.abilityCastSpeed, b.missChance, b.backDmg, b.reloadSpeed, b.backDef, b.frontDef,
			b.rotationSpeed, b.engineForce, b.ramDmg, b.repairCooldownSpeed, b.salvageRate, ship.ramDamagesWarpCore,
			ship.crewCanIncapacitate, ship.hull.dmgThresholdA, ship.warpCore.ability };
		values.AddRange(b.damage.Concat(b.resistance).Cast<object>());
		foreach (Turret t in ship.turrets.Select(x => x.turret))
			values.AddRange(new object[] { t.baseRange, t.reloadSpeedFactor, t.damageBonusAtMinRange, t.damageBonusAtMaxRange,
				t.projectilePrefab, t.damage, t.force, t.baseReloadTime, t.damageType });
		values.AddRange(ship.GetAllSubsystems().Select(s => (object)s.HPMax));
		ShieldGenerator shield = ship.GetComponentInChildren<ShieldGenerator>();
		DroneBay bay = ship.GetComponentInChildren<DroneBay>();
		values.AddRange(new object[] { shield.hullHPFactorBonus, shield.HPRegen, bay.droneHPBonus, bay.count, ship.GetComponentInChildren<Hack>().reloadSpeedAdd });
		// Floats are cut to 3 decimals in invariant culture, Unity objects given by name and nulls
		// as "none", so two calls compare as strings.
		return string.Join(" ", values.Select(v => v is float f ? f.ToString("0.###", CultureInfo.InvariantCulture) : v is Object o ? o.name : (v ?? "none").ToString()));
	}

	static Turret First(Ship ship, string name)
	{
		// The first turret whose name starts with the given name.
		return ship.turrets.First(t => t.name.StartsWith(name)).turret;
	}

	[Fact]
	public void EachUpgradeChangesWhatItSaysAndTheExpertisePanelRevertsIt()
	{
		AbilityTests.NewGameInFlight("Cid");
		Ship ship = Player.playerShip;
		// the demo game's ship, with every kind of turret, loaded as a new game loads it (its turrets unlocked first)
		foreach (string turret in new[] { "Laser", "Railgun", "Missile Launcher" })
			Player.playerFaction.Unlock(Game.lootManager.GetItem(turret), false);
		ship.LoadFromXml("Data/Ships/Skoll.ship");
		// Ends an edit, as the editor does after a load.
		ship.OnEditEnd();
		AbilityTests.Equip("Shield Generator", "Drone Bay", "Hacking Array");
		string before = Values(ship);
		// Values from before the upgrades, for the scaled checks at 726-727.
		float railReload = First(ship, "Railgun").reloadTime, laserDamage = First(ship, "Laser").GetDamage(First(ship, "Laser").transform.position);
		float[] hpMax = ship.subsystems.Select(s => s.HPMax).ToArray();

		List<Upgrade> upgrades = Game.lootManager.GetAllItems().Where(i => i.upgrade).Select(i => i.upgrade).ToList();
		foreach (Upgrade upgrade in upgrades)
			Game.cheats.AddUpgrade(upgrade);
		StatBonus b = ship.statBonus;
		Assert.Equal(0.75f, b.abilityCastSpeed);
		Assert.Equal(0.5f, b.missChance);
		Assert.Equal(2f, b.backDmg);
		Assert.Equal(1.1f, b.damage[(int)EDmgType.Thermal]);
		Assert.Equal(0.5f, b.backDef);
		Assert.Equal(2f, ship.GetComponentInChildren<DroneBay>().droneHPBonus);
		Assert.Equal(0.75f, b.reloadSpeed);
		Assert.Equal(0.5f, ship.GetComponentInChildren<Hack>().reloadSpeedAdd);
		Assert.Equal(0.165f, ship.hull.dmgThresholdA);
		Assert.Equal(1.2f, b.rotationSpeed);
		Assert.Equal("Explosive Shell", First(ship, "Autocannon").projectilePrefab.name);
		Assert.Equal(EDmgType.Explosive, First(ship, "Autocannon").damageType);
		Assert.Equal(3f, b.ramDmg);
		Assert.True(ship.ramDamagesWarpCore);
		Assert.Equal(650f, First(ship, "Railgun").baseRange, 2);
		Assert.Equal(650f, First(ship, "Missile Launcher").baseRange, 2);
		Assert.Equal(0.25f, First(ship, "Autocannon").reloadSpeedFactor);
		Assert.Equal(0.75f, b.repairCooldownSpeed);
		Assert.Equal(0.1f, b.resistance[(int)EDmgType.Kinetic]);
		Assert.False(ship.crewCanIncapacitate);
		Assert.Equal(1.25f, b.salvageRate);
		Assert.Equal(0.2f, ship.GetComponentInChildren<ShieldGenerator>().hullHPFactorBonus);
		Assert.Equal(5f, ship.GetComponentInChildren<ShieldGenerator>().HPRegen);
		Assert.Equal(250f, First(ship, "Laser").baseRange);
		Assert.Equal(0.25f, First(ship, "Laser").reloadSpeedFactor);
		Assert.Equal(2f, First(ship, "Laser").damageBonusAtMaxRange);
		// Every subsystem but the first gains 100 HP.
		Assert.Equal(hpMax.Select((hp, i) => i == 0 ? hp : hp + 100f), ship.subsystems.Select(s => s.HPMax));
		Assert.IsType<InstantWarp>(ship.warpCore.ability);
		// the turrets read the stat bonuses: faster reload, more thermal damage
		Assert.Equal(railReload * 0.75f, First(ship, "Railgun").reloadTime, 3);
		Assert.Equal(laserDamage * 1.1f, First(ship, "Laser").GetDamage(First(ship, "Laser").transform.position), 3);
		// the long-range doctrine came after the close-in one and took its place
		Assert.False(ship.HasUpgrade(upgrades.Find(u => u.name == "Close Combat Rounds")));
		Assert.Equal(1f, First(ship, "Autocannon").damageBonusAtMinRange);

		// Warp Jump links the warp core's jump: from its HUD button onto the target, where Core Piercer makes it ram the
		// target's warp core; the kill reloads the turrets (Kill Reload), the damage pays credits (Salvage Tap); the jump's
		// cooldown is shortened by Fast Capacitors
		Ship raptor = AbilityTests.WarpInRaptor();
		// Emptied, so a loaded railgun afterwards shows the kill reloaded it.
		foreach (TurretPart t in ship.turrets)
			t.turret.Unload();
		int credits = Player.instance.credits;
		Playing.Play("click HUD/Subsystems/Warp Core");
		Playing.StepUntil(() => raptor.warpCore.HP <= 0f, 3f);
		Assert.True(raptor.warpCore.HP <= 0f);
		Assert.True(First(ship, "Railgun").loaded);
		Assert.True(Player.instance.credits > credits);
		Assert.Equal(ship.warpCore.ability.cooldown * 0.75f, ship.warpCore.ability.cooldownTimer.duration, 3);

		// editing the ship (at the hub's shipyard) takes the upgrades off and puts them back once
		string applied = Values(ship);
		Playing.AtShipyard();
		Playing.Play("click Edit Ship");
		// While the ship is being edited, its values are the ones from before the upgrades.
		Assert.Equal(before, Values(ship));
		Playing.Play("click Finish");
		Assert.Equal(applied, Values(ship));

		// the expertise panel: each active upgrade clicked off, and all is as before
		Playing.Play("click Info", "toggle Expertise on");
		foreach (Upgrade upgrade in upgrades.Where(u => ship.HasUpgrade(u)))
			Playing.Play("click Expertise Entries/" + upgrade.name);
		Assert.Empty(ship.upgrades);
		Assert.Equal(before, Values(ship));
		// An upgrade that is off shows its icon at half white.
		Assert.Equal(Color.white * 0.5f, Commands.FindActive("Expertise Entries/Fast Capacitors").GetComponent<ExpertiseEntry>().Icon.color);

		// clicked on again; the close-in doctrine then the long-range one: the second takes the first one's place
		Playing.Play("click Expertise Entries/Fast Capacitors", "click Expertise Entries/Close Combat Rounds");
		Assert.Equal(0.75f, b.abilityCastSpeed);
		Assert.Equal(3f, First(ship, "Autocannon").damageBonusAtMinRange);
		Playing.Play("click Expertise Entries/Long Range Optics");
		Assert.Equal(new[] { "Fast Capacitors", "Long Range Optics" }, ship.upgrades.Select(u => u.name));
		Assert.Equal(1f, First(ship, "Autocannon").damageBonusAtMinRange);
	}

	// the shield upgrades pass over a subsystem whose ability is locked (unlinked, as Warp Jump's is before its upgrade)
	[Fact]
	public void ShieldUpgradesSkipASubsystemWithALockedAbility()
	{
		AbilityTests.NewGameInFlight("Ida");
		Ship ship = Player.playerShip;
		AbilityTests.Equip("EMP", "Shield Generator");
		// With its ability null, the subsystem's ability counts as locked.
		ship.optionalSubsystems[0].ability = null;
		ShieldGenerator shield = ship.GetComponentInChildren<ShieldGenerator>();
		Game.cheats.AddUpgrade(Game.lootManager.GetItem("Shield Capacitors").upgrade);
		Game.cheats.AddUpgrade(Game.lootManager.GetItem("Shield Regenerators").upgrade);
		Assert.Equal(0.2f, shield.hullHPFactorBonus);
		Assert.Equal(5f, shield.HPRegen);
		Playing.Play("click Info", "toggle Expertise on", "click Expertise Entries/Shield Capacitors", "click Expertise Entries/Shield Regenerators");
		Assert.Empty(ship.upgrades);
		Assert.Equal(0f, shield.hullHPFactorBonus);
	}
}
