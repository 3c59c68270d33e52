// Stand-in for UnityEngine.Collider and its kinds (box, sphere, mesh by its bounds): shapes for rays, overlaps and contacts.
namespace UnityEngine {
	public class Collider : Component {
		internal bool _enabled = true;
		internal bool _live;
		public bool isTrigger;
		// What Physics last read of it (see Physics.Read), and when.
		[System.NonSerialized] internal Rigidbody _body;
		[System.NonSerialized] internal int _bodyRead, _shapeRead;
		[System.NonSerialized] internal bool _shapeOk;
		[System.NonSerialized] internal Physics.Shape _shape;
		[System.NonSerialized] internal Vector3 _readCenter, _readSize;
		[System.NonSerialized] internal float _readRadius;

		public bool enabled { get { return _enabled; } set { _enabled = value; } }

		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null) return body;
				}
				return null;
			}
		}

		// The shape in the collider's own space: a box (center, size) or a sphere (center, radius).
		internal virtual bool LocalShape(out Vector3 center, out Vector3 size, out float radius) {
			center = size = Vector3.zero;
			radius = -1f;
			return false;
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
			hitInfo = new RaycastHit();
			Physics.Shape s;
			float distance;
			Vector3 normal;
			if (!Physics.MakeShape(this, null, out s) || !Physics.RayShape(ray, s, out distance, out normal) || distance > maxDistance) return false;
			hitInfo = new RaycastHit { point = ray.GetPoint(distance), normal = normal, distance = distance, collider = this };
			return true;
		}

		void OnEnable() { _live = true; Physics.colliders.Add(this); Physics.dirty = true; }
		void OnDisable() { _live = false; Physics.colliders.Remove(this); }
	}

	public class BoxCollider : Collider {
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override bool LocalShape(out Vector3 center, out Vector3 size, out float radius) {
			center = this.center;
			size = this.size;
			radius = -1f;
			return true;
		}
	}

	public class SphereCollider : Collider {
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal override bool LocalShape(out Vector3 center, out Vector3 size, out float radius) {
			center = this.center;
			size = Vector3.zero;
			radius = this.radius;
			return true;
		}
	}

	public class MeshCollider : Collider {
		public Mesh sharedMesh;

		/// <summary>
		/// Here a mesh collider is only its mesh's bounding box, while Unity's MeshCollider tests
		/// the mesh's own triangles (or their convex hull when convex), so rays can hit empty
		/// corners of the box.
		/// </summary>
		internal override bool LocalShape(out Vector3 center, out Vector3 size, out float radius) {
			radius = -1f;
			if (sharedMesh == null) {
				center = size = Vector3.zero;
				return false;
			}
			Bounds b = sharedMesh.bounds;
			center = b.center;
			size = b.size;
			return true;
		}
	}
}
