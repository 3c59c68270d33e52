using UnityEngine;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class Sun : MonoBehaviour
{
    // Map representation of the system
    public GameObject miniPrefab;

    // Orbits created around this kind of sun (max excluded)
    public int minOrbits = 3;
    public int maxOrbits = 8;

    // Asteroid belts
    public bool enableAsteroids = true;
    public bool rock = true;
    public bool ice = false;

    public List<Encounter> extraEncounters = new List<Encounter>();
    public List<Encounter> extraFlavourEncounters = new List<Encounter>();

    // Trailing FX in sectors without asteroids
    public ClampedParticleSystem backgroundFX;

    public float gravityModifier = 1f;

    // Visible spheres of the star (flares are parented to the first)
    public Transform[] spheres = new Transform[0];
}
