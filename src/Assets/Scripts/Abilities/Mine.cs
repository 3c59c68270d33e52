using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class Mine : MonoBehaviour {
	public FX deathFX;
	public Explosion explosionPrefab;
	public Ship caster;
	public Faction faction;
	/// <summary>
	/// The collider that enables this mine to trigger.
	/// </summary>
	[SerializeField] SphereCollider trigger = null;
	/// <summary>
	/// Current number of enemy ship colliding with this mine.
	/// </summary>
	[SerializeField] int collisions = 0;
	/// <summary>
	/// The time this mine will blow up for, dependent on how many 
	/// enemy ships are currently within its radius.
	/// </summary>
	[SerializeField] float timer = 0.0f;
	/// <summary>
	/// The particle system on this gameobject.
	/// </summary>
	[SerializeField]
	ParticleSystem particles = null;
	/// <summary>
	/// The sound source for the warning noises.
	/// </summary>
	[SerializeField]
	AudioSource warningAudio = null;
	public LayerMask layerMask;

	public EDmgType damageType = EDmgType.Explosive;
	/// <summary>
	/// The range of the mine.
	/// </summary>
	[SerializeField]
	float _radius = 100.0f;

	[Header("Damage")]
	/// <summary>
	/// The damage done by the mine explosion.
	/// </summary>
	public float damage = 500.0f;
	/// <summary>
	/// The force released by the explosion.
	/// </summary>
	public float force = 1000.0f;

	public float timerMax = 3.0f;

	public float radius {
		get {
			return trigger.radius;
		}
		set {
			trigger.radius = value;
		}
	}

	/// <summary>
	/// The fuse only runs while at least one enemy collider is inside the trigger. When none remain
	/// it resets to 0, so leaving the mine disarms it.
	/// </summary>
	void Update() {
		//handle timer
		if(collisions > 0) {
			timer += Time.deltaTime;
		} else {
			timer = 0.0f;
		}
		//read settings
		ParticleSystem.EmissionModule emission = particles.emission;
		//start/stop explosions
		emission.enabled = collisions > 0;
		//start/stop audio
		warningAudio.volume = collisions > 0 ? 1.0f : 0.0f;
		//audio pitch
		warningAudio.pitch = Mathf.Lerp(1.0f, 2.0f, timer / timerMax);
		//explode?
		if(timer > timerMax) {
			Explode();
		}
	}

	/// <summary>
	/// Mines are pooled, so launch resets ownership, radius and fuse state from the previous use.
	/// </summary>
	void OnLaunch(Ability ability) {
		caster = ability.caster.ship;
		faction = ability.caster.faction;
		// The trigger radius is reapplied from the serialized _radius, since the radius property
		// reads and writes the collider.
		radius = _radius;
		timer = 0.0f;
		collisions = 0;
	}

	void OnDeath() {
		Explode();
	}

	void OnTriggerEnter(Collider c) {
		ShipPart part = c.GetComponent<ShipPart>();
		// Each enemy ShipPart collider counts separately, so one ship can add several collisions.
		// Only zero versus non-zero matters for the fuse.
		if(part && part.ship.controller.faction != faction) {
			collisions++;
		}
	}

	void OnTriggerExit(Collider c) {
		ShipPart part = c.GetComponent<ShipPart>();
		if(part && part.ship.controller.faction != faction) {
			collisions--;
		}
	}

	void OnPlayerWarpBegin() {
		//disable colliders during warp
		foreach(Collider col in GetComponentsInChildren<Collider>()) {
			col.enabled = false;
		}
		// Disabling collisions and making the body kinematic keeps the mine inert during the warp.
		// OnPlayerWarpExit reverses both.
		GetComponent<Rigidbody>().detectCollisions = false;
		GetComponent<Rigidbody>().isKinematic = true;
	}

	void OnPlayerWarpExit() {
		//enable colliders after warp
		foreach(Collider col in GetComponentsInChildren<Collider>()) {
			col.enabled = true;
		}
		GetComponent<Rigidbody>().detectCollisions = true;
		GetComponent<Rigidbody>().isKinematic = false;
	}

	/// <summary>
	/// Blow up!
	/// </summary>
	void Explode() {
		//effect
		FX instance = Pool.Pop(deathFX.gameObject, transform.position, transform.rotation).GetComponent<FX>();
		instance.transform.SetParent(transform.parent);
		instance.transform.localScale = radius * Vector3.one;
		instance.Play();
		//show explosion
		Explosion e = Instantiate(explosionPrefab, transform.position, transform.rotation);
		e.transform.SetParent(transform.parent);
		// The explosion's radius is twice the trigger radius.
		e.radius = this.radius * 2.0f;
		e.force = this.force;
		e.damage = this.damage;
		e.ignoreFaction = null;
		if(caster) {
			e.ignoreFaction = caster.controller.faction;
			e.delegateSource = caster.controller;
		}
		//need radius tracking to prevent multiple hits
		HashSet<Ship> hits = new HashSet<Ship>();
		//inflict massive damage
		foreach(Collider c in Physics.OverlapSphere(transform.position, trigger.radius, layerMask)) {
			Ship s = c.GetComponentInParent<Ship>();
			// Each ship is hit at most once even with many colliders. The caster's own ship is
			// always spared. With no faction, every other ship is hit.
			if(s && !hits.Contains(s) && s != caster && (!faction || s.controller.faction != faction)) {
				hits.Add(s);
				//need a valid damage source, use placeholder if mine has no owner
				IDamageSource source = caster ? (IDamageSource)caster.controller : e;
				// Every ship hit takes 20% of its hull HPMax, e.g. 2000 max HP gives 400.
				CombatManager.Damage(source, s.hull, s.hull.HPMax * 0.2f, damageType, Vector3.Normalize(s.transform.position - transform.position));
			}
		}
		//pool me
		GetComponent<PoolObject>().Pool();
	}
}
