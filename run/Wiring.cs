// What Unity's scene and prefab files do: set serialized fields, make child objects, fill view fields with blank objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Wiring
{
	const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	// Sets a field (any visibility, base classes included) as the inspector would.
	public static T Set<T>(this T target, string field, object value)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(field, Flags | BindingFlags.DeclaredOnly);
			if (f == null) continue;
			f.SetValue(target, value);
			return target;
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}

	public static object Get(this object target, string field)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(field, Flags | BindingFlags.DeclaredOnly);
			if (f != null) return f.GetValue(target);
		}
		throw new MissingFieldException(target.GetType().Name, field);
	}

	// A new child object (inactive parents keep it from waking until the scene is switched on).
	public static GameObject Child(Transform parent, string name, params Type[] components)
	{
		bool rect = Array.Exists(components, t => t == typeof(RectTransform));
		GameObject go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		foreach (Type t in components) if (go.GetComponent(t) == null) go.AddComponent(t);
		return go;
	}

	public static T Child<T>(Transform parent, string name) where T : Component
	{
		GameObject go = Child(parent, name);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	// View types a scene shows but the code only displays: filled with blank objects when a scene leaves them empty.
	static readonly Type[] viewTypes = {
		typeof(Text), typeof(Image), typeof(RawImage), typeof(Button), typeof(Toggle), typeof(Slider), typeof(InputField),
		typeof(Scrollbar), typeof(RectTransform), typeof(Transform), typeof(GameObject), typeof(Animator), typeof(Canvas),
		typeof(AudioSource), typeof(ParticleSystem), typeof(Light), typeof(LineRenderer), typeof(MeshRenderer), typeof(Renderer)
	};

	// Gives every empty serialized view field of the component a blank child object named after the field.
	public static void FillBlanks(Component c)
	{
		for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(Flags | BindingFlags.DeclaredOnly))
			{
				if (f.IsStatic || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
				if (Array.IndexOf(viewTypes, f.FieldType) < 0) continue;
				UnityEngine.Object value = f.GetValue(c) as UnityEngine.Object;
				if (value) continue;
				f.SetValue(c, Blank(c.transform, f.Name, f.FieldType));
			}
		}
	}

	public static object Blank(Transform parent, string name, Type type)
	{
		bool ui = typeof(Graphic).IsAssignableFrom(type) || typeof(Selectable).IsAssignableFrom(type) || type == typeof(RectTransform);
		GameObject go = ui ? Child(parent, name, typeof(RectTransform)) : Child(parent, name);
		if (type == typeof(GameObject)) return go;
		if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
		if (type == typeof(Renderer)) type = typeof(MeshRenderer);
		if (type == typeof(Button) || type == typeof(Toggle)) Child<Text>(go.transform, "Text");
		return go.GetComponent(type) ?? go.AddComponent(type);
	}
}
