// Stand-in for UnityEngine.Rigidbody and its enums: a body that Physics.Simulate moves by its velocities and forces.
using System;

namespace UnityEngine {
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
	[Flags]
	public enum RigidbodyConstraints {
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public class Rigidbody : Component {
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public float drag = 0f;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool detectCollisions = true;
		public RigidbodyInterpolation interpolation = RigidbodyInterpolation.None;
		public RigidbodyConstraints constraints = RigidbodyConstraints.None;
		public float maxAngularVelocity = 7f;
		bool _isKinematic;

		// Pending changes for the next step: accelerations (per second) and velocity changes (at once).
		Vector3 _accel, _dv, _angAccel, _angDv;
		bool _moveSet, _rotateSet;
		Vector3 _movePosition;
		Quaternion _moveRotation;

		// Mass data from the enabled solid colliders, in body space without scale (centre, size of their bounds),
		// and what Physics sums while it reads the colliders.
		internal Vector3 _centerOfMass, _size;
		internal Vector3 _comSum, _boundsMin, _boundsMax;
		internal float _weight;
		internal int _stamp, _group;
		internal Vector3 _pos;
		internal Quaternion _rot;

		public bool isKinematic {
			get { return _isKinematic; }
			set { _isKinematic = value; Physics.dirty = true; }
		}

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		/// <summary>
		/// The centre of mass can only be read in this stub, worked out from the colliders, while
		/// Unity also lets it be set to override that value.
		/// </summary>
		public Vector3 centerOfMass { get { Physics.Refresh(); return _centerOfMass; } }
		public Vector3 worldCenterOfMass { get { Physics.Refresh(); return transform.position + transform.rotation * _centerOfMass; } }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
			switch (mode) {
				case ForceMode.Force: _accel += force / mass; break;
				case ForceMode.Acceleration: _accel += force; break;
				case ForceMode.Impulse: _dv += force / mass; break;
				case ForceMode.VelocityChange: _dv += force; break;
			}
		}

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) {
			switch (mode) {
				case ForceMode.Force: _angAccel += ByInverseInertia(torque); break;
				case ForceMode.Acceleration: _angAccel += torque; break;
				case ForceMode.Impulse: _angDv += ByInverseInertia(torque); break;
				case ForceMode.VelocityChange: _angDv += torque; break;
			}
		}

		// Inertia of a solid box as big as the colliders' bounds (a unit box without colliders).
		Vector3 ByInverseInertia(Vector3 torque) {
			Vector3 s = _size == Vector3.zero ? Vector3.one : _size;
			Vector3 inertia = new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12f);
			Quaternion rot = transform.rotation;
			Vector3 local = Quaternion.Inverse(rot) * torque;
			local = new Vector3(local.x / Mathf.Max(inertia.x, 1e-6f), local.y / Mathf.Max(inertia.y, 1e-6f), local.z / Mathf.Max(inertia.z, 1e-6f));
			return rot * local;
		}

		public void MovePosition(Vector3 position) { _movePosition = position; _moveSet = true; }
		public void MoveRotation(Quaternion rot) { _moveRotation = rot; _rotateSet = true; }

		public void Sleep() {
			velocity = Vector3.zero;
			angularVelocity = Vector3.zero;
		}

		void OnEnable() { Physics.bodies.Add(this); Physics.dirty = true; Physics.bodiesChanged = ++Transform.changes; }
		void OnDisable() { Physics.bodies.Remove(this); Physics.dirty = true; Physics.bodiesChanged = ++Transform.changes; }

		// One fixed step: pending moves, then forces, gravity, drag and limits, then the move about the centre of mass.
		internal void Step(float dt) {
			Transform t = transform;
			if (_moveSet) { t.position = _movePosition; _moveSet = false; }
			if (_rotateSet) { t.rotation = _moveRotation; _rotateSet = false; }
			if (_isKinematic) {
				_accel = _dv = _angAccel = _angDv = Vector3.zero;
				return;
			}
			velocity += (_accel + (useGravity ? Physics.gravity : Vector3.zero)) * dt + _dv;
			velocity *= 1f / (1f + drag * dt);
			angularVelocity += _angAccel * dt + _angDv;
			angularVelocity *= 1f / (1f + angularDrag * dt);
			if (angularVelocity.sqrMagnitude > maxAngularVelocity * maxAngularVelocity)
				angularVelocity = angularVelocity.normalized * maxAngularVelocity;
			_accel = _dv = _angAccel = _angDv = Vector3.zero;
			if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0f;
			if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) angularVelocity.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) angularVelocity.y = 0f;
			if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) angularVelocity.z = 0f;
			if (velocity == Vector3.zero && angularVelocity == Vector3.zero) return;

			Quaternion rot = t.rotation;
			Vector3 com = t.position + rot * _centerOfMass + velocity * dt;
			float w = angularVelocity.magnitude;
			if (w > 0f) rot = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity) * rot;
			t.rotation = rot;
			t.position = com - rot * _centerOfMass;
		}
	}
}
