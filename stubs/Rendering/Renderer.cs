// Stand-in for UnityEngine's renderers (Renderer, MeshRenderer, LineRenderer), Light and LOD groups: settings kept, nothing drawn.
using System;

namespace UnityEngine {
	public class Renderer : Component {
		bool _enabled = true;
		Material _sharedMaterial;

		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public Material sharedMaterial { get { return _sharedMaterial; } set { _sharedMaterial = value; } }
		// Like Unity: the first read makes this renderer its own copy of a shared material.
		public Material material {
			get {
				if (_sharedMaterial == null) { _sharedMaterial = new Material((Shader)null); _sharedMaterial.name = "Default-Material"; }
				if (_sharedMaterial.owner != this) {
					Material copy = new Material(_sharedMaterial);
					copy.name = _sharedMaterial.name + " (Instance)";
					copy.owner = this;
					_sharedMaterial = copy;
				}
				return _sharedMaterial;
			}
			set { _sharedMaterial = value; }
		}
	}

	public class MeshRenderer : Renderer { }

	public sealed class LineRenderer : Renderer {
		Vector3[] positions = { Vector3.zero, Vector3.forward };
		public Color startColor = Color.white;
		public Color endColor = Color.white;
		public float startWidth = 1f;
		public float endWidth = 1f;

		public void SetVertexCount(int count) { Array.Resize(ref positions, Math.Max(0, count)); }
		public void SetPosition(int index, Vector3 position) {
			if (index < 0 || index >= positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
			positions[index] = position;
		}
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
	}

	public sealed class Light : Behaviour {
		public float intensity = 1f;
		public float range = 10f;
		public Color color = Color.white;
	}

	public struct LOD {
		public float screenRelativeTransitionHeight;
		public Renderer[] renderers;
		public LOD(float screenRelativeTransitionHeight, Renderer[] renderers) {
			this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
			this.renderers = renderers;
		}
	}

	public class LODGroup : Component {
		LOD[] lods = new LOD[0];
		public void SetLODs(LOD[] scriptingLODs) { lods = (LOD[])scriptingLODs.Clone(); }
		/// <summary>
		/// Empty here, while Unity's RecalculateBounds recomputes the group's bounding region from
		/// its renderers; this stub keeps no bounds to update.
		/// </summary>
		public void RecalculateBounds() { }
	}
}

namespace UnityEngine.Rendering {
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
