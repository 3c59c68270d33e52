/*
 * Keeps an array of past positions, newest last, and draws it through the LineRenderer. When root
 * is set, positions are stored relative to it so the trail moves with root. Update pins the last
 * vertex to the live position every frame. FixedUpdate redraws all vertices and shifts in a point
 * once movement passes distanceThreshold or forceEmit is on.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
[DisallowMultipleComponent]
public class Trail : MonoBehaviour {

	public LineRenderer lineRenderer;

	[SerializeField]
	int count_ = 100;
	public int count{
		get{
			return count_;
		}
		set{
			// Keeps at least 2 points. Setting the count reallocates and zeroes the array, so the
			// history is lost.
			count_ = Mathf.Max(2, value);

			lineRenderer.SetVertexCount(count_);
			positions = new Vector3[count_];

			for(int i = 0; i < count_; i++){
				positions[i] = new Vector3(0,0,0);
			}
		}
	}

	[SerializeField]
	Vector3[] positions;
	public Transform root;
	public bool forceEmit;
	/// <summary>
	/// The default of -1 is below any distance, even zero, so a point is emitted every fixed step.
	/// </summary>
	public float distanceThreshold = -1;

	void Awake(){
		// Applies the serialized count through the setter so the array and the vertex count match.
		count = count_;
		lastEmitPos = transform.position;
	}

	Vector3 lastEmitPos;

	void Update(){
		if(root){
			positions[count_-1] = transform.position - root.position;
		}else{
			positions[count_-1] = transform.position;
		}
		lineRenderer.SetPosition(count_-1, transform.position);
	}

	void FixedUpdate(){

		int i = 0;
		foreach(Vector3 p in positions){
			if(i < count_){
				if(root){
					lineRenderer.SetPosition(i, p + root.position);
				}else{
					lineRenderer.SetPosition(i, p);
				}
				i++;
			}
		}
		
		Vector3 pos = transform.position;
		if(root){
			pos -= root.position;
		}
		if(Vector3.Distance(pos,lastEmitPos) > distanceThreshold || forceEmit){
			Emit();
		}
	}

	void OnEnable(){
		lineRenderer.enabled = true;
	}
	
	void OnDisable(){
		lineRenderer.enabled = false;
	}

	void Emit(){

		// Take it back one spot
		positions[positions.Length-1] = root ? transform.position - root.position - transform.forward*0.05f : transform.position - transform.forward*0.05f;
		
		// The shift drops index 0. The point just written moves to Length-2 and is also left in
		// the last slot, which Update overwrites with the live position.
		for(int i = 0; i < positions.Length-1; i++){
			positions[i] = positions[i+1];
		}
		
		lastEmitPos = root ? transform.position - root.position : transform.position;
	}

	public void Set(Vector3 start, Vector3 end){
		for(int i = 0; i < count_; i++){

			// Index 0 gets end and later indices move toward start without reaching it: with 100
			// points, index 99 is 0.99 of the way.
			positions[i] = Vector3.Lerp(end, start, (float)i/positions.Length);

		}
	}

	public void Clear(){
		for(int i = 0; i < count_; i++){
			// Collapses every point onto the current position and redraws at once, so no stale
			// segment shows.
			positions[i] = root ? transform.position - root.position : transform.position;
		}

		for(int i = 0; i < count_; i++){
			if(root){
				lineRenderer.SetPosition(i, positions[i] + root.position);
			}else{
				lineRenderer.SetPosition(i, positions[i]);
			}
		}
	}
}
