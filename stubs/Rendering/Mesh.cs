// Stand-in for UnityEngine's Mesh and MeshFilter: vertex data kept in arrays, nothing uploaded or drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public sealed class Mesh : Object {
		Vector3[] _vertices = new Vector3[0];
		Vector3[] _normals = new Vector3[0];
		Vector2[] _uv = new Vector2[0];
		Color[] _colors = new Color[0];
		List<int[]> _subMeshes = new List<int[]> { new int[0] };
		Bounds _bounds;
		// The MeshFilter whose own copy this is (what MeshFilter.mesh hands out).
		[NonSerialized] internal MeshFilter owner;

		public Mesh() { }

		public int vertexCount { get { return _vertices.Length; } }
		/// <summary>
		/// Unlike Unity, which reports an error when the new array has fewer vertices than the
		/// triangles refer to, this setter takes any array, and RecalculateNormals then indexes
		/// past its end.
		/// </summary>
		public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
		public Vector3[] normals { get { return (Vector3[])_normals.Clone(); } set { _normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
		public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }
		public Color[] colors { get { return (Color[])_colors.Clone(); } set { _colors = value != null ? (Color[])value.Clone() : new Color[0]; } }
		public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
		public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }

		public int[] triangles {
			get { return _subMeshes.SelectMany(t => t).ToArray(); }
			set {
				_subMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
				RecalculateBounds();
			}
		}
		public int[] GetTriangles(int submesh) { return (int[])_subMeshes[submesh].Clone(); }

		public Bounds bounds { get { return _bounds; } set { _bounds = value; } }
		public void RecalculateBounds() {
			if (_vertices.Length == 0) { _bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Bounds b = new Bounds(_vertices[0], Vector3.zero);
			foreach (Vector3 v in _vertices) b.Encapsulate(v);
			_bounds = b;
		}
		// Face normals averaged per vertex.
		public void RecalculateNormals() {
			Vector3[] n = new Vector3[_vertices.Length];
			foreach (int[] tris in _subMeshes) {
				for (int i = 0; i + 2 < tris.Length; i += 3) {
					Vector3 a = _vertices[tris[i]], b = _vertices[tris[i + 1]], c = _vertices[tris[i + 2]];
					Vector3 face = Vector3.Cross(b - a, c - a);
					n[tris[i]] += face; n[tris[i + 1]] += face; n[tris[i + 2]] += face;
				}
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			_normals = n;
		}

		internal override Object CloneObject() {
			Mesh copy = (Mesh)base.CloneObject();
			copy._subMeshes = new List<int[]>(_subMeshes);
			copy.owner = null;
			return copy;
		}
	}

	public sealed class MeshFilter : Component {
		Mesh _mesh;

		public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; } }
		// Like Unity: the first read makes this filter its own copy of a shared mesh.
		public Mesh mesh {
			get {
				if (_mesh == null) { _mesh = new Mesh(); _mesh.owner = this; }
				else if (_mesh.owner != this) {
					Mesh copy = (Mesh)_mesh.CloneObject();
					copy.name = _mesh.name + " Instance";
					copy.owner = this;
					_mesh = copy;
				}
				return _mesh;
			}
			set {
				_mesh = value;
				if (value != null && value.owner == null) value.owner = this;
			}
		}
	}
}
