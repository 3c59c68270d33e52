/*
 * A destroyed warp core makes a killable ship start dying, with no delay for True damage;
 * otherwise its HP resets to 1.
 */
using UnityEngine;

public class WarpCoreSS : Subsystem 
{
	public override void OnKilledBy (DamageEvent dmgEvent)
	{
		base.OnKilledBy (dmgEvent);
		if (ship.killable) {
			ship.shipState = EShipState.Dying;
			if (dmgEvent.damageType == EDmgType.True) {
				ship.explodeDelay = 0;
			} else {
				ship.explodeDelay = ship.category.index + 1;
			}
		}
		else {
			HP = 1;
		}
	}
}
