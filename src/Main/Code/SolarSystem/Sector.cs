/*
 * A node of the star map under an Orbit and a SolarSystem, holding the planets, routes and
 * encounters of one sector. Its private coroutine Load spawns the playable content under
 * StarMap.sectorRoot: planets scaled to world size, one warp gate for each route touching the
 * sector, asteroids from the orbit, and its child encounters. It records what it spawns in loaded,
 * and Unload takes all of that down again. LoadInMap and UnloadFromMap do the same for unscaled
 * planet previews on the map, kept in mapPlanets. Encounters belong to a sector by being its
 * children, set through the encounter setter.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

[DisallowMultipleComponent]
public class Sector : MonoBehaviour
{
    /// <summary>
    /// Parallel lists: entry i of planetPositions and planetScales belongs to planetPrefabs[i], so
    /// both need at least as many entries as planetPrefabs.
    /// </summary>
    public List<Planet> planetPrefabs = new List<Planet>();
    public List<Vector3> planetPositions = new List<Vector3>();
    public List<float> planetScales = new List<float>();

    public List<Sector> warpGateTargets = new List<Sector>();

    // Size of the sector's node on the map
    public float scaleMin = 0.1f;
    public float scaleMax = 0.25f;

    // No encounter is placed here
    public bool stayClear;

    public GameObject questMarker;

    /// <summary>
    /// Spawned by the sector coroutine and destroyed by Unload; mapPlanets holds the map previews
    /// instead, so the two sets can be taken down apart.
    /// </summary>
    List<GameObject> loaded = new List<GameObject>();
    List<GameObject> mapPlanets = new List<GameObject>();

    public string fullName
    {
        get { return system.name + " " + name; }
    }

    /// <summary>
    /// Looked up on each access, starting at this object and going up its parents, so it follows
    /// the current parenting that AttachTo sets; it is null when no such parent exists.
    /// </summary>
    public SolarSystem system
    {
        get { return GetComponentInParent<SolarSystem>(); }
    }

    public World world
    {
        get { return GetComponentInParent<World>(); }
    }

    public Orbit orbit
    {
        get { return GetComponentInParent<Orbit>(); }
    }

    /// <summary>
    /// Needs the sector to sit under a SolarSystem, as a null system throws here.
    /// </summary>
    public Faction faction
    {
        get { return system.faction; }
    }

    /// <summary>
    /// Only active Encounter components on this object or its children are counted, so one on an
    /// inactive child doesn't block CanAddEncounter.
    /// </summary>
    public Encounter[] encounters
    {
        get { return GetComponentsInChildren<Encounter>(); }
    }

    public Encounter encounter
    {
        // Write-only: it moves the encounter under this sector and resets its local coordinates,
        // which is what makes it count in encounters.
        set
        {
            value.transform.SetParent( transform );
            Utility.ResetCoordinates( value.transform );
        }
    }

    /// <summary>
    /// Places the sector on the orbit's sphere: dir (3,0,4) with range 10 gives local position
    /// (6,0,8); a zero dir puts it at the orbit's centre. The system's sector list is appended
    /// without a check.
    /// </summary>
    public void AttachTo(Orbit orbit, Vector3 dir)
    {
        transform.SetParent( orbit.sectorRoot );
        transform.localPosition = dir.normalized * orbit.range;
        transform.localRotation = Quaternion.identity;

        orbit.system.sectors.Add( this );
    }

    public bool CanAddEncounter()
    {
        return !stayClear && encounters.Length == 0;
    }

    /// <summary>
    /// Nearest other sector with no encounter, first within this system and, only when none is
    /// found there, among all sectors of the world; stayClear is not checked here, and null comes
    /// back when every sector has an encounter.
    /// </summary>
    public Sector GetClosestSectorWithoutEncounter()
    {
        Sector closest = null;
        foreach ( Sector sector in system.sectors )
        {
            if ( sector != this && sector.encounters.Length == 0 && ( !closest || Vector3.Distance( transform.position, sector.transform.position ) < Vector3.Distance( transform.position, closest.transform.position ) ) )
            {
                closest = sector;
            }
        }

        if ( !closest )
        {
            foreach ( Sector sector in world.sectors )
            {
                if ( sector != this && sector.encounters.Length == 0 && ( !closest || Vector3.Distance( transform.position, sector.transform.position ) < Vector3.Distance( transform.position, closest.transform.position ) ) )
                {
                    closest = sector;
                }
            }
        }
        return closest;
    }

    public void Load(XmlElement elem)
    {
        name = elem.GetAttribute( "name" );
    }

    // Spawns the sector's content around the player
    IEnumerator Load()
    {
        // Clearing only drops references, so Unload must run before a reload, or earlier planets
        // and gates stay in the scene untracked.
        loaded.Clear();

        for ( int i = 0; i < planetPrefabs.Count; i++ )
        {
            Planet planet = Instantiate( planetPrefabs[i] );
            planet.sector = this;
            // Map offsets are scaled to world units: offset (2,0,1) with starMapToWorldScale 100
            // gives local position (200,0,100).
            planet.pos = planetPositions[i] * Game.gameVars.starMapToWorldScale;
            planet.transform.SetParent( StarMap.sectorRoot );
            planet.transform.localPosition = planet.pos;
            // Three factors: the prefab's own scale, the per-planet scale and the map-to-world
            // scale.
            planet.transform.localScale = planetPrefabs[i].transform.localScale * planetScales[i] * Game.gameVars.starMapToWorldScale;
            // Puts the new planet into the same warp state as the star map.
            if ( StarMap.warping ) planet.OnPlayerWarpBegin();
            else planet.OnPlayerWarpExit();
            loaded.Add( planet.gameObject );
        }

        foreach ( Route route in world.routes )
        {
            if ( route.A == this || route.B == this )
            {
                Sector target = ( route.A == this ) ? route.B : route.A;
                // The gate points from this system to the target's system, not between the
                // sectors, and sits 400 units out from sectorRoot's origin along that direction.
                Vector3 dir = ( target.system.transform.position - system.transform.position ).normalized;

                WarpGate gate = Instantiate( WorldBuilder.prefabs.warpGate );
                gate.name = target.system.name + " Gate";
                gate.route = route;
                gate.transform.SetParent( StarMap.sectorRoot );
                gate.transform.localPosition = dir * 400f;
                gate.transform.rotation = Quaternion.LookRotation( dir );
                loaded.Add( gate.gameObject );
            }
        }

        Game.asteroids.Load( orbit.asteroidType, StarMap.sectorRoot );

        foreach ( Encounter encounter in encounters )
        {
            encounter.Load();
        }

        // All the work runs before this single yield, in the coroutine's first step.
        yield return null;
    }

    public void Unload()
    {
        // Encounters are unloaded first; the null check skips spawned objects already destroyed
        // elsewhere.
        foreach ( Encounter encounter in encounters )
        {
            encounter.Unload();
        }

        foreach ( GameObject obj in loaded )
        {
            if ( obj )
                Destroy( obj );
        }
        loaded.Clear();
    }

    // Shows the sector's planets on the map
    public void LoadInMap()
    {
        // The copies are disabled so their Planet logic doesn't run; they sit at the sector's
        // world position plus the unscaled offset, under the orbit's fxRoot.
        for ( int i = 0; i < planetPrefabs.Count; i++ )
        {
            Planet planet = Instantiate( planetPrefabs[i] );
            planet.enabled = false;
            planet.transform.SetParent( orbit.fxRoot );
            planet.transform.position = transform.position + planetPositions[i];
            planet.transform.localScale = planetPrefabs[i].transform.localScale * planetScales[i];
            mapPlanets.Add( planet.gameObject );
        }
    }

    public void UnloadFromMap()
    {
        foreach ( GameObject obj in mapPlanets )
        {
            Destroy( obj );
        }
        mapPlanets.Clear();
    }
}
