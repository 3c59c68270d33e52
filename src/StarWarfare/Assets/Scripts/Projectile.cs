/*
 * Pooled projectile that flies along its forward axis, casting a ray one step ahead each physics
 * step. On a hit it applies damage through CombatManager, hides itself and returns to the pool
 * after disableDelay. OnPop restores visuals and starts the lifetime timer, and an OnFire overload
 * records source, damage, type and force. If nothing is hit before the timer ends, OnTimerEnd
 * explodes, with effects only when explodeOnRemove is set, and runs the same Remove sequence.
 * Damage events go back to the turret and to the owner's controller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[DisallowMultipleComponent, RequireComponent(typeof(Timer))]
public class Projectile : MonoBehaviour, IDamageSource
{
	private Timer _timer;
	private Rigidbody _body;
	private PoolObject _poolObject;

	protected Turret _turret;
	protected Ship _sourceShip;
	
	public int crewDamage;

	[Range(0, 1)]
	public float shake;
	
	private IDamageable _target;

	[Header("Animations")]
	public FX deathFX;

	public Explosion explosionPrefab;

	public float disableDelay;

	[Header("Damage Source")]
	private float _damage = 1f;

	private EDmgType _damageType = EDmgType.True;

	[SerializeField]
	private int _force = 1;

	[SerializeField]
	private float baseSpeed = 10;

	[Header("Shield Impact")]
	public float shieldEffectRadius = 2.5f;
	public float shieldEffectLifetime = 1.5f;
	public float shieldEffectIntensity = 2.0f;

	public LayerMask layerMask = 1 << ShipPart.SHIP_LAYER;

	public bool explodeOnRemove = true;

	public float lifetime = 5f;

	/// <summary>
	/// Cached child components, filled in OnAwake; each getter searches again whenever its array is
	/// empty.
	/// </summary>
	private ParticleSystem[] _particles = new ParticleSystem[0];
	private Trail[] _trails = new Trail[0];
	private MeshRenderer[] _meshes = new MeshRenderer[0];
	private LineFX[] _lineFX = new LineFX[0];

	public Timer timer
	{
		get
		{
			if(!_timer)
			{
				_timer = GetComponent<Timer>();
			}

			return _timer;
		}
	}

	public Rigidbody body
	{
		get
		{
			if(!_body)
			{
				_body = GetComponent<Rigidbody>();
			}

			return _body;
		}
	}

	public PoolObject poolObject
	{
		get
		{
			if(!_poolObject)
			{
				_poolObject = Utility.GetOrAddComponent<PoolObject>(this);
			}

			return _poolObject;
		}
	}

	public Turret turret
	{
		get { return _turret; }
	}

	public Ship sourceShip
	{
		get { return _sourceShip; }
	}

	/// <summary>
	/// The base overloads only record source and damage data; the turret overload takes the source
	/// ship from the turret.
	/// </summary>
	public virtual void OnFire (Turret turret, float damage, int force, EDmgType damageType, Transform launchPoint = null)
	{
		_turret = turret;
		_sourceShip = turret.ship;
		_damage = damage;
		_damageType = damageType;
		_force = force;
	}

	public virtual void OnFire (Ship ship, float damage, int force, EDmgType damageType, Transform launchPoint = null)
	{
		_turret = null;
		_sourceShip = ship;
		_damage = damage;
		_damageType = damageType;
		_force = force;
	}

	public virtual void OnFire (Drone drone, float damage, int force, EDmgType damageType, Transform launchPoint = null)
	{
		_turret = null;
		_sourceShip = drone.sourceShip;
		_damage = damage;
		_damageType = damageType;
		_force = force;
	}

	public float damage
	{
		get { return _damage; }
		set { _damage = value; }
	}

	public EDmgType damageType
	{
		get { return _damageType; }
		set { _damageType = value; }
	}

	public int force
	{
		get { return _force; }
	}

	public float GetBaseSpeed ()
	{
		return baseSpeed;
	}

	public virtual float speed
	{
		get { return baseSpeed; }
	}

	public IDamageable target
	{
		get
		{
			// The cast together with Unity's null check drops a destroyed target; a target that is
			// not a MonoBehaviour is dropped too, since the cast yields null.
			if(_target as MonoBehaviour == null)
			{
				_target = null;
			}
			
			return _target;
		}
		set { _target = value; }
	}

	public Ship targetShip
	{
		get { return target != null ? target.ship : null; }
	}

	public ParticleSystem[] particles
	{
		get
		{
			if(_particles.Length == 0)
			{
				_particles = GetComponentsInChildren<ParticleSystem>();
			}

			return _particles;
		}
	}

	public Trail[] trails
	{
		get
		{
			if(_trails.Length == 0)
			{
				_trails = GetComponentsInChildren<Trail>();
			}

			return _trails;
		}
	}

	public MeshRenderer[] meshes
	{
		get
		{
			if(_meshes.Length == 0)
			{
				_meshes = GetComponentsInChildren<MeshRenderer>();
			}

			return _meshes;
		}
	}

	public LineFX[] lineFX
	{
		get
		{
			if(_lineFX.Length == 0)
			{
				_lineFX = GetComponentsInChildren<LineFX>();
			}

			return _lineFX;
		}
	}

	private void Awake ()
	{
		OnAwake();
	}

	internal virtual void OnAwake ()
	{
		_particles = GetComponentsInChildren<ParticleSystem>();
		_trails = GetComponentsInChildren<Trail>();
		_meshes = GetComponentsInChildren<MeshRenderer>();
		_lineFX = GetComponentsInChildren<LineFX>();
	}

	private void FixedUpdate ()
	{
		OnFixedUpdate();
	}

	internal virtual void OnFixedUpdate ()
	{
		// Moves only while the lifetime timer runs; Remove stops the timer, so a spent projectile
		// stays where it is.
		if(timer.enabled)
		{
			// The ray covers the distance about to be moved, so a hit is found before the
			// projectile passes through. At speed 10 and a 0.02 s step it checks 0.2 units ahead;
			// inside FixedUpdate deltaTime equals fixedDeltaTime.
			Ray ray = new Ray(transform.position, transform.forward * speed * Time.deltaTime);
			RaycastHit hit;

			if(Physics.Raycast(ray, out hit, speed * Time.deltaTime, layerMask))
			{
				Explode(hit);
				StartCoroutine(Remove());
			}
			else
			{
				body.MovePosition(transform.position + transform.forward * speed * Time.fixedDeltaTime);
			}
		}
	}

	internal virtual void OnTimerEnd (Timer endTimer)
	{
		// Only the projectile's own lifetime timer triggers removal; other timers ending are
		// ignored.
		if(endTimer == timer)
		{
			Explode(explodeOnRemove);
			StartCoroutine(Remove());
		}
	}

	public virtual void OnPool ()
	{
		foreach(Trail t in _trails)
		{
			t.Clear();
		}

		foreach(ParticleSystem ps in _particles)
		{
			ps.Stop();
		}
	}

	public virtual void OnPop ()
	{
		// Undoes what Remove hid: the component, meshes and particle emission come back on, and
		// trails are cleared so they do not stretch from the last position.
		enabled = true;
		transform.SetParent(StarMap.sectorRoot);

		foreach(MeshRenderer mr in _meshes)
		{
			mr.enabled = true;
		}

		foreach(Trail t in _trails)
		{
			if(Game.level == Level.Game)
			{
				t.root = StarMap.sectorRoot;
			}

			t.forceEmit = false;
			t.Clear();
		}

		foreach(ParticleSystem ps in _particles)
		{
			ParticleSystem.EmissionModule emiss = ps.emission;
			emiss.enabled = true;
			ps.Play();
		}

		foreach(LineFX l in _lineFX)
		{
			l.Play();
		}

		timer.StartTimer(lifetime);

		// Stops any coroutine left over from a previous use of this pooled object.
		StopAllCoroutines();
	}

	public virtual void SetTarget (IDamageable tgt)
	{
		target = tgt;
	}

	internal virtual IEnumerator Remove ()
	{
		// Disabling the component stops FixedUpdate, so there is no movement or raycasting during
		// the delay.
		enabled = false;
		if(GetComponent<Collider>()) GetComponent<Collider>().enabled = false;

		foreach(MeshRenderer mr in _meshes)
		{
			mr.enabled = false;
		}

		// Emission is turned off instead of stopping the systems, so particles already emitted can
		// finish during the delay.
		foreach(ParticleSystem ps in _particles)
		{
			ParticleSystem.EmissionModule emiss = ps.emission;
			emiss.enabled = false;
		}

		foreach(Trail t in trails)
		{
			t.forceEmit = true;
		}

		timer.StopTimer();

		// Waits so trails and particles can fade before the object goes back to the pool.
		yield return new WaitForSeconds(disableDelay);

		poolObject.Pool();
	}

	/// <summary>
	/// Plays effects at the current position and deals no damage; on timeout playFX follows
	/// explodeOnRemove.
	/// </summary>
	public virtual void Explode (bool playFX = true)
	{
		if(deathFX && playFX)
		{
			FX fx = Pool.Pop(deathFX.gameObject, transform.position, transform.rotation).GetComponent<FX>();
			fx.enableEmissionBits = false;
			fx.transform.SetParent(transform.parent);
			fx.Play(false);
		}

		if(explosionPrefab && playFX)
		{
			Explosion explosion = Instantiate(explosionPrefab);
			explosion.transform.SetParent(transform.parent);
			explosion.transform.localPosition = transform.localPosition;

			if(sourceShip)
			{
				explosion.ignoreFaction = sourceShip.controller.faction;
			}
		}
	}

	public virtual void Explode (RaycastHit hit)
	{
		transform.position = hit.point;
		Ship hitShip = hit.collider.GetComponentInParent<Ship>();
		IDamageSource ids = this;
		// Shots from a turret report the turret ship's controller as the damage source; other
		// shots report the projectile itself.
		if(turret) ids = turret.ship.controller;

		// A shield hit adds a ripple at the impact point and damages that shield, whichever ship
		// owns it.
		if(hit.collider.CompareTag("Shield"))
		{
			Shield shield = hit.collider.GetComponentInParent<Shield>();
			shield.shieldEffect.Add(transform.position, shieldEffectIntensity, shieldEffectRadius, shieldEffectLifetime);
			CombatManager.Damage(ids, shield, damage, damageType, -hit.normal * force, true);
		}
		else if(hit.collider.CompareTag("Missile"))
		{
			ProjectileHoming missile = hit.collider.GetComponent<ProjectileHoming>();

			if(missile)
			{
				// A missile takes damage with the unscaled hit normal as its direction; a
				// Missile-tagged collider without ProjectileHoming takes no damage.
				CombatManager.Damage(ids, missile, damage, damageType, -hit.normal, false);
			}
		}
		else
		{
			// Only the intended target is damaged. A ship collider must belong to targetShip; any
			// other collider must be the target's own object. Other hits still play effects.
			bool hitTarget = (target as MonoBehaviour) != null && (hitShip ? hitShip == targetShip : hit.collider.gameObject == target.gameObject);

			if(hitTarget)
			{
				CombatManager.Damage(ids, target, damage, damageType, -hit.normal * force, true);

				if(hitShip)
				{
					hitShip.DamageCrew(crewDamage);
				}

				if(hitShip == Player.playerShip)
				{
					Cameras.mouseOrbit.Shake(shake);
				}
			}
		}

		// Effects play for every hit; if the collider belongs to a ShipPart, the effect's emission
		// bits are turned on and tinted with that part's color.
		ShipPart shipPart = hit.collider.GetComponentInParent<ShipPart>();

		if(deathFX)
		{
			FX fx = Pool.Pop(deathFX.gameObject, hit.point, Quaternion.LookRotation(hit.normal)).GetComponent<FX>();
			fx.transform.SetParent(transform.parent);

			if(shipPart)
			{
				fx.enableEmissionBits = true;
				fx.color = shipPart.color;
			}
			else
			{
				fx.enableEmissionBits = false;
			}

			fx.Play(false);
		}

		if(explosionPrefab)
		{
			Explosion explosion = Instantiate(explosionPrefab);
			explosion.transform.SetParent(transform.parent);
			explosion.transform.localPosition = transform.localPosition;

			if(sourceShip)
			{
				explosion.ignoreFaction = sourceShip.controller.faction;
			}
		}
	}

	public virtual void ExplodeWithHit ()
	{
		// Damages target directly with no raycast, so target must be set. The push is forward
		// times force, and the effect faces back along the flight path.
		Vector3 pos = target.position;
		Vector3 dir = -transform.forward;
		IDamageSource ids = this;
		if(turret) ids = turret.ship.controller;
		CombatManager.Damage(ids, target, damage, damageType, -dir * force, true);

		if(deathFX)
		{
			FX fx = Pool.Pop(deathFX.gameObject, pos, Quaternion.LookRotation(dir)).GetComponent<FX>();
			fx.transform.SetParent(transform.parent);
			fx.Play(false);
		}

		if(explosionPrefab)
		{
			Explosion explosion = Instantiate(explosionPrefab);
			explosion.transform.SetParent(transform.parent);
			explosion.transform.localPosition = transform.localPosition;

			if(sourceShip)
			{
				explosion.ignoreFaction = sourceShip.controller.faction;
			}
		}
	}

	public virtual void OnDamageDealt (DamageEvent dmgEvent)
	{
		// Tells the turret its shot connected before passing the event to the owner's controller.
		if(turret)
		{
			turret.OnHitConnect();
		}

		if(sourceShip)
		{
			sourceShip.controller.OnDamageDealt(dmgEvent);
		}
	}

	public virtual void OnKill (DamageEvent dmgEvent)
	{
		if(sourceShip)
		{
			sourceShip.controller.OnKill(dmgEvent);
		}
	}

	GameObject IDamageSource.gameObject
	{
		get { return gameObject; }
	}

	/// <summary>
	/// Serializable record pairing a projectile with a position and rotation.
	/// </summary>
	[System.Serializable]
	public class State
	{
		public Projectile proj;

		[Header("Transform")]
		public Vector3 position;
		public Quaternion rotation;
	}
}
