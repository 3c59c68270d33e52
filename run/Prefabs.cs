// The ship side's prefabs (what the game's prefab assets would hold): blocks, the ship, turret parts and their projectiles,
// subsystems with their abilities, upgrades, items, effects and the UI prefabs the Library holds. Values come from the
// classes' own field initializers; art is a blank placeholder (plain meshes, default materials, 1x1 sprites, empty clips).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Prefabs
{
	// What Build made, for ConfigureGame and for the scene and world builders.
	public static Ship ship;
	public static List<ShipPart> blocks = new List<ShipPart>();
	public static List<TurretPart> turrets = new List<TurretPart>();
	public static List<Subsystem> subsystems = new List<Subsystem>();
	public static List<Upgrade> upgrades = new List<Upgrade>();
	public static List<Item> items = new List<Item>();
	public static List<ShipDebris> debris = new List<ShipDebris>();
	public static Projectile shell, railSlug, laserBeam, missile, flak;
	public static Explosion shipExplosion, missileExplosion, mineExplosion, empBlast;
	public static FX warpChargeFX, hitFX, deathFX, empFX, warmupFX, gasFX, massBombFX, redirectFX, boardingWarpFX;
	public static BoardingCraft boardingCraft;
	public static Drone drone;
	public static Mine mine;
	public static MissileFlare flare;
	public static Shipyard shipyard;
	public static GameObject shipEdgeLight;
	public static Canvas shipText;
	public static ParticleSystem shipDamageFX;
	public static Widget widget;
	public static CombatLogEntry combatLogEntry;
	public static TurretGroupWidget turretGroupWidget;
	public static RectTransform turretLine;
	public static CreateTurretButton createTurretButton;
	public static SubsystemUI subsystemUI;
	public static ShipLibraryEntry shipLibraryEntry;
	public static StorageModule storageModule;

	public static Material shipMaterial, shipSelectedMaterial, engineGlowMaterial, engineTrailMaterial, edgeLightMaterial, fxMaterial, shieldMaterial;
	public static Mesh cubeMesh, slopeMesh, cornerInMesh, cornerOutMesh, quadMesh;

	public static void Build()
	{
		// New lists on each call, so a second Build does not append to the first run's prefabs;
		// anything still holding an old list keeps the old contents.
		blocks = new List<ShipPart>();
		turrets = new List<TurretPart>();
		subsystems = new List<Subsystem>();
		upgrades = new List<Upgrade>();
		items = new List<Item>();
		debris = new List<ShipDebris>();

		// The order matters: BuildArt makes the meshes and materials that every later step uses,
		// and BuildEffects makes warmupFX before BuildShip hands it to the warp core's jump.
		BuildArt();
		BuildEffects();
		BuildBlocks();
		BuildShip();
		BuildProjectiles();
		BuildTurrets();
		BuildSubsystems();
		BuildUpgrades();
		BuildUI();

		// Items are collected only after every builder has run: turret items first, then subsystem
		// items, then upgrade items. ConfigureGame copies this list into the loot manager.
		items.AddRange(turrets.ConvertAll(x => x.item));
		items.AddRange(subsystems.ConvertAll(x => x.item));
		items.AddRange(upgrades.ConvertAll(x => x.item));
	}

	static void BuildArt()
	{
		shipMaterial = NewMaterial("Ship");
		shipSelectedMaterial = NewMaterial("Ship Selected");
		engineGlowMaterial = NewMaterial("Engine Glow");
		engineTrailMaterial = NewMaterial("Engine Trail");
		edgeLightMaterial = NewMaterial("Edge Light");
		fxMaterial = NewMaterial("FX");
		shieldMaterial = NewMaterial("Shield");

		// Corners 0 to 3 are the bottom (y = -0.5) going round, and 4 to 7 lie straight above them
		// in the same order, so box[2] = (0.5, -0.5, 0.5) has box[6] above it.
		Vector3[] box = {
			new Vector3(-.5f, -.5f, -.5f), new Vector3(.5f, -.5f, -.5f), new Vector3(.5f, -.5f, .5f), new Vector3(-.5f, -.5f, .5f),
			new Vector3(-.5f, .5f, -.5f), new Vector3(.5f, .5f, -.5f), new Vector3(.5f, .5f, .5f), new Vector3(-.5f, .5f, .5f)
		};
		// Six quads: the bottom, then the top with its order reversed, then the four sides, each
		// built from a bottom edge and the top edge over it.
		cubeMesh = NewMesh("Cube", box, Quads(0, 1, 2, 3, 7, 6, 5, 4, 0, 4, 5, 1, 1, 5, 6, 2, 2, 6, 7, 3, 3, 7, 4, 0));
		// the slope keeps the bottom and the back faces; its sloped face runs from the top back edge to the bottom front edge
		slopeMesh = NewMesh("Slope", new[] { box[0], box[1], box[2], box[3], box[4], box[5] },
			Concat(Quads(0, 1, 2, 3, 0, 4, 5, 1, 4, 3, 2, 5), new[] { 0, 3, 4, 1, 5, 2 }));
		// A tetrahedron on corners 0, 1, 3 and 4 of the box: four triangles, one per face.
		cornerOutMesh = NewMesh("Corner Out", new[] { box[0], box[1], box[3], box[4] }, new[] { 0, 1, 2, 0, 3, 1, 0, 2, 3, 1, 3, 2 });
		// Every corner but box[6]: full bottom, z = -0.5 and x = -0.5 faces, then four triangles
		// for the partial top, the partial x = 0.5 and z = 0.5 faces, and the cut between box[5],
		// box[7] and box[2].
		cornerInMesh = NewMesh("Corner In", new[] { box[0], box[1], box[2], box[3], box[4], box[5], box[7] },
			Concat(Quads(0, 1, 2, 3, 0, 4, 5, 1, 0, 3, 6, 4), new[] { 4, 6, 5, 1, 5, 2, 2, 6, 3, 5, 6, 2 }));
		quadMesh = NewMesh("Quad", new[] { new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0), new Vector3(.5f, .5f, 0), new Vector3(-.5f, .5f, 0) }, Quads(0, 1, 2, 3));
	}

	#region Helpers

	// A prefab root: marked before anything is added, so nothing in it ever wakes.
	static GameObject Prefab(string name, params Type[] components)
	{
		GameObject go = new GameObject(name, components);
		EngineLoop.MakePrefab(go);
		return go;
	}

	static GameObject UIPrefab(string name)
	{
		// UI prefab roots get a RectTransform when they are created, so the root is a UI transform
		// from the start.
		return Prefab(name, typeof(RectTransform));
	}

	static GameObject Child(Transform parent, string name, int layer = 0)
	{
		// Children default to layer 0 whatever the parent's layer is; callers that need another
		// layer pass it or set it afterwards.
		GameObject go = Wiring.Child(parent, name);
		go.layer = layer;
		return go;
	}

	static GameObject Child(Transform parent, string name, Vector3 position)
	{
		GameObject go = Child(parent, name);
		go.transform.localPosition = position;
		return go;
	}

	static MeshRenderer AddMesh(GameObject go, Mesh mesh, Material material)
	{
		// Shared mesh and material, so every renderer built from one BuildArt asset uses that same
		// object, and changing it changes them all.
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		MeshRenderer mr = go.AddComponent<MeshRenderer>();
		mr.sharedMaterial = material;
		return mr;
	}

	static MeshRenderer MeshChild(Transform parent, string name, Mesh mesh, Material material, Vector3 position, Vector3 scale)
	{
		GameObject go = Child(parent, name, position);
		go.transform.localScale = scale;
		return AddMesh(go, mesh, material);
	}

	static ParticleSystem Particles(Transform parent, string name)
	{
		return Child(parent, name).AddComponent<ParticleSystem>();
	}

	static AudioSource Sound(Transform parent, string name, bool loop = false)
	{
		AudioSource source = Child(parent, name).AddComponent<AudioSource>();
		// 44100 samples at 44100 Hz on one channel make a one-second clip; no sample data is
		// written, so it is silent.
		source.clip = AudioClip.Create(name, 44100, 1, 44100, false);
		source.loop = loop;
		return source;
	}

	static Trail AddTrail(Transform parent, string name, Material material)
	{
		GameObject go = Child(parent, name);
		LineRenderer line = go.AddComponent<LineRenderer>();
		line.sharedMaterial = material;
		Trail trail = go.AddComponent<Trail>();
		trail.lineRenderer = line;
		return trail;
	}

	static Timer AddTimer(GameObject go, string description, bool enabled = false)
	{
		Timer timer = go.AddComponent<Timer>();
		timer.description = description;
		// Timers start disabled unless the caller asks otherwise.
		timer.enabled = enabled;
		return timer;
	}

	static Rigidbody AddBody(GameObject go, bool kinematic, float drag = 0)
	{
		Rigidbody body = go.AddComponent<Rigidbody>();
		// Bodies never use gravity; drag defaults to 0.
		body.useGravity = false;
		body.isKinematic = kinematic;
		body.drag = drag;
		return body;
	}

	static SphereCollider AddSphere(GameObject go, float radius, bool trigger)
	{
		SphereCollider col = go.AddComponent<SphereCollider>();
		col.radius = radius;
		col.isTrigger = trigger;
		return col;
	}

	public static Sprite Icon(string name)
	{
		Texture2D texture = new Texture2D(1, 1);
		texture.name = name;
		// The sprite covers the whole 1x1 texture with its pivot in the centre; texture and sprite
		// both carry the given name.
		Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
		sprite.name = name;
		return sprite;
	}

	static Item AddItem(GameObject go, int cost, int blueprintCost)
	{
		// An Item already on the object is reused rather than doubled; its icon takes the object's
		// name.
		Item item = go.GetComponent<Item>() ?? go.AddComponent<Item>();
		item.icon = Icon(go.name);
		item.cost = cost;
		item.blueprintCost = blueprintCost;
		return item;
	}

	static Material NewMaterial(string name)
	{
		Material m = new Material(Shader.Find("Standard"));
		m.name = name;
		return m;
	}

	static Mesh NewMesh(string name, Vector3[] vertices, int[] triangles)
	{
		Mesh mesh = new Mesh();
		mesh.name = name;
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		// Vertices are shared between faces, so the recalculated normals are averaged at each
		// corner.
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	static int[] Quads(params int[] q)
	{
		List<int> t = new List<int>();
		// Every four indices a, b, c, d become triangles a, b, c and a, c, d; for example Quads(0,
		// 1, 2, 3) gives 0, 1, 2, 0, 2, 3. Leftover indices short of four are dropped.
		for (int i = 0; i + 3 < q.Length; i += 4)
			t.AddRange(new[] { q[i], q[i + 1], q[i + 2], q[i], q[i + 2], q[i + 3] });
		return t.ToArray();
	}

	static int[] Concat(int[] a, int[] b)
	{
		int[] c = new int[a.Length + b.Length];
		a.CopyTo(c, 0);
		b.CopyTo(c, a.Length);
		return c;
	}

	#endregion
}
