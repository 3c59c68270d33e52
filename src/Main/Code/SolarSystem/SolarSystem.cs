/*
 * Holds one star system's orbits, sectors, neighbouring systems and map dust. Load with an
 * XmlElement reads name, faction and position and adds the mini sun under this object; the
 * parameterless Load builds the background star as StarMap.sun, which Unload destroys. LoadInMap
 * and UnloadFromMap share one flag, so the orbits' map content is built and freed once each.
 * Simulate and RefreshQuestMarkers walk every sector's encounters.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

[DisallowMultipleComponent]
public class SolarSystem : MonoBehaviour
{
    [SerializeField]
    Sun _sunPrefab;
    [SerializeField]
    GameObject _miniSun;
    [SerializeField]
    Faction _faction;

    public Transform orbitRoot;
    public List<Orbit> orbits = new List<Orbit>();
    public List<Sector> sectors = new List<Sector>();
    public List<SolarSystem> neighbours = new List<SolarSystem>();

    // Map dust of the asteroid belts
    public List<GameObject> dustFX = new List<GameObject>();

    public GameObject questMarker;

    Sun sun;
    bool loadedInMap;

    public Sun sunPrefab
    {
        get { return _sunPrefab; }
        set { _sunPrefab = value; }
    }

    public GameObject miniSun
    {
        get { return _miniSun; }
        set { _miniSun = value; }
    }

    public Faction faction
    {
        get { return _faction; }
        set { _faction = value; }
    }

    public World world
    {
        get { return GetComponentInParent<World>(); }
    }

    public Region region
    {
        get { return GetComponentInParent<Region>(); }
    }

    public IEnumerable<Encounter> encounters
    {
        get { return GetComponentsInChildren<Encounter>(); }
    }

    public Sector GetClosestSector(Vector3 pos)
    {
        Sector closest = null;
        foreach ( Sector sector in sectors )
        {
            // The first sector is taken while closest is still null; a later one replaces it only
            // when strictly nearer, so a tie keeps the earlier sector and an empty list returns
            // null.
            if ( !closest || Vector3.Distance( pos, sector.transform.position ) < Vector3.Distance( pos, closest.transform.position ) )
            {
                closest = sector;
            }
        }
        return closest;
    }

    public void Load(XmlElement elem)
    {
        name = elem.GetAttribute( "name" );
        // List.Find gives null when no enabled faction has this name.
        faction = Game.instance.enabledFactions.Find( x => x.name == elem.GetAttribute( "faction" ) );

        XmlElement position = elem["Position"];
        // Invariant culture keeps the decimal point a dot on any locale; without a Position
        // element, position is null and this line throws.
        transform.position = new Vector3( float.Parse( position.GetAttribute( "x" ), CultureInfo.InvariantCulture ), float.Parse( position.GetAttribute( "y" ), CultureInfo.InvariantCulture ), float.Parse( position.GetAttribute( "z" ), CultureInfo.InvariantCulture ) );

        // sunPrefab must be assigned before this call, since the mini sun comes from its
        // miniPrefab.
        miniSun = Instantiate( sunPrefab.miniPrefab, transform.position, transform.rotation );
        miniSun.transform.SetParent( transform );
    }

    // Creates the system's star in the background
    public void Load()
    {
        // While warping, the previous star is not destroyed here, but StarMap.sun is still
        // replaced below.
        if ( StarMap.sun && !StarMap.warping )
        {
            Destroy( StarMap.sun.gameObject );
        }

        sun = Instantiate( sunPrefab );
        sun.name = sunPrefab.name;
        sun.transform.SetParent( Roots.instance.backgroundSystem );
        // The star sits opposite the current map sector's offset, scaled to world units: a sector
        // at local (10, 0, 0) with a scale of 100 puts the star at (-1000, 0, 0).
        sun.transform.localPosition = -StarMap.sector.transform.localPosition * Game.gameVars.starMapToWorldScale;
        StarMap.sun = sun;
    }

    public void Unload()
    {
        if ( sun )
        {
            Destroy( sun.gameObject );
        }
    }

    public void LoadInMap()
    {
        // The flag makes a repeat call do nothing, so orbits are not loaded twice; UnloadFromMap
        // checks it the other way round.
        if ( loadedInMap )
        {
            return;
        }
        loadedInMap = true;

        foreach ( Orbit orbit in orbits )
        {
            orbit.LoadInMap();
        }
    }

    public void UnloadFromMap()
    {
        if ( !loadedInMap )
        {
            return;
        }
        loadedInMap = false;

        foreach ( Orbit orbit in orbits )
        {
            orbit.UnloadFromMap();
        }

        foreach ( GameObject dust in dustFX )
        {
            Destroy( dust );
        }
        // Clearing the list keeps OnMapOpen and OnMapClose from touching destroyed objects.
        dustFX.Clear();
    }

    public void Simulate()
    {
        foreach ( Sector sector in sectors )
        {
            foreach ( Encounter encounter in sector.encounters )
            {
                encounter.Simulate();
            }
        }
    }

    public void RefreshQuestMarkers()
    {
        bool systemMarker = false;
        foreach ( Sector sector in sectors )
        {
            bool sectorMarker = false;
            foreach ( Encounter encounter in sector.encounters )
            {
                // Using |= rather than breaking early visits every encounter; a sector shows its
                // marker if any of its encounters does, and the system shows its marker if any
                // sector does.
                sectorMarker |= encounter.showMarker;
            }
            sector.questMarker.SetActive( sectorMarker );
            systemMarker |= sectorMarker;
        }
        questMarker.SetActive( systemMarker );
    }

    // Map dust only plays while the map is open
    void OnMapOpen()
    {
        foreach ( GameObject dust in dustFX )
        {
            dust.SetActive( true );
        }
    }

    void OnMapClose()
    {
        foreach ( GameObject dust in dustFX )
        {
            dust.SetActive( false );
        }
    }
}
