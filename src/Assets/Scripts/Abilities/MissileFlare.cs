/*
 * A decoy that pulls homing missiles aimed at its caster onto itself. OnLaunch binds it to the
 * ability's ship and resets its lifetime clock. OnTriggerEnter captures missiles until its charges
 * run out. It takes damage through IDamageable. After timeMax seconds, or when killed, Remove
 * shuts off its particles, meshes and colliders at once, then destroys the object after
 * destroyDelay.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class MissileFlare : MonoBehaviour, IDamageable {
	public SphereCollider trigger = null;
	public SphereCollider col = null;
	private Rigidbody _body = null;
	public Ship caster = null;

	[SerializeField]
	[Header("Damageable")]
	private float _HP = 100.0f;
	[SerializeField]
	private float _HPMax = 100.0f;
	[SerializeField]
	private float[] _resistances = new float[4];
	public int charges = 3;

	private float time = 0.0f;
	public float timeMax = 15.0f;
	public float destroyDelay = 10.0f;

	public float HP {
		get {
			return _HP;
		}
		set {
			_HP = value;
		}
	}

	public float HPMax {
		get {
			return _HPMax;
		}
		set {
			_HPMax = value;
		}
	}

	public float HPPercent {
		get {
			return Mathf.Clamp(HP / HPMax, 0.0f, 1.0f);
		}
	}

	public float[] resistances {
		get {
			return _resistances;
		}
	}

	public Rigidbody body {
		get {
			if(!_body) {
				_body = GetComponent<Rigidbody>();
			}
			return _body;
		}
	}

	public Ship ship {
		get {
			// Always null: the flare belongs to no ship.
			return null;
		}
	}

	public Vector3 position {
		get {
			return transform.position;
		}
	}

	void Update() {
		time += Time.deltaTime;
		if(time >= timeMax) {
			Remove();
		}
	}

	void OnTriggerEnter(Collider c) {
		//handle missiles
		ProjectileHoming missile = c.GetComponent<ProjectileHoming>();
		// Only missiles that still target the caster and were not already redirected are captured,
		// so each missile is taken once.
		if(missile && !missile.redirected && missile.targetShip && missile.targetShip == caster) {
			//redirect missile to target this object
			missile.SetTarget(this);
			missile.redirected = true;
			charges--;
			//shutoff when all missiles expended
			if(charges <= 0) {
				// Turning off the trigger stops further captures; with charges at 3, the third
				// captured missile turns it off.
				trigger.enabled = false;
			}
		}
	}

	public void OnLaunch(Ability ability) {
		caster = ability.caster.ship;
		time = 0.0f;
		charges = Mathf.RoundToInt(charges);
	}

	public void OnDamageReceived(DamageEvent dmgEvent) {
		// Resistance for the damage type is capped at 90%, so 100 damage against a resistance of
		// 0.95 still removes 10 HP.
		HP -= dmgEvent.damage * (1.0f - Mathf.Min(0.9f, resistances[(int)dmgEvent.damageType]));
	}

	public void OnKilledBy(DamageEvent dmgEvent) {
		Remove();
	}

	public void Remove() {
		// Disabling the component stops Update, so the lifetime check cannot call Remove again.
		enabled = false;
		//stop all particles immediately
		foreach(ParticleSystem particle in GetComponentsInChildren<ParticleSystem>()) {
			ParticleSystem.EmissionModule emission = particle.emission;
			emission.enabled = false;
		}
		//destroy all meshes
		foreach(MeshRenderer render in GetComponentsInChildren<MeshRenderer>()) {
			Destroy(render.gameObject);
		}
		//destroy all colliders
		Destroy(trigger.gameObject);
		Destroy(col.gameObject);
		//Destroy
		Destroy(gameObject, destroyDelay);
	}

	/// <summary>
	/// Gets the game object.
	/// </summary>
	/// <value>The game object that contains the required components.</value>
	GameObject IDamageable.gameObject {
		get {
			return gameObject;
		}
	}
}
