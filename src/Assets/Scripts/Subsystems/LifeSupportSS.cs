/*
 * Heals crew over time while the ship is idle and the subsystem has HP, or kills crew periodically
 * once it has none. Healing time builds at healRate, which falls with HP, and one crew is healed
 * per healMaxTime.
 */
using System.Linq;
using UnityEngine;

public class LifeSupportSS : Subsystem {

	[SerializeField] private float healTime = 0;
	[SerializeField] private float dmgTime = 0;
	public float healMaxTime = 3;
	[SerializeField] private float dmgMaxTime = 3;
	public float healRateBonus = 1;

	public float healRate {
		get { return healRateBonus * HPPercent; }
	}

	internal override void OnUpdate (){
		base.OnUpdate ();
		if (ship.shipState == EShipState.Idle) {
			if (HPPercent > 0) {
				healTime += Time.deltaTime * healRate * (StarMap.warping ? Game.gameVars.warpPassiveRate : 1f);
				if (healTime >= healMaxTime) {
					healTime = 0;
					ship.HealCrew(1);
				}
			} else {
				dmgTime += Time.deltaTime;
				if (dmgTime >= dmgMaxTime) {
					dmgTime = 0;
					// The upper bound is exclusive, so crews under 400 lose 1 or 2, and a crew of
					// 1000 loses 1 to 9.
					int deadCrewCount = Random.Range(1, Mathf.Max(3, ship.maxCrew/100));
					ship.DamageCrew(deadCrewCount);
				}
			}
		}
	}
}
