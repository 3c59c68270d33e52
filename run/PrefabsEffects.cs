// Effects: particle FX, explosions, debris, the damage smoke, edge lights, block text, the shipyard prop.
using UnityEngine;
using UnityEngine.UI;

public static partial class Prefabs
{
	static void BuildEffects()
	{
		// The second argument marks the effect as having debris; with 1, the last listed system
		// ("Bits" for Hit FX and Death FX) becomes its debris system.
		warpChargeFX = MakeFX("Warp Charge FX", 0, "Glow", "Streaks");
		hitFX = MakeFX("Hit FX", 1, "Flash", "Sparks", "Bits");
		deathFX = MakeFX("Death FX", 1, "Flash", "Smoke", "Bits");
		empFX = MakeFX("EMP FX", 0, "Arcs", "Glow");
		warmupFX = MakeFX("Warp Warmup FX", 0, "Glow", "Streaks");
		gasFX = MakeFX("Nerve Gas FX", 0, "Gas");
		massBombFX = MakeFX("Mass Bomb FX", 0, "Flash", "Shockwave");
		redirectFX = MakeFX("Redirect FX", 0, "Flash");
		boardingWarpFX = MakeFX("Boarding Warp FX", 0, "Streaks");

		shipExplosion = MakeExplosion("Ship Explosion");
		missileExplosion = MakeExplosion("Missile Explosion");
		mineExplosion = MakeExplosion("Mine Explosion");
		empBlast = MakeExplosion("EMP Blast");

		debris.Add(MakeDebris("Debris A", cubeMesh));
		debris.Add(MakeDebris("Debris B", slopeMesh));
		debris.Add(MakeDebris("Debris C", cornerOutMesh));

		// The damage smoke prefab is a bare particle system on its root.
		GameObject smoke = Prefab("Damage Smoke");
		shipDamageFX = smoke.AddComponent<ParticleSystem>();

		shipEdgeLight = Prefab("Edge Light");
		// A small cube, 0.075 units across, with a point light reaching 4 units.
		shipEdgeLight.transform.localScale = Vector3.one * 0.075f;
		AddMesh(shipEdgeLight, cubeMesh, edgeLightMaterial);
		Light light = shipEdgeLight.AddComponent<Light>();
		light.range = 4;

		GameObject text = UIPrefab("Ship Text");
		shipText = text.AddComponent<Canvas>();
		Wiring.Child<Text>(text.transform, "Text");

		GameObject yard = Prefab("Shipyard");
		yard.layer = ShipPart.SHIP_LAYER;
		// The trigger box and the Bounds mesh have the same 60 x 40 x 120 size; the Frame is that
		// footprint flattened to 2 units high.
		BoxCollider bounds = yard.AddComponent<BoxCollider>();
		bounds.size = new Vector3(60, 40, 120);
		bounds.isTrigger = true;
		MeshChild(yard.transform, "Frame", cubeMesh, shipMaterial, Vector3.zero, new Vector3(60, 2, 120));
		shipyard = yard.AddComponent<Shipyard>();
		shipyard.boundsRoot = MeshChild(yard.transform, "Bounds", cubeMesh, fxMaterial, Vector3.zero, new Vector3(60, 40, 120)).gameObject;
		// The bounds display starts hidden.
		shipyard.boundsRoot.SetActive(false);
	}

	// A particle effect: one system per name; with `bits` above 0 the last of them is its debris system.
	static FX MakeFX(string name, int bits, params string[] systems)
	{
		GameObject go = Prefab(name);
		FX fx = go.AddComponent<FX>();
		ParticleSystem[] all = new ParticleSystem[systems.Length];
		for (int i = 0; i < systems.Length; i++)
			all[i] = Particles(go.transform, systems[i]);
		// Any bits value above 0 has the same effect: a one-element array holding the last system.
		// Otherwise the array is empty, never null.
		ParticleSystem[] debrisSystems = new ParticleSystem[0];
		if (bits > 0)
			debrisSystems = new[] { all[systems.Length - 1] };
		fx.bits = debrisSystems;
		return fx;
	}

	static Explosion MakeExplosion(string name)
	{
		GameObject go = Prefab(name);
		Explosion e = go.AddComponent<Explosion>();
		// The Fireball, Shockwave and Boom children are not stored in any Explosion field here.
		Particles(go.transform, "Fireball");
		Particles(go.transform, "Shockwave");
		Sound(go.transform, "Boom");
		return e;
	}

	static ShipDebris MakeDebris(string name, Mesh mesh)
	{
		GameObject go = Prefab(name);
		AddMesh(go, mesh, shipMaterial);
		// Debris gets a dynamic body without gravity or drag.
		AddBody(go, false);
		return go.AddComponent<ShipDebris>();
	}
}
