/*
 * Moves the star map cursor each frame. It snaps to a hovered sector or solar system and sets a
 * clicked one as the warp target; otherwise it slides along the map plane. Position eases halfway
 * toward the target each frame, and scale is smoothed through the stored scaleSpeed.
 */
using UnityEngine;

using UnityEngine.UI;
public class StarMapCursor : MonoBehaviour
{
	public RectTransform rect;
	public Animator anim;
	public LayerMask nodeLayer;
	public Transform scaledRoot;

	Vector3 scaleSpeed = Vector3.zero;

	public float targetScale = 0.5f;
	public float minScale = 3, scaleSmooth = 0.5f;

	void Update ()
	{
		RaycastHit hit;

		bool canClick = true;

		foreach (var r in StarMap.instance.warpTargeter.rectBlackList) {

			// When the mouse is over any blacklisted rect, clicks are ignored, but hover feedback
			// still shows.
			if (Utility.ContainsScreenPoint (r, Input.mousePosition))
			{
				canClick = false;
				break;
			}
		}

		Ray ray = Cameras.starMap.ScreenPointToRay (Input.mousePosition);
		Vector3 targetPos = transform.position;
		// This resets the target scale every frame, so any value set in the inspector is replaced.
		targetScale = minScale;
		float rdist = 0;
		if (Physics.Raycast (ray, out hit, 10000, nodeLayer)) {
			Sector sector = hit.collider.GetComponent<Sector> ();
			SolarSystem ss = hit.collider.GetComponent<SolarSystem> ();

			if (sector) {
				anim.CrossFade ("Hover", 0.1f);
				// The cursor sits below the sector by half its scaleMax. Its scale grows with the
				// sector: with minScale 3 and scaleMax 2, the scale is 9.
				targetPos = sector.transform.position - Vector3.up * sector.scaleMax * 0.5f;
				targetScale = (sector.scaleMax + 1) * minScale;

				if (canClick && Input.GetMouseButtonDown (0)) {
					StarMap.instance.warpTargeter.target = sector.transform;
				}
			} else if (ss) {
				anim.CrossFade ("Hover", 0.1f);
				targetPos = ss.transform.position;
				targetScale = 20;

				if (canClick && Input.GetMouseButtonDown (0)) {
					StarMap.instance.warpTargeter.target = ss.transform;
				}
			}
		} else if (StarMap.instance.mapPlane.Raycast (ray, out rdist)) {
			anim.CrossFade ("Idle", 0.1f);
			targetPos = ray.origin + ray.direction.normalized * rdist;
		}

		// A fixed factor of 0.5 per frame, so how fast it follows depends on the frame rate.
		transform.position = Vector3.Lerp (transform.position, targetPos, 0.5f);
		// scaleSpeed has to persist between frames for SmoothDamp to carry its velocity across
		// calls.
		scaledRoot.localScale = Vector3.SmoothDamp (scaledRoot.localScale, Vector3.one * targetScale, ref scaleSpeed, scaleSmooth);
	}
}
