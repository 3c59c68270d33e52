/*
 * Represents one orbit ring of a solar system; its range sizes a CircleFX ring. An asteroid type
 * other than None fills the ring with rocks, and with dust while the orbit is young, when it is
 * loaded into the map. LoadInMap builds these effects under fxRoot, loads every Sector under
 * sectorRoot and shows the ring in the system's faction color. UnloadFromMap reverses this. Awake
 * fills circle, which the range and asteroidType setters use.
 */
using UnityEngine;
using System.Xml;

[DisallowMultipleComponent]
public class Orbit : MonoBehaviour 
{
    public Transform sectorRoot;
    public Transform fxRoot;
    int _range;
    EAsteroidType _asteroidType = EAsteroidType.None;

    public CircleFX circle;

    public float age;

    public SolarSystem system{
        get { return GetComponentInParent<SolarSystem>(); }
    }

    public int range
    {
        set
        {
            _range = value;
            circle.radius = value;
        }
        get { return _range; }
    }

    public EAsteroidType asteroidType
    {
        set
        {
            _asteroidType = value;
            // Asteroid orbits hide the ring line; LoadInMap turns it back on at its end.
            if ( _asteroidType != EAsteroidType.None )
            {
                circle.lineRenderer.enabled = false;
            }
        }
        get { return _asteroidType; }
    }

    public void LoadInMap()
    {
        if ( asteroidType != EAsteroidType.None )
        {
            GameObject rockPrefab = WorldBuilder.mapPrefabs.mapRock;
            if (asteroidType == EAsteroidType.Ice)
            {
                rockPrefab = WorldBuilder.mapPrefabs.mapIce;
            }

            // DENSITY
            float rockRadius = 5;            
            // Angular step between rocks, 1/(5π·range·width). For example, range 100 and width 10
            // give about 6.4e-5 radians, so the loop places about 98,700 rocks. A zero range or
            // width makes the step infinite, which places a single rock.
            float weight = Mathf.PI/(rockRadius * Mathf.PI * Mathf.PI * range * Game.gameVars.mapAsteroidFieldWidth);

            float angle = 0;
            while ( angle < Mathf.PI * 2 )
            {
                float distance = UnityEngine.Random.Range( range - Game.gameVars.mapAsteroidFieldWidth, range + Game.gameVars.mapAsteroidFieldWidth );

                var rockObject = Instantiate( rockPrefab );
                rockObject.transform.parent = fxRoot;
                rockObject.transform.localPosition = new Vector3( Mathf.Sin( angle ), 0, Mathf.Cos( angle ) ) * distance;
                rockObject.transform.localPosition += Vector3.up * UnityEngine.Random.Range( -1f, 1f ) * 0.25f;
                rockObject.transform.localRotation = Quaternion.LookRotation( UnityEngine.Random.insideUnitSphere );
                angle += weight;
            }

            fxRoot.gameObject.AddComponent< CombineChildren >();
            fxRoot.gameObject.layer = rockPrefab.layer;

            // Dust is added only while age is under 0.5. For example, range 20 scales it by 20 and
            // allows 300 particles. The dust is registered in system.dustFX.
            if (age < 0.5f)
            {
                ParticleSystem dust = WorldBuilder.mapPrefabs.mapDust;
                if ( asteroidType == EAsteroidType.Ice )
                {
                    dust = WorldBuilder.mapPrefabs.mapIceDust;
                }

                dust = Instantiate( dust );
                dust.transform.parent = system.transform;
                dust.transform.localPosition = Vector3.zero;
                dust.transform.localScale = range * Vector3.one;
                dust.maxParticles = range*15;

                system.dustFX.Add( dust.gameObject );
            }
        }

        var sectors = sectorRoot.GetComponentsInChildren<Sector>();
        foreach ( Sector sector in sectors )
        {
            sector.LoadInMap();
        }

        circle.lineRenderer.enabled = true;
        if ( system.faction ) 
        {
            circle.lineRenderer.SetColors( system.faction.color, system.faction.color );
        }
        else
        {
            circle.lineRenderer.SetColors( Color.blue, Color.blue );
        }
    }

    public void UnloadFromMap()
    {
        var sectors = sectorRoot.GetComponentsInChildren<Sector>();
        foreach ( Sector sector in sectors )
        {
            sector.UnloadFromMap();
        }

        Destroy( fxRoot.gameObject );
        // A fresh FX child replaces the destroyed one, so a later LoadInMap has a root to fill.
        fxRoot = Utility.AddChild( transform, "FX" );

        circle.lineRenderer.enabled = false;
    }

    void Awake()
    {
        circle = this.GetOrAddComponent<CircleFX>();
    }

    public void Load(XmlElement elem)
    {
        range = int.Parse( elem.GetAttribute( "range" ) );
        age = float.Parse( elem.GetAttribute( "age" ) );
        // The attribute must name an EAsteroidType value, or Enum.Parse throws.
        asteroidType = (EAsteroidType)System.Enum.Parse( typeof( EAsteroidType ), elem.GetAttribute( "asteroidType" ) );
    }

    public bool Contains(float dist)
    {
        // Compares dist with range using a tolerance of 1, through Utility.Approximately.
        return Utility.Approximately( dist, range, 1 );
    }
}
