// Optional subsystems, one per ability class, with their timers and the prefabs their abilities pop (craft, drones, mines, flares, shield).
using UnityEngine;

public static partial class Prefabs
{
	static void BuildSubsystems()
	{
		// Launchables come first because the boarding bay, drone bay, mine layer and flare
		// launcher take them. The drone also needs laserBeam from BuildProjectiles.
		BuildLaunchables();

		Board board = OptionalSubsystem<Board>("Boarding Bay", "Sends crew to take an empty ship.");
		board.boardingPrefab = boardingCraft;

		DroneBay bay = OptionalSubsystem<DroneBay>("Drone Bay", "Carries attack drones.");
		bay.prefab = drone;

		EMP emp = OptionalSubsystem<EMP>("EMP", "Sends out an electromagnetic pulse.");
		emp.explosionPrefab = empBlast;
		emp.targetFX = empFX;

		OptionalSubsystem<Hack>("Hacking Array", "Breaks into the systems of an enemy ship.");
		OptionalSubsystem<InstantReload>("Auto Loader", "Reloads every turret at once.");
		OptionalSubsystem<InstantRepair>("Repair Bay", "Brings damaged subsystems back to work.");

		InstantWarp jump = OptionalSubsystem<InstantWarp>("Jump Drive", "Jumps the ship next to its target.");
		jump.warmupFX = warmupFX;

		KillCrew gas = OptionalSubsystem<KillCrew>("Nerve Gas", "Poisons the crew of the target ship.");
		gas.targetFXPrefab = gasFX;

		MassBomb bomb = OptionalSubsystem<MassBomb>("Mass Bomb", "Turns the ship's mass into damage.");
		bomb.targetFX = massBombFX;

		RigidbodyLauncher mines = OptionalSubsystem<RigidbodyLauncher>("Mine Layer", "Drops proximity mines around the ship.");
		mines.prefab = mine;

		RigidbodyLauncher flares = OptionalSubsystem<RigidbodyLauncher>("Flare Launcher", "Fires decoys that draw missiles away.");
		flares.prefab = flare;
		flares.onRadius = true;

		OptionalSubsystem<Ramming>("Ram Plating", "Hardens the hull for ramming.");

		RedirectMissiles jammer = OptionalSubsystem<RedirectMissiles>("Missile Jammer", "Turns incoming missiles back.");
		// One bit set: only the ship layer.
		jammer.layerMask = 1 << ShipPart.SHIP_LAYER;
		jammer.targetFX = redirectFX;

		ShieldGenerator shieldGenerator = OptionalSubsystem<ShieldGenerator>("Shield Generator", "Raises a shield around the ship.");
		// The shield is a child of the generator, so it is part of the subsystem's prefab.
		shieldGenerator.shield = MakeShield(shieldGenerator.transform);
	}

	// An optional subsystem: its repair timer, the ability with its own cooldown timer, and the item.
	static T OptionalSubsystem<T>(string name, string description) where T : Ability
	{
		GameObject go = Prefab(name);
		// Two timers, so repair and the ability's cooldown run separately; both start disabled.
		Timer repair = AddTimer(go, "Repair");
		Timer cooldown = AddTimer(go, "Cooldown");
		Subsystem s = go.AddComponent<Subsystem>();
		T ability = go.AddComponent<T>();
		s.repairCooldownTimer = repair;
		s.ability = ability;
		// Every optional subsystem costs 100, and 300 as a blueprint.
		s.item = AddItem(go, 100, 300);
		// Item and subsystem point at each other, and the ability shares the same item.
		s.item.subsystem = s;
		ability.cooldownTimer = cooldown;
		ability._description = description;
		ability.item = s.item;
		ability.Set("_subsystem", s);
		subsystems.Add(s);
		return ability;
	}

	// The shield sphere: off until cast; a trigger on the ship layer so projectiles' raycasts hit it (tagged "Shield" when on).
	static Shield MakeShield(Transform parent)
	{
		GameObject go = Child(parent, "Shield", ShipPart.SHIP_LAYER);
		// Radius 10, disabled until the shield is cast.
		SphereCollider col = AddSphere(go, 10, true);
		col.enabled = false;
		MeshRenderer mr = AddMesh(go, cubeMesh, shieldMaterial);
		mr.enabled = false;
		ShieldEffect effect = go.AddComponent<ShieldEffect>();
		effect.mr = mr;
		Shield shield = go.AddComponent<Shield>();
		shield.col = col;
		shield.mr = mr;
		shield.shieldEffect = effect;
		shield.enabled = false;
		return shield;
	}

	static void BuildLaunchables()
	{
		// Boarding craft: flies crew from hull to hull
		GameObject craft = Prefab("Boarding Craft");
		AddMesh(craft, cubeMesh, shipMaterial);
		boardingCraft = craft.AddComponent<BoardingCraft>();
		boardingCraft.Set("trails", new[] { AddTrail(craft.transform, "Trail", engineTrailMaterial) });
		// At z -0.5, the back face of the unit cube.
		boardingCraft.Set("glows", new[] { MeshChild(craft.transform, "Glow", quadMesh, engineGlowMaterial, new Vector3(0, 0, -0.5f), Vector3.one) });
		boardingCraft.deathFX = deathFX;
		boardingCraft.warpOutFX = boardingWarpFX;

		// Drone: hit by projectiles on the ship layer; its child on layer 13 is what an EMP finds
		GameObject d = Prefab("Drone");
		d.layer = ShipPart.SHIP_LAYER;
		AddMesh(d, cubeMesh, shipMaterial);
		AddBody(d, true);
		AddSphere(d, 1, true);
		AddSphere(Child(d.transform, "EMP Target", 13), 1, true);
		Timer reload = AddTimer(d, "Reload");
		// 2 between shots.
		reload.duration = 2;
		drone = d.AddComponent<Drone>();
		drone.reloadTimer = reload;
		drone.projectilePrefab = laserBeam;
		drone.deathFX = deathFX;
		// At z 0.6, just in front of the cube's front face at 0.5.
		drone.launchPts = new[] { Child(d.transform, "Muzzle", new Vector3(0, 0, 0.6f)).transform };
		drone.glows = new[] { MeshChild(d.transform, "Glow", quadMesh, engineGlowMaterial, new Vector3(0, 0, -0.5f), Vector3.one) };

		// Mine: on layer 13 (EMP), its trigger senses ships, its explosion hits the ship layer
		GameObject m = Prefab("Mine");
		m.layer = 13;
		AddMesh(m, cubeMesh, shipMaterial);
		// Drag 1 with no gravity, so a dropped mine slows to a stop.
		AddBody(m, false, 1);
		mine = m.AddComponent<Mine>();
		// The sensing trigger's radius is 100.
		mine.Set("trigger", AddSphere(m, 100, true));
		mine.Set("particles", Particles(m.transform, "Warning"));
		AudioSource warning = Sound(m.transform, "Warning Sound", true);
		// Starts silent.
		warning.volume = 0;
		mine.Set("warningAudio", warning);
		mine.deathFX = deathFX;
		mine.explosionPrefab = mineExplosion;
		mine.layerMask = 1 << ShipPart.SHIP_LAYER;

		// Missile flare: a decoy body; its trigger catches missiles aimed at the caster, its collider is what they hit
		GameObject f = Prefab("Missile Flare");
		AddBody(f, false, 1);
		MeshChild(f.transform, "Mesh", cubeMesh, fxMaterial, Vector3.zero, Vector3.one * 0.5f);
		Particles(f.transform, "Sparks");
		flare = f.AddComponent<MissileFlare>();
		// A 50 radius trigger for catching missiles against a 1 radius collider for being hit.
		flare.trigger = AddSphere(Child(f.transform, "Trigger", 13), 50, true);
		flare.col = AddSphere(Child(f.transform, "Collider", ShipPart.SHIP_LAYER), 1, false);
	}
}
