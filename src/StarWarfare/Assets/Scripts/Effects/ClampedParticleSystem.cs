using UnityEngine;

// A background particle system (dust, ice) kept at an offset from the main camera, so it is always around the view.
[RequireComponent(typeof(ParticleSystem))]
public class ClampedParticleSystem : MonoBehaviour {
	public Vector3 offset;

	void LateUpdate(){
		if(Cameras.main){
			transform.position = Cameras.main.transform.position + offset;
		}
	}
}
