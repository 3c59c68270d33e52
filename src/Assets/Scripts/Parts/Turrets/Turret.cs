/*
 * Runs one ship turret's weapon cycle: each frame, OnUpdate turns the pivot toward the aim point,
 * then starts the Fire coroutine once CanFire passes. Fire sets _firing and clears _loaded,
 * spreads a volley over fireTime, and then starts reloadTimer. When that timer ends, OnTimerEnd
 * sets _loaded again and tells the group. Range, reload time and damage come from the base fields
 * scaled by the owning ship's stat bonuses and targeting. Unload, Reload and OnEditEnd cut into
 * this cycle from outside.
 */
using System.Collections;
using UnityEngine;

//Weapon logic of a TurretPart: aims within its arc, fires volleys of its projectilePrefab and reloads on reloadTimer.
[DisallowMultipleComponent]
[RequireComponent(typeof(Timer))]
public class Turret : MonoBehaviour {
	public ETurretType turretType = ETurretType.Cannon;

	[SerializeField]
	private Projectile _projectilePrefab;
	[SerializeField]
	private float _damage = 10;
	[SerializeField]
	private int _force = 1;
	[SerializeField]
	private EDmgType _damageType = EDmgType.Kinetic;
	[SerializeField]
	private int _projPerVolley = 1;
	[SerializeField]
	private float _fireTime = 0.1f;
	[SerializeField]
	private float _baseReloadTime = 5;
	[SerializeField]
	private float _baseRange = 500;

	public float reloadSpeedFactor = 1;
	public float damageBonusAtMinRange = 1;
	public float damageBonusAtMaxRange = 1;
	public int weaponSlotsRequired = 1;
	public Upgrade[] optionalUpgrades = new Upgrade[0];

	[TextArea(5, 10)]
	public string _description = string.Empty;

	public Timer reloadTimer;

	[Header("Aiming")]
	public Transform pivot;         //rotated toward the target; the TurretPart itself never rotates
	public Transform[] launchPts = new Transform[0];
	public float maxAngle = 120;    //arc around the turret's forward
	public float rotationSpeed = 180;   //degrees per second
	public float aimTolerance = 5;  //degrees
	public AudioSource fireSound;
	public AudioSource hitSound;

	private TurretPart _part;
	private IDamageable _target;
	private bool _loaded = true;
	private bool _authorized;
	private bool _firing;
	private int launchPtIndex = 0;

	public TurretPart part {
		get {
			if (!_part)
				_part = GetComponent<TurretPart>();
			return _part;
		}
	}

	public Ship ship {
		get { return part ? part.ship : null; }
	}

	public TurretGroup group {
		get { return part ? part.group : null; }
	}

	public Projectile projectilePrefab {
		get { return _projectilePrefab; }
		set { _projectilePrefab = value; }
	}

	public float damage {
		get { return _damage; }
		set { _damage = value; }
	}

	public int force {
		get { return _force; }
		set { _force = value; }
	}

	public EDmgType damageType {
		get { return _damageType; }
		set { _damageType = value; }
	}

	public int projPerVolley {
		get { return _projPerVolley; }
		set { _projPerVolley = value; }
	}

	public float fireTime {
		get { return _fireTime; }
		set { _fireTime = value; }
	}

	public float baseReloadTime {
		get { return _baseReloadTime; }
		set { _baseReloadTime = value; }
	}

	public float baseRange {
		get { return _baseRange; }
		set { _baseRange = value; }
	}

	public float reloadTime {
		get {
			// Example: base 5 s, factor 1, ship reloadSpeed 0.8 and wpnSlotRldFactor 1 give 4 s;
			// with no ship only the turret's own factor applies.
			float time = baseReloadTime * reloadSpeedFactor;
			if (ship)
				time *= ship.statBonus.reloadSpeed * ship.wpnSlotRldFactor;
			return time;
		}
	}

	public float range {
		get { return (ship && ship.targeting) ? baseRange * ship.targeting.targetRangeFactor : baseRange; }
	}

	public bool loaded {
		get { return _loaded; }
	}

	public bool authorized {
		get { return _authorized; }
		set { _authorized = value; }
	}

	public IDamageable target {
		get {
			// The cast makes the comparison use Unity's object equality, so a destroyed target
			// reads as null and the stale reference is dropped.
			if (_target as MonoBehaviour == null)
				_target = null;
			return _target;
		}
	}

	public string description {
		get {
			string txt = _description;
			// An empty description gets no blank separator lines, so the stat block starts at the
			// top.
			if (txt != string.Empty)
				txt += "\n\n";
			txt += "Damage \t\t<color=" + DamageEvent.GetHexColor(damageType) + ">" + Mathf.RoundToInt(damage) + " " + damageType + "</color>";
			if (projPerVolley > 1)
				txt += " x" + projPerVolley;
			txt += "\n";
			if (projectilePrefab && projectilePrefab.crewDamage > 0)
				txt += "Damage \t\t" + projectilePrefab.crewDamage + " crew\n";
			// Rounds to one decimal, so 4.26 s shows as 4.3s.
			txt += "Reload \t\t" + (Mathf.Round(reloadTime * 10) / 10f) + "s\n";
			txt += "Range \t\t" + Mathf.RoundToInt(range) + "\n";
			txt += "Slots \t\t\t" + weaponSlotsRequired;
			return txt;
		}
	}

	void Awake() {
		if (!reloadTimer)
			reloadTimer = GetComponent<Timer>();
	}

	public virtual void OnSetTarget(IDamageable tgt) {
		_target = tgt;
	}

	public void Stop() {
		authorized = false;
	}

	public float GetFirepower() {
		// A per-second rating that leaves out ship bonuses. Example: 10 damage × 3 shots / (5 s +
		// 0.1 s) ≈ 5.9; the 0.1 floor keeps a zero reload from dividing by zero.
		return damage * projPerVolley / Mathf.Max(0.1f, baseReloadTime * reloadSpeedFactor + fireTime);
	}

	public float GetDamage(Vector3 targetPos) {
		float dmg = damage;
		if (ship) {
			dmg *= ship.statBonus.damage[(int)damageType] * ship.statBonus.globalDamage;
		}
		float distance = Vector3.Distance(transform.position, targetPos);
		// Mathf.Lerp clamps its fraction to 0..1, so shots beyond range get the max-range bonus.
		// Example: range 500, distance 250, bonuses 1.5 and 0.5 give ×1.0.
		dmg *= Mathf.Lerp(damageBonusAtMinRange, damageBonusAtMaxRange, distance / Mathf.Max(1, range));
		if (ship && target != null && target.ship) {
			//backstab: we are behind the target ship
			if (Vector3.Dot((transform.position - target.ship.transform.position).normalized, -target.ship.transform.forward) > 0.75f)
				dmg *= ship.statBonus.backDmg;
		}
		return dmg;
	}

	public Vector3 GetAimPoint() {
		if (target == null)
			return transform.position + transform.forward;
		// The group's look-ahead point is used only when this turret shares the group's target,
		// the target has a body, and a point has been set (non-zero).
		if (group && group.target == target && target.body && group.lookAheadPoint != Vector3.zero)
			return group.lookAheadPoint;
		return target.ship ? target.ship.GetAimPoint() : target.position;
	}

	public bool IsInRange() {
		if (target == null)
			return false;
		float radius = target.ship ? target.ship.radius : 0;
		// Adds the target ship's radius, so a large ship counts as in range once its hull edge is
		// within range.
		return Vector3.Distance(transform.position, GetAimPoint()) <= range + radius;
	}

	public bool CanLookAt(Vector3 pos) {
		// Measured from the turret's own forward, not the pivot's, so the arc stays fixed to the
		// hull while the pivot turns.
		return Vector3.Angle(transform.forward, pos - transform.position) <= maxAngle;
	}

	public bool IsAimed(Vector3 pos) {
		if (!pivot)
			return true;
		return Vector3.Angle(pivot.forward, pos - pivot.position) <= aimTolerance;
	}

	public virtual bool CanFire() {
		if (!ship || ship.shipState != EShipState.Idle || !projectilePrefab)
			return false;
		if (!loaded || _firing || target == null || target.HP <= 0)
			return false;
		// A turret fires only on explicit authorization or when its group auto-fires.
		if (!authorized && !(group && group.autoFire))
			return false;
		Vector3 aim = GetAimPoint();
		return IsInRange() && CanLookAt(aim) && IsAimed(aim);
	}

	void Update() {
		OnUpdate();
	}

	internal virtual void OnUpdate() {
		if (!ship || ship.shipState == EShipState.Editing)
			return;
		Aim();
		if (CanFire())
			StartCoroutine(Fire());
	}

	void Aim() {
		if (!pivot)
			return;
		// The default goal is the turret's rest orientation, so the pivot swings back when there
		// is no target or the aim point leaves the arc.
		Quaternion goal = transform.rotation;
		if (target != null) {
			Vector3 aim = GetAimPoint();
			if (CanLookAt(aim))
				goal = Quaternion.LookRotation(aim - pivot.position, transform.up);
		}
		// The step is in degrees per frame. ship is not checked here because OnUpdate has already
		// returned when it is missing.
		pivot.rotation = Quaternion.RotateTowards(pivot.rotation, goal, rotationSpeed * ship.statBonus.turretTrack * Time.deltaTime);
	}

	IEnumerator Fire() {
		_firing = true;
		// _loaded is cleared at the start, so CanFire rejects a second volley while this one is
		// still running.
		_loaded = false;
		int count = Mathf.Max(1, projPerVolley);
		for (int i = 0; i < count; i++) {
			if (target == null || !ship || ship.shipState != EShipState.Idle)
				break;
			FireProjectile();
			if (i < count - 1)
				yield return new WaitForSeconds(fireTime / count);
		}
		_firing = false;
		if (group && !group.autoFire)
			authorized = false;
		// Reload starts only after the volley ends or breaks off.
		reloadTimer.StartTimer(reloadTime);
	}

	void FireProjectile() {
		Transform muzzle = launchPts.Length > 0 ? launchPts[launchPtIndex] : (pivot ? pivot : transform);
		// Launch points are used in turn; with two points the shots alternate 0,1,0,… The Max(1,
		// …) keeps the modulo from dividing by zero when there are none.
		launchPtIndex = (launchPtIndex + 1) % Mathf.Max(1, launchPts.Length);

		Vector3 aim = GetAimPoint();
		if (target.ship && turretType != ETurretType.Anti_Missile) {
			// Example: target radius 20 and missChance 0.1 scatter the aim point within 2 units,
			// further scaled by targeting accuracy. Anti-missile turrets and non-ship targets get
			// no scatter.
			float spread = target.ship.radius * ship.statBonus.missChance;
			if (ship.targeting)
				spread *= ship.targeting.accuracy;
			aim += Random.insideUnitSphere * spread;
		}
		Vector3 dir = aim - muzzle.position;
		// A zero direction would give LookRotation nothing to face, so the muzzle's forward is
		// used instead.
		Projectile proj = Pool.Pop(projectilePrefab.gameObject, muzzle.position, Quaternion.LookRotation(dir == Vector3.zero ? muzzle.forward : dir)).GetComponent<Projectile>();
		proj.OnFire(this, GetDamage(aim), force, damageType, muzzle);
		proj.SetTarget(target);

		if (fireSound)
			fireSound.Play();
	}

	public void Unload() {
		// Cuts off any running volley. _firing must be cleared, or OnTimerEnd would refuse to set
		// the turret loaded again.
		StopAllCoroutines();
		_firing = false;
		_loaded = false;
		reloadTimer.StartTimer(reloadTime);
	}

	public void Reload() {
		reloadTimer.TimerEnd();
	}

	void OnTimerEnd(Timer t) {
		// A timer end during a volley is ignored, so a turret never becomes loaded mid-volley.
		if (t == reloadTimer && !_firing) {
			_loaded = true;
			if (group)
				group.OnTurretReload(this);
		}
	}

	public void OnHitConnect() {
		if (hitSound && ship == Player.playerShip)
			hitSound.Play();
	}

	public void OnEditEnd() {
		StopAllCoroutines();
		_firing = false;
		_target = null;
		authorized = false;
		if (pivot)
			pivot.localRotation = Quaternion.identity;
		// Leaves the turret with no target, unauthorized and with its pivot at rest, and then ends
		// the reload timer.
		Reload();
	}

	void OnTargeterSelect() {
		part.highlighted = true;
	}

	void OnTargeterDeselect() {
		part.highlighted = false;
	}

	void OnDisable() {
		// Clears the flag so that a reload finishing after the turret is re-enabled can still set
		// it loaded.
		_firing = false;
	}
}
