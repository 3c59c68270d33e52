using UnityEngine;

public class CombatManager : MonoBehaviour {

	public int maxEntries = 20;


	public static CombatManager instance { get { return Game.combatManager; } }

	/// <summary>
	/// The source is told before the target. Kill callbacks fire only when this hit takes HP from
	/// above zero to zero or below, so hitting an already dead target never re-fires them.
	/// </summary>
	public static DamageEvent Damage(IDamageSource source, IDamageable target, float damage, EDmgType damageType, Vector3 force, bool log = true) 
	{
		var dmgEvent = new DamageEvent{ source = source, target = target, damage = damage, damageType = damageType, force = force };

		// 1. Notify the source if it is MB
		if ((source as MonoBehaviour) != null) {
			source.OnDamageDealt(dmgEvent);
		}

		// 2. Apply damage if target is MB
		if ((target as MonoBehaviour) != null) {
			var prevHP = target.HP;
			// the victim may be the source of the damage as well, so observe the order of the messages
			target.OnDamageReceived(dmgEvent);
			// With prevHP 5 and 10 damage, HP ends at -5 and the kill fires. With prevHP 0 it does
			// not.
			if (prevHP > 0 && target.HP <= 0) {
				// deal with death
				if (target != null) { target.OnKilledBy (dmgEvent); }
				if (source != null) { source.OnKill (dmgEvent); }
			}
		}

		// Callers pass log false to apply damage without adding a combat log entry.
		if (Roots.instance.logEntries && log && target.ship) {
			// show on list if dmg is done to enemy, and is Enabled in the pref, or for player
			bool canLog = true;
			if (target.ship && target.ship.controller.faction != Player.playerFaction && !Options.instance.logDmgToEnemies) {
				canLog = false;
			} else if (target.ship && target.ship.controller.faction == Player.playerFaction && target.ship != Player.playerShip && !Options.instance.logDmgToAllies) {
				canLog = false;
			} else if (target.ship == Player.playerShip && !Options.instance.logDmgToPlayer) {
				canLog = false;
			}

			if (canLog) {
				var newEntry = Instantiate (Game.library.combatLogEntry);
				newEntry.Init (dmgEvent);
				newEntry.transform.SetParent (Roots.instance.logEntries);
				// The newest entry goes on top. Past maxEntries, only the bottom (oldest) entry is
				// removed on each call.
				newEntry.transform.SetAsFirstSibling ();
				if (Roots.instance.logEntries.childCount > instance.maxEntries) {
					Destroy (Roots.instance.logEntries.GetChild (Roots.instance.logEntries.childCount-1).gameObject);
				}
			}
		}

		return dmgEvent;
	}

	public static void Kill(GameObject source, GameObject target, DamageEvent dmgEvent) {
		source.SendMessageUpwards ("OnKill", dmgEvent);
		target.SendMessageUpwards ("OnKilledBy", dmgEvent);
	}
}

[System.Serializable]
/// <summary>
/// Simple collection of the information regarding each damage event
/// </summary>
public struct DamageEvent {
	public IDamageSource source;
	public IDamageable target;
	public float damage;
	public EDmgType damageType;
	public Vector3 force;


	public static readonly string KINETIC_HEX_COLOR = "#FFFF99";
	public static readonly string THERMAL_HEX_COLOR = "#6666FF";
	public static readonly string EXP_HEX_COLOR = "#FF6600";
	public static readonly string TRUE_HEX_COLOR = "#9D9DFF";

	public static string GetHexColor(EDmgType dmgType) {
		string hex = string.Empty;
		switch (dmgType) {
		case EDmgType.Kinetic: 			// yellow
			hex = KINETIC_HEX_COLOR;
			break;
		case EDmgType.Thermal: 			// blue
			hex = THERMAL_HEX_COLOR;
			break;
		case EDmgType.Explosive: 		// red
			hex = EXP_HEX_COLOR;
			break;
		case EDmgType.True: 			// purple
			hex = TRUE_HEX_COLOR;
			break;
		// Falls through to white along with any unknown value.
		case EDmgType.DMG_TYPE_COUNT:
			// here to get rid of compile warning
		default: 						// white
			hex = "#FFFFFF";
			break;
		}

		return hex;
	}
}
