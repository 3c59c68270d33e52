/*
 * Hazard encounter that pelts the sector with pooled projectile asteroids. Each time the player
 * leaves warp, the spawn coroutine is restarted, and Unload stops it. One random travel direction
 * is chosen per coroutine run, and every shot flies along it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AsteroidShowerEncounter : Encounter
{
    public ProjectileAsteroid prefab;
    public float cooldown = 5f;

    public override string description
    {
        get
        {
            return "Hazardous";
        }
    }

    private IEnumerator Spawn()
    {
        // Fixed for the whole coroutine, so all asteroids in one shower come from the same side.
        Vector3 direction = Random.onUnitSphere;
        while (true)
        {
            var ast = Pool.Pop(prefab.gameObject).GetComponent<ProjectileAsteroid>();
            // Damage scales with the player's hull: 10% of its maximum HP. For example, 2000 max
            // HP gives 200 per hit.
            ast.damage = Player.playerShip.hull.HPMax * 0.1f;
            ast.damageType = EDmgType.Kinetic;
            ast.transform.localScale = Vector3.one * Random.Range(0.1f, 0.25f);
            ast.transform.rotation = Quaternion.LookRotation(Random.onUnitSphere);
            ast.body.angularVelocity = Random.insideUnitSphere;
            // Speed is 500 times a factor from 0.5 to 1.5, so 250 to 750 along the shower
            // direction.
            ast.body.velocity = direction * 500f * Random.Range(0.5f, 1.5f);
            ast.transform.SetParent(StarMap.sectorRoot);
            // Spawned 5000 units back along the direction from a random ship, with a small
            // sideways spread of up to 100 units, so it flies towards that ship.
            ast.transform.localPosition = Utility.GetRandom(Ship.allShips).transform.position - direction * 5000f + Utility.OnDisk(1f) * 100f;
            yield return new WaitForSeconds(cooldown);
        }
    }

    public override void OnPlayerWarpExit()
    {
        // Stopping first prevents a second spawn loop from running when the player exits warp
        // again.
        StopAllCoroutines();
        StartCoroutine(Spawn());
    }

    public override void Unload()
    {
        base.Unload();
        StopAllCoroutines();
    }
}
