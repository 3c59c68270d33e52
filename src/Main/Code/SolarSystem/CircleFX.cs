using UnityEngine;

// Draws a circle of the given radius in the local XZ plane with the LineRenderer beside it.
[DisallowMultipleComponent]
public class CircleFX : MonoBehaviour {
	public int segments = 64;
	[SerializeField]
	float _radius = 1;
	LineRenderer _lineRenderer;

	public LineRenderer lineRenderer {
		get {
			if(!_lineRenderer){
				_lineRenderer = this.GetOrAddComponent<LineRenderer>();
			}
			return _lineRenderer;
		}
	}

	public float radius {
		get { return _radius; }
		set {
			_radius = value;
			Draw();
		}
	}

	void Draw(){
		lineRenderer.SetVertexCount(segments + 1);
		for(int i = 0; i <= segments; i++){
			float angle = i * Mathf.PI * 2 / segments;
			lineRenderer.SetPosition(i, new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle)) * _radius);
		}
	}
}
