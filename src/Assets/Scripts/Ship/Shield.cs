/*
 * Shield is a damageable sphere whose HP drops on hits and regenerates every frame, capped at
 * HPMax. The kill callback disables the component, and OnDisable then hides the mesh and collider.
 * Enabling it again refills HP. Each hit flashes the rim color to full alpha, and Update fades
 * that alpha at 0.5 per second until it reaches 0.1. body and ship are looked up in the parents on
 * first use and cached.
 */
using UnityEngine;

public class Shield : MonoBehaviour, IDamageable {
	private Rigidbody _body;
	private Ship _ship;
	public SphereCollider col;
	public ShieldEffect shieldEffect;
	public MeshRenderer mr;
	private Color _color;
	[SerializeField][Header("Damageable")]
	private float _HP = 100f;
	public float HPRegen = 1f;
	[SerializeField]
	private float _HPMax = 100f;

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
			// The clamp makes negative HP after a large hit read as 0.
			return Mathf.Clamp(HP / HPMax, 0f, 1f);
		}
	}

	public Rigidbody body {
		get {
			if (!_body)
				_body = GetComponentInParent<Rigidbody>();
			return _body;
		}
	}

	public Ship ship {
		get {
			if (!_ship)
				_ship = GetComponentInParent<Ship>();
			return _ship;
		}
	}

	public Vector3 position {
		get {
			return ship.controller.position;
		}
	}

	public Color color {
		get {
			return _color;
		}
		set {
			_color = value;
			// Alpha is forced to 1 whatever the caller passes in.
			_color.a = 1f;
			mr.material.SetColor("_RimColor", _color);
			mr.material.SetColor("_Color", _color);
		}
	}

	public float radius {
		get {
			return col.radius;
		}
		set {
			col.radius = value;
			// The mesh is scaled to the diameter, twice the collider radius.
			mr.transform.localScale = Vector3.one * value * 2f;
		}
	}

	void Update() {
		Color c = mr.material.GetColor("_RimColor");
		// The fade stops once alpha is at or below 0.1; from 1 this takes about 1.8 seconds.
		if (c.a > 0.1f)
			c.a -= Time.deltaTime * 0.5f;
		mr.material.SetColor("_RimColor", c);

		//Regenerate HP all the time
		HP = Mathf.Min(HP + HPRegen * Time.deltaTime, HPMax);
	}

	void OnEnable() {
		col.tag = "Shield";
		col.enabled = true;
		HP = HPMax;
		mr.enabled = true;
	}

	void OnDisable() {
		col.enabled = false;
		mr.enabled = false;
	}

	#region IDamageable
	GameObject IDamageable.gameObject {
		get {
			return gameObject;
		}
	}

	public void OnDamageReceived(DamageEvent dmgEvent) {
		HP -= dmgEvent.damage;
		mr.material.SetColor("_RimColor", new Color(color.r, color.g, color.b, 1f));
	}

	public void OnKilledBy(DamageEvent dmgEvent) {
		enabled = false;
	}
	#endregion
}
