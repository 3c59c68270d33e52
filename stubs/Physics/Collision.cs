// Stand-in for UnityEngine's physics results: RaycastHit, Collision and ContactPoint.
namespace UnityEngine {
	public struct RaycastHit {
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
	}

	/// <summary>
	/// Unity's also names both colliders and their separation.
	/// </summary>
	public struct ContactPoint {
		public Vector3 point;
		// Points from the other collider towards this one.
		public Vector3 normal;
	}

	public class Collision {
		// The other side: its collider, its rigidbody's GameObject (or the collider's), the velocity of this body relative to it.
		public Collider collider { get; internal set; }
		public GameObject gameObject { get; internal set; }
		public Vector3 relativeVelocity { get; internal set; }
		public ContactPoint[] contacts { get; internal set; }
	}
}
