/*
 * A button that follows a target object on screen and shows its name and its whole-number distance
 * to the player.
 */
using UnityEngine;

using UnityEngine.UI;
[DisallowMultipleComponent]
[RequireComponent (typeof(AttachRect))]
public class TargetButton : MonoBehaviour
{
	public Button button;
	public Text nameLabel,distLabel;
	public AttachRect attachRect;

	GameObject _target;

	public GameObject target {
		get {
			return _target;
		}

		set {
			_target = value;

			// Setting null keeps the old label and attachment.
			if (value != null) {
				nameLabel.text = target.name;
				attachRect.target = value.transform;

			}
		}
	}

	void Awake ()
	{
		// Gets the AttachRect, or adds one if it is missing, and tracks the target through the
		// main camera.
		attachRect = Utility.GetOrAddComponent<AttachRect> (this);
		attachRect.cam = Cameras.main;
	}

	void LateUpdate ()
	{
		if (target) {
			// The distance is cut to an int each frame after movement, so 7.8 shows "7".
			distLabel.text = ((int)Vector3.Distance (target.transform.position, Player.instance.transform.position)).ToString ();
		}
	}
}
