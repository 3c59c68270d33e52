/*
 * Holds one ship's modifier values as serialized fields and exposes them through properties, most
 * of which bound the value as it is read. Multipliers default to 1 and defenses to 0. Most getters
 * floor at 0 or 0.1. Front and back defense are clamped below full immunity, while ram defense may
 * reach 1.
 */
using System.Linq;
using UnityEngine;

[DisallowMultipleComponent]
public class StatBonus : MonoBehaviour {

	#region Appliers --------
	[SerializeField] private float _ramDef;
	[SerializeField] private float _frontDef;
	[SerializeField] private float _backDef;
	
	[SerializeField] private float _salvageRate = 1;
	[SerializeField] private float _reloadSpeed = 1;
	[SerializeField] private float _abilityCastSpeed = 1;
	[SerializeField] private float _repairCooldownSpeed = 1;

	[SerializeField] private float _globalDamage = 1;
	[SerializeField] private float _recoilFactor = 1;
	[SerializeField] private float _projImpact = 1;
	
	/// <summary>
	/// HullSS reads resistance by casting a damage type to int, so each damage type needs an index
	/// below four here.
	/// </summary>
	public float[] damage = new float[4] {1, 1, 1, 1};
	public float[] resistance = new float[4];
	//----------------------------------------
	[SerializeField] private float _ramDmg = 1;
	[SerializeField] private float _projSpeed = 1;
	[SerializeField] private float _projTrack = 1;
	[SerializeField] private float _turretTrack = 1;

	[SerializeField] private float _engineForce = 1;
	[SerializeField] private float _rotationSpeed = 1;
	
	[SerializeField] private float _missChance = 1;
	[SerializeField] private float _repairRate = 1;
	[SerializeField] private float _backDmg = 1;
	//---------------------------------------
	#endregion

//--------------public stats-----------------

	#region Crew --------
	public float salvageRate {
		get { return Mathf.Max(0, _salvageRate); }
		set { _salvageRate = value; }
	}
	public float reloadSpeed {
		// Speed-like values floor at 0.1 rather than 0, so they stay positive even when bonuses
		// push the stored value to zero or below.
		get { return Mathf.Max(0.1f, _reloadSpeed); }
		set { _reloadSpeed = value; }
	}
	public float abilityCastSpeed {
		get { return Mathf.Max(0.1f, _abilityCastSpeed); }
		set { _abilityCastSpeed = value; }
	}
	public float repairCooldownSpeed {
		get { return Mathf.Max(0.1f, _repairCooldownSpeed); }
		set { _repairCooldownSpeed = value; }
	}
	public float globalDamage {
		get { return Mathf.Max(0, _globalDamage); }
		set { _globalDamage = value; }
	}
	public float recoilFactor {
		get { return Mathf.Max(0, _recoilFactor); }
		set { _recoilFactor = value; }
	}
	/// <summary>
	/// This one clamps when written, so an assigned negative is stored as 0, but a negative
	/// serialized value is returned unchanged.
	/// </summary>
	public float projImpact {
		get { return _projImpact; }
		set { _projImpact = Mathf.Max(0, value); }
	}
	#endregion
	#region Subsystems --------
	/// <summary>
	/// ramDmg and backDmg are returned without bounds.
	/// </summary>
	public float ramDmg {
		get { return _ramDmg; }
		set { _ramDmg = value;  }
	}
	public float ramDef {
		// Capped at 1, so a ram defense of full immunity is possible.
		get { return Mathf.Clamp(_ramDef, 0, 1); }
		set { _ramDef = value;  }
	}
	public float projSpeed {
		get { return Mathf.Max(0.2f, _projSpeed); }
		set { _projSpeed = value;  }
	}
	public float projTrack {
		get { return Mathf.Max(0.1f, _projTrack); }
		set { _projTrack = value;  }
	}
	public float turretTrack {
		get { return Mathf.Max(0.1f, _turretTrack); }
		set { _turretTrack = value;  }
	}
	public float engineForce {
		get { return Mathf.Max(0, _engineForce); }
		set { _engineForce = value;  }
	}
	public float rotationSpeed {
		get { return Mathf.Max(0, _rotationSpeed); }
		set { _rotationSpeed = value;  }
	}
	public float missChance {
		get { return Mathf.Max(0, _missChance); }
		set { _missChance = value; }
	}
	public float repairRate {
		get { return Mathf.Max(0, _repairRate); }
		set { _repairRate = value;  }
	}
	public float frontDef {
		// Capped at 0.9, so a stored 1.2 reads as 0.9 and at least a tenth of hits from this side
		// still lands.
		get { return Mathf.Clamp(_frontDef, 0, 0.9f); }
		set { _frontDef = value;  }
	}
	public float backDef {
		get { return Mathf.Clamp(_backDef, 0, 0.9f); }
		set { _backDef = value;  }
	}
	public float backDmg {
		get { return _backDmg; }
		set { _backDmg = value;  }
	}
	#endregion
}
