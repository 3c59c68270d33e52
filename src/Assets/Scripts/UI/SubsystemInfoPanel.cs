/*
 * Shows a subsystem's name, description and live "HP/max" text, and hides the panel when no
 * subsystem is set.
 */
using UnityEngine;

using UnityEngine.UI;
[DisallowMultipleComponent]
public class SubsystemInfoPanel : MonoBehaviour
{
	[SerializeField]
	Subsystem _ss;
	public Text Name;
	public Text Description;
	public Text HP;


	public Subsystem ss {
		get {
			return _ss;
		}

		set {
			_ss = value;

			if (value) {
				Name.text = _ss.name;
				Description.text = _ss.description;
				// Both values are rounded, so HP 12.6 of 40 shows "13/40".
				HP.text = Mathf.RoundToInt (value.HP).ToString () + "/" + Mathf.RoundToInt (value.HPMax).ToString ();
			}

			gameObject.SetActive (value != null);
		}
	}

	void Update ()
	{
		if (ss) {
			// Refreshes the HP text each frame so damage shows up without setting the subsystem
			// again.
			HP.text = Mathf.RoundToInt (ss.HP).ToString () + "/" + Mathf.RoundToInt (ss.HPMax).ToString ();
		}
	}
}
