/*
 * For duration seconds, this adds ramDmg to the caster's ramDmg bonus and 0.5 to its ramDef, and
 * tints the hull rim with ramColor while active.
 */
using UnityEngine;

public class Ramming : Ability {
	[Header("Ramming")]
	public float ramDmg = 5.0f;
	public float duration = 10.0f;
	public Color ramColor = Color.yellow;

	bool ramActive = false;

	/// <summary>
	/// Description of ability, this can be a function.
	/// </summary>
	public override string description {
		get {
			return "Reduces collision resistance by 50% while dealing \n" + (int)(ramDmg * 100) + "% more collision damage. \nLasts " + (int)duration + " seconds";
		}
	}

	internal override void Cast() {
		base.Cast();
		// On a recast, the pending Cancel is dropped and the active bonus is undone first, so
		// bonuses never stack and the timer restarts.
		CancelInvoke();
		if(ramActive) {
			Cancel();
		}
		caster.statBonus.ramDmg += ramDmg;
		caster.statBonus.ramDef += 0.5f;
		ramActive = true;
		Invoke("Cancel", duration);
	}

	public void Cancel() {
		caster.statBonus.ramDmg -= ramDmg;
		caster.statBonus.ramDef -= 0.5f;
		ramActive = false;
		// The color is set on the shared material, so every renderer that uses that material
		// changes.
		caster.ship.hull.renderer.sharedMaterial.SetColor("_RimColor", Color.black);
	}

	void Update() {
		if(ramActive) {
			caster.ship.hull.renderer.sharedMaterial.SetColor("_RimColor", ramColor);
		}
	}
}
