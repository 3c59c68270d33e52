/*
 * Points the shared tooltip at this component while the pointer is over it, and clears the tooltip
 * when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Description : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
	public string text = string.Empty;

	public void OnPointerEnter(PointerEventData eventData) {
		Roots.instance.tooltip.target = this;
	}

	public void OnPointerExit(PointerEventData eventData) {
		Roots.instance.tooltip.target = null;
	}
}
