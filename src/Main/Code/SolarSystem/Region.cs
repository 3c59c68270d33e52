/*
 * Describes a wedge of the map bounded by an angle range and a distance range around the origin on
 * the XZ plane. It also holds nebula settings, name affixes and the solar systems assigned to it.
 * SetFaction gives those systems to a faction and picks the faction's homeworld.
 */
using UnityEngine;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class Region : MonoBehaviour
{
    public NebulaColor nebulaColor;
    public float nebulaFrequency;

    public float minAngle;
    public float maxAngle = 90;
    public float minRange;
    public float maxRange = 1;


    public List<SolarSystem> systems = new List<SolarSystem>();

    public List<string> availablePostFixes = new List<string>();
    public List<string> availablePreFixes = new List<string>();

    public World world
    {
        get { return GetComponentInParent<World>(); }
    }

    public void SetFaction(Faction value)
    {
        // A null faction changes nothing. Otherwise every system gets the faction, and the
        // homeworld is a random sector of a random system.
        if (value)
        {
            foreach (var system in systems)
            {
                system.faction = value;
            }
            value.homeworld = Utility.GetRandom<SolarSystem>( systems ).sectors.GetRandom<Sector>();
        }
    }

    void OnDrawGizmos()
    {
        Vector3 p1 = new Vector3( Mathf.Sin( minAngle ), 0, Mathf.Cos( minAngle ) ) * minRange + Vector3.up * minAngle;
        Vector3 p2 = new Vector3( Mathf.Sin( maxAngle ), 0, Mathf.Cos( maxAngle ) ) * minRange + Vector3.up * minAngle;
        Vector3 p3 = new Vector3( Mathf.Sin( minAngle ), 0, Mathf.Cos( minAngle ) ) * maxRange + Vector3.up * minAngle;
        Vector3 p4 = new Vector3( Mathf.Sin( maxAngle ), 0, Mathf.Cos( maxAngle ) ) * maxRange + Vector3.up * minAngle;

        Debug.DrawLine( p1, p3, nebulaColor.front );
        Debug.DrawLine( p3, p4, nebulaColor.front );
        Debug.DrawLine( p4, p2, nebulaColor.front );
        Debug.DrawLine( p2, p1, nebulaColor.front );
    }

    public bool Contains(Vector3 mapPos)
    {
        Vector2 pos = new Vector2( mapPos.x, mapPos.z );
        // Angle from the +X axis toward +Z, shifted into [0, 2π) and compared in radians. For
        // example, (0, 0, 5) gives about 1.571 at distance 5.
        float angle = Mathf.Atan2( pos.y, pos.x ) - Mathf.Atan2( 0, 1 );
        if ( angle < 0 )
        {
            angle += 2 * Mathf.PI;
        }
        return angle >= minAngle && angle <= maxAngle && pos.magnitude >= minRange && pos.magnitude <= maxRange;
    }

    public bool Contains(SolarSystem system)
    {
        return Contains( system.transform.position );
    }
}
