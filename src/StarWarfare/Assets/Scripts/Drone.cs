/*
 * Runs a pooled drone that closes on a hostile ship, fires pooled projectiles when near it, and
 * explodes back into the pool once it has no target or owner. FixedUpdate steers toward a point
 * offset around the target and calls Fire, which picks the next launch point and re-rolls that
 * offset. Explode, OnKilledBy and the pool hooks all call ClearTracking to release the target's
 * tracking of this drone. Damage dealt and kills are passed on to the owner's controller.
 */
using UnityEngine;

public class Drone : MonoBehaviour, IDamageable, IDamageSource
{
	private Ship _ship;
    private Rigidbody _body;
	private Collider _collider;
	private PoolObject _poolObject;

	private Ship _sourceShip;
	public Ship targetShip;
	public Projectile projectilePrefab;
	public Timer reloadTimer;
	public FX deathFX;
	public Transform[] launchPts;
	private int launchPtIndex = 0;
	public MeshRenderer[] glows;

    /// <summary>
    /// Offset in the target's local space that the drone flies toward; Fire re-rolls it after each
    /// shot, so the drone keeps shifting around the target.
    /// </summary>
    private Vector3 tgtPt = Vector3.one;
    private Vector3 velocity = Vector3.zero;

	[SerializeField, Header("Damageable")]
	private float _HP = 1;

	[SerializeField]
	private float _HPMax = 1;

	public float damage = 1;
	public EDmgType dmgType = EDmgType.True;

	public float speed = 2;

	public int baseHP = 20;

	public float HP
	{
		get { return _HP; }
		set { _HP = value; }
	}

	public float HPMax
	{
		get { return _HPMax; }
		set { _HPMax = value; }
	}

	public float HPPercent
	{
		get { return Mathf.Clamp(HP / HPMax, 0f, 1f); }
	}

	public Ship ship
	{
		get
		{
			if(!_ship)
			{
				_ship = GetComponentInParent<Ship>();
			}

			return _ship;
		}
	}

	public Vector3 position
	{
		get { return transform.position; }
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

    public Collider col
    {
        get
        {
            if (!_collider)
            {
                _collider = GetComponent<Collider>();
            }

            return _collider;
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

	public Ship sourceShip
	{
		get { return _sourceShip; }
		set
		{
			_sourceShip = value;

			if(value)
			{
				// Setting the owner also colors the drone: the hull tint comes from the owner's
				// first hull part and the glow tint from its engine hue.
				color = sourceShip.hullParts[0].color;
				trailColor = new HSBColor(value.engineHue, .75f, .5f, .5f).ToColor();
			}
		}
	}

	public Color color
	{
		set { GetComponent<MeshRenderer>().material.color = value; }
	}

	public Color trailColor
	{
		set
		{
			foreach(MeshRenderer mr in glows)
			{
				mr.material.SetColor("_TintColor", value);
			}
		}
	}

	private void FixedUpdate ()
    {
		// A missing target or owner, a warp in progress, or a target now in the owner's faction
		// makes the drone explode instead of acting.
		if(!StarMap.warping && targetShip && sourceShip && targetShip.controller.faction != sourceShip.controller.faction)
        {
            // The goal is the offset point plus the target's center of mass turned into a world
            // direction; SmoothDamp eases toward it over about 0.5 s, capped at speed.
            Vector3 tgtPos = targetShip.transform.TransformPoint(tgtPt) + targetShip.transform.TransformDirection(targetShip.body.centerOfMass);
			body.MovePosition(Vector3.SmoothDamp(transform.position, tgtPos, ref velocity, 0.5f, speed, Time.deltaTime));
			body.MoveRotation(Quaternion.LookRotation(targetShip.center.position - body.position));

			// Fires only while the reload timer is idle and within twice the target's radius of
			// its center of mass; radius 10 means within 20 units.
			if(!reloadTimer.enabled && Vector3.Distance(transform.position, targetShip.body.worldCenterOfMass) < targetShip.radius * 2)
			{
				Fire();
			}
		}
		else
		{
			Explode();
		}
	}

	private void Fire ()
	{
			if(projectilePrefab)
			{
				Transform muzzle = launchPts[launchPtIndex];
				Projectile proj = Pool.Pop(projectilePrefab.gameObject, muzzle.position, muzzle.rotation).GetComponent<Projectile>();

				float dmg = damage;
			
				if(sourceShip)
				{
					// Scales by the owner's bonus for this damage type, indexed by the enum value.
					dmg *= sourceShip.statBonus.damage[(int)dmgType];
				}
			
				// Passing a Ship picks the Ship overload of OnFire, with zero force.
				proj.OnFire(sourceShip, dmg, 0, dmgType, muzzle);
				proj.SetTarget(targetShip.hull);
				
				// Round-robin over launch points: with 3 points the index runs 0, 1, 2, 0.
				launchPtIndex ++;

				if(launchPtIndex >= launchPts.Length)
				{
					launchPtIndex = 0;
				}

				reloadTimer.StartTimer();
			}

        // The new offset lies on a sphere of 1.2 times the target radius; it is re-rolled even
        // when no projectile prefab is set.
        tgtPt = Random.onUnitSphere * targetShip.radius * 1.2f;
	}

	public void Explode ()
	{
		if(deathFX)
		{
			FX fx = Pool.Pop(deathFX.gameObject, transform.position, transform.rotation).GetComponent<FX>();
			fx.transform.SetParent(StarMap.sectorRoot);
			fx.Play(false);
		}

		poolObject.Pool();
		ClearTracking();
	}

	private void OnPop ()
	{
        enabled = true;
		transform.SetParent(StarMap.sectorRoot);
		reloadTimer.TimerEnd();
		HP = HPMax;

		ClearTracking();
	}

	private void OnPool ()
	{
		ProjectileLaser lsr = GetComponentInChildren<ProjectileLaser>();
		if(lsr) Destroy(lsr.gameObject);
		ClearTracking();
	}

	private void OnDestroy ()
	{
		ClearTracking();
	}

	public void OnDamageReceived (DamageEvent dmgEvent)
	{
		HP -= dmgEvent.damage;
	}

	public void OnKilledBy (DamageEvent dmgEvent)
	{
		Explode();
		ClearTracking();
	}

	public virtual void OnDamageDealt (DamageEvent dmgEvent)
	{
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

	public void ClearTracking ()
	{
		if(targetShip)
		{
			targetShip.targeting.StopTracking(this);
		}
	}

	GameObject IDamageSource.gameObject
	{
		get { return gameObject; }
	}

	GameObject IDamageable.gameObject
	{
		get { return gameObject; }
	}
}
