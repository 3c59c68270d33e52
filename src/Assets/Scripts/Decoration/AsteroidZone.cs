/*
 * Fills a sphere around the player with pooled rock or ice asteroids, then links random pairs of
 * them with asteroid chains. Load picks the prefab list from the asteroid type and takes the
 * largest ship radius as a clearance. It then pops asteroids until a fill share of the sphere's
 * volume is used up or the count cap is reached. LateUpdate keeps the zone centred on the player
 * during gameplay, and Combine static-batches everything placed under astRoot.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class AsteroidZone : MonoBehaviour
{
    public List<Asteroid> rockPrefabs;
    public List<Asteroid> icePrefabs;

    public float radius = 10000f;
    public float minDist = 1500f;

    [Range(0f, 0.25f)]
    public float fill = 0.1f;
    public int maxAsteroids = 25;
    public int minScale = 1, maxScale = 3;

    [SerializeField]
    Transform astRoot;

    public void Load(EAsteroidType type, Transform root)
    {
        List<Asteroid> roidList = new List<Asteroid>();

        // Stays null for any type other than Rock or Ice, in which case Load only computes the
        // ship clearance and spawns nothing.
        List<Asteroid> roids = null;
        if (type == EAsteroidType.Rock)
        {
            roids = rockPrefabs;
        }
        else if (type == EAsteroidType.Ice)
        {
            roids = icePrefabs;
        }
        // The largest radius among all ships is added to the spawn clearance and passed to
        // LinkWith, so neither asteroids nor their links crowd the centre where ships are.
        float maxShipRadius = 0f;
        foreach (var ship in Ship.allShips)
        {
            maxShipRadius = Mathf.Max(maxShipRadius, ship.radius);
        }
        if (roids != null)
        {
            // Sphere volume budget. For example, a radius of 10000 gives about 4.19e12, and a fill
            // of 0.1 leaves about 4.19e11 for asteroids to consume.
            float volume = (4f * Mathf.PI * Mathf.Pow(radius, 3f)) / 3f;
            float roidVolume = volume * fill;
            astRoot = Utility.AddChild(root, "Asteroids").transform;
            int count = 0;
            while (roidVolume > 0f && count <= maxAsteroids)
            {
                var ast = Pool.Pop(Utility.GetRandom(roids).gameObject).GetComponent<Asteroid>();
                ast.name = ast.name.Replace("(Clone)", string.Empty);
                // Random.Range with ints excludes the upper bound, hence maxScale + 1. For
                // example, min 1 and max 3 yield a scale of 1, 2 or 3.
                ast.transform.localScale = Vector3.one * Random.Range(minScale, maxScale + 1);
                roidVolume -= ast.volume;
                count++;
                // Pooled asteroids may keep their old collider state, so it is matched to whether
                // a warp is currently running.
                if (StarMap.warping) ast.OnPlayerWarpBegin();
                else ast.OnPlayerWarpExit();
                ast.transform.SetParent(astRoot);
                // A random direction pushed out past minDist, the ship clearance and the
                // asteroid's own radius, plus a random offset anywhere within the zone radius.
                ast.transform.localPosition = Random.onUnitSphere * (minDist + maxShipRadius + ast.radius) + Random.insideUnitSphere * radius;
                ast.transform.rotation = Quaternion.LookRotation(Random.onUnitSphere);
                roidList.Add(ast);
            }

            // Each asteroid links with one random partner from the same list. Picking itself is a
            // no-op because LinkWith returns early.
            foreach (var item in roidList)
            {
                Asteroid other = Utility.GetRandom(roidList);
                item.LinkWith(other, maxShipRadius);
            }
        }
    }

    void LateUpdate()
    {
        if (Game.level == Level.Game)
            transform.position = Player.instance.transform.position;
    }

    public void Combine()
    {
        if (astRoot)
        {
            // Static batching merges the meshes under astRoot. It does nothing if Load never
            // created the root.
            StaticBatchingUtility.Combine(astRoot.gameObject);
        }
    }
}
