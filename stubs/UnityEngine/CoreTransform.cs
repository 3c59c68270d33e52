// Stand-in for UnityEngine's Transform and RectTransform: the hierarchy with real position, rotation and scale math.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public enum Space { World = 0, Self = 1 }

	public partial class Transform : Component, IEnumerable {
		internal Transform parentInternal;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 _localPosition = Vector3.zero;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;
		public bool hasChanged = true;
		// When this transform last moved or changed parent (a count of all such changes): Physics keeps what it read till then.
		internal static int changes;
		[System.NonSerialized] internal int _moved, _parented;
		[System.NonSerialized] internal int _latestStamp, _latestMoved, _latestParented;

		internal virtual void CopyFrom(Transform other) {
			_moved = _parented = ++changes;
			_localPosition = other._localPosition;
			_localRotation = other._localRotation;
			_localScale = other._localScale;
			if (other.gameObject == gameObject) {
				parentInternal = other.parentInternal;
				children.AddRange(other.children);
				foreach (Transform c in children) c.parentInternal = this;
				if (parentInternal != null) parentInternal.children[parentInternal.children.IndexOf(other)] = this;
			}
		}

		public Transform parent { get { return parentInternal; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays) {
			if (p == parentInternal) return;
			for (Transform t = p; t != null; t = t.parentInternal) if (t == this) return;
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			if (parentInternal != null) parentInternal.children.Remove(this);
			parentInternal = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			hasChanged = true;
			_moved = _parented = ++changes;
			bool nowActive = gameObject.activeInHierarchy;
			if (wasActive != nowActive) Lifecycle.HierarchyActiveChanged(gameObject, nowActive);
		}
		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public Transform root { get { Transform t = this; while (t.parentInternal != null) t = t.parentInternal; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
		public Transform Find(string n) {
			string[] path = n.Split('/');
			Transform t = this;
			foreach (string part in path) {
				Transform next = null;
				foreach (Transform c in t.children) if (c.name == part && !c.destroyed) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		/// <summary>
		/// A transform without a parent is left where it is in this stub, while Unity reorders such
		/// a transform among the root objects of its scene.
		/// </summary>
		public void SetSiblingIndex(int index) {
			if (parentInternal == null) return;
			List<Transform> list = parentInternal.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; hasChanged = true; _moved = ++changes; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = Normalize(value); hasChanged = true; _moved = ++changes; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; hasChanged = true; _moved = ++changes; } }
		public Vector3 localEulerAngles { get { return _localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		static Quaternion Normalize(Quaternion q) {
			float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return m > 0f ? new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m) : Quaternion.identity;
		}

		public Vector3 position {
			get { return parentInternal != null ? parentInternal.TransformPoint(_localPosition) : _localPosition; }
			set { localPosition = parentInternal != null ? parentInternal.InverseTransformPoint(value) : value; }
		}
		public Quaternion rotation {
			get { return parentInternal != null ? parentInternal.rotation * _localRotation : _localRotation; }
			set { localRotation = parentInternal != null ? Quaternion.Inverse(parentInternal.rotation) * value : value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale {
			get { return parentInternal != null ? Vector3.Scale(parentInternal.lossyScale, _localScale) : _localScale; }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }

		public Matrix4x4 localToWorldMatrix {
			get {
				Matrix4x4 local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
				return parentInternal != null ? parentInternal.localToWorldMatrix * local : local;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 TransformPoint(Vector3 p) {
			Vector3 local = _localPosition + _localRotation * Vector3.Scale(_localScale, p);
			return parentInternal != null ? parentInternal.TransformPoint(local) : local;
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 inParent = parentInternal != null ? parentInternal.InverseTransformPoint(p) : p;
			Vector3 v = Quaternion.Inverse(_localRotation) * (inParent - _localPosition);
			return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 InverseTransformVector(Vector3 v) { return InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero); }

		public void Translate(Vector3 translation, Space relativeTo) {
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}

	public partial class RectTransform : Transform {
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100f, 100f);

		internal override void CopyFrom(Transform other) {
			base.CopyFrom(other);
			RectTransform r = other as RectTransform;
			if (r == null) return;
			anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; sizeDelta = r.sizeDelta;
		}

		/// <summary>
		/// This stub reads and writes localPosition directly and ignores the anchors and the
		/// parent's rect. Unity measures anchoredPosition from the anchor reference point inside
		/// the parent rect, so the two agree only when that point falls on the parent's pivot, as
		/// with the default centred anchors and pivot.
		/// </summary>
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		/// <summary>
		/// The size here is sizeDelta alone, offset by the pivot, so the default 100 by 100 with
		/// pivot 0.5 spans -50 to 50 on each axis. In Unity, the parent's size times (anchorMax -
		/// anchorMin) is added to sizeDelta, so stretched anchors give a larger rect than this stub
		/// does.
		/// </summary>
		public Rect rect {
			get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
		}
		public enum Axis { Horizontal = 0, Vertical = 1 }
		public void GetWorldCorners(Vector3[] corners) {
			Rect r = rect;
			corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
			corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
			corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
			corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
		}
	}
}
