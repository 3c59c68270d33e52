using UnityEngine;

// Turns to face the star map camera (enabled while the map is open).
public class Billboard : MonoBehaviour {

	void LateUpdate(){
		Transform cam = Cameras.starMap.transform;
		transform.LookAt(transform.position + cam.rotation * Vector3.forward, cam.rotation * Vector3.up);
	}
}
