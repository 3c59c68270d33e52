using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A banner/special-power that can be activated by a user.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Timer))]
public class Ability : MonoBehaviour {
	#region member variables
	/// <summary>
	/// The subsystem this ability belongs to.
	/// </summary>
	[SerializeField] Subsystem _subsystem = null;
	/// <summary>
	/// Item represented by the ability.
	/// </summary>
	public Item item = null;
	/// <summary>
	/// Effect played while the ability charges.
	/// </summary>
	public FX chargeFxPrefab = null;
	/// <summary>
	/// Rescale effect to match ship size when charging.
	/// </summary>
	public bool scaleChargeFX = false;
	/// <summary>
	/// Effect played when the ability casts.
	/// </summary>
	public FX castFxPrefab = null;
	/// <summary>
	/// Rescales effect to match ship size when casting.
	/// </summary>
	public bool scaleCastFX = false;
	/// <summary>
	/// The ship that is using this ability.
	/// </summary>
	ShipController _caster = null;
	/// <summary>
	/// Delay in seconds before the ability fully engages.
	/// </summary>
	public float castDelay = 0.0f;
	/// <summary>
	/// Cooldown in seconds.
	/// </summary>
	public float cooldown = 60.0f;
	/// <summary>
	/// Timer used for the cooldown.
	/// </summary>
	public Timer cooldownTimer = null;
	/// <summary>
	/// Description of the ability.
	/// </summary>
	[TextArea(5, 10)]
	public string _description = string.Empty;
	#endregion

	#region properties
	public Subsystem subsystem {
		get {
			if(!_subsystem) {
				_subsystem = GetComponent<Subsystem>();
			}
			return _subsystem;
		}
	}
	/// <summary>
	/// Description of ability, this can be a function.
	/// </summary>
	public virtual string description {
		get {
			return _description;
		}
	}
	/// <summary>
	/// The script that is controlling/using this ability.
	/// </summary>
	public ShipController caster {
		get {
			if(!_caster) {
				_caster = GetComponentInParent<ShipController>();
			}
			return _caster;
		}
	}
	#endregion

	#region methods

	/// <summary>
	/// Charge and use ability.
	/// </summary>
	/// <returns>True if successfully used.</returns>
	public bool Use() {
		// Use only starts the charge coroutine; the cooldown begins inside Charge, so a true
		// result means charging has begun, not that Cast has run.
		if(CanCharge()) {
			StartCoroutine("Charge");
			return true;
		}
		return false;
	}

	/// <summary>
	/// Determines whether charging is valid.
	/// </summary>
	/// <returns><c>true</c> if this instance can charge; otherwise, <c>false</c>.</returns>
	public virtual bool CanCharge() {
		// Ready exactly while the cooldown timer is disabled. Subclasses add their own target
		// checks before falling back to this.
		return !cooldownTimer.enabled;
	}

	/// <summary>
	/// Triggered when charge begins.
	/// </summary>
	public virtual void OnChargeBegin() {
		//play charge effect
		if(chargeFxPrefab) {
			// Charge FX is pooled and parented to this ability, so it follows the ship while
			// charging.
			FX instance = Pool.Pop(chargeFxPrefab.gameObject, transform.position, transform.rotation).GetComponent<FX>();
			instance.transform.parent = transform;
			instance.Play();
			if(scaleChargeFX) {
				// Scaled by the caster ship radius, e.g. radius 40 gives a local scale of (40, 40,
				// 40).
				instance.transform.localScale = Vector3.one * caster.ship.radius;
			}
		}
	}

	/// <summary>
	/// Charge, wait x seconds, and cast if required.
	/// </summary>
	/// <returns>The charge.</returns>
	public virtual IEnumerator Charge() {
		//ready?
		if(CanCharge()) {
			OnChargeBegin();
			// The cooldown starts before the cast delay, so CanCharge is already false while
			// waiting and a second Use cannot overlap. The duration is cooldown ×
			// abilityCastSpeed, e.g. 60 × 1.25 = 75 s.
			cooldownTimer.StartTimer(cooldown * caster.statBonus.abilityCastSpeed);
			//wait until casting delay has passed
			yield return new WaitForSeconds(castDelay);
			//cast magic
			Cast();
		}
	}

	/// <summary>
	/// Used by AI to determine if it should/not use the ability at the time.
	/// If early termination required then AI can query this at the proper juncture.
	/// </summary>
	/// <returns></returns>
	public virtual bool ShouldUse() {
		// By default the AI uses the ability whenever it is ready. Abilities that need their own
		// timing override this.
		return CanCharge();
	}

	/// <summary>
	/// Cast/activate ability.
	/// OVERRIDE THIS TO IMPLEMENT ABILITIES
	/// </summary>
	internal virtual void Cast() {
		//play cast effect
		if(castFxPrefab) {
			// The cast FX is spawned at the ability's transform and stays parented to it.
			FX instance = Pool.Pop(castFxPrefab.gameObject, transform.position, transform.rotation).GetComponent<FX>();
			instance.transform.SetParent(transform);
			instance.Play();
			if(scaleCastFX) {
				instance.transform.localScale = Vector3.one * caster.ship.radius;
			}
		}
	}

	#region timer
	/// <summary>
	/// Triggered when timer completes.
	/// </summary>
	/// <param name="t">Timer object that triggered the event.</param>
	public virtual void OnTimerEnd(Timer t) {
	}
	#endregion timer

	#region damageSource

	/// <summary>
	/// Triggered when the caster ship has been killed.
	/// </summary>
	/// <param name="dmgEvent">Dmg event.</param>
	public virtual void OnKilledBy(DamageEvent dmgEvent) {
	}
	#endregion

	#region player events
	/// <summary>
	/// Triggered when the player begins the warp sequence.
	/// </summary>
	public virtual void OnPlayerWarpBegin() {
		OnWarpBegin();
	}

	/// <summary>
	/// Triggered when the player success finishes the warp sequence.
	/// </summary>
	public virtual void OnPlayerWarpExit() {
		OnWarpExit();
	}

	/// <summary>
	/// Handle warp equipment.
	/// </summary>
	public virtual void OnWarpBegin() {
		// During warp the cooldown runs at warpPassiveRate instead of real time. OnWarpExit sets
		// it back to 1.
		cooldownTimer.timescale = Game.gameVars.warpPassiveRate;
	}

	/// <summary>
	/// Handle warp equipment.
	/// </summary>
	public virtual void OnWarpExit() {
		cooldownTimer.timescale = 1.0f;
	}
	#endregion
	#endregion

}
