using UnityEngine;

// Keeps a UI rect at the screen position of a world target (plus a screen offset).
[RequireComponent(typeof(RectTransform))]
public class AttachRect : MonoBehaviour {
	public Transform target;
	public Camera cam;
	public Vector3 offset;

	public Vector3 screenPos {
		get {
			if(target && cam){
				return cam.WorldToScreenPoint(target.position) + offset;
			}
			return transform.position;
		}
	}

	void LateUpdate(){
		if(target && cam){
			transform.position = screenPos;
		}
	}
}
