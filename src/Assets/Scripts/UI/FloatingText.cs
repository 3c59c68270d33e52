/*
 * A pooled label that floats away from the root of a transform and fades out. Setting a target
 * attaches it to that transform, starts its timer and shows it. Each frame it drifts by a slowing
 * velocity and fades. When its own timer ends, it goes back to the pool and hides itself.
 */
using UnityEngine;

using UnityEngine.UI;
[DisallowMultipleComponent]
[RequireComponent (typeof(AttachRect))]
public class FloatingText : MonoBehaviour
{
	[SerializeField]
	AttachRect _attachRect;
	public Timer timer;
	public Vector3 velocity;
	public Text Label;

	public float dampen = 0.1f;

	public AttachRect attachRect {
		// Finds the required AttachRect on first use and caches it.
		get {
			if (!_attachRect) {
				_attachRect = GetComponent<AttachRect> ();
			}
			return _attachRect; 
		}
	}

	public Transform target {
		set {

			if (value) {
				// It attaches to the root of the hierarchy, not to the given transform itself.
				attachRect.target = value.root;
				attachRect.cam = Cameras.main;
				timer.StartTimer ();
				gameObject.SetActive (true);
				transform.SetParent (Roots.instance.turretWidgets);
			}
		}
	}

	void Update ()
	{
		attachRect.offset += velocity * Time.deltaTime;
		// This removes about dampen of the speed each second: with 0.1, the speed drops by roughly
		// 10% per second.
		velocity *= 1 - dampen * Time.deltaTime;
		// The alpha falls from 1 to 0 as the timer runs, so at 50% the label is half transparent.
		Label.color = Color.Lerp (Color.white, new Color (1, 1, 1, 0), timer.percent);
	}

	void OnTimerEnd (Timer t)
	{
		// Only the timer it owns triggers pooling; other timers are ignored.
		if (t == timer) {
			GetComponent<PoolObject> ().Pool ();
			gameObject.SetActive (false);
		}
	}
}
