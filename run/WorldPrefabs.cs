// The world's prefabs as Unity's prefab files would hold them: the star map's pieces (region, system, orbit, sector, route),
// suns, planets, warp gate, nebula, dust FX and asteroids; the world managers under Game (WorldBuilder, SkyboxManager,
// AsteroidZone) and the star map's warp FX. Values are the classes' own; art is blank. Encounters: WorldPrefabsEncounters.cs.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class WorldPrefabs
{
	// Layer of the star map's nodes (the sector and system colliders): StarMapCursor.nodeLayer = 1 << mapLayer.
	public const int mapLayer = 8;

	// WorldBuilder.mapPrefabs
	public static Sector sector;
	public static SolarSystem solarSystem;
	public static Orbit orbit;
	public static Route route;
	public static Region region;
	public static ParticleSystem mapDust, mapIceDust;
	public static MeshRenderer galaxyDust;
	public static GameObject mapRock, mapIce;

	// WorldBuilder.prefabs and materials
	public static List<Sun> suns;
	public static List<Planet> planets;
	public static WarpGate warpGate;
	public static GameObject distantSun;
	public static Nebula nebula;
	public static ClampedParticleSystem dustFX, rockFX, iceFX, iceDustFX;
	public static Material galaxyDustMaterial;
	public static NebulaColor[] nebulaColors;
	/// <summary>
	/// Passed to WorldBuilder as materials.routeColor in ConfigureGame.
	/// </summary>
	public static Color routeColor = new Color(0.3f, 0.6f, 1f, 0.5f);

	// AsteroidZone
	public static List<Asteroid> rockAsteroids, iceAsteroids;

	/// <summary>
	/// Fills every static prefab field. ConfigureGame and ConfigureStarMap only copy from these
	/// fields, so Build must run first; before it, ConfigureStarMap's suns[0] has no list to index.
	/// </summary>
	public static void Build()
	{
		BuildEffects();
		BuildEncounters();
		BuildMap();
		BuildWorld();
	}

	static void BuildMap()
	{
		// The project's layer collision matrix: the star map's nodes collide with nothing (ships fly through the map's space).
		for (int layer = 0; layer < 32; layer++)
			Physics.IgnoreLayerCollision(mapLayer, layer);

		GameObject go = Prefab("Sector");
		go.layer = mapLayer;
		sector = go.AddComponent<Sector>();
		// The radius is taken from scaleMax as it stands right after AddComponent; later changes
		// to scaleMax do not resize this collider.
		go.AddComponent<SphereCollider>().radius = sector.scaleMax;
		Renderable(go.transform, "Node");
		// The marker is an inactive renderable child of the node.
		sector.questMarker = QuestMarker(go.transform);

		go = Prefab("Solar System");
		go.layer = mapLayer;
		solarSystem = go.AddComponent<SolarSystem>();
		go.AddComponent<SphereCollider>().radius = 0.5f;
		solarSystem.orbitRoot = Child(go.transform, "Orbits").transform;
		solarSystem.questMarker = QuestMarker(go.transform);

		go = Prefab("Orbit");
		orbit = go.AddComponent<Orbit>();
		// CircleFX draws through a LineRenderer on its own object, fetched with GetOrAddComponent;
		// this is that renderer.
		go.AddComponent<LineRenderer>();
		orbit.circle = go.AddComponent<CircleFX>();
		orbit.sectorRoot = Child(go.transform, "Sectors").transform;
		orbit.fxRoot = Child(go.transform, "FX").transform;

		go = Prefab("Route");
		route = go.AddComponent<Route>();
		go.AddComponent<LineRenderer>();

		region = Prefab("Region").AddComponent<Region>();

		mapDust = Prefab("Map Dust").AddComponent<ParticleSystem>();
		mapIceDust = Prefab("Map Ice Dust").AddComponent<ParticleSystem>();

		galaxyDustMaterial = BlankMaterial("Galaxy Dust");
		galaxyDust = Renderable(null, "Galaxy Dust").GetComponent<MeshRenderer>();
		// The galaxy dust renderer gets its own material instead of the shared blank one. This is
		// the same material object that ConfigureGame hands to WorldBuilder as
		// materials.galaxyDust.
		galaxyDust.sharedMaterial = galaxyDustMaterial;

		mapRock = Renderable(null, "Map Rock");
		mapIce = Renderable(null, "Map Ice");
	}

	static void BuildWorld()
	{
		nebulaColors = new NebulaColor[] {
			Nebula(new Color(0.2f, 0.1f, 0.4f), new Color(0.8f, 0.3f, 0.6f)),
			Nebula(new Color(0.05f, 0.15f, 0.35f), new Color(0.2f, 0.7f, 0.9f)),
			Nebula(new Color(0.3f, 0.1f, 0.05f), new Color(0.9f, 0.5f, 0.2f)),
			Nebula(new Color(0.05f, 0.25f, 0.15f), new Color(0.4f, 0.9f, 0.5f)),
			Nebula(new Color(0.25f, 0.05f, 0.1f), new Color(0.9f, 0.2f, 0.3f)),
			Nebula(new Color(0.15f, 0.15f, 0.2f), new Color(0.7f, 0.7f, 0.9f))
		};

		dustFX = Clamped("Dust FX");
		rockFX = Clamped("Rock FX");
		iceFX = Clamped("Ice FX");
		iceDustFX = Clamped("Ice Dust FX");

		// Arguments are enableAsteroids, rock and ice: the yellow star has rock asteroids, the
		// blue giant ice asteroids, and the red giant none.
		Sun yellow = MakeSun("Yellow Star", true, true, false);
		yellow.backgroundFX = dustFX;
		Sun blue = MakeSun("Blue Giant", true, false, true);
		Sun red = MakeSun("Red Giant", false, false, false);
		red.extraFlavourEncounters.Add(Get<SolarFlareEncounter>());
		// The order matters: ConfigureStarMap clones suns[0], so the yellow star is the one placed
		// in the star map.
		suns = new List<Sun> { yellow, blue, red };

		Planet rocky = MakePlanet("Rocky Planet");
		Planet gas = MakePlanet("Gas Giant");
		gas.extraRadius = 0.5f;
		Planet dead = MakePlanet("Dead Planet");
		dead.extraEncounters.Add(Get<BloodGodEncounter>());
		planets = new List<Planet> { rocky, gas, dead };

		GameObject go = Prefab("Warp Gate");
		// Unity throws if a tag is not defined in the project, so "Warpgate" and the "Asteroid"
		// tag below must exist.
		go.tag = "Warpgate";
		warpGate = go.AddComponent<WarpGate>();
		go.GetComponent<SphereCollider>().radius = 50f;
		Renderable(go.transform, "Gate");

		distantSun = Renderable(null, "Distant Sun");

		go = Renderable(null, "Nebula");
		go.GetComponent<MeshRenderer>().sharedMaterial = BlankMaterial("Nebula");
		nebula = go.AddComponent<Nebula>();

		// Each link asteroid is built first and passed as the only link of the two asteroids after
		// it. The link itself is given no links and stays out of the lists, so AsteroidZone
		// receives only A and B.
		Asteroid rockLink = MakeAsteroid("Rock Link");
		rockAsteroids = new List<Asteroid> { MakeAsteroid("Rock A", rockLink), MakeAsteroid("Rock B", rockLink) };
		Asteroid iceLink = MakeAsteroid("Ice Link");
		iceAsteroids = new List<Asteroid> { MakeAsteroid("Ice A", iceLink), MakeAsteroid("Ice B", iceLink) };
	}

	static NebulaColor Nebula(Color back, Color front)
	{
		NebulaColor color = new NebulaColor();
		color.back = back;
		color.front = front;
		return color;
	}

	static ClampedParticleSystem Clamped(string name)
	{
		return Prefab(name).AddComponent<ClampedParticleSystem>();
	}

	static Sun MakeSun(string name, bool enableAsteroids, bool rock, bool ice)
	{
		Sun sun = Prefab(name).AddComponent<Sun>();
		sun.enableAsteroids = enableAsteroids;
		sun.rock = rock;
		sun.ice = ice;
		// The sphere is a child of the sun. The map version is a separate prefab root named after
		// the sun plus " (Map)", for example "Yellow Star (Map)".
		sun.spheres = new Transform[] { Renderable(sun.transform, "Sphere").transform };
		sun.miniPrefab = Renderable(null, name + " (Map)");
		return sun;
	}

	static Planet MakePlanet(string name)
	{
		return Renderable(null, name).AddComponent<Planet>();
	}

	/// <summary>
	/// With no links passed, params gives an empty array, so link asteroids store an empty list
	/// rather than null.
	/// </summary>
	static Asteroid MakeAsteroid(string name, params Asteroid[] links)
	{
		GameObject go = Renderable(null, name);
		go.tag = "Asteroid";
		Asteroid asteroid = go.AddComponent<Asteroid>();
		asteroid.mesh = go.GetComponent<MeshFilter>();
		SphereCollider col = go.AddComponent<SphereCollider>();
		col.radius = 1f;
		asteroid.collider = col;
		asteroid.Set("linkAsteroidPrefabs", links);
		return asteroid;
	}

	// The world managers under the (inactive) Game object, and Game's fields for them.
	public static void ConfigureGame(GameObject gameObject)
	{
		// Expects a Game component already on gameObject; every later Set on game goes through it.
		Game game = gameObject.GetComponent<Game>();

		WorldBuilder builder = Child(gameObject.transform, "World Builder").AddComponent<WorldBuilder>();
		WorldBuilder.BaseMaterials materials = (WorldBuilder.BaseMaterials)builder.Get("_materials");
		materials.galaxyDust = galaxyDustMaterial;
		materials.routeColor = routeColor;
		materials.nebulaColors = nebulaColors;

		WorldBuilder.WorldPrefabs prefabs = (WorldBuilder.WorldPrefabs)builder.Get("_worldPrefabs");
		// Each list is copied, so adding or removing entries on the builder's side leaves the
		// static lists unchanged; the prefab objects themselves are shared.
		prefabs.suns = new List<Sun>(suns);
		prefabs.planets = new List<Planet>(planets);
		prefabs.warpGate = warpGate;
		prefabs.distantSun = distantSun;
		prefabs.nebula = nebula;
		prefabs.dustFX = dustFX;
		prefabs.rockFX = rockFX;
		prefabs.iceFX = iceFX;
		prefabs.iceDustFX = iceDustFX;

		WorldBuilder.MapPrefabs map = (WorldBuilder.MapPrefabs)builder.Get("_mapPrefabs");
		map.sector = sector;
		map.solarSystem = solarSystem;
		map.hubEncounter = Get<NeutralHubEncounter>();
		map.orbit = orbit;
		map.route = route;
		map.region = region;
		map.mapDust = mapDust;
		map.mapIceDust = mapIceDust;
		map.galaxyDust = galaxyDust;
		map.mapRock = mapRock;
		map.mapIce = mapIce;

		ConfigureEncounters(builder, game);

		SkyboxManager skybox = Child(gameObject.transform, "Skybox Manager").AddComponent<SkyboxManager>();

		AsteroidZone asteroids = Child(gameObject.transform, "Asteroid Zone").AddComponent<AsteroidZone>();
		asteroids.rockPrefabs = new List<Asteroid>(rockAsteroids);
		asteroids.icePrefabs = new List<Asteroid>(iceAsteroids);

		// Sets Game's three private manager fields in one chain.
		game.Set("_worldBuilder", builder).Set("_skyboxManager", skybox).Set("_asteroids", asteroids);
	}

	// The star map's scene pieces: warp sound and FX, the distortion sphere, the starting sun and the world light.
	public static void ConfigureStarMap(StarMap starMap)
	{
		Transform t = starMap.transform;

		AudioSource warpSound = Child(t, "Warp Sound").AddComponent<AudioSource>();
		// One second of mono audio (44100 samples at 44100 Hz), not streamed; no sample data is
		// written to it here.
		warpSound.clip = AudioClip.Create("Warp", 44100, 1, 44100, false);
		starMap.warpSound = warpSound;

		// Given a parent, each FX is a child of the star map rather than a prefab root.
		starMap.warpFX = MakeFX(t, "Warp FX");
		starMap.warpStartFX = MakeFX(t, "Warp Start FX");
		starMap.warpFXAsteroid = MakeFX(t, "Warp FX Asteroid");
		starMap.warpFXIcesteroid = MakeFX(t, "Warp FX Icesteroid");

		MeshRenderer sphere = Renderable(t, "Warp Distort Sphere").GetComponent<MeshRenderer>();
		sphere.enabled = false;
		starMap.warpDistortSphere = sphere;

		Sun sun = UnityEngine.Object.Instantiate(suns[0], t);
		// Instantiate appends "(Clone)" to the name, so the prefab's name is restored.
		sun.name = suns[0].name;
		starMap.Set("_sun", sun);

		starMap.Set("_worldLight", Child(t, "World Light").AddComponent<Light>());
	}

	// ---------- blank objects ----------

	// A prefab root: marked before its components are added, so none of them wakes.
	static GameObject Prefab(string name)
	{
		return EngineLoop.MakePrefab(new GameObject(name));
	}

	// A child (parented before its components are added); a prefab root when parent is null.
	static GameObject Child(Transform parent, string name, params Type[] components)
	{
		// A Unity object tests false when null, so a null parent makes a prefab root. SetParent
		// with worldPositionStays false keeps the zero local pose relative to the parent.
		GameObject go = parent ? new GameObject(name) : Prefab(name);
		if (parent) go.transform.SetParent(parent, false);
		foreach (Type type in components) go.AddComponent(type);
		return go;
	}

	/// <summary>
	/// Every Renderable object shares one mesh and one material. Both are created on the first
	/// call, in the same branch, so blankMaterial exists whenever blankMesh does.
	/// </summary>
	static Mesh blankMesh;
	static Material blankMaterial;

	static Material BlankMaterial(string name)
	{
		// Each call returns a new Material object.
		Material material = new Material(Shader.Find("Standard"));
		material.name = name;
		return material;
	}

	// An object with a blank mesh and material.
	static GameObject Renderable(Transform parent, string name)
	{
		if (blankMesh == null) {
			blankMesh = new Mesh();
			blankMesh.name = "Blank";
			blankMaterial = BlankMaterial("Blank");
		}
		GameObject go = Child(parent, name);
		go.AddComponent<MeshFilter>().sharedMesh = blankMesh;
		go.AddComponent<MeshRenderer>().sharedMaterial = blankMaterial;
		return go;
	}

	static GameObject QuestMarker(Transform parent)
	{
		GameObject marker = Renderable(parent, "Quest Marker");
		marker.SetActive(false);
		return marker;
	}

	// An FX with one particle system (a prefab when parent is null).
	static FX MakeFX(Transform parent, string name)
	{
		GameObject go = Child(parent, name);
		FX fx = go.AddComponent<FX>();
		// The particle system sits on a "Particles" child, while FX sits on the object above it.
		Child(go.transform, "Particles", typeof(ParticleSystem));
		return fx;
	}
}
