// What the ship side's animations did, which the stand-in has no clips for. Kept minimal.
using UnityEngine;

// Stands for a window's show/hide animation (the ship library's): the panel is shown while the animator's "Visible" is on.
public class AnimatorPanel : MonoBehaviour
{
	public Animator animator;
	public GameObject panel;

	void LateUpdate()
	{
		bool visible = animator.GetBool("Visible");
		if (panel.activeSelf != visible)
			panel.SetActive(visible);
	}
}
