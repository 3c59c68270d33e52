// One upgrade item per Upgrade class.
using UnityEngine;

public static partial class Prefabs
{
	static void BuildUpgrades()
	{
		// Looks turrets up by their GameObject name, so BuildTurrets must have run first.
		// Otherwise Find returns null and the targets below hold nulls.
		TurretPart autocannon = turrets.Find(x => x.name == "Autocannon");
		TurretPart railgun = turrets.Find(x => x.name == "Railgun");
		TurretPart laser = turrets.Find(x => x.name == "Laser");
		TurretPart launcher = turrets.Find(x => x.name == "Missile Launcher");

		MakeUpgrade<UpgradeAbilityCooldown>("Fast Capacitors");
		MakeUpgrade<UpgradeAccuracy>("Targeting Computer");
		MakeUpgrade<UpgradeBackstabDamage>("Flanking Doctrine");
		// Setting a field on the returned upgrade works because MakeUpgrade returns the concrete
		// type.
		MakeUpgrade<UpgradeCloseCombat>("Close Combat Rounds", "Autocannons deal more damage up close and less far away.").targets = new[] { autocannon };
		MakeUpgrade<UpgradeCreditsLeech>("Salvage Tap", "Earns credits for the damage you deal.");
		MakeUpgrade<UpgradeDamageType>("Thermal Amplifiers").dmgType = EDmgType.Thermal;
		MakeUpgrade<UpgradeDirectionalDefense>("Rear Armor", "Armors the back of the ship.");
		MakeUpgrade<UpgradeDrones>("Drone Upgrades", "Drones have more HP.");
		MakeUpgrade<UpgradeGlobalReloadSpeed>("Ammo Feeders", "All turrets reload faster.");
		MakeUpgrade<UpgradeHack>("Deep Hack", "Hacks slow the target's turrets even more.").reloadSpeedAdd = 0.25f;
		MakeUpgrade<UpgradeHullProtection>("Reinforced Hull", "The hull keeps protecting subsystems longer.");
		MakeUpgrade<UpgradeMobility>("Thruster Tuning", "The ship turns faster.");

		// The shells upgrade swaps the plain "Shell" for an explosive one, so BuildProjectiles
		// must have set shell before this runs.
		UpgradeProjectile shells = MakeUpgrade<UpgradeProjectile>("Explosive Shells", "Autocannons fire explosive shells.");
		// Same speed (150) and lifetime (5) as the plain Shell. This projectile is kept only in
		// the upgrade, not in any prefab list.
		Projectile explosiveShell = MakeProjectile<Projectile>("Explosive Shell", 150, 5);
		explosiveShell.deathFX = hitFX;
		explosiveShell.explosionPrefab = missileExplosion;
		shells.oldProjectile = shell;
		shells.newProjectile = explosiveShell;
		shells.newDamageType = EDmgType.Explosive;
		shells.newBaseDamage = 12;
		shells.newBaseForce = 1;
		shells.newReloadTime = 5;

		MakeUpgrade<UpgradeRam>("Ram Prow", "Deals more damage when ramming.");
		MakeUpgrade<UpgradeRamTarget>("Core Piercer", "Ramming damages the enemy warp core.");
		MakeUpgrade<UpgradeRange>("Long Range Optics", "Railguns and missile launchers reach further.").targets = new[] { railgun, launcher };
		MakeUpgrade<UpgradeReloadOnKill>("Kill Reload", "Turrets reload when their target dies.");
		MakeUpgrade<UpgradeReloadSpeed>("Rapid Loaders", "Autocannons and lasers reload faster.").targets = new[] { autocannon, laser };
		MakeUpgrade<UpgradeRepairCooldown>("Damage Control");
		MakeUpgrade<UpgradeResistance>("Ablative Plating").resistType = EDmgType.Kinetic;
		MakeUpgrade<UpgradeRobotCrew>("Robot Crew", "Crew is never incapacitated, only killed.");
		MakeUpgrade<UpgradeSalvageRate>("Salvage Drones", "Recovers more from wrecks.").salvageBonus = 0.25f;
		MakeUpgrade<UpgradeShieldHP>("Shield Capacitors");
		MakeUpgrade<UpgradeShieldHPRegen>("Shield Regenerators");
		MakeUpgrade<UpgradeShortLasers>("Focused Lasers", "Lasers hit harder at half the range.").targets = new[] { laser };
		MakeUpgrade<UpgradeSubsystemHP>("Redundant Systems");
		// the close-in and the long-range doctrines exclude each other
		Upgrade closeCombat = upgrades.Find(x => x.name == "Close Combat Rounds"), longRange = upgrades.Find(x => x.name == "Long Range Optics");
		// Replaces the empty array that MakeUpgrade gave every upgrade.
		closeCombat.incompatibilityList = new[] { longRange };
		longRange.incompatibilityList = new[] { closeCombat };
		// Its target is the ship prefab's warp core, so BuildShip must have run before
		// BuildUpgrades.
		MakeUpgrade<UpgradeUnlockAbility>("Warp Jump", "The warp core can jump the ship next to its target.").target = ship.warpCore;
	}

	/// <summary>
	/// Every upgrade goes through here with the same AddItem arguments (0, 250) and is added to
	/// upgrades in call order.
	/// </summary>
	static T MakeUpgrade<T>(string name, string description = null) where T : Upgrade
	{
		GameObject go = Prefab(name);
		T upgrade = go.AddComponent<T>();
		upgrade.item = AddItem(go, 0, 250);
		upgrade.item.upgrade = upgrade;
		// Each upgrade starts with an empty list rather than none; only the two doctrines above
		// get entries.
		upgrade.incompatibilityList = new Upgrade[0];
		// Without a description, the component's own _description value stays as it is.
		if (description != null)
			upgrade.Set("_description", description);
		upgrades.Add(upgrade);
		return upgrade;
	}
}
