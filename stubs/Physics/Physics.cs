// Stand-in for UnityEngine.Physics: the fixed step (bodies moved, contacts found, pushed apart and reported), raycasts and sphere overlaps.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class Physics {
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		// Enabled components, kept by their OnEnable/OnDisable.
		internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
		internal static readonly List<Collider> colliders = new List<Collider>();

		// The colliders' world shapes, read once per frame and after each step, grouped by rigidbody.
		internal struct Shape {
			internal Collider collider;
			internal Rigidbody body;
			internal bool sphere;
			internal Vector3 center, half, min, max;
			internal Quaternion rotation;
			internal float radius;
		}

		class Group {
			internal Rigidbody body;
			internal Vector3 min, max;
			internal readonly List<int> shapes = new List<int>();
		}

		class Contact {
			internal Collider a, b;
			internal Rigidbody bodyA, bodyB;
			internal Vector3 point, normal, relativeVelocity;
			internal float depth;
			internal bool trigger;
		}

		// A pair of objects, in either order.
		struct Pair : IEquatable<Pair> {
			readonly Object a, b;
			internal Pair(Object a, Object b) { this.a = a; this.b = b; }
			public bool Equals(Pair o) { return (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a)); }
			public override bool Equals(object o) { return o is Pair && Equals((Pair)o); }
			public override int GetHashCode() { return a.GetInstanceID() ^ b.GetInstanceID(); }
		}

		internal static bool dirty = true;
		static int builtFrame = -1;
		static int stamp;
		static Shape[] shapes = new Shape[256];
		static int shapeCount;
		static readonly List<Group> groups = new List<Group>();
		static int groupCount;
		static readonly List<Contact> contacts = new List<Contact>();
		static Dictionary<Pair, Contact> touching = new Dictionary<Pair, Contact>();
		static Dictionary<Pair, Contact> touchingNow = new Dictionary<Pair, Contact>();
		static readonly Dictionary<Pair, Contact> deepest = new Dictionary<Pair, Contact>();

		// The layer collision matrix (project settings): bit b of ignoredLayers[a] when layers a and b don't collide.
		static readonly int[] ignoredLayers = new int[32];

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) {
			if (ignore) { ignoredLayers[layer1] |= 1 << layer2; ignoredLayers[layer2] |= 1 << layer1; }
			else { ignoredLayers[layer1] &= ~(1 << layer2); ignoredLayers[layer2] &= ~(1 << layer1); }
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return (ignoredLayers[layer1] & (1 << layer2)) != 0; }

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			Refresh();
			hitInfo = new RaycastHit();
			bool found = false;
			float best = maxDistance;
			for (int g = 0; g < groupCount; g++) {
				Group group = groups[g];
				float near;
				if (!new Bounds((group.min + group.max) * 0.5f, group.max - group.min).IntersectRay(ray, out near) || near > best) continue;
				foreach (int i in group.shapes) {
					Collider c = shapes[i].collider;
					float distance;
					Vector3 normal;
					if (!c._live || !c._enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
					if (!RayShape(ray, shapes[i], out distance, out normal) || distance > best) continue;
					best = distance;
					found = true;
					hitInfo = new RaycastHit { point = ray.GetPoint(distance), normal = normal, distance = distance, collider = c };
				}
			}
			return found;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) {
			Refresh();
			Vector3 r = new Vector3(radius, radius, radius);
			Shape probe = new Shape { sphere = true, center = position, radius = radius, half = r, min = position - r, max = position + r };
			List<Collider> found = new List<Collider>();
			for (int g = 0; g < groupCount; g++) {
				Group group = groups[g];
				if (!Touch(group.min, group.max, probe.min, probe.max)) continue;
				foreach (int i in group.shapes) {
					Collider c = shapes[i].collider;
					Vector3 point, normal;
					float depth;
					if (!c._live || !c._enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
					if (Touch(shapes[i].min, shapes[i].max, probe.min, probe.max) && Overlap(ref probe, ref shapes[i], out point, out normal, out depth)) found.Add(c);
				}
			}
			return found.ToArray();
		}

		// Called by the frame loop after FixedUpdate: moves the bodies, then finds, resolves and reports the contacts.
		public static void Simulate(float step) {
			if (dirty) Rebuild();
			for (int i = 0; i < bodies.Count; i++) bodies[i].Step(step);
			Rebuild();
			FindContacts();
			Respond();
			Report();
		}

		internal static void Refresh() {
			if (dirty || builtFrame != Time.frameCount) Rebuild();
		}

		static void Rebuild() {
			dirty = false;
			builtFrame = Time.frameCount;
			stamp++;
			shapeCount = 0;
			groupCount = 0;
			foreach (Rigidbody b in bodies) StartBody(b);
			foreach (Collider c in colliders) {
				Latest(c.transform);
				Rigidbody body = BodyOf(c);
				if (body != null && body._stamp != stamp) StartBody(body);
				if (shapeCount == shapes.Length) Array.Resize(ref shapes, shapes.Length * 2);
				if (!Read(c, body, out shapes[shapeCount])) continue;
				Shape s = shapes[shapeCount];
				Group group;
				if (body != null && body._group >= 0) group = groups[body._group];
				else {
					if (groupCount == groups.Count) groups.Add(new Group());
					group = groups[groupCount];
					group.body = body;
					group.shapes.Clear();
					group.min = s.min;
					group.max = s.max;
					if (body != null) body._group = groupCount;
					groupCount++;
				}
				group.shapes.Add(shapeCount);
				group.min = Vector3.Min(group.min, s.min);
				group.max = Vector3.Max(group.max, s.max);
				shapeCount++;

				// Mass data: enabled solid colliders, weighted by volume, in the body's space.
				if (body == null || !c._enabled || c.isTrigger) continue;
				float weight = Mathf.Max(s.sphere ? 4.18879f * s.radius * s.radius * s.radius : 8f * s.half.x * s.half.y * s.half.z, 1e-6f);
				Quaternion inverse = Quaternion.Inverse(body._rot);
				Vector3 local = inverse * (s.center - body._pos);
				Vector3 extents = s.sphere ? s.half : Extents(inverse * s.rotation, s.half);
				body._comSum += local * weight;
				body._weight += weight;
				body._boundsMin = Vector3.Min(body._boundsMin, local - extents);
				body._boundsMax = Vector3.Max(body._boundsMax, local + extents);
			}
			foreach (Rigidbody b in bodies) {
				b._centerOfMass = b._weight > 0f ? b._comSum / b._weight : Vector3.zero;
				b._size = b._weight > 0f ? b._boundsMax - b._boundsMin : Vector3.zero;
			}
		}

		internal static int bodiesChanged;

		// A collider's body and world shape are read again only when a body came or went, or the collider's shape or a
		// transform above it changed since the last read (a static collider is read once).
		static Rigidbody BodyOf(Collider c) {
			if (c._bodyRead == 0 || bodiesChanged > c._bodyRead || c.transform._latestParented > c._bodyRead) {
				c._body = c.attachedRigidbody;
				c._bodyRead = ++Transform.changes;
			}
			return c._body;
		}

		static bool Read(Collider c, Rigidbody body, out Shape s) {
			Vector3 center, size;
			float radius;
			c.LocalShape(out center, out size, out radius);
			if (c._shapeRead == 0 || c.transform._latestMoved > c._shapeRead || center != c._readCenter || size != c._readSize || radius != c._readRadius) {
				c._shapeOk = MakeShape(c, body, out c._shape);
				c._shapeRead = ++Transform.changes;
				c._readCenter = center;
				c._readSize = size;
				c._readRadius = radius;
			}
			s = c._shape;
			s.body = body;
			return c._shapeOk;
		}

		// The latest change of a transform or of one above it, worked out once per rebuild.
		static void Latest(Transform t) {
			if (t._latestStamp == stamp) return;
			t._latestStamp = stamp;
			t._latestMoved = t._moved;
			t._latestParented = t._parented;
			Transform p = t.parentInternal;
			if (p == null) return;
			Latest(p);
			t._latestMoved = Math.Max(t._latestMoved, p._latestMoved);
			t._latestParented = Math.Max(t._latestParented, p._latestParented);
		}

		static void StartBody(Rigidbody b) {
			b._stamp = stamp;
			b._group = -1;
			b._pos = b.transform.position;
			b._rot = b.transform.rotation;
			b._comSum = Vector3.zero;
			b._weight = 0f;
			b._boundsMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			b._boundsMax = -b._boundsMin;
		}

		// Pairs of groups whose bounds meet, one of them a body's (static colliders never touch each other), then pairs
		// of their colliders.
		static void FindContacts() {
			contacts.Clear();
			for (int i = 0; i < groupCount; i++) {
				Group a = groups[i];
				if (a.body == null) continue;
				for (int j = 0; j < groupCount; j++) {
					Group b = groups[j];
					if (j == i || (b.body != null && j < i) || !Touch(a.min, a.max, b.min, b.max)) continue;
					foreach (int sa in a.shapes)
						foreach (int sb in b.shapes) TestPair(ref shapes[sa], ref shapes[sb]);
				}
			}
		}

		static void TestPair(ref Shape a, ref Shape b) {
			Collider ca = a.collider, cb = b.collider;
			if (!ca._enabled || !cb._enabled || !Touch(a.min, a.max, b.min, b.max)) return;
			if ((a.body != null && !a.body.detectCollisions) || (b.body != null && !b.body.detectCollisions)) return;
			if (GetIgnoreLayerCollision(ca.gameObject.layer, cb.gameObject.layer)) return;
			bool trigger = ca.isTrigger || cb.isTrigger;
			if (!trigger && !Dynamic(a.body) && !Dynamic(b.body)) return;
			Vector3 point, normal;
			float depth;
			if (!Overlap(ref a, ref b, out point, out normal, out depth)) return;
			contacts.Add(new Contact {
				a = ca, b = cb, bodyA = a.body, bodyB = b.body, point = point, normal = normal, depth = depth, trigger = trigger,
				relativeVelocity = Velocity(a.body) - Velocity(b.body)
			});
		}

		static bool Dynamic(Rigidbody body) { return body != null && !body.isKinematic; }
		static Vector3 Velocity(Rigidbody body) { return body != null ? body.velocity : Vector3.zero; }

		// Each touching pair of bodies once, by its deepest contact: pushed apart by mass, approaching speed cancelled.
		static void Respond() {
			// Only the deepest contact of each pair of bodies is resolved, and only linear
			// velocity and position change, with no friction, bounciness, physic material or
			// turning, unlike Unity, which resolves every contact point with friction and
			// restitution and makes bodies spin.
			deepest.Clear();
			foreach (Contact c in contacts) {
				if (c.trigger) continue;
				Pair key = new Pair(c.bodyA != null ? (Object)c.bodyA : c.a, c.bodyB != null ? (Object)c.bodyB : c.b);
				Contact d;
				if (!deepest.TryGetValue(key, out d) || c.depth > d.depth) deepest[key] = c;
			}
			foreach (Contact c in deepest.Values) {
				float inverseA = Dynamic(c.bodyA) ? 1f / c.bodyA.mass : 0f;
				float inverseB = Dynamic(c.bodyB) ? 1f / c.bodyB.mass : 0f;
				float sum = inverseA + inverseB;
				if (sum <= 0f) continue;
				float approach = Vector3.Dot(Velocity(c.bodyA) - Velocity(c.bodyB), c.normal);
				if (inverseA > 0f) {
					if (approach < 0f) c.bodyA.velocity -= c.normal * (approach * inverseA / sum);
					c.bodyA.transform.position += c.normal * (c.depth * inverseA / sum);
				}
				if (inverseB > 0f) {
					if (approach < 0f) c.bodyB.velocity += c.normal * (approach * inverseB / sum);
					c.bodyB.transform.position -= c.normal * (c.depth * inverseB / sum);
				}
			}
		}

		// Enter or Stay for each touching pair of colliders, Exit for the pairs that stopped touching (not for disabled ones).
		static void Report() {
			touchingNow.Clear();
			foreach (Contact c in contacts) touchingNow[new Pair(c.a, c.b)] = c;
			foreach (Contact c in contacts) {
				bool stay = touching.ContainsKey(new Pair(c.a, c.b));
				if (c.trigger) {
					string message = stay ? "OnTriggerStay" : "OnTriggerEnter";
					SendTrigger(message, c.a, c.bodyA, c.b);
					SendTrigger(message, c.b, c.bodyB, c.a);
				} else {
					string message = stay ? "OnCollisionStay" : "OnCollisionEnter";
					SendCollision(message, c.bodyA, c.a, c.b, c.bodyB, c.relativeVelocity, new[] { new ContactPoint { point = c.point, normal = c.normal } });
					SendCollision(message, c.bodyB, c.b, c.a, c.bodyA, -c.relativeVelocity, new[] { new ContactPoint { point = c.point, normal = -c.normal } });
				}
			}
			foreach (KeyValuePair<Pair, Contact> entry in touching) {
				Contact c = entry.Value;
				if (touchingNow.ContainsKey(entry.Key) || !c.a._live || !c.a._enabled || !c.b._live || !c.b._enabled) continue;
				Rigidbody bodyA = c.a.attachedRigidbody, bodyB = c.b.attachedRigidbody;
				if (c.trigger) {
					SendTrigger("OnTriggerExit", c.a, bodyA, c.b);
					SendTrigger("OnTriggerExit", c.b, bodyB, c.a);
				} else {
					Vector3 relative = Velocity(bodyA) - Velocity(bodyB);
					SendCollision("OnCollisionExit", bodyA, c.a, c.b, bodyB, relative, new ContactPoint[0]);
					SendCollision("OnCollisionExit", bodyB, c.b, c.a, bodyA, -relative, new ContactPoint[0]);
				}
			}
			Dictionary<Pair, Contact> swap = touching;
			touching = touchingNow;
			touchingNow = swap;
		}

		static void SendTrigger(string message, Collider self, Rigidbody body, Collider other) {
			self.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
			if (body != null && body.gameObject != self.gameObject) body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
		}

		static void SendCollision(string message, Rigidbody body, Collider self, Collider other, Rigidbody otherBody, Vector3 relativeVelocity, ContactPoint[] points) {
			Collision collision = new Collision {
				collider = other,
				gameObject = otherBody != null ? otherBody.gameObject : other.gameObject,
				relativeVelocity = relativeVelocity,
				contacts = points
			};
			GameObject target = body != null ? body.gameObject : self.gameObject;
			if (target) target.SendMessage(message, collision, SendMessageOptions.DontRequireReceiver);
		}

		// World pose of a transform in one walk up its parents.
		static void Pose(Transform t, out Vector3 position, out Quaternion rotation, out Vector3 scale) {
			Transform parent = t.parent;
			if (parent == null) {
				position = t.localPosition;
				rotation = t.localRotation;
				scale = t.localScale;
				return;
			}
			Pose(parent, out position, out rotation, out scale);
			position += rotation * Vector3.Scale(scale, t.localPosition);
			rotation *= t.localRotation;
			scale = Vector3.Scale(scale, t.localScale);
		}

		internal static bool MakeShape(Collider c, Rigidbody body, out Shape s) {
			s = new Shape { collider = c, body = body };
			Vector3 center, size, position, scale;
			float radius;
			Quaternion rotation;
			if (!c.LocalShape(out center, out size, out radius)) return false;
			Pose(c.transform, out position, out rotation, out scale);
			s.center = position + rotation * Vector3.Scale(scale, center);
			s.rotation = rotation;
			if (radius >= 0f) {
				s.sphere = true;
				s.radius = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
				s.half = new Vector3(s.radius, s.radius, s.radius);
				s.min = s.center - s.half;
				s.max = s.center + s.half;
			} else {
				s.half = new Vector3(Mathf.Abs(scale.x * size.x), Mathf.Abs(scale.y * size.y), Mathf.Abs(scale.z * size.z)) * 0.5f;
				Vector3 extents = Extents(rotation, s.half);
				s.min = s.center - extents;
				s.max = s.center + extents;
			}
			return true;
		}

		// Half size along the world axes of a box turned by rotation.
		static Vector3 Extents(Quaternion rotation, Vector3 half) {
			Vector3 x = rotation * new Vector3(half.x, 0f, 0f), y = rotation * new Vector3(0f, half.y, 0f), z = rotation * new Vector3(0f, 0f, half.z);
			return new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x), Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
		}

		static bool Touch(Vector3 minA, Vector3 maxA, Vector3 minB, Vector3 maxB) {
			return minA.x <= maxB.x && minB.x <= maxA.x && minA.y <= maxB.y && minB.y <= maxA.y && minA.z <= maxB.z && minB.z <= maxA.z;
		}

		// Overlap of two shapes; the normal points from b to a. Two boxes are compared by their world bounds.
		static bool Overlap(ref Shape a, ref Shape b, out Vector3 point, out Vector3 normal, out float depth) {
			if (a.sphere && b.sphere) {
				Vector3 d = a.center - b.center;
				float distance = d.magnitude;
				depth = a.radius + b.radius - distance;
				normal = distance > 1e-6f ? d / distance : Vector3.up;
				point = b.center + normal * (b.radius - depth * 0.5f);
				return depth > 0f;
			}
			if (a.sphere) return SphereBox(ref a, ref b, out point, out normal, out depth);
			if (b.sphere) {
				bool hit = SphereBox(ref b, ref a, out point, out normal, out depth);
				normal = -normal;
				return hit;
			}
			// Turned boxes can report overlap where their bounds meet but the boxes don't, unlike
			// Unity, which tests their true oriented shapes.
			Vector3 lo = Vector3.Max(a.min, b.min), hi = Vector3.Min(a.max, b.max), o = hi - lo, between = a.center - b.center;
			point = (lo + hi) * 0.5f;
			if (o.x <= o.y && o.x <= o.z) { depth = o.x; normal = new Vector3(between.x >= 0f ? 1f : -1f, 0f, 0f); }
			else if (o.y <= o.z) { depth = o.y; normal = new Vector3(0f, between.y >= 0f ? 1f : -1f, 0f); }
			else { depth = o.z; normal = new Vector3(0f, 0f, between.z >= 0f ? 1f : -1f); }
			return o.x > 0f && o.y > 0f && o.z > 0f;
		}

		// Sphere against an oriented box; the normal points from the box to the sphere.
		static bool SphereBox(ref Shape sphere, ref Shape box, out Vector3 point, out Vector3 normal, out float depth) {
			Vector3 h = box.half;
			Vector3 local = Quaternion.Inverse(box.rotation) * (sphere.center - box.center);
			Vector3 closest = new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
			Vector3 d = local - closest;
			float distance = d.magnitude;
			if (distance > 1e-6f) {
				depth = sphere.radius - distance;
				normal = box.rotation * (d / distance);
				point = box.center + box.rotation * closest;
				return depth > 0f;
			}
			// The centre is inside: out through the nearest face.
			float dx = h.x - Mathf.Abs(local.x), dy = h.y - Mathf.Abs(local.y), dz = h.z - Mathf.Abs(local.z);
			Vector3 n;
			if (dx <= dy && dx <= dz) { depth = sphere.radius + dx; n = new Vector3(local.x >= 0f ? 1f : -1f, 0f, 0f); }
			else if (dy <= dz) { depth = sphere.radius + dy; n = new Vector3(0f, local.y >= 0f ? 1f : -1f, 0f); }
			else { depth = sphere.radius + dz; n = new Vector3(0f, 0f, local.z >= 0f ? 1f : -1f); }
			normal = box.rotation * n;
			point = sphere.center;
			return true;
		}

		// A ray against a shape, from outside only (as Unity: no hit when the ray starts inside).
		internal static bool RayShape(Ray ray, Shape s, out float distance, out Vector3 normal) {
			distance = 0f;
			normal = Vector3.zero;
			if (s.sphere) {
				Vector3 oc = ray.origin - s.center;
				float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - s.radius * s.radius;
				if (c <= 0f || b > 0f || b * b - c < 0f) return false;
				distance = -b - Mathf.Sqrt(b * b - c);
				normal = (ray.GetPoint(distance) - s.center).normalized;
				return true;
			}
			Quaternion inverse = Quaternion.Inverse(s.rotation);
			Vector3 o = inverse * (ray.origin - s.center), d = inverse * ray.direction;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			Vector3 face = Vector3.zero;
			if (!Slab(o.x, d.x, s.half.x, new Vector3(1f, 0f, 0f), ref near, ref far, ref face)) return false;
			if (!Slab(o.y, d.y, s.half.y, new Vector3(0f, 1f, 0f), ref near, ref far, ref face)) return false;
			if (!Slab(o.z, d.z, s.half.z, new Vector3(0f, 0f, 1f), ref near, ref far, ref face)) return false;
			if (near < 0f || face == Vector3.zero) return false;
			distance = near;
			normal = s.rotation * face;
			return true;
		}

		static bool Slab(float o, float d, float h, Vector3 axis, ref float near, ref float far, ref Vector3 face) {
			if (Mathf.Abs(d) < 1e-8f) return o >= -h && o <= h;
			float t0 = (-h - o) / d, t1 = (h - o) / d;
			Vector3 n = -axis;
			if (t0 > t1) { float t = t0; t0 = t1; t1 = t; n = axis; }
			if (t0 > near) { near = t0; face = n; }
			if (t1 < far) far = t1;
			return near <= far;
		}
	}
}
