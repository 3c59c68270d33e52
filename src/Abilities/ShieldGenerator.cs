/*
 * Casting re-enables the shield and sets its HP, regeneration, radius (1.25 times the ship radius)
 * and a saturated engine color, all from the caster's ship.
 */
using UnityEngine;

public class ShieldGenerator : Ability {
	public Shield shield;
	/// <summary>
	/// Without a caster only the flat terms count; with the defaults and a 1000 HP hull: 500 + 0 +
	/// 1000 × 0.2 = 700.
	/// </summary>
	public float HP { get{ if(caster) {return baseHP + baseHPBonus + (caster.ship.hull.HPMax * (hullHPFactor+hullHPFactorBonus)); } else return baseHP+baseHPBonus; } }
	public float hullHPFactor = 0.2f;
	public float hullHPFactorBonus;
	public float baseHP=500f;
	public float baseHPBonus=0f;
	public float HPRegen = 1f;
	public override string description { get{
			return "Generates a shield with " + Mathf.RoundToInt(HP) + "HP";
		} }

	internal override void Cast () {
		base.Cast();
		shield.enabled=false;
		shield.enabled=true;
		shield.HPMax = HP;
		shield.HP = HP;
		shield.HPRegen = HPRegen;
		shield.radius = caster.ship.radius*1.25f;
		var hsb = new HSBColor(caster.ship.engineColor);
		hsb.s=0.8f;
		shield.color = hsb.ToColor();
	}
}
