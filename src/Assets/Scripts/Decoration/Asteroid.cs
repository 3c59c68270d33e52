/*
 * Scene asteroid that can spawn a curved chain of smaller "link" asteroids between itself and
 * another asteroid. The zone loader scales and places each asteroid, then calls LinkWith on random
 * pairs. OnPlayerWarpBegin and OnPlayerWarpExit switch the collider off and back on. radius and
 * volume scale their base sizes by the current transform, so they are only meaningful after
 * localScale has been set.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(PoolObject))]
public class Asteroid : MonoBehaviour
{
    [SerializeField]
    Asteroid[] linkAsteroidPrefabs;
    public MeshFilter mesh;
    public Collider collider;

    [SerializeField]
    float maxLinkDistance = 500f;
    [SerializeField]
    float linkAsteroidPerDistanceUnit = 0.05f;
    [SerializeField]
    int maxLinkAsteroids = 25;
    [SerializeField]
    float baseRadius = 1f;

    /// <summary>
    /// Uses only the x scale, so this assumes the asteroid is scaled uniformly. For example, a
    /// baseRadius of 1 at scale 3 gives 3.
    /// </summary>
    public float radius
    {
        get
        {
            return baseRadius * transform.localScale.x;
        }
    }
    /// <summary>
    /// Volume of the mesh's axis-aligned bounding box times all three scale factors, not a sphere
    /// volume. For example, 2×2×2 bounds at scale 3 give 8 × 27 = 216.
    /// </summary>
    public float volume
    {
        get
        {
            return mesh.sharedMesh.bounds.size.x * mesh.sharedMesh.bounds.size.y * mesh.sharedMesh.bounds.size.z
                * transform.localScale.x * transform.localScale.y * transform.localScale.z;
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.position, baseRadius * transform.localScale.x);
    }

    public void OnPlayerWarpBegin()
    {
        collider.enabled = false;
    }

    public void OnPlayerWarpExit()
    {
        collider.enabled = true;
    }

    public void LinkWith(Asteroid other, float minDistFromSectorCenter)
    {
        if (other == this) return;
        // Both asteroids must offer link prefabs, because the chain is built only from this
        // asteroid's list but an empty list on either side skips the link.
        if (linkAsteroidPrefabs.Length == 0 || other.linkAsteroidPrefabs.Length == 0) return;
        var linkvector = (other.transform.localPosition - transform.localPosition);
        // Gap between the two surfaces rather than between the centres, so overlapping or touching
        // asteroids (distance <= 0) never link.
        var distance = linkvector.magnitude - radius - other.radius;
        if (distance <= 0) return;
        if (distance > maxLinkDistance) return;

        // Start and end points lie on each asteroid's surface along the line that joins them.
        var start = transform.localPosition + linkvector.normalized * radius;
        var end = other.transform.localPosition - linkvector.normalized * other.radius;

        // Chain length grows with the gap and is capped. For example, a 300-unit gap at 0.05 per
        // unit gives 15 asteroids, and 600 units would give 30, which is capped to 25.
        var asts = Mathf.RoundToInt(distance * linkAsteroidPerDistanceUnit);
        asts = Mathf.Min(asts, maxLinkAsteroids);
        if (asts < 0)
        {
            Debug.LogWarning("Asteroid is too close - total asteroids below 0", this);
            return;
        }

        // All link asteroids go under a new child of this asteroid's parent, so their local
        // positions share the space the start and end points were computed in.
        var parent = Utility.AddChild(transform.parent, "Asteroid Link").transform;
        // Sideways offset direction, perpendicular to both the link and this asteroid's up axis,
        // with a length of one radius.
        var height = Vector3.Cross(linkvector.normalized, transform.up).normalized * radius;
        for (int i = 0; i < asts; i++)
        {
            // prog runs from 0 up to but not including 1, so no link asteroid is placed exactly on
            // the end surface.
            var prog = (float)i / asts;
            var point = Vector3.Lerp(start, end, prog);
            // Triangle-shaped bow: the offset rises from 0 at the start to a full radius at prog
            // 0.5, then falls back towards 0. For example, prog 0.25 gives half the height.
            if (prog <= 0.5f)
            {
                point += height * Mathf.Lerp(0f, 1f, prog * 2f);
            }
            else
            {
                point += height * Mathf.Lerp(1f, 0f, (prog - 0.5f) * 2f);
            }
            // Random jitter of up to half this asteroid's radius keeps the chain from looking like
            // a perfect arc.
            point += Random.onUnitSphere * Random.Range(0f, radius * 0.5f);
            var linkAsteroid = Instantiate(Utility.GetRandom(linkAsteroidPrefabs));

            linkAsteroid.name = linkAsteroid.name.Replace("(Clone)", "(Link)");

            linkAsteroid.transform.SetParent(parent);
            linkAsteroid.transform.localPosition = point;
            linkAsteroid.transform.localRotation = Quaternion.LookRotation(Random.onUnitSphere);
            linkAsteroid.transform.localScale = Random.Range(1f, 2f) * Vector3.one;

            // Link asteroids that land within minDistFromSectorCenter plus their own radius of the
            // link parent's origin are pushed outward along their direction by
            // minDistFromSectorCenter.
            if (linkAsteroid.transform.localPosition.magnitude < minDistFromSectorCenter + linkAsteroid.radius)
            {
                linkAsteroid.transform.localPosition += linkAsteroid.transform.localPosition.normalized * minDistFromSectorCenter;
            }
        }
    }
}
