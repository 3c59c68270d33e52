/*
 * Shows a subsystem's icon, and hides its content when there is no subsystem.
 */
using UnityEngine;

using UnityEngine.UI;

[DisallowMultipleComponent]
public class SSEntry : MonoBehaviour
{
	Subsystem _target;
	public GameObject contentRoot;
	public Image icon;

	public Subsystem target {
		get {
			return _target;
		}
		set {
			_target = value;
			if (value) {
				icon.sprite = target.icon;
			}
			contentRoot.SetActive (value);
		}
	}
}
