using UnityEngine;

/// <summary>
/// Kills a large chuck of crew living on an enemy ship.
/// </summary>
public class KillCrew : Ability {
	#region member variables
	/// <summary>
	/// The effect applied to the target ship.
	/// </summary>
	public FX targetFXPrefab;
	/// <summary>
	/// The percentage of the target ship's crew killed.
	/// </summary>
	public float percentDmg = 0.5f;
	#endregion
	#region methods
	public override bool CanCharge() {
		//need enemy target
		return base.CanCharge() && caster.targetShip && caster.targetShip.controller.faction != caster.faction;
	}

	internal override void Cast() {
		base.Cast();
		//kill crew on target ship
		caster.targetShip.RemoveCrew(Mathf.Max(10, Mathf.RoundToInt(caster.targetShip.GetCrew() * percentDmg)));
		//apply effect
		if(targetFXPrefab) {
			FX instance = Pool.Pop(targetFXPrefab.gameObject).GetComponent<FX>();
			instance.transform.SetParent(caster.targetShip.transform);
			Utility.ResetCoordinates(instance.transform, true, true, true);
			instance.Play();
		}
	}
	#endregion
}
