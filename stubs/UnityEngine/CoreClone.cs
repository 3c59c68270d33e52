// Stand-in for Unity's serializer: Instantiate's deep copy of a hierarchy and the empty values of serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	internal static class Serialization {
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly stubs = typeof(Object).Assembly;
		static readonly HashSet<Type> core = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(GameObject) };
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		// The fields the engine copies: every field of the stand-in's own types, Unity's serialized fields of game types.
		internal static FieldInfo[] Fields(Type type) {
			FieldInfo[] fields;
			if (fieldCache.TryGetValue(type, out fields)) return fields;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !core.Contains(t) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(Flags)) {
					if (f.IsStatic || f.IsLiteral || f.IsNotSerialized) continue;
					if (t.Assembly != stubs && !IsSerialized(f)) continue;
					list.Add(f);
				}
			}
			fields = list.ToArray();
			fieldCache[type] = fields;
			return fields;
		}

		static bool IsSerialized(FieldInfo f) {
			if (f.IsInitOnly) return false;
			if (!f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null) return false;
			return IsSerializableType(f.FieldType);
		}

		internal static bool IsSerializableType(Type t) {
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			// An array or List whose elements are themselves arrays or Lists passes these checks,
			// while Unity's serializer does not serialize such nested containers.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.Assembly == stubs) return true;
			return t.IsSerializable;
		}

		// What AddComponent gives serialized fields that have no value: empty strings, lists, arrays and serializable classes.
		internal static void FillEmpty(object target) { FillEmpty(target, 0); }
		static void FillEmpty(object target, int depth) {
			// Filling stops after seven levels of nesting here, while Unity's serializer goes down
			// to a depth of 10.
			if (depth > 6) return;
			foreach (FieldInfo f in Fields(target.GetType())) {
				if (f.DeclaringType.Assembly == stubs || f.GetValue(target) != null) continue;
				object empty = Empty(f.FieldType, depth);
				if (empty != null) f.SetValue(target, empty);
			}
		}
		static object Empty(Type t, int depth) {
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null) {
				object o = Activator.CreateInstance(t);
				FillEmpty(o, depth + 1);
				return o;
			}
			return null;
		}

		// Copies a value for a clone: Objects inside the cloned hierarchy map to their copies.
		internal static object CopyValue(object value, Dictionary<Object, Object> map, int depth) {
			if (value == null) return null;
			Object obj = value as Object;
			if (obj != null) { Object mapped; return map.TryGetValue(obj, out mapped) ? mapped : obj; }
			Type t = value.GetType();
			// Past depth 8 the value is returned as is, so clone and original share it, where
			// Unity's copy, within its depth limit, gives each serialized class field its own
			// instance.
			if (t.IsPrimitive || t.IsEnum || value is string || value is Delegate || depth > 8) return value;
			if (t.IsArray) {
				Array src = (Array)value;
				Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), map, depth + 1), i);
				return dst;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList dst = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) dst.Add(CopyValue(item, map, depth + 1));
				return dst;
			}
			if (!IsSerializableType(t)) return value;
			object copy = t.IsValueType ? value : Activator.CreateInstance(t, true);
			if (t.IsValueType && t.Assembly == stubs) return value;
			foreach (FieldInfo f in AllFields(t)) f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
			return copy;
		}

		static IEnumerable<FieldInfo> AllFields(Type type) {
			if (type.Assembly != stubs) return Fields(type);
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				list.AddRange(t.GetFields(Flags).Where(f => !f.IsStatic && !f.IsLiteral));
			return list;
		}

		internal static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
			Behaviour b = from as Behaviour;
			if (b != null) ((Behaviour)to)._enabled = b._enabled;
		}
	}

	internal static class Cloner {
		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3 position, Quaternion rotation, bool setPose) {
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject go = original as GameObject ?? ((Component)original).gameObject;
			Clone(go, parent, worldPositionStays, position, rotation, setPose, map);
			return map[original];
		}

		static GameObject Clone(GameObject original, Transform parent, bool worldPositionStays, Vector3 position, Quaternion rotation, bool setPose, Dictionary<Object, Object> map) {
			List<(Component, Component)> pairs = new List<(Component, Component)>();
			GameObject root = Build(original, map, pairs);
			root.name = original.name + "(Clone)";
			foreach (var pair in pairs) {
				Transform t = pair.Item1 as Transform;
				if (t != null) ((Transform)pair.Item2).CopyFrom(t);
				else Serialization.CopyFields(pair.Item1, pair.Item2, map);
			}
			if (setPose) {
				root.transform.SetParent(parent, false);
				root.transform.position = position;
				root.transform.rotation = rotation;
			} else if (parent != null) {
				Vector3 p = original.transform.position; Quaternion r = original.transform.rotation;
				root.transform.SetParent(parent, false);
				if (worldPositionStays) { root.transform.position = p; root.transform.rotation = r; }
			}
			Activate(root);
			return root;
		}

		static GameObject Build(GameObject original, Dictionary<Object, Object> map, List<(Component, Component)> pairs) {
			GameObject clone = new GameObject(original.name);
			clone.tag = original.tag;
			clone.layer = original.layer;
			clone.hideFlags = original.hideFlags;
			if (!original.activeSelf) clone.SetActive(false);
			map[original] = clone;
			if (original.transform.GetType() != typeof(Transform))
				clone.ReplaceTransform((Transform)Activator.CreateInstance(original.transform.GetType(), true));
			foreach (Component c in original.components) {
				if (c.destroyed) continue;
				Component copy = c is Transform ? clone.transform : (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObject = clone;
				if (!(c is Transform)) clone.components.Add(copy);
				map[c] = copy;
				pairs.Add((c, copy));
			}
			foreach (Transform child in original.transform.children) {
				if (child.gameObject.destroyed) continue;
				GameObject childClone = Build(child.gameObject, map, pairs);
				childClone.transform.parentInternal = clone.transform;
				clone.transform.children.Add(childClone.transform);
			}
			return clone;
		}

		static void Activate(GameObject go) {
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray()) if (!(c is Transform)) Lifecycle.Added(c);
			foreach (Transform child in go.transform.children.ToArray()) Activate(child.gameObject);
		}

	}
}
