// Projectiles (one of each kind) and the turret parts that fire them (GameObject name = item name, as ships are saved with it).
using UnityEngine;

public static partial class Prefabs
{
	static void BuildProjectiles()
	{
		// Projectiles move by their rigidbody and hit by raycasts (Projectile.layerMask = the ship layer); they need no collider.
		shell = MakeProjectile<Projectile>("Shell", 150, 5);
		shell.deathFX = hitFX;

		railSlug = MakeProjectile<ProjectileInstant>("Rail Slug", 10, 5);
		railSlug.deathFX = hitFX;
		railSlug.explodeOnRemove = false;

		// a beam goes at the speed of light: the turret groups lead it by nothing
		laserBeam = MakeProjectile<ProjectileLaser>("Laser Beam", 299792458f, 0.5f);
		LineRenderer line = Child(laserBeam.transform, "Beam").AddComponent<LineRenderer>();
		line.sharedMaterial = fxMaterial;
		((ProjectileLaser)laserBeam).line = line;
		laserBeam.deathFX = hitFX;
		laserBeam.explodeOnRemove = false;

		// Missiles can be shot down: a trigger on the ship layer tagged "Missile" (Projectile.Explode looks for the tag)
		missile = MakeProjectile<ProjectileHoming>("Missile", 80, 10);
		missile.gameObject.tag = "Missile";
		missile.gameObject.layer = ShipPart.SHIP_LAYER;
		AddSphere(missile.gameObject, 0.5f, true);
		missile.deathFX = hitFX;
		missile.explosionPrefab = missileExplosion;

		flak = MakeProjectile<ProjectileInstant>("Flak", 10, 5);
		flak.deathFX = hitFX;
		flak.explodeOnRemove = false;
	}

	static T MakeProjectile<T>(string name, float speed, float lifetime) where T : Projectile
	{
		GameObject go = Prefab(name);
		AddTimer(go, "Lifetime");
		AddBody(go, true);
		T p = go.AddComponent<T>();
		p.Set("baseSpeed", speed);
		p.lifetime = lifetime;
		MeshChild(go.transform, "Mesh", cubeMesh, fxMaterial, Vector3.zero, new Vector3(0.2f, 0.2f, 1f));
		return p;
	}

	static void BuildTurrets()
	{
		Turret t;

		t = MakeTurret<Turret>("Autocannon", shell, 60, 200);
		t.turretType = ETurretType.Cannon;
		t._description = "Fires fast kinetic shells.";

		t = MakeTurret<Turret>("Railgun", railSlug, 120, 400);
		t.turretType = ETurretType.Railcannon;
		t._description = "Hits at once along its line of fire.";

		t = MakeTurret<Turret>("Laser", laserBeam, 90, 300);
		t.turretType = ETurretType.Laser;
		t.damageType = EDmgType.Thermal;
		t._description = "A beam that burns what it touches.";

		t = MakeTurret<Turret>("Missile Launcher", missile, 100, 350);
		t.turretType = ETurretType.Silo;
		t.damageType = EDmgType.Explosive;
		t._description = "Launches missiles that follow their target.";

		t = MakeTurret<TurretAntiMissile>("Point Defense", flak, 50, 150);
		t.turretType = ETurretType.Anti_Missile;
		t.rotationSpeed = 720;	// swings onto a missile before it arrives
		t._description = "Shoots down missiles and drones by itself.";
	}

	// A turret part on the ship layer: a static base, a pivot with the barrel and muzzle, the middle point one unit forward.
	static T MakeTurret<T>(string name, Projectile projectile, int cost, int blueprintCost) where T : Turret
	{
		GameObject go = Prefab(name);
		go.layer = ShipPart.SHIP_LAYER;
		go.AddComponent<BoxCollider>();
		Timer reload = AddTimer(go, "Reload");
		T turret = go.AddComponent<T>();
		Item item = AddItem(go, cost, blueprintCost);
		TurretPart part = go.AddComponent<TurretPart>();

		MeshRenderer mount = MeshChild(go.transform, "Base", cubeMesh, shipMaterial, new Vector3(0, 0, -0.3f), new Vector3(1, 1, 0.4f));
		turret.pivot = Child(go.transform, "Pivot").transform;
		MeshRenderer barrel = MeshChild(turret.pivot, "Barrel", cubeMesh, shipMaterial, new Vector3(0, 0, 0.25f), new Vector3(0.3f, 0.3f, 1f));
		turret.launchPts = new[] { Child(turret.pivot, "Muzzle", new Vector3(0, 0, 0.8f)).transform };
		turret.fireSound = Sound(go.transform, "Fire Sound");
		turret.reloadTimer = reload;
		turret.projectilePrefab = projectile;

		part.middlePoint = Child(go.transform, "Middle", new Vector3(0, 0, 1)).transform;
		part.Set("_item", item);
		part.Set("_turret", turret);
		part.Set("_paintMeshes", new[] { mount, barrel });
		part.Set("_staticMeshes", new[] { mount });
		part.Set("_lodMeshes", new[] { barrel });
		item.turretPart = part;
		turrets.Add(part);
		return turret;
	}
}
