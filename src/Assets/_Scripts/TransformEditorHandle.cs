/*
 * A gizmo handle holding the op, direction and rotation axis a drag uses. It tints its renderers'
 * materials through _TintColor, starting in normalColor.
 */
using UnityEngine;

public class TransformEditorHandle : MonoBehaviour {
	public MeshRenderer[] meshRenderer;
	public TransformOp op = TransformOp.Translate;
	public Vector3 direction = Vector3.zero;
	public Vector3 rotAxis = Vector3.zero;
	public Color normalColor = Color.white;
	public Color highlightColor = Color.white;

	void Awake() {
		OnUnHighlight();
	}

	public void OnHighlight() {
		foreach(MeshRenderer mr in meshRenderer) {
			mr.material.SetColor("_TintColor", highlightColor);
		}
	}

	public void OnUnHighlight() { 
		foreach(MeshRenderer mr in meshRenderer) {
			mr.material.SetColor("_TintColor", normalColor);
		}
	}
}
