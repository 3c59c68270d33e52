/*
 * A damageable ship part that tracks HP, resistances, passive repair and a repair cooldown that
 * starts after it is destroyed. CombatManager.Damage calls OnDamageReceived, which sends a share
 * of the damage to the hull and applies resistances to the rest. When HP falls to zero, OnKilledBy
 * starts repairCooldownTimer. While that timer runs, alive is false and passive repair in OnUpdate
 * stops, and OnTimerEnd then brings HP back to a floor. Subclasses override the virtual hooks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class Subsystem : MonoBehaviour , IDamageable {

	Rigidbody _body;

	/// <summary>
	/// Filled lazily by the ship property from the nearest parent Ship.
	/// </summary>
	[SerializeField] Ship _ship;

	public Timer repairCooldownTimer;
	public Item item;
	public Ability ability;

	[SerializeField] public SubsystemUI ui;

	#region IDamageable

	[Header("Damageable")]

	[SerializeField] float _HP = 100;		// should be public, but unity inspector does not hide serialized properties
	/// <summary>
	/// Not clamped: damage can push HP below zero, and only passive repair caps it at HPMax.
	/// </summary>
	public float HP {
		get { return _HP; }
		set { _HP  = value;}
	}

	/// <summary>
	/// Damage multipliers indexed by (int)EDmgType, where 1 takes full damage and 0.5 halves it.
	/// </summary>
	public float[] resistances = new float[4] {1, 1, 1, 1};

	[SerializeField] float _HPMax = 100;
	public float HPMax {
		get { return _HPMax;}
		set { _HPMax = value;}
	}

	/// <summary>
	/// Can be negative because HP is not clamped, for example -20 / 100 = -0.2.
	/// </summary>
	public float HPPercent{ get { return HP / HPMax; } }

	#endregion

	public Rigidbody body{ get { return ship.body; } }
	public Vector3 position { get { return ship.controller.position; } }

	#region Ship

	public Ship ship { get { if (!_ship) { _ship = GetComponentInParent<Ship>(); } return _ship; } }

	#endregion

	#region Text

	[TextArea(5, 10)]
	public string _description = string.Empty;

	public string description
	{
		// With an empty _description and HPMax 100 this starts as "\nHP Max\t100\n"; the player
		// ship or a part with no ship gets the ability and repair hint, enemy ships get the attack
		// hint, and other ships get neither.
		get { var s = _description;
			if (_description != string.Empty) {
				s += "\n";
			}
			s += "\nHP Max\t" +HPMax + "\n";
			if (ship == Player.playerShip || ship==null) {
				if (ability) {
					s += "<b>Ability</b>\n";
					s += ability.description;
				}
				s +="\n\n <i><size=10><color=#808080>Right-click to toggle repair</color></size></i>";
			} else if (ship.controller.faction != Player.playerFaction) {
				s += "\n\n <i><size=10><color=#808080>Left-click to attack with all selected turrets\n Press <b>X</b> (default) to autoattack this ship</color></size></i>";
			}
			return s;
		}
	}
	#endregion

	public Sprite icon { get { return item.icon; } }

	#region Repair

	bool _repair = true;
	public float repairCooldown = 60;

	public bool repair {
		get { return _repair; } 
		set {
			// Keeps the ship's subsystemRepairList in step with the flag; the initial true value
			// does not go through this setter.
			_repair = value;
			if (!value) {
				ship.subsystemRepairList.Remove(this);
			} else {
				ship.subsystemRepairList.Add(this);
			}
		}
	}

	public bool alive { get { return !repairCooldownTimer.enabled; } }

	#endregion


	public virtual float fillPercent
	{
		get
		{
			// An ability's cooldown takes priority over the repair cooldown.
			if (ability && ability.cooldownTimer) {
				return ability.cooldownTimer.percent;
			} else if (repairCooldownTimer) {
				return repairCooldownTimer.percent;
			}
			return 0;
		}
	}


	void Awake() 
	{
		OnAwake ();
	}

	void Update() 
	{
		OnUpdate ();
	}

	internal virtual void OnAwake() {
		// Instantiated copies get "(Clone)" removed from their names.
		name = name.Replace("(Clone)", string.Empty);
	}

	internal virtual void OnUpdate() {
		if (repair && !repairCooldownTimer.enabled) {
			if (ship.shipState == EShipState.Idle || ship.shipState == EShipState.Warping) {
				// Rate is base × repairRate × crewPercent, × warpPassiveRate while warping, per
				// second; for example 2 × 1.5 × 0.5 = 1.5 HP/s.
				float repairAmount = Game.gameVars.baseShipRepairRate;
				repairAmount *= ship.statBonus.repairRate;
				repairAmount *= ship.crewPercent;
				if (StarMap.warping) {
					repairAmount *= Game.gameVars.warpPassiveRate;
				}
				repairAmount *= Time.deltaTime;
				HP = Mathf.Min(HPMax, HP + repairAmount);
			}
		}
	}

	#region Damageable callback

	/// <summary> Handles all logic in responding to damage. Typically this includes subtracting from HP or starting a death sequence. </summary>
	public virtual void OnDamageReceived(DamageEvent dmgEvent) {
		// 1. Damage that ignores both shields and armor
		float dmg = dmgEvent.damage;
		// A dmgBlocked share goes to the hull without logging and is taken off this part's damage:
		// 100 damage with 0.3 sends 30 to the hull and leaves 70.
		float hsDmg = (dmg) * ship.hull.dmgBlocked;
		CombatManager.Damage (dmgEvent.source, ship.hull, hsDmg, dmgEvent.damageType, dmgEvent.force, false);
		dmg -= hsDmg;

		// 2. Resist Multiplier
		dmg *= (1-Mathf.Min(0.9f,ship.statBonus.resistance[(int)dmgEvent.damageType]));
		dmg *= this.resistances[(int)dmgEvent.damageType];

		HP -= dmg;
		if (ui && dmg > 0.01f) { ui.PlayDamage();}
	}

	public virtual void OnKilledBy(DamageEvent dmgEvent) {
		// 1. Make it start repairing
		repairCooldownTimer.StartTimer(repairCooldown * ship.statBonus.repairCooldownSpeed);
		if (ability) {ability.OnKilledBy (dmgEvent);}

		// 2. Break it apart
		for (int i = (ship.category.index+1)*2; i > 0; i-- ) {
			ship.hull.EmitParticles (1);
		}

		// 3. Play Sound
		if (Player.playerShip && ship == Player.playerShip) {
			Game.library.ssDeath.Play();
		}

		// 5. UI
		if (ui) {
			ui.SetDestroyed(true);
		}
	}

	public virtual void OnTimerEnd(Timer t) {
		// 1. Repair done
		if (t == repairCooldownTimer) {
			// Brings HP up to at least 15% of HPMax, for example 30 for HPMax 200.
			HP = Mathf.Max(HP, 0.15f*HPMax);

			if (ui) {
				ui.SetDestroyed(false);
			}
		}
	}
		
	#endregion IDamageable



	public virtual void OnPlayerWarpBegin() 
	{
		OnWarpBegin ();
	}

	public virtual void OnPlayerWarpExit() 
	{
		OnWarpExit ();
	}

	public virtual void OnWarpBegin() 
	{
		// Starting a warp fully heals the part and cancels any repair cooldown.
		HP = HPMax;
		repairCooldownTimer.StopTimer ();
	}

	public virtual void OnWarpExit() {}

	#region IDamageable

	GameObject IDamageable.gameObject {
		get { return gameObject; }
	}
	#endregion
}
