/*
 * A screen label that follows one NPC and shows its name and its whole-number distance to the
 * player.
 */
using UnityEngine;

using UnityEngine.UI;
[DisallowMultipleComponent]
[RequireComponent (typeof(AttachRect))]
public class NPCUI : MonoBehaviour
{
	[SerializeField]
	NPC _npc;

	public Text nameLabel,distanceLabel;
	public Outline outline;
	public AttachRect attachRect;
	
	public NPC npc {
		get {
			return _npc;
		}

		set {
			_npc = value;

			if (value != null) {
				_npc.widget = this;
				// Removes the "(Clone)" suffix, so "Frigate(Clone)" shows as "Frigate".
				nameLabel.text = _npc.name.Replace ("(Clone)", string.Empty);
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

	void FixedUpdate ()
	{
		if (npc) {
			// The distance is cut to an int, not rounded, so 12.9 shows as "12".
			distanceLabel.text = ((int)Vector3.Distance (npc.transform.position, Player.instance.transform.position)).ToString ();
		}
	}

	public void OnClick ()
	{
	}
}
