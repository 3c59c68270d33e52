 /*
  * Casting pops count prefab copies from the pool around the caster and launches each outward at
  * launchVelocity, plus inheritVelocity times the caster's velocity.
  */
 using UnityEngine;

public class RigidbodyLauncher : Ability {

	public MonoBehaviour prefab;
	public float launchVelocity = 25f;
	public float inheritVelocity;
	public int count = 25;
	public bool onRadius;

	internal override void Cast () {
		Debug.Log("Casting " + name,this);
		base.Cast();
		for ( int i = 0; i < count; i++ ) {
			var pos = caster.transform.position + Random.onUnitSphere * (caster.ship.radius + 3f);
			// Unless onRadius is set, a random hull surface point replaces the sphere point 3
			// units beyond the ship radius.
			if( !onRadius ) {
				pos = caster.ship.hull.GetRandomPointOnSurface();
			}

			var dir = (pos - caster.transform.position).normalized;
			var rb = Pool.Pop( prefab.gameObject, pos, Quaternion.LookRotation(dir) ).GetComponent<Rigidbody>();
			
			rb.velocity = dir.normalized * launchVelocity + caster.body.velocity * inheritVelocity;
			rb.transform.SetParent(caster.transform.root);
			// Receivers of OnLaunch get this launcher, and prefabs without one raise no error.
			rb.gameObject.SendMessage("OnLaunch",this,SendMessageOptions.DontRequireReceiver);
		}
	}

}
