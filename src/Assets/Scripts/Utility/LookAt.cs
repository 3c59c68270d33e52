using UnityEngine;

// Turns to face its target every frame.
public class LookAt : MonoBehaviour {
	public Transform target;

	void Update(){
		if(target){
			transform.LookAt(target);
		}
	}
}
