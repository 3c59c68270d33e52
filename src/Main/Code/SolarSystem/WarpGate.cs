/*
 * Tags each gate Warpgate and keeps a static list of the enabled gates, each holding the route it
 * leads along; Sector's loader spawns them.
 */
using UnityEngine;
using System.Collections.Generic;

[DisallowMultipleComponent]
[RequireComponent(typeof(SphereCollider))]
public class WarpGate : MonoBehaviour
{
    public static List<WarpGate> allWarpgates = new List<WarpGate>();

    public Route route;

    void Awake()
    {
        tag = "Warpgate";
    }

    void OnEnable()
    {
        if ( !allWarpgates.Contains( this ) )
            allWarpgates.Add( this );
    }

    void OnDisable()
    {
        allWarpgates.Remove( this );
    }
}
