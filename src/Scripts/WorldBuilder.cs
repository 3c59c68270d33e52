/*
 * Builds the galaxy map either from a seed or from a saved XML document, and exposes its prefabs,
 * materials and layout constants through static accessors on the instance Game holds. Awake loads
 * the name lists that regions and systems draw from. CreateWorld and Load each start a coroutine
 * that spreads the work over frames; callers wait for done and then read GetCreatedWorld.
 * Generation cuts the plane into angular regions and places systems on a grid inside a disc. It
 * gives them orbits, sectors and names, links close systems with routes and hands factions to
 * regions. AddEncounters fills sectors separately.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

public class WorldBuilder : MonoBehaviour
{
    /// <summary>
    /// Scene-assigned materials. nebulaColors is the pool CreateRegion draws a front and back
    /// colour pair from.
    /// </summary>
    [Serializable]
    public class BaseMaterials
    {
        public Material galaxyDust;
        public Color routeColor;
        public NebulaColor[] nebulaColors;
    }

    [Serializable]
    public class WorldPrefabs
    {
        public List<Sun> suns;
        public List<Planet> planets;

        public WarpGate warpGate;

        public GameObject distantSun;

        public Nebula nebula;

        public ClampedParticleSystem dustFX;

        public ClampedParticleSystem rockFX;
        public ClampedParticleSystem iceFX;
        public ClampedParticleSystem iceDustFX;
    }

    [Serializable]
    public class MapPrefabs
    {
        public Sector sector;
        public SolarSystem solarSystem;
        public Encounter overrideEncounter;
        public NeutralHubEncounter hubEncounter;
        public Orbit orbit;
        public Route route;
        public Region region;
        public ParticleSystem mapDust;
        public ParticleSystem mapIceDust;
        public MeshRenderer galaxyDust;
        public GameObject mapRock;
        public GameObject mapIce;
    }

    [Serializable]
    public class WorldBuildingConstants
    {
        public int seed = 42;
        public float chunkSize = 4f;
        public int chunkCount = 16;
        public float maxY = 10f;
    }

    /// <summary>
    /// Set only when a build coroutine finishes; null while one is running.
    /// </summary>
    private World lastWorld;

    /// <summary>
    /// False from the start of CreateRoutine or LoadRoutine until the finished world is stored in
    /// lastWorld. Poll this before calling GetCreatedWorld.
    /// </summary>
    public bool done;

    [SerializeField]
    private BaseMaterials _materials = new BaseMaterials();

    [SerializeField]
    private WorldPrefabs _worldPrefabs = new WorldPrefabs();

    [SerializeField]
    private MapPrefabs _mapPrefabs = new MapPrefabs();

    [SerializeField]
    private WorldBuildingConstants _constants = new WorldBuildingConstants();

    /// <summary>
    /// Filled by Awake from the XML name file and shared by every world built afterwards.
    /// </summary>
    public static List<string> regionNames;

    public static List<string> systemPrefix;

    public static List<string> systemPostfix;

    /// <summary>
    /// Per-world copy of regionNames. Names are removed as regions take them, so randomly named
    /// regions of one world do not share a name.
    /// </summary>
    public static List<string> availableRegionNames;

    [Header("Encounters")]
    public List<Encounter> encounters = new List<Encounter>();
    public List<Encounter> flavourEncounters = new List<Encounter>();
    /// <summary>
    /// LoadRoutine searches this list by prefab name to rebuild saved encounters; a saved encounter
    /// whose prefab is not here is logged and skipped.
    /// </summary>
    public List<Encounter> allEncounters = new List<Encounter>();

    public List<Mission> missions = new List<Mission>();

    public StationEncounter stationEncounter;
    public MainEncounter mainEncounter;

    [Header("Asteroid Encounters")]
    public List<Encounter> astEncounters = new List<Encounter>();
    public List<Encounter> astFlavourEncounters = new List<Encounter>();

    [Header("Icesteroid Encounters")]
    public List<Encounter> iceEncounters = new List<Encounter>();
    public List<Encounter> iceFlavourEncounters = new List<Encounter>();


    /// <summary>
    /// Resolves through Game.worldBuilder, so every static accessor below needs Game to hold this
    /// component first.
    /// </summary>
    public static WorldBuilder instance
    {
        get
        {
            return Game.worldBuilder;
        }
    }

    public static BaseMaterials materials
    {
        get
        {
            return instance._materials;
        }
    }

    public static WorldPrefabs prefabs
    {
        get
        {
            return instance._worldPrefabs;
        }
    }

    public static MapPrefabs mapPrefabs
    {
        get
        {
            return instance._mapPrefabs;
        }
    }

    public static WorldBuildingConstants constants
    {
        get
        {
            return instance._constants;
        }
    }

    /// <summary>
    /// Fills the three name lists once. If the file is missing, an error sound plays and the lists
    /// stay empty.
    /// </summary>
    private void Awake()
    {
        regionNames = new List<string>();
        systemPrefix = new List<string>();
        systemPostfix = new List<string>();

        string filepath = "Data/SolarSystemNames.xml";

        if (!File.Exists(filepath))
        {
            Debug.Log(filepath + " does not exist!");
            Game.library.error.Play();
            return;
        }

        XmlDocument doc = new XmlDocument();
        // With no resolver, external DTDs and entities named in the file are not fetched.
        doc.XmlResolver = null;
        doc.Load(filepath);

        // Each Name, Prefix and Postfix element contributes the value of its first child node,
        // normally its text.
        foreach (var item in doc.SelectNodes("//Name"))
        {
            regionNames.Add((item as XmlElement).FirstChild.Value);
        }

        foreach (var item in doc.SelectNodes("//Prefix"))
        {
            systemPrefix.Add((item as XmlElement).FirstChild.Value);
        }

        foreach (var item in doc.SelectNodes("//Postfix"))
        {
            systemPostfix.Add((item as XmlElement).FirstChild.Value);
        }
    }

    /// <summary>
    /// The coroutine is started by its method name, so CreateRoutine must keep that exact name.
    /// </summary>
    public static void CreateWorld(int seed)
    {
        instance.StartCoroutine("CreateRoutine", seed);
    }

    /// <summary>
    /// Returns null until the latest build has finished; check done first.
    /// </summary>
    public static World GetCreatedWorld()
    {
        return instance.lastWorld;
    }

    /// <summary>
    /// Generates a world over several frames. Regions come first. Then each grid cell inside the
    /// disc gets a system with orbits, sectors, a position, a region, a name and routes to nearby
    /// systems. Factions are assigned last.
    /// </summary>
    private IEnumerator CreateRoutine(int seed)
    {
        // Reset first so a caller polling done cannot pick up the previous world.
        done = false;
        lastWorld = null;

        World newWorld = new GameObject("World").AddComponent<World>();
        newWorld.seed = seed;
        newWorld.regions = CreateRegions(newWorld);

        newWorld.systems = new List<SolarSystem>();

        Game.instance.loadingLabel.text = "Generating World";

        Dictionary<string, int> systemNames = new Dictionary<string, int>();

        // Walks the grid with its centre at the origin. With chunkSize 4 and chunkCount 16, posX
        // and posY step from -32 to 28. Only cells whose lower corner lies strictly closer than 32
        // to the origin get a system, so the cell at -32, 0 sits on the edge and stays empty.
        for (int x = 0; x < constants.chunkCount; x++)
        {
            for (int y = 0; y < constants.chunkCount; y++)
            {
                float posX = (x - (constants.chunkCount / 2)) * constants.chunkSize;
                float posY = (y - (constants.chunkCount / 2)) * constants.chunkSize;
                
                if (Vector2.Distance(Vector2.zero, new Vector2(posX, posY)) < constants.chunkSize * constants.chunkCount * 0.5f)
                {
                    SolarSystem system = CreateSystem(newWorld);

                    // Each build step is followed by a wait for the end of the frame, which
                    // spreads a large grid over many frames.
                    yield return new WaitForEndOfFrame();

                    CreateOrbits(system);

                    yield return new WaitForEndOfFrame();

                    CreateSectors(system);

                    yield return new WaitForEndOfFrame();

                    // Picks a random point inside the cell, then pushes it outward by one
                    // chunkSize along its direction from the origin, keeping the centre free. A
                    // point exactly at the origin has a zero direction and stays put.
                    Vector3 pos = new Vector3(UnityEngine.Random.Range(posX, posX + constants.chunkSize), 0f, UnityEngine.Random.Range(posY, posY + constants.chunkSize));
                    system.transform.localPosition = pos;
                    system.transform.localPosition += system.transform.localPosition.normalized * constants.chunkSize;
                    // Vertical spread shrinks with the cell's distance from the centre. Lerp
                    // clamps 1 - dist / maxDist to 0..1, so with maxY 10 a cell 16 of 32 units out
                    // gets a height between -5 and 5, while cells at the rim stay near the plane.
                    float dist = Vector3.Distance(Vector2.zero, new Vector2(posX, posY));
                    float maxDist = constants.chunkCount * constants.chunkSize * 0.5f;
                    system.transform.localPosition += Vector3.up * UnityEngine.Random.Range(-constants.maxY, constants.maxY) * Mathf.Lerp(0f, 1f, 1f - (dist / maxDist));

                    // The mini sun is created after the final position is set, so it spawns at the
                    // system's centre.
                    system.miniSun = Instantiate(system.sunPrefab.miniPrefab, system.transform.position, system.transform.rotation);
                    system.miniSun.transform.SetParent(system.transform);

                    // A system inside more than one region is added to each and renamed by each in
                    // turn; its parent and name come from the last such region.
                    foreach (Region region in newWorld.regions)
                    {
                        if (region.Contains(system))
                        {
                            region.systems.Add(system);

                            system.transform.SetParent(region.transform);

                            // Empty pools are refilled from the global lists, so an affix repeats
                            // inside a region only after all of them have been used.
                            if (region.availablePostFixes.Count == 0)
                            {
                                region.availablePostFixes.AddRange(systemPostfix);
                            }

                            if (region.availablePreFixes.Count == 0)
                            {
                                region.availablePreFixes.AddRange(systemPrefix);
                            }

                            // Even odds of a prefix before the region name or a postfix after it.
                            // The chosen affix is removed from the region's pool.
                            float randomFix = UnityEngine.Random.value;

                            if (randomFix < 0.5f)
                            {
                                string pre = Utility.GetRandom(region.availablePreFixes);
                                region.availablePreFixes.Remove(pre);
                                system.name = pre + " " + region.name;
                            }
                            else if (randomFix >= 0.5f)
                            {
                                string post = Utility.GetRandom(region.availablePostFixes);
                                region.availablePostFixes.Remove(post);
                                system.name = region.name + " " + post;
                            }

                            // Counts each full name. The second system to get an existing name has
                            // its count, 2, appended as a Roman numeral. The key stays the
                            // unsuffixed name because the lookup runs before the assignment.
                            if (systemNames.ContainsKey(system.name))
                            {
                                systemNames[system.name]++;
                                system.name += " " + Utility.ToRoman(systemNames[system.name]);
                            }
                            else
                            {
                                systemNames.Add(system.name, 1);
                            }
                        }
                    }

                    // Links only to systems created earlier in this pass, since newWorld.systems
                    // holds just those plus this one. A pair within two chunk sizes is skipped
                    // when either side already lists the other. Otherwise a route joins the
                    // sectors of each system that lie closest to the other.
                    system.neighbours.Clear();

                    foreach (var item in newWorld.systems)
                    {
                        if (system != item && !item.neighbours.Contains(system) && !system.neighbours.Contains(item) && Vector3.Distance(system.transform.position, item.transform.position) <= constants.chunkSize * 2f)
                        {
                            Sector sectorA = item.GetClosestSector(system.transform.position);
                            Sector sectorB = system.GetClosestSector(item.transform.position);

                            Link(sectorA, sectorB);
                        }
                    }
                }
            }
        }

        // Regions that received no system are collected first and destroyed afterwards, because
        // the list cannot change while it is being enumerated.
        List<Region> regionsToRemove = new List<Region>();

        foreach (Region region in newWorld.regions)
        {
            if (region.systems.Count == 0)
            {
                regionsToRemove.Add(region);
            }
        }

        while (regionsToRemove.Count > 0)
        {
            newWorld.regions.Remove(regionsToRemove[0]);
            Destroy(regionsToRemove[0].gameObject);
            regionsToRemove.Remove(regionsToRemove[0]);
        }

        // Check loaded factions, regroup them all, get a lower factions limit than there are factions
        List<Faction> tempFactions = new List<Faction>(Game.instance.enabledFactions);
        // The faction count is the region count times a random 0.5 to 0.75, rounded up by the loop
        // bound: 10 regions with 0.55 runs f from 0 to 5, six factions. Factions go to the first
        // regions in list order, each at most once. When no faction comes back, that region stays
        // unassigned.
        float factionPerc = UnityEngine.Random.Range(0.5f, 0.75f);

        for (int f = 0; f < newWorld.regions.Count * factionPerc; f++)
        {
            Faction faction = Utility.GetRandom(tempFactions);
            if (faction)
            {
                tempFactions.Remove(faction);
                newWorld.factions.Add(faction);
                newWorld.regions[f].SetFaction(faction);
            }
        }

        newWorld.RefreshColors();

        // One more frame passes before the world is published.
        yield return null;

        lastWorld = newWorld;

        done = true;
    }

    /// <summary>
    /// Sweeps a full turn in slices of 15 to 90 degrees, clipping the last slice so the sweep ends
    /// exactly at 2π. Each slice becomes one region reaching from chunkSize to chunkSize +
    /// chunkSize * (chunkCount / 2 + 5), which is 4 to 56 with the defaults. With a one in three
    /// chance it becomes two stacked regions instead.
    /// </summary>
    private static List<Region> CreateRegions(World world)
    {
        List<Region> regions = new List<Region>();

        availableRegionNames = new List<string>(regionNames);

        float wantTwoRegionChance = 0.33f;
        float angle = 0f;
        while (angle < Mathf.PI * 2f)
        {
            int regionCount = 1;
            float angleSize = Mathf.Min(Mathf.PI * 2f - angle, UnityEngine.Random.Range(15f, 90f) * Mathf.Deg2Rad);
            if (UnityEngine.Random.value < wantTwoRegionChance)
            {
                regionCount++;
            }

            float size = constants.chunkSize;
            if (regionCount == 1)
            {
                float max = size + constants.chunkSize * (constants.chunkCount / 2f + 5f);

                regions.Add(CreateRegion(angle, angleSize, size, max, world));
            }
            else if (regionCount == 2)
            {
                // For a split slice, the inner region ends at a random quarter to three quarters
                // of the single-region reach, and the outer region starts there. With the defaults
                // and a factor of 0.5, the inner range is 4 to 30. size becomes 4 + 30 - 4 = 30,
                // and the outer region spans 30 to 56.
                float max = size + UnityEngine.Random.Range(0.25f, 0.75f) * (constants.chunkSize * (constants.chunkCount / 2f + 5f));

                regions.Add(CreateRegion(angle, angleSize, size, max, world));
                size += max - constants.chunkSize;

                max = constants.chunkSize * (constants.chunkCount / 2f + 6f);
                regions.Add(CreateRegion(angle, angleSize, size, max, world));
            }

            angle += angleSize;
        }

        return regions;
    }

    /// <summary>
    /// Creates a region covering angles angle to angle + angleSize and distances range to maxRange.
    /// Its transform sits on the slice's middle angle, with x from sine and z from cosine, at
    /// (maxRange - minRange) / 2 from the origin. Without a name argument, a name is taken from
    /// availableRegionNames and removed, so CreateRegions must refresh that list first.
    /// </summary>
    public static Region CreateRegion(float angle, float angleSize, float range, float maxRange, World world, string regionName = "")
    {
        Region region = Instantiate(mapPrefabs.region);
        region.transform.SetParent(world.regionRoot);
        region.minAngle = angle;
        region.maxAngle = angle + angleSize;
        region.minRange = range;
        region.maxRange = maxRange;
        region.transform.position = new Vector3(Mathf.Sin(angle + (angleSize / 2f)), 0f, Mathf.Cos(angle + (angleSize / 2f))) * ((region.maxRange - region.minRange) / 2f);

        // Gives the region its own NebulaColor and copies the chosen pair into it, so later edits
        // such as those in LoadRoutine stay with this region.
        region.nebulaColor = new NebulaColor();
        NebulaColor nebulaColor = Utility.GetRandom(materials.nebulaColors);
        region.nebulaColor.front = nebulaColor.front;
        region.nebulaColor.back = nebulaColor.back;
        region.nebulaFrequency = UnityEngine.Random.Range(0.66f, 2.5f);

        // Seeds the region's affix pools; CreateRoutine removes from them as it names systems.
        region.availablePostFixes.AddRange(systemPostfix);
        region.availablePreFixes.AddRange(systemPrefix);

        if (regionName == string.Empty)
        {
            region.name = Utility.GetRandom(availableRegionNames);
            availableRegionNames.Remove(region.name);
        }
        else
        {
            region.name = regionName;
        }

        return region;
    }

    /// <summary>
    /// The sun prefab is drawn with the world's own random source. The system must be in
    /// world.systems before CreateRoutine's neighbour pass, which searches that list.
    /// </summary>
    private static SolarSystem CreateSystem(World world)
    {
        SolarSystem system = Instantiate(mapPrefabs.solarSystem);
        system.sunPrefab = Utility.GetRandom(prefabs.suns, world.random);
        system.transform.SetParent(world.regionRoot);

        world.systems.Add(system);

        return system;
    }

    /// <summary>
    /// Orbits are spaced one unit apart starting at minOrbitDistance, so a minimum of 3 with three
    /// orbits gives 3, 4 and 5. They are named with Roman numerals from I.
    /// </summary>
    private static void CreateOrbits(SolarSystem newSystem)
    {
        int max = newSystem.world.random.Next(newSystem.sunPrefab.minOrbits, newSystem.sunPrefab.maxOrbits);
        int distance = (int)Game.gameVars.minOrbitDistance;
        int increment = 1;
        for (int o = 0; o < max; o++)
        {
            Orbit orbit = Instantiate(mapPrefabs.orbit);
            orbit.transform.SetParent(newSystem.orbitRoot);
            Utility.ResetCoordinates(orbit.transform);
            orbit.range = distance;
            orbit.age = UnityEngine.Random.value;
            orbit.name = "Orbit " + Utility.ToRoman(o + 1);

            newSystem.orbits.Add(orbit);

            distance += increment;
        }

        // Belts appear only when the sun allows them, and the draw is bounded by 4 and by the
        // orbit count. Random orbits are drawn until that many free ones are used. Rock wins over
        // ice when the sun allows both; when it allows neither, the count still drops, so the loop
        // ends with the orbit unmarked.
        int asteroids = 0;
        if (newSystem.sunPrefab.enableAsteroids)
        {
            asteroids = newSystem.world.random.Next(0, Mathf.Min(4, newSystem.orbits.Count));
        }

        while (asteroids > 0)
        {
            Orbit randomOrbit = Utility.GetRandom(newSystem.orbits, newSystem.world.random);
            if (randomOrbit.asteroidType == EAsteroidType.None)
            {
                if (newSystem.sunPrefab.rock)
                {
                    randomOrbit.asteroidType = EAsteroidType.Rock;
                }
                else if (newSystem.sunPrefab.ice)
                {
                    randomOrbit.asteroidType = EAsteroidType.Ice;
                }
                asteroids--;
            }
        }
    }

    /// <summary>
    /// Adds one sector per orbit, named by its place in the orbit list from 1 and set in a random
    /// horizontal direction. Each sector gets a planet with even odds and is registered with the
    /// world.
    /// </summary>
    private static void CreateSectors(SolarSystem system)
    {
        int sectorIndex = 1;
        foreach (var orbit in system.orbits)
        {
            Sector sector = Instantiate(mapPrefabs.sector);
            // A random point on the unit sphere flattened onto the plane, so its length is 1 or
            // less.
            Vector3 pos = UnityEngine.Random.onUnitSphere;
            pos.y = 0f;
            sector.name = sectorIndex.ToString();
            sector.AttachTo(orbit, pos);
            if (system.world.GetNextRandom() > 0.5f)
            {
                AddPlanet(sector);
            }

            system.world.sectors.Add(sector);
            sectorIndex++;
        }
    }

    /// <summary>
    /// Planets are stored on the sector as three parallel lists of prefab, local position and
    /// scale, which must keep the same length and order. Sectors on asteroid orbits get none.
    /// </summary>
    public static void AddPlanet(Sector sector)
    {
        if (sector.orbit.asteroidType != EAsteroidType.None)
        {
            return;
        }

        Planet prefab = Utility.GetRandom(prefabs.planets, sector.world.random);

        // A random value r gives scale r * 1.5 + 0.5, capped at the sector's distance to its sun;
        // r of 0.4 gives 1.1.
        float scale = sector.world.GetNextRandom() * 1.5f + 0.5f;
        scale = Mathf.Min(scale, Vector3.Distance(sector.transform.position, sector.system.transform.position));

        // With extraRadius 0.2, a prefab x scale of 1 and scale 1.1, radius is 1.2 * 1 * 1.1 * 0.5
        // = 0.66. The circle value is then multiplied by 1.42. Height is (r * 2 - 1) * scale *
        // 0.33, so r of 0.75 gives about 0.18.
        float radius = (1f + prefab.extraRadius) * prefab.transform.localScale.x * scale * 0.5f;

        Vector3 localPosition = sector.world.GetNextRandomCircle() * ((radius * 2f) + 0.1f);
        localPosition.y = (sector.world.GetNextRandom() * 2f - 1f) * scale * 0.33f;

        sector.planetPrefabs.Add(prefab);
        sector.planetPositions.Add(localPosition);
        sector.planetScales.Add(scale);
    }

    /// <summary>
    /// Gives each sector that accepts an encounter one encounter. It is drawn from the global pool
    /// plus the sun's extras, the sector's planets' extras and the matching asteroid pool. A
    /// flavour encounter is sometimes added beside it.
    /// </summary>
    public static void AddEncounters(SolarSystem system)
    {
        Debug.Log("Adding encounters... ", system);

        // encounters and flavourEncounters persist across the sectors of this call, so uniques
        // removed from them stay removed for later sectors. The temp lists are rebuilt for each
        // sector.
        List<Encounter> encounters = new List<Encounter>(instance.encounters);
        encounters.AddRange(system.sunPrefab.extraEncounters);

        List<Encounter> flavourEncounters = new List<Encounter>(instance.flavourEncounters);
        flavourEncounters.AddRange(system.sunPrefab.extraFlavourEncounters);

        float flavourTextChance = 0.4f;
        foreach (var sector in system.sectors)
        {
            if (sector.CanAddEncounter())
            {
                List<Encounter> tempEncounters = new List<Encounter>(encounters);
                List<Encounter> tempFlavourEncounters = new List<Encounter>(flavourEncounters);

                foreach (var item in sector.planetPrefabs)
                {
                    tempEncounters.AddRange(item.extraEncounters);
                    tempFlavourEncounters.AddRange(item.extraFlavourEncounters);
                }

                if (sector.orbit.asteroidType == EAsteroidType.Rock)
                {
                    tempEncounters.AddRange(instance.astEncounters);
                    tempFlavourEncounters.AddRange(instance.astFlavourEncounters);
                }
                else if (sector.orbit.asteroidType == EAsteroidType.Ice)
                {
                    tempEncounters.AddRange(instance.iceEncounters);
                    tempFlavourEncounters.AddRange(instance.iceFlavourEncounters);
                }

                // Remove unique encounters
                foreach (var existing in system.encounters)
                {
                    if (existing.unique)
                    {
                        encounters.RemoveAll(x => x.name == existing.name);
                        tempEncounters.RemoveAll(x => x.name == existing.name);
                        flavourEncounters.RemoveAll(x => x.name == existing.name);
                        tempFlavourEncounters.RemoveAll(x => x.name == existing.name);
                    }
                }

                // With nothing left to choose, the sector stays empty and gets no flavour either.
                if (tempEncounters.Count == 0)
                {
                    continue;
                }

                Encounter chosen = Utility.Choose(tempEncounters);

                Encounter newEncounter = Instantiate(chosen);
                newEncounter.transform.SetParent(sector.transform);
                Utility.ResetCoordinates(newEncounter.transform);

                newEncounter.Randomize();

                // A unique choice is dropped from the persistent pool as well as this sector's
                // list.
                if (chosen.unique)
                {
                    encounters.Remove(chosen);
                    tempEncounters.Remove(chosen);
                }

                // Flavour is skipped after a solo encounter; otherwise it is added with a 40
                // percent chance when any flavour is available.
                if (!chosen.solo && UnityEngine.Random.value < flavourTextChance && tempFlavourEncounters.Count > 0)
                {
                    Encounter chosenFlavourText = Utility.Choose(tempFlavourEncounters);
                    Encounter newFlavourEncounter = Instantiate(chosenFlavourText);
                    newFlavourEncounter.transform.SetParent(sector.transform);
                    Utility.ResetCoordinates(newFlavourEncounter.transform);
                    newFlavourEncounter.Randomize();

                    if (chosenFlavourText.unique)
                    {
                        flavourEncounters.Remove(chosenFlavourText);
                        tempFlavourEncounters.Remove(chosenFlavourText);
                    }
                }
            }
        }
    }

    // Links sectors
    public static bool Link(Sector sectorA, Sector sectorB, bool checkForDistance = true)
    {
        // The route does the linking; this method returns true in every case.
        Route route = Instantiate(mapPrefabs.route);
        route.Link(sectorA, sectorB);

        return true;
    }

    /// <summary>
    /// Like CreateWorld, this starts its coroutine by name and reports through done and
    /// GetCreatedWorld.
    /// </summary>
    public static void Load(XmlDocument doc)
    {
        instance.StartCoroutine("LoadRoutine", doc);
    }

    /// <summary>
    /// Rebuilds a saved world: regions, then factions, then systems with their orbits, sectors,
    /// planets and encounters. Each system is linked to nearby earlier ones, with a frame yielded
    /// between most steps.
    /// </summary>
    private IEnumerator LoadRoutine(XmlDocument doc)
    {
        done = false;
        lastWorld = null;

        World newWorld = new GameObject("World").AddComponent<World>();

        // Only the first World element is read.
        XmlNode node = doc.SelectSingleNode("//World");
        newWorld.seed = int.Parse(node.Attributes["seed"].Value);

        yield return null;

        newWorld.regions = new List<Region>();

        // A path starting with // searches the whole document even when run from node. The saved
        // maxAngle is turned back into a slice size because CreateRegion takes one. The saved name
        // is passed, so no random name is drawn. The random nebula values CreateRegion sets are
        // then replaced with the saved ones.
        foreach (XmlNode regionNode in node.SelectNodes("//Region"))
        {
            XmlElement element = regionNode as XmlElement;
            Region region = CreateRegion(float.Parse(element.Attributes["minAngle"].Value), float.Parse(element.Attributes["maxAngle"].Value) - float.Parse(element.Attributes["minAngle"].Value), float.Parse(element.Attributes["minRange"].Value), float.Parse(element.Attributes["maxRange"].Value), newWorld, regionNode.Attributes["name"].Value);
            region.nebulaFrequency = float.Parse(element.GetAttribute("nebulaFrequency"));
            region.nebulaColor.back = new Color(float.Parse(element["Back"].GetAttribute("r"), CultureInfo.InvariantCulture), float.Parse(element["Back"].GetAttribute("g"), CultureInfo.InvariantCulture), float.Parse(element["Back"].GetAttribute("b"), CultureInfo.InvariantCulture), float.Parse(element["Back"].GetAttribute("a"), CultureInfo.InvariantCulture));
            region.nebulaColor.front = new Color(float.Parse(element["Front"].GetAttribute("r"), CultureInfo.InvariantCulture), float.Parse(element["Front"].GetAttribute("g"), CultureInfo.InvariantCulture), float.Parse(element["Front"].GetAttribute("b"), CultureInfo.InvariantCulture), float.Parse(element["Front"].GetAttribute("a"), CultureInfo.InvariantCulture));
            region.transform.SetParent(newWorld.regionRoot);
            newWorld.regions.Add(region);
        }

        // Check loaded factions
        foreach (XmlNode factionNode in doc.SelectNodes("//Faction"))
        {
            // Only factions enabled in this game are restored, matched by name along with their
            // credits; others in the file are skipped.
            XmlElement element = factionNode as XmlElement;
            Faction faction = Game.instance.enabledFactions.Find(x => x.name == element.GetAttribute("name"));
            if (faction)
            {
                faction.credits = int.Parse(element.GetAttribute("credits"));
                newWorld.factions.Add(faction);
            }
        }

        newWorld.systems = new List<SolarSystem>();

        foreach (XmlNode systemNode in node.SelectNodes("//System"))
        {
            XmlElement element = systemNode as XmlElement;
            SolarSystem system = Instantiate(mapPrefabs.solarSystem);

            // The sun is looked up by prefab name; Find returns null when none matches.
            system.sunPrefab = prefabs.suns.Find(x => x.name == element.GetAttribute("sunPrefab"));

            system.Load(element);

            // The region is found by the name attribute of the System element's parent, so each
            // System element must sit directly inside its Region element.
            Region systemRegion = newWorld.regions.Find(x => x.name == systemNode.ParentNode.Attributes["name"].Value);
            systemRegion.systems.Add(system);
            system.transform.SetParent(systemRegion.transform);
            newWorld.systems.Add(system);

            yield return null;

            // The leading dot keeps these searches inside the current element, unlike the //
            // searches above.
            foreach (XmlNode orbitNode in systemNode.SelectNodes(".//Orbit"))
            {
                XmlElement orbitElement = orbitNode as XmlElement;
                Orbit orbit = Instantiate(mapPrefabs.orbit);

                yield return null;

                orbit.transform.SetParent(system.orbitRoot);
                Utility.ResetCoordinates(orbit.transform);
                orbit.Load(orbitElement);

                yield return null;

                system.orbits.Add(orbit);

                foreach (XmlNode sectorNode in orbitNode.SelectNodes(".//Sector"))
                {
                    XmlElement sectorElement = sectorNode as XmlElement;
                    Sector sector = Instantiate(mapPrefabs.sector);

                    yield return null;

                    sector.Load(sectorElement);

                    yield return null;

                    // The saved world position is turned into a direction from the system's
                    // centre, which is what AttachTo takes, as in CreateSectors.
                    sector.AttachTo(orbit, (new Vector3(float.Parse(sectorElement["Position"].GetAttribute("x"), CultureInfo.InvariantCulture), float.Parse(sectorElement["Position"].GetAttribute("y"), CultureInfo.InvariantCulture), float.Parse(sectorElement["Position"].GetAttribute("z"), CultureInfo.InvariantCulture)) - system.transform.position).normalized);

                    foreach (XmlNode planetNode in sectorNode.SelectNodes(".//Planet"))
                    {
                        XmlElement planetElement = planetNode as XmlElement;

                        yield return null;

                        // The planet prefab is matched by name and appended to the three parallel
                        // planet lists in the same order as its saved position and scale.
                        Planet planet = prefabs.planets.Find(x => x.name == planetElement.GetAttribute("prefab"));

                        yield return null;

                        sector.planetPrefabs.Add(planet);
                        sector.planetPositions.Add(new Vector3(float.Parse(planetElement["position"].GetAttribute("x"), CultureInfo.InvariantCulture), float.Parse(planetElement["position"].GetAttribute("y"), CultureInfo.InvariantCulture), float.Parse(planetElement["position"].GetAttribute("z"), CultureInfo.InvariantCulture)));
                        sector.planetScales.Add(float.Parse(planetElement.Attributes["scale"].Value));
                    }

                    foreach (XmlNode encounterNode in sectorNode.SelectNodes(".//Encounter"))
                    {
                        XmlElement encounterElement = encounterNode as XmlElement;

                        yield return null;

                        string prefabName = encounterElement.Attributes["prefabName"].Value;
                        // Encounters are matched by prefab name in allEncounters, and an unmatched
                        // one is logged and skipped. When a sector has several saved encounters,
                        // the last one loaded ends up in sector.encounter.
                        Encounter encounterPrefab = instance.allEncounters.Find(x => x.name == prefabName);

                        if (encounterPrefab != null)
                        {
                            Encounter encounter = Instantiate(encounterPrefab);

                            yield return null;

                            sector.encounter = encounter;

                            encounter.LoadFromXML(encounterElement);
                        }
                        else
                        {
                            Debug.Log(prefabName + " Prefab not found");
                        }
                    }

                    yield return null;

                    newWorld.sectors.Add(sector);
                }
            }

            // Same neighbour pass as in CreateRoutine. It runs after this system's sectors are
            // loaded, so GetClosestSector has sectors to pick from.
            system.neighbours.Clear();

            foreach (var item in newWorld.systems)
            {
                if (system != item && !item.neighbours.Contains(system) && !system.neighbours.Contains(item) && Vector3.Distance(system.transform.position, item.transform.position) <= constants.chunkSize * 2f)
                {
                    Sector sectorA = item.GetClosestSector(system.transform.position);
                    Sector sectorB = system.GetClosestSector(item.transform.position);

                    Link(sectorA, sectorB);
                }
            }
        }

        newWorld.RefreshColors();

        yield return null;

        lastWorld = newWorld;

        done = true;
    }
}
