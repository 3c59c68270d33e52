/*
 * Marks a target on the HUD. It sits over the target's center of mass while that point is on
 * screen; otherwise an arrow sits on an edge ring pointing toward it. Allied ships also draw a
 * line to their own target. The widget destroys itself once its target is gone.
 */
using UnityEngine;

using UnityEngine.UI;

public class Widget : MonoBehaviour
{
	public Animator animator;
	public Image OnScreenImage;
	public Image OffScreenImage;
	public Image ToTarget;

	public GameObject _target;
	public Vector3 offset;

	Rigidbody _body;
	Ship _ship;

	public GameObject target {
		get {
			return _target;
		}

		set {
			_target = value;
			// Caches the Rigidbody and Ship once, so LateUpdate does not look them up every frame.
			if (value) {
				_body = value.GetComponent<Rigidbody> ();
				_ship = value.GetComponent<Ship> ();
			}
			else {
				_body = null;
				_ship = null;
			}
		}
	}

	void Awake ()
	{
		// Every widget is parented under the shared NPC widget root when it wakes.
		transform.SetParent (Roots.instance.npcWidgets);
	}

	public void LateUpdate ()
	{
		// Unity's null check is also true for a destroyed target, so the widget is removed along
		// with it.
		if (!_target) {
			Destroy (gameObject);
		}

		else {
			// All markers are hidden while the star map is open or while the context menu is using
			// this target.
			if (target == ContextMenu.target || StarMap.open) {
				OnScreenImage.enabled = false;
				OffScreenImage.enabled = false;
				ToTarget.enabled = false;
			}
			else {
				Vector3 screenPos = Cameras.main.WorldToScreenPoint (target.transform.position + (_body ? target.transform.TransformDirection (_body.centerOfMass) : Vector3.zero));
				// The point counts as on screen only when it is in front of the camera (z > 0) and
				// strictly inside the screen bounds.
				if (screenPos.z > 0 && screenPos.x > 0 && screenPos.x < Screen.width && screenPos.y > 0 && screenPos.y < Screen.height) {
					OnScreenImage.enabled = true;
					OffScreenImage.enabled = false;
					screenPos.z = 0;
					transform.position = screenPos;

					// The line is drawn only for ships tagged "Ally" whose controller has a target
					// ship.
					if (_ship && _ship.controller.targetShip && _ship.gameObject.CompareTag ("Ally")) {
						ToTarget.enabled = true;

						Ship targetShip = _ship.controller.targetShip;
						Vector3 origin = screenPos;
						Vector3 targetPos = targetShip.transform.TransformDirection (targetShip.body.centerOfMass) + targetShip.transform.position;
						targetPos = Cameras.main.WorldToScreenPoint (targetPos);

						if (targetPos.x < Screen.width && targetPos.x > 0 && targetPos.y < Screen.height && targetPos.y > 0 && targetPos.z > 0) {
							Vector2 dir = targetPos - origin;
							// Atan2 of x over y gives the angle from screen up. Rotating about
							// -forward turns it clockwise, so the line's height points at the
							// target.
							ToTarget.rectTransform.rotation = Quaternion.AngleAxis (Mathf.Atan2 (dir.x, dir.y) * Mathf.Rad2Deg, -Vector3.forward);
							// The line is 0.5 wide and as long as the pixel distance between the
							// two points.
							ToTarget.rectTransform.sizeDelta = new Vector2 (0.5f, dir.magnitude);
						}
						else {
							// If the target ship is off screen, the line shrinks to nothing but
							// stays enabled.
							ToTarget.rectTransform.sizeDelta = Vector2.zero;
						}
					}
					else {
						ToTarget.enabled = false;
					}
				}
				else {
					OnScreenImage.enabled = false;
					OffScreenImage.enabled = true;
					ToTarget.enabled = false;

					// Multiplying by the sign of z mirrors points behind the camera, so the arrow
					// still points the right way. The result is relative to the screen center.
					Vector3 pt = new Vector3 (screenPos.x, screenPos.y, 0) * Mathf.Sign (screenPos.z) - new Vector3 (Screen.width, Screen.height) * 0.5f;
					float rotation = Mathf.Atan2 (pt.y, pt.x) * Mathf.Rad2Deg;
					// Maps the angle into 0 to 360 degrees.
					if (rotation < 0) {
						rotation += 360;
					}
					OffScreenImage.rectTransform.rotation = Quaternion.AngleAxis (rotation, Vector3.forward);


					// Places the arrow on a ring of 0.4 times the shorter screen side, stretched
					// in x by the camera aspect. At 1920x1080 with aspect 16:9, a target to the
					// right gives 432 × 1.78 ≈ 768, so the arrow sits at (1728, 540).
					pt = pt.normalized * Mathf.Min (Screen.height, Screen.width)*0.4f;
					pt.x *= Cameras.main.aspect;
					pt += new Vector3 (Screen.width * 0.5f, Screen.height * 0.5f, 0);
					transform.position = pt;
				}
			}
		}
	}

	public void Ping ()
	{
		// Fires the Ping animation trigger, typically to draw attention to this marker.
		animator.SetTrigger ("Ping");
	}
}
