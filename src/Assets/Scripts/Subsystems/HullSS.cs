/*
 * Handles a ship hull's damage, damage effects and sounds as a subsystem. Incoming damage is
 * scaled by hit direction and armor before it lowers HP, then it is passed on to the ship and its
 * controller. Each OnUpdate adds or removes lasting damage particle effects so that their count
 * tracks missing HP, and it fades the grinding sound. Effect positions come from raycasts against
 * random hull parts. OnExplode detaches and enlarges the particles so they can outlive the ship.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HullSS : Subsystem {

	public Transform fxRoot;
	public Transform blockRoot;
	public MeshRenderer renderer;
	public Mesh mesh;
	public Material edgeLightMaterial;
	public MeshRenderer edgeLightRenderer;

	#region Sound

	[Header("Sound")]
	public AudioSource hullImpactSound;
	public AudioSource hullGrindSound;
	public void OnHullImpact() {
		if (Game.level != Level.None) { hullImpactSound.Play(); }
	}
	/// <summary>
	/// Each call resets the volume to 0.3. OnUpdate then lowers it by twice the fixed timestep per
	/// update and disables the source at zero, so with a step of 0.02 the sound dies about eight
	/// updates after the last call.
	/// </summary>
	public void StartGrind() {
		if (!hullGrindSound.enabled && Game.level != Level.None) { 
			hullGrindSound.enabled = true;
			hullGrindSound.Play();
		}
		hullGrindSound.volume = 0.3f;
	}

	#endregion

	#region Graphics

	[Header("Particles")]
	public GameObject particleRoot;
	public ParticleSystem bits;
	public ParticleSystem flash;
	public ParticleSystem fire;
	public ParticleSystem smoke;
	public ParticleSystem distort;
	public ParticleSystem sparks;
	/// <summary>
	/// Only the bits and flash emitters take the new mesh as their emission shape.
	/// </summary>
	public void SetMesh(Mesh m) {
		ParticleSystem.ShapeModule shape = bits.shape;
		shape.mesh = m;

		shape = flash.shape;
		shape.mesh = m;

		this.mesh = m;
	}

	public List<ParticleSystem> damageFX = new List<ParticleSystem>();
	private bool _dmgFXEnabled = true;
	/// <summary>
	/// Setting this toggles emission on every existing damage effect; effects created later in
	/// OnUpdate copy the current value.
	/// </summary>
	public bool dmgFXEnabled {
		get { return _dmgFXEnabled; }
		set {
			_dmgFXEnabled = value;
			foreach (var ps in damageFX) {
				ParticleSystem.EmissionModule em = ps.emission;
				em.enabled = value;
			}
		}
	}
	
	public int maxDmgFX = 25;
	/// <summary>
	/// One effect per 100 missing HP, up to maxDmgFX; for example, HPMax 1000 with HP 650 gives 3.
	/// </summary>
	private int dmgFXTargetCount {
		get { return Mathf.Min((int)((HPMax - HP) / 100f), maxDmgFX); }
	}
	
	/// <summary>
	/// Emit particles from the flash system.
	/// Count determines how many particles to emit.
	/// </summary>
	public void EmitParticles(int count) {
		flash.Emit(count);
	}
	public void EmitParticles(Vector3 position) {
		var emitParam = new ParticleSystem.EmitParams();
		emitParam.position = position;
		flash.Emit(emitParam, 1);
	}

	/// <summary>
	/// Emit count particles, each from a random point on the surface of the hull.
	/// </summary>
	public void EmitParticlesSurface(int count = 1) {
		for (int i = 0; i < count; i++) {
			Vector3 pos = GetRandomPointOnSurface();
			// Zero is the miss marker from GetRandomPointOnSurface, so a real hit exactly at the
			// world origin is skipped too.
			if (pos != Vector3.zero) { 
				EmitParticles(pos);
				if (Game.level != Level.None && Game.library.shipExplosionSoundB) {
					AudioSource soundSource = Pool.Pop(Game.library.shipExplosionSoundB.gameObject, pos, Quaternion.identity).GetComponent<AudioSource>();
					// Random pitch keeps repeated explosion sounds from sounding identical.
					soundSource.pitch = Random.Range(0.75f, 1.25f);
					soundSource.Play();

					//if in viewScreen, shake camera
					if (Vector3.Distance(pos, Cameras.main.transform.position) < ship.radius*3)
						Cameras.mouseOrbit.Shake(100);
				}
			}
		}

		
	}

	/// <summary>
	/// Casts a ray from a random direction toward a random hull part and returns the hit point, or zero if nothing was hit.
	/// </summary>
	public Vector3 GetRandomPointOnSurface() {
		ShipPart sp = ship.hullParts.GetRandom();
		// The ray starts 1000 units out and its 2000-unit reach passes the part's center from any
		// direction; only that part's collider is tested.
		Vector3 dir = Random.insideUnitSphere.normalized * 1000;
		Vector3 dest = sp.transform.position;
		Ray ray = new Ray(dest + dir, -dir);
		RaycastHit hit;
		
		if (sp.GetComponent<Collider>().Raycast(ray, out hit, 2000)) {
			return hit.point;
		} else {
			return Vector3.zero;
		}
	}
	public void OnExplode() {
		// Reparenting away from the ship keeps the particles alive after the ship goes. Local
		// simulation makes existing particles move with the detached root, which is destroyed
		// after 20 seconds.
		particleRoot.transform.SetParent(ship.transform.parent);
		flash.startSize *= 4; flash.simulationSpace = ParticleSystemSimulationSpace.Local;
		fire.startSize *= 4; fire.simulationSpace = ParticleSystemSimulationSpace.Local;
		smoke.startSize *= 4; smoke.simulationSpace = ParticleSystemSimulationSpace.Local;
		distort.startSize *= 4; distort.simulationSpace = ParticleSystemSimulationSpace.Local;
		sparks.startSize *= 4; sparks.simulationSpace = ParticleSystemSimulationSpace.Local;
		fire.startLifetime *= 3;
		smoke.startLifetime *= 3;
		// The burst grows with ship category, so index 2 emits 9 flash particles.
		EmitParticles((int)((ship.category.index+1) * 3f));

		Destroy(particleRoot, 20);
	}

	[Range(0, 0.5f)]
	public float dmgThresholdA = 0.33f;

	#region Updaters
	
	internal override void OnAwake ()
	{
		base.OnAwake();
		// The hull works on its own copy of the material, so tinting it does not change the asset
		// it was made from.
		edgeLightMaterial = new Material(edgeLightMaterial);
	}
	internal override void OnUpdate(){
		base.OnUpdate();
		// A positive difference adds effects. A failed raycast just skips one, and the next update
		// tries again because the count is still short.
		int diff = dmgFXTargetCount - damageFX.Count;
		if (diff > 0) { //create damageFX
			for (int i=0; i < diff; i++) {
				//get random point on surface
				Vector3 point = Random.onUnitSphere;
				RaycastHit hit;
				ShipPart sp = ship.hullParts.GetRandom();
				// The ray starts one radius out from the part's center and reaches two radii, so
				// it can cross the part from the chosen direction.
				if (sp && sp.GetComponent<Collider>().Raycast(new Ray(sp.transform.position + point * ship.radius, -point), out hit, ship.radius * 2f)) {
					ParticleSystem newDmgFX = Instantiate(Game.library.shipDamageFX, hit.point, Quaternion.identity);
					newDmgFX.transform.SetParent(fxRoot);
					newDmgFX.Play();
					ParticleSystem.EmissionModule em = newDmgFX.emission;
					em.enabled = dmgFXEnabled;

					damageFX.Add(newDmgFX);
				}

			}
		} else if (diff < 0) { 
			for (int i=0; i < Mathf.Abs(diff); i++) {
				if (damageFX.Count <= 0) { break; }
				// The newest effect goes first; emission stops and the object is destroyed after
				// one particle lifetime, so live particles can fade out.
				ParticleSystem fx = damageFX[damageFX.Count-1];
				ParticleSystem.EmissionModule em = fx.emission;
				em.enabled = false;
				Destroy(fx.gameObject, fx.startLifetime);
				damageFX.RemoveAt(damageFX.Count-1);
			}
		}

		if (hullGrindSound.enabled) { 
			hullGrindSound.volume = Mathf.MoveTowards(hullGrindSound.volume, 0, Time.fixedDeltaTime * 2f);
			// The source is disabled at zero, which lets StartGrind's enabled check start it
			// again.
			if (hullGrindSound.volume <= 0) { hullGrindSound.enabled = false; }
		}
	}
	#endregion

	public override void OnWarpBegin ()
	{
		base.OnWarpBegin ();
		dmgFXEnabled = false;
	}
	public override void OnWarpExit ()
	{
		base.OnWarpExit ();
		dmgFXEnabled = true;
	}

	/// <summary>
	/// Player warps reuse this hull's own warp handling, which only toggles damage-effect emission.
	/// </summary>
	public override void OnPlayerWarpBegin ()
	{
		OnWarpBegin();
	}
	public override void OnPlayerWarpExit ()
	{
		OnWarpExit();
	}


	#endregion

	#region Damage

	public override void OnDamageReceived(DamageEvent dmgEvent) {
		float dmg = dmgEvent.damage;
		
		// Bias is the cosine between the force and the ship's forward. Above 0.75 the force pushes
		// forward, so the hit came from behind; below -0.75 the hit came from the front, as in a
		// head-on blow at -1.
		float bias = Vector3.Dot(dmgEvent.force.normalized, ship.transform.forward);
		
		if (bias > 0.75f) { //colliding with back
			dmg *= 1-ship.statBonus.backDef;
		} else if (bias < -0.75f) { //colliding with front
			dmg *= 1-ship.statBonus.frontDef;
		}
		
		//armor
		HP -= dmg * (1 - Mathf.Min(0.9f, ship.statBonus.resistance[(int)dmgEvent.damageType]));

		ship.ImpactDamage(dmgEvent.force);

		ship.controller.OnDamageReceived(dmgEvent);
	}

	public float dmgBlocked {
		get {
			if (HPPercent > 0.5f) { return 1; }
			if (HPPercent > dmgThresholdA) { return 0.75f; }
			return 0.5f;
		}
	}

	#endregion

	public void OnEditBegin() {
		renderer.enabled = false;
	}

	public void OnEditEnd() {
		renderer.enabled = true;
		mesh.RecalculateBounds();

		//resize particles
		float length = Mathf.Clamp(ship.radius * 1, 3, 40) * Random.Range(1, 1.25f);
		flash.startSize = length * 3;
		fire.startSize = length;
		smoke.startSize = length * 1.1f;
		distort.startSize = length * 3;
		sparks.startSize = length * 2;
	}

	public void SetEdgeLightColors(Color col) {
		// Every child Light needs a MeshRenderer on the same object, because each one is given the
		// tinted material.
		edgeLightMaterial = new Material(edgeLightMaterial);
		edgeLightMaterial.SetColor("_TintColor", col);
		Light[] lights = GetComponentsInChildren<Light>();
		foreach (Light l in lights) {
			l.color = col;
			l.GetComponent<MeshRenderer>().sharedMaterial = edgeLightMaterial;
        }
	}
}
