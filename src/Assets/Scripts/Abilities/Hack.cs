using UnityEngine;

/// <summary>
/// Hacks a ship, reducing the selected stats.
/// </summary>
public class Hack : Ability {
	#region member variables
	/// <summary>
	/// The engine force and rotation reduction while hacking (percentage +0.1 = 10%).
	/// </summary>
	public float moveSpeedReduction = 0.0f;
	/// <summary>
	/// Increases the replacement times (percentage +0.1 = 10%).
	/// </summary>
	public float repairCooldownAdd = 0.0f;
	/// <summary>
	/// Increases the ability cooldown duration (percentage +0.1 = 10%).
	/// </summary>
	public float abilityCooldownAdd = 0.0f;
	/// <summary>
	/// Increases the turret cooldown duration (percentage +0.1 = 10%).
	/// </summary>
	public float reloadSpeedAdd = 0.25f;
	/// <summary>
	/// The target ship being hacked.
	/// Only one ship can be hacked at a time to avoid complexity.
	/// </summary>
	Ship _target = null;
	#endregion

	public Ship target {
		get {
			return _target;
		}
		// Setting a target first removes the bonuses from the previous target. Reassigning the
		// same ship therefore never stacks the penalties.
		set {
			//cleanup existing target
			if(_target) {
				Debug.Log("RESETTING STATS FOR " + _target.name,_target);
				_target.statBonus.reloadSpeed -= reloadSpeedAdd;
				_target.statBonus.engineForce += moveSpeedReduction;
				_target.statBonus.rotationSpeed += moveSpeedReduction;
				_target.statBonus.repairCooldownSpeed -= repairCooldownAdd;
				_target.statBonus.abilityCastSpeed -= abilityCooldownAdd;
			}
			//assign new target
			_target = value;
			if(_target) {
				Debug.Log("REDUCING STATS FOR " + _target.name, _target);
				// Each stat moves by the configured fraction, e.g. reloadSpeedAdd 0.25 adds 0.25
				// to reloadSpeed. Movement stats are lowered rather than raised.
				target.statBonus.reloadSpeed += reloadSpeedAdd;
				target.statBonus.engineForce -= moveSpeedReduction;
				target.statBonus.rotationSpeed -= moveSpeedReduction;
				target.statBonus.repairCooldownSpeed += repairCooldownAdd;
				target.statBonus.abilityCastSpeed += abilityCooldownAdd;
			} else {
				_target = null;
			}
		}
	}
	/// <summary>
	/// Description of ability, this can be a function.
	/// </summary>
	public override string description {
		get {
			//explain effects
			string txt = "Reduces different stats on target ship";
			if(reloadSpeedAdd > 0.0001f) {
				txt += "\nTurret Reload Speed -" + Mathf.RoundToInt(reloadSpeedAdd * 100) + "%";
			}
			if(moveSpeedReduction > 0.0001f) {
				txt += "\nMobility -" + Mathf.RoundToInt(moveSpeedReduction * 100) + "%";
			}
			if(repairCooldownAdd > 0.0001f) {
				txt += "\nSubsystem Repair Cooldown +" + Mathf.RoundToInt(repairCooldownAdd * 100) + "%";
			}
			if(abilityCooldownAdd > 0.0001f) {
				txt += "\nAbility Cooldown +" + Mathf.RoundToInt(abilityCooldownAdd * 100) + "%";
			}
			txt += "\n\nCan only affect a single target at a time";
			return txt;
		}
	}

	#region methods
	public override bool CanCharge() {
		return base.CanCharge() && caster.targetShip && caster.targetShip.controller.faction != caster.faction;
	}

	internal override void Cast() {
		base.Cast();
		//hack enemy ship
		target = caster.targetShip;
	}

	void Update() {
		//target destroyed?
		if(subsystem && !subsystem.alive && target) {
			target = null;
		}
	}

	void OnDestroy() {
		// Releasing on destroy keeps the stat changes from outliving the ability.
		target = null;
	}
	#endregion
}
