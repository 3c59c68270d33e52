// The blocks (Cube, Slope, Corner In, Corner Out, Engine) and the ship prefab with its core subsystems.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Prefabs
{
	static void BuildBlocks()
	{
		blocks.Add(MakeBlock<Cube>("Cube", cubeMesh));
		blocks.Add(MakeBlock<Slope>("Slope", slopeMesh));
		blocks.Add(MakeBlock<Block>("Corner In", cornerInMesh));
		blocks.Add(MakeBlock<Block>("Corner Out", cornerOutMesh));
		blocks.Add(MakeEngine());
		storageModule = MakeStorageModule();
	}

	// A storage module (cargo), placed like a turret: it gives the ship's faction room for common metals.
	static StorageModule MakeStorageModule()
	{
		GameObject go = Prefab("Storage Module");
		go.layer = ShipPart.SHIP_LAYER;
		MeshRenderer mesh = AddMesh(go, cubeMesh, shipMaterial);
		go.AddComponent<BoxCollider>();
		StorageModule module = go.AddComponent<StorageModule>();
		module.materialType = EMaterial.Common_Metals;
		ModulePart part = go.GetComponent<ModulePart>();
		part.description = "Stores common metals.";
		part.Set("_module", module);
		part.Set("_paintMeshes", new[] { mesh });
		part.Set("_item", AddItem(go, 40, 80));
		part.item.modulePart = part;
		module.Set("_modulePart", part);
		return module;
	}

	// A hull block: mesh and collider on its root, on the ship layer (selected by the editor, hit by projectiles).
	static T MakeBlock<T>(string name, Mesh mesh) where T : ShipPart
	{
		GameObject go = Prefab(name);
		go.layer = ShipPart.SHIP_LAYER;
		AddMesh(go, mesh, shipMaterial);
		go.AddComponent<BoxCollider>();
		T part = go.AddComponent<T>();
		SetEdgeLights(part, mesh.vertices);
		return part;
	}

	// Edge light configurations: 0 = no lights (the editor's "No Lights"), 1 = the top corners, 2 = every corner.
	static void SetEdgeLights(ShipPart part, Vector3[] corners)
	{
		List<Transform> all = new List<Transform>();
		List<Transform> top = new List<Transform>();
		for (int i = 0; i < corners.Length; i++)
		{
			Transform t = Child(part.transform, "Edge Light " + i, corners[i]).transform;
			all.Add(t);
			if (corners[i].y > 0)
				top.Add(t);
		}
		FieldInfo field = null;
		for (Type type = part.GetType(); field == null; type = type.BaseType)
			field = type.GetField("edgeLightPositions", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
		Type collection = field.FieldType.GetGenericArguments()[0];
		IList modes = (IList)Activator.CreateInstance(field.FieldType);
		foreach (List<Transform> lights in new[] { new List<Transform>(), top, all })
		{
			object mode = Activator.CreateInstance(collection);
			collection.GetField("transforms").SetValue(mode, lights);
			modes.Add(mode);
		}
		field.SetValue(part, modes);
		part.Set("allEdgeLightPositions", all.ToArray());
	}

	// The engine: a 9-slice frame of meshes stretched between start and end, its glows, warp lines and trails.
	static Engine MakeEngine()
	{
		GameObject go = Prefab("Engine");
		go.layer = ShipPart.SHIP_LAYER;
		Engine engine = go.AddComponent<Engine>();
		engine.realCollider = go.AddComponent<MeshCollider>();

		engine.meshRoot = Child(go.transform, "Mesh").transform;
		engine.cornerTR = MeshChild(engine.meshRoot, "Corner TR", cubeMesh, shipMaterial, Vector3.zero, Vector3.one);
		engine.edgeR = MeshChild(engine.meshRoot, "Edge R", cubeMesh, shipMaterial, Vector3.zero, Vector3.one);
		engine.cornerBR = MeshChild(engine.meshRoot, "Corner BR", cubeMesh, shipMaterial, Vector3.zero, Vector3.one);
		engine.edgeB = MeshChild(engine.meshRoot, "Edge B", cubeMesh, shipMaterial, Vector3.zero, Vector3.one);
		engine.cornerBL = MeshChild(engine.meshRoot, "Corner BL", cubeMesh, shipMaterial, Vector3.zero, Vector3.one);
		engine.edgeL = MeshChild(engine.meshRoot, "Edge L", cubeMesh, shipMaterial, Vector3.zero, Vector3.one);
		engine.cornerTL = MeshChild(engine.meshRoot, "Corner TL", cubeMesh, shipMaterial, Vector3.zero, Vector3.one);
		engine.edgeT = MeshChild(engine.meshRoot, "Edge T", cubeMesh, shipMaterial, Vector3.zero, Vector3.one);
		engine.center = MeshChild(engine.meshRoot, "Center", cubeMesh, shipMaterial, Vector3.zero, Vector3.one);
		engine.innerGlow = MeshChild(go.transform, "Inner Glow", quadMesh, engineGlowMaterial, Vector3.zero, Vector3.one);

		engine.glowRoot = Child(go.transform, "Glows").transform;
		engine.glowsEdge = new[] { MeshChild(engine.glowRoot, "Glow Edge", quadMesh, engineGlowMaterial, Vector3.zero, Vector3.one) };
		engine.glows = new[] { MeshChild(engine.glowRoot, "Glow", quadMesh, engineGlowMaterial, Vector3.zero, Vector3.one) };
		engine.glowsTiled = new[] { MeshChild(engine.glowRoot, "Glow Tiled", quadMesh, engineGlowMaterial, Vector3.zero, Vector3.one) };
		LineRenderer warpLine = Child(engine.glowRoot, "Warp Line").AddComponent<LineRenderer>();
		warpLine.sharedMaterial = engineTrailMaterial;
		warpLine.enabled = false;
		engine.warpLines = new[] { warpLine };
		engine.trails = new[] { AddTrail(go.transform, "Trail", engineTrailMaterial) };
		return engine;
	}

	static void BuildShip()
	{
		GameObject go = Prefab("Ship");
		go.tag = "Ship";
		// no drag: Ship.FixedUpdate does its own dampening; angular drag as GameVars.shipAngularDrag (the PID has no damping term)
		Rigidbody body = AddBody(go, false);
		body.angularDrag = 2;
		go.AddComponent<StatBonus>();
		ship = go.AddComponent<Ship>();

		ship.Set("_center", Child(go.transform, "Center").transform);
		Transform root = Child(go.transform, "Subsystems").transform;
		ship.Set("_subsystemRoot", root);
		ship.Set("_turretRoot", Child(go.transform, "Turrets").transform);

		// Hull: the blocks, the combined hull mesh and the damage particles
		HullSS hull = CoreSubsystem<HullSS>(root, "Hull");
		AddMesh(hull.gameObject, null, shipMaterial);
		hull.renderer = hull.GetComponent<MeshRenderer>();
		hull.blockRoot = Child(hull.transform, "Blocks").transform;
		hull.fxRoot = Child(hull.transform, "FX").transform;
		hull.edgeLightMaterial = edgeLightMaterial;
		hull.edgeLightRenderer = MeshChild(hull.transform, "Edge Lights", quadMesh, edgeLightMaterial, Vector3.zero, Vector3.one);
		hull.hullImpactSound = Sound(hull.transform, "Hull Impact");
		hull.hullGrindSound = Sound(hull.transform, "Hull Grind", true);
		hull.hullGrindSound.enabled = false;
		hull.particleRoot = Child(hull.transform, "Particles");
		hull.bits = Particles(hull.particleRoot.transform, "Bits");
		hull.flash = Particles(hull.particleRoot.transform, "Flash");
		hull.fire = Particles(hull.particleRoot.transform, "Fire");
		hull.smoke = Particles(hull.particleRoot.transform, "Smoke");
		hull.distort = Particles(hull.particleRoot.transform, "Distort");
		hull.sparks = Particles(hull.particleRoot.transform, "Sparks");

		LifeSupportSS lifeSupport = CoreSubsystem<LifeSupportSS>(root, "Life Support");

		// Engine core: the engines, their combined glows, the warp particles and the engine sound
		EngineCoreSS engineCore = CoreSubsystem<EngineCoreSS>(root, "Engine Core");
		engineCore.engineRoot = Child(engineCore.transform, "Engines").transform;
		engineCore.glowMesh = MeshChild(engineCore.transform, "Glow", null, engineGlowMaterial, Vector3.zero, Vector3.one);
		engineCore.glowTiledMesh = MeshChild(engineCore.transform, "Glow Tiled", null, engineGlowMaterial, Vector3.zero, Vector3.one);
		GameObject warpParticles = Child(engineCore.transform, "Warp Particles");
		Particles(warpParticles.transform, "Warp Flash");
		Particles(warpParticles.transform, "Warp Streaks");
		engineCore.Set("particleRoot", warpParticles);
		engineCore.engineSound = Sound(engineCore.transform, "Engine Sound", true);

		// Warp core: carries a jump ability that only the "Warp Jump" upgrade (UpgradeUnlockAbility) links to it
		WarpCoreSS warpCore = CoreSubsystem<WarpCoreSS>(root, "Warp Core");
		Timer jumpTimer = AddTimer(warpCore.gameObject, "Cooldown");
		InstantWarp jump = warpCore.gameObject.AddComponent<InstantWarp>();
		jump.cooldownTimer = jumpTimer;
		jump.item = warpCore.item;
		jump.warmupFX = warmupFX;
		jump.Set("_subsystem", warpCore);
		jump._description = "Jumps next to the target.";

		TargetingSS targeting = CoreSubsystem<TargetingSS>(root, "Targeting");
		targeting.cleanupTimer = AddTimer(targeting.gameObject, "Cleanup", true);
		targeting.cleanupTimer.duration = 5;

		ship.hull = hull;
		ship.lifeSupport = lifeSupport;
		ship.engineCore = engineCore;
		ship.warpCore = warpCore;
		ship.targeting = targeting;
		ship.subsystems = new List<Subsystem> { hull, lifeSupport, engineCore, warpCore, targeting };
		foreach (Subsystem s in ship.subsystems)
			s.Set("_ship", ship);
	}

	// A subsystem of the ship prefab: its repair timer on the same object (timers message their own object) and its item (icon).
	static T CoreSubsystem<T>(Transform root, string name) where T : Subsystem
	{
		GameObject go = Child(root, name);
		Timer repair = AddTimer(go, "Repair");
		T s = go.AddComponent<T>();
		s.repairCooldownTimer = repair;
		s.item = AddItem(go, 0, 0);
		s.item.subsystem = s;
		return s;
	}
}
