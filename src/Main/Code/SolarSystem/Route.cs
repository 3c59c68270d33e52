/*
 * Joins two sectors: Link stores both ends, names the route after them, files it under the first
 * sector's world, makes the sectors warp-gate targets and their systems neighbours of each other,
 * and draws a line between them, so Awake must have set the line first.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class Route : MonoBehaviour
{
    [SerializeField]
    Sector _a;
    [SerializeField]
    Sector _b;

    LineRenderer line;

    public Sector A
    {
        get { return _a; }
    }

    public Sector B
    {
        get { return _b; }
    }

    void Awake()
    {
        line = this.GetOrAddComponent<LineRenderer>();
    }

    public void Link(Sector a, Sector b)
    {
        _a = a;
        _b = b;
        name = a.fullName + " - " + b.fullName;

        World world = a.world;
        transform.SetParent( world.routeRoot );
        world.routes.Add( this );

        // These lists are appended without a check, so linking the same pair twice lists each end
        // twice.
        a.warpGateTargets.Add( b );
        b.warpGateTargets.Add( a );
        a.system.neighbours.Add( b.system );
        b.system.neighbours.Add( a.system );

        line.SetVertexCount( 2 );
        line.SetPosition( 0, a.transform.position );
        line.SetPosition( 1, b.transform.position );
        line.SetColors( WorldBuilder.materials.routeColor, WorldBuilder.materials.routeColor );
    }
}
