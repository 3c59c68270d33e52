/*
 * Moves a UI cursor with the mouse and drives its animator. A left or right press fires Click; on
 * other frames, a raycast against mask up to 50000 units sets Hovering.
 */
using UnityEngine;

public class Cursor : MonoBehaviour {
	public RectTransform rect;
	public Animator anim;
	public LayerMask mask, starMapMask, defaultMask;

	// Use this for initialization
	void Awake () {
		if(!rect)
			rect = GetComponent<RectTransform>();
	}
	
	// Update is called once per frame
	void Update () {
		rect.transform.position = Input.mousePosition;
		if(Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) { // clicking
			anim.SetTrigger("Click");
		}
		else {
			RaycastHit hit;
			// The star map camera is used when mask equals starMapMask, and the main camera
			// otherwise.
			Camera cam = mask == starMapMask ? Cameras.starMap : Cameras.main;
			if(Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit, 50000f, mask)) {
				anim.SetBool("Hovering", true);
			}
			else {
				anim.SetBool("Hovering", false);
			}
		}

	}
}
