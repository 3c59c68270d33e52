using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Owns one group of turrets on a ship; destroys itself once its last turret is removed.
/// </summary>
public class TurretGroup : MonoBehaviour {
	//stores all turret components belonging to a group
	public Ship ship;
	private IDamageable _target;
	public TurretGroupUI ui;
	public Transform middlePoint;
	public bool autoFire;
	public ETurretType turretType;
	public Sprite mainIcon;

	private Vector3 _lookAheadPoint = Vector3.zero;

	public List<TurretPart> turrets = new List<TurretPart>();

	public IDamageable target {
		get {
			// A destroyed Unity object compares equal to null through the MonoBehaviour cast, so
			// stale targets are cleared here.
			if (_target as MonoBehaviour == null)
				_target = null;
			return _target;
		}
		set {
			_target = value;
		}
	}

	public Vector3 lookAheadPoint {
		get {
			return _lookAheadPoint;
		}
	}

	public int index {
		get {
			if (ship) {
				if (turrets[0].turret.turretType == ETurretType.Anti_Missile) //AM turrets don't get assigned to a group so if we're CIWS, return -1 (can't be selected in ship editor)
					return -1;
				return ship.turretGroups.FindIndex(delegate (TurretGroup x) {
					return x == this;
				});
			}
			return -1;
		}
	}

	public TurretGroupWidget widget {
		get {
			if (ui)
				return ui.widget;
			return null;
		}
	}

	/**
	 * returns how many loaded turrets we HAVE remaining
	 */
	public int loadedTurrets {
		get {
			int loaded = 0;
			foreach (TurretPart tPart in turrets) {
				if (tPart.turret.loaded)
					++loaded;
			}
			return loaded;
		}
	}

	public float GetReloadPercent() {
		float percent = 0f;
		float count = turrets.Count;
		foreach (TurretPart tp in turrets)
			percent += tp.turret.reloadTimer.percent;
		// With no turrets this is 0/0, which gives NaN.
		return percent / count;
	}

	void Awake() {
		middlePoint = Utility.AddChild(transform, "Middle");
	}

	void FixedUpdate() {
		if (turrets.Count > 0 && target as MonoBehaviour != null && target.body) {
			Vector3 goalOffset = (target.ship ? target.ship.GetAimPoint() : target.position) - transform.position;
			// Instant projectiles need no lead. Otherwise flight time is distance over speed, e.g.
			// distance 100 at speed 50 → 2 s, so velocity (10,0,0) adds 20 on x.
			if (turrets[0].turret.projectilePrefab.GetType() != typeof(ProjectileInstant))
				goalOffset += (goalOffset.magnitude * target.body.velocity) / (turrets[0].turret.projectilePrefab.speed * ship.statBonus.projSpeed);
			this._lookAheadPoint = transform.position + goalOffset;
		}
	}

	void OnDestroy() {
		if (ship)
			ship.turretGroups.Remove(this);
	}

	public void Add(TurretPart t) {
		//Need to make sure this is removed from others' lists!
		if (t.group && t.group != this)
			t.group.Remove(t);
		turrets.Add(t);
		t.group = this;
		// Turrets stay parented to the group; see the note in Refresh.
		t.transform.parent = transform;
		Refresh();
	}

	public void Remove(TurretPart t) {
		turrets.Remove(t);
		// Emptying the group destroys it; otherwise middle point, type and order are rebuilt.
		if (turrets.Count <= 0)
			Destroy(gameObject);
		else
			Refresh();
	}

	public void Remove(int index) {
		// This overload neither refreshes nor destroys an emptied group.
		if (index < turrets.Count)
			turrets.Remove(turrets[index]);
	}

	public void Attack(IDamageable damageable) {
		// Anti-missile groups ignore manual targets.
		if (turrets.Count > 0 && turrets[0].turret.turretType != ETurretType.Anti_Missile) {
			target = damageable;
			foreach (TurretPart tp in turrets) {
				Turret t = tp.turret;
				t.OnSetTarget(damageable);
				t.authorized = true;
			}
		}
	}

	public void Stop() {
		target = null;
		foreach (TurretPart tp in turrets) {
			Turret t = tp.turret;
			t.Stop();
			t.OnSetTarget(null);
		}
	}

	//should be called after we add components
	public void Refresh() {
		if (turrets.Count < 1) {
			Debug.Log(name + " is empty! Removing");
			Destroy(gameObject);
			return;
		}
		RefreshIcon();
		turretType = turrets[0].turret.turretType;
		Vector3 middle = Vector3.zero;
		Vector3 dir = Vector3.zero;
		foreach (TurretPart t in turrets) {
			middle += t.middlePoint.position;
			dir += t.middlePoint.forward;
		}
		dir.Normalize();
		// Average turret position; middlePoint then sits one unit along the mean facing.
		middle *= (1f / turrets.Count);
		//don't revert back from group parenting because it messes up Rotate() calculations when we attach multi-turret groups
		//also would have to find a way to refresh middlepoint for turret widgets

		//adjust middlePoint position to be forward of turrets facing
		middlePoint.position = middle + dir;

		//order turrets by local position so we have better guesses if we should use left or right turrets
		var sorted = turrets.OrderByDescending((TurretPart x) => x.transform.localPosition.x)
							.ThenByDescending((TurretPart x) => x.transform.localPosition.y)
							.ThenByDescending((TurretPart x) => x.transform.localPosition.z);
		// Sorted by x, then y, then z, descending; turrets[0] supplies turretType and projectile
		// data elsewhere.
		turrets = new List<TurretPart>(sorted);
	}

	public void RefreshIcon() {
		// Picks the most frequent icon; on a tie the sprite enumerated first wins.
		Dictionary<Sprite, int> duplicates = new Dictionary<Sprite, int>();
		foreach (TurretPart tp in turrets) {
			if (!duplicates.ContainsKey(tp.item.icon))
				duplicates[tp.item.icon] = 1;
			else
				++duplicates[tp.item.icon];
		}
		int highest = 0;
		Sprite s = null;
		foreach (var kp in duplicates) {
			if (kp.Value > highest) {
				highest = kp.Value;
				s = kp.Key;
			}
		}
		mainIcon = s;
	}

	public void OnTurretReload(Turret t) {
		// The widget is told only once every turret is loaded.
		if (loadedTurrets == turrets.Count && widget)
			widget.OnReloadGroup();
	}

	public void OnEditEnd() {
		foreach (TurretPart tp in turrets)
			tp.turret.OnEditEnd();
		Refresh();
	}
}
