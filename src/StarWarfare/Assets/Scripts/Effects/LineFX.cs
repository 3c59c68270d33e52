using UnityEngine;

// A line (laser, tracer) that shows for a moment and thins out.
[RequireComponent(typeof(LineRenderer))]
public class LineFX : MonoBehaviour {
	public float duration = 0.25f;
	public float width = 1;

	LineRenderer line;
	float time;

	void Awake(){
		line = GetComponent<LineRenderer>();
		line.enabled = false;
		enabled = false;
	}

	public void Play(){
		time = 0;
		line.SetWidth(width, width);
		line.enabled = true;
		enabled = true;
	}

	void Update(){
		time += Time.deltaTime;
		float w = Mathf.Lerp(width, 0, time / duration);
		line.SetWidth(w, w);
		if(time >= duration){
			line.enabled = false;
			enabled = false;
		}
	}
}
