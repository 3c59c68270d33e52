using UnityEngine;

//Hit-scan shot: on its first physics step it casts along its direction and hits at once.
public class ProjectileInstant : Projectile
{
	public float maxDistance = 2000f;

	internal override void OnFixedUpdate ()
	{
		if(timer.enabled)
		{
			RaycastHit hit;

			if(Physics.Raycast(transform.position, transform.forward, out hit, maxDistance, layerMask))
			{
				Explode(hit);
			}

			StartCoroutine(Remove());
		}
	}
}
