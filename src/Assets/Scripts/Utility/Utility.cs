/*
 * Shared static helpers, mostly extension methods: transform and component setup, random picks,
 * ship distances, orbit steering and wedge formations, small vector, colour and number maths,
 * screen hit tests, and XML save and load. The two public GetFleetPositions overloads reduce ships
 * or library entries to a list of radii and share one layout routine. The XML pairs write and read
 * the same element and attribute names, so a saved list or dictionary loads back unchanged.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

public static class Utility {

	#region Transforms and components

	public static void ResetCoordinates(this Transform t, bool pos = true, bool rot = true, bool scale = true){
		if(pos){
			t.localPosition = Vector3.zero;
		}
		if(rot){
			t.localRotation = Quaternion.identity;
		}
		if(scale){
			t.localScale = Vector3.one;
		}
	}

	public static Transform AddChild(Transform parent, string name){
		Transform child = new GameObject(name).transform;
		child.SetParent(parent);
		child.ResetCoordinates();
		return child;
	}

	public static void DestroyChildren(this Transform t){
		foreach(Transform child in t){
			// Unity's Object.Destroy takes effect at the end of the frame, so destroying while
			// iterating is allowed, but the children still count until then.
			Object.Destroy(child.gameObject);
		}
	}

	public static void SetTagRecursively(GameObject obj, string tag){
		obj.tag = tag;
		foreach(Transform child in obj.transform){
			SetTagRecursively(child.gameObject, tag);
		}
	}

	public static Transform GetRandomChild(Transform t){
		if(t.childCount == 0){
			return null;
		}
		// The integer Random.Range excludes its maximum, so every child index 0..childCount-1 can
		// come up.
		return t.GetChild(Random.Range(0, t.childCount));
	}

	public static T GetOrAddComponent<T>(this Component c) where T : Component {
		return c.gameObject.GetOrAddComponent<T>();
	}

	public static T GetOrAddComponent<T>(this GameObject obj) where T : Component {
		T comp = obj.GetComponent<T>();
		if(comp == null){
			comp = obj.AddComponent<T>();
		}
		return comp;
	}

	#endregion

	#region Random

	public static T GetRandom<T>(this IList<T> list){
		if(list.Count == 0){
			return default(T);
		}
		return list[Random.Range(0, list.Count)];
	}

	public static T GetRandom<T>(this IList<T> list, System.Random random){
		if(list.Count == 0){
			return default(T);
		}
		return list[random.Next(list.Count)];
	}

	// weighted pick: each item's chance is its weight over the sum of weights
	public static T Choose<T>(IList<T> list) where T : IWeighted {
		int total = 0;
		foreach(T item in list){
			// Negative weights count as zero. Example: weights 1 and 3 give total 4; a pick of 0
			// returns the first item, and 1 to 3 return the second.
			total += Mathf.Max(0, item.weight);
		}
		int pick = Random.Range(0, total);
		foreach(T item in list){
			int w = Mathf.Max(0, item.weight);
			if(pick < w){
				return item;
			}
			pick -= w;
		}
		// Reached when the list is empty or all weights are zero, because Random.Range(0, 0)
		// returns 0 and no weight exceeds it.
		return default(T);
	}

	// a random point inside the unit disk of the XZ plane
	public static Vector3 GetRandomDisk(){
		Vector2 v = Random.insideUnitCircle;
		return new Vector3(v.x, 0, v.y);
	}

	// a random point on the circle of radius r in the XZ plane
	public static Vector3 OnDisk(float r){
		float angle = Random.Range(0f, Mathf.PI * 2);
		// Gives a point on the circle's edge, not inside it as GetRandomDisk does.
		return new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * r;
	}

	#endregion

	#region Ships

	// distance between the hulls (centers minus radii)
	public static float Distance(Ship a, Ship b){
		// Negative when the two hulls overlap.
		return Vector3.Distance(a.center.position, b.center.position) - a.radius - b.radius;
	}

	public static float Distance(Ship a, Vector3 pos){
		return Vector3.Distance(a.center.position, pos) - a.radius;
	}

	// direction to steer so as to circle the target at the given range: tangent to the orbit, pulled in or pushed out by the range error
	public static Vector3 GetOrbitDirection(Transform self, Transform target, float range){
		Vector3 toTarget = target.position - self.position;
		float dist = toTarget.magnitude;
		Vector3 tangent = Vector3.Cross(Vector3.up, toTarget).normalized;
		// The tangent is flipped to point the way the ship already faces, so it keeps circling in
		// its current direction.
		if(Vector3.Dot(tangent, self.forward) < 0){
			tangent = -tangent;
		}
		// Example: range 100 at distance 150 gives a 0.5 pull inward; at distance 0 the pull is
		// clamped to -1, pushing straight out. There is no upper clamp, so far away the pull
		// outweighs the tangent.
		float pull = Mathf.Max(-1f, (dist - range) / Mathf.Max(range, 1f));
		return (tangent + toTarget.normalized * pull).normalized;
	}

	public static IEnumerable<Vector3> GetFleetPositions(ref List<Ship> ships){
		List<float> radii = new List<float>();
		foreach(Ship s in ships){
			radii.Add(s.radius);
		}
		return GetFleetPositions(radii);
	}

	public static IEnumerable<Vector3> GetFleetPositions(ref List<ShipLibraryEntry> entries){
		List<float> radii = new List<float>();
		foreach(ShipLibraryEntry e in entries){
			radii.Add(e.radius);
		}
		return GetFleetPositions(radii);
	}

	// wedge formation: the first ship leads, the others alternate right and left, one rank back each pair
	static List<Vector3> GetFleetPositions(List<float> radii){
		float spacing = 0;
		foreach(float r in radii){
			spacing = Mathf.Max(spacing, r);
		}
		// Example: the largest radius is 20, so spacing = 20 × 2.5 + 10 = 60.
		spacing = spacing * 2.5f + 10f;

		List<Vector3> positions = new List<Vector3>();
		for(int i = 0; i < radii.Count; i++){
			int rank = (i + 1) / 2;
			float side = (i % 2 == 1) ? 1 : -1;
			// With spacing 60: index 0 sits at the origin, 1 at (60, 0, -60), 2 at (-60, 0, -60)
			// and 3 at (120, 0, -120). An empty list gives no positions.
			positions.Add(new Vector3(side * rank * spacing, 0, -rank * spacing));
		}
		return positions;
	}

	#endregion

	#region Math

	public static Vector3 Snap(this Vector3 v){
		return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
	}

	public static Vector3 Abs(Vector3 v){
		return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
	}

	public static float Max(this Vector3 v){
		return Mathf.Max(v.x, Mathf.Max(v.y, v.z));
	}

	public static float Round(float f){
		return Mathf.Round(f);
	}

	// true when the vector lies along one axis
	public static bool IsOrtho(Vector3 v){
		int axes = 0;
		if(Mathf.Abs(v.x) > 0.001f) axes++;
		if(Mathf.Abs(v.y) > 0.001f) axes++;
		if(Mathf.Abs(v.z) > 0.001f) axes++;
		// A zero vector counts no axes and returns false; components within 0.001 of zero are
		// ignored.
		return axes == 1;
	}

	public static float magnitude(Color c){
		return Mathf.Sqrt(c.r * c.r + c.g * c.g + c.b * c.b + c.a * c.a);
	}

	public static bool ColorEquals(Color a, Color b){
		// The difference includes alpha, so colours that differ only in transparency are not
		// equal.
		return magnitude(a - b) < 0.01f;
	}

	public static bool Between(float v, float min, float max){
		return v >= min && v <= max;
	}

	public static bool Approximately(float a, float b, float tolerance){
		return Mathf.Abs(a - b) <= tolerance;
	}

	public static string ToRoman(int n){
		int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
		string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
		string ret = "";
		for(int i = 0; i < values.Length; i++){
			// Greedy subtraction, largest value first. Example: 1994 gives M, CM, XC and IV, which
			// is MCMXCIV. Zero or a negative number gives an empty string.
			while(n >= values[i]){
				ret += numerals[i];
				n -= values[i];
			}
		}
		return ret;
	}

	public enum EasingType {
		Linear,
		Sine,
		Quadratic,
		Cubic
	}

	public static class Easing {
		public static float EaseOut(float t, EasingType type){
			t = Mathf.Clamp01(t);
			switch(type){
			case EasingType.Sine:
				return Mathf.Sin(t * Mathf.PI / 2);
			case EasingType.Quadratic:
				// Example: t = 0.5 gives 0.75 here and 0.875 for Cubic; the Sine curve also runs
				// from 0 to 1.
				return 1 - (1 - t) * (1 - t);
			case EasingType.Cubic:
				return 1 - (1 - t) * (1 - t) * (1 - t);
			default:
				return t;
			}
		}
	}

	#endregion

	#region Screen

	public static bool ContainsScreenPoint(this RectTransform rect, Vector3 point){
		if(!rect.gameObject.activeInHierarchy){
			return false;
		}
		Vector3[] corners = new Vector3[4];
		rect.GetWorldCorners(corners);
		// Corners 0 and 2 are opposite corners of the rect; taking min and max keeps the test
		// correct when the rect is flipped.
		float xMin = Mathf.Min(corners[0].x, corners[2].x), xMax = Mathf.Max(corners[0].x, corners[2].x);
		float yMin = Mathf.Min(corners[0].y, corners[2].y), yMax = Mathf.Max(corners[0].y, corners[2].y);
		return point.x >= xMin && point.x <= xMax && point.y >= yMin && point.y <= yMax;
	}

	public static bool WorldPosIsOnScreen(Vector3 pos, Camera cam){
		Vector3 v = cam.WorldToViewportPoint(pos);
		// z > 0 excludes points behind the camera, whose viewport x and y would otherwise fall
		// inside 0..1.
		return v.z > 0 && v.x >= 0 && v.x <= 1 && v.y >= 0 && v.y <= 1;
	}

	#endregion

	#region Xml

	static string Str(float f){
		// The invariant culture writes a period as the decimal separator on every locale, so saved
		// files parse the same everywhere.
		return f.ToString(CultureInfo.InvariantCulture);
	}

	public static XmlElement SaveToXml(Vector3 v, string name, XmlDocument doc){
		XmlElement elem = doc.CreateElement(name);
		elem.SetAttribute("x", Str(v.x));
		elem.SetAttribute("y", Str(v.y));
		elem.SetAttribute("z", Str(v.z));
		return elem;
	}

	public static XmlElement SaveToXml(Color c, string name, XmlDocument doc){
		XmlElement elem = doc.CreateElement(name);
		elem.SetAttribute("r", Str(c.r));
		elem.SetAttribute("g", Str(c.g));
		elem.SetAttribute("b", Str(c.b));
		elem.SetAttribute("a", Str(c.a));
		return elem;
	}

	public static XmlElement Serialize(List<ShipLibraryEntry> list, string name, XmlDocument doc){
		XmlElement elem = doc.CreateElement(name);
		foreach(ShipLibraryEntry entry in list){
			XmlElement ship = doc.CreateElement("Ship");
			ship.SetAttribute("prefabName", entry.name);
			elem.AppendChild(ship);
		}
		return elem;
	}

	public static void LoadFromXml(List<ShipLibraryEntry> list, XmlElement elem){
		// The list is cleared first; names not found in the ship library are logged and skipped,
		// so the result can be shorter than the saved list.
		list.Clear();
		foreach(XmlNode node in elem.SelectNodes("Ship")){
			ShipLibraryEntry entry = Game.shipLibrary.GetShipEntry(((XmlElement)node).GetAttribute("prefabName"));
			if(entry){
				list.Add(entry);
			}else{
				Debug.LogWarning(((XmlElement)node).GetAttribute("prefabName") + " is not in the ship library");
			}
		}
	}

	public static XmlElement Serialize(Dictionary<string, int> dict, string name, XmlDocument doc){
		XmlElement elem = doc.CreateElement(name);
		foreach(KeyValuePair<string, int> kvp in dict){
			XmlElement entry = doc.CreateElement("Entry");
			entry.SetAttribute("key", kvp.Key);
			entry.SetAttribute("value", kvp.Value.ToString(CultureInfo.InvariantCulture));
			elem.AppendChild(entry);
		}
		return elem;
	}

	// returns the sum of the values
	public static int LoadFromXml(Dictionary<string, int> dict, XmlElement elem){
		dict.Clear();
		int total = 0;
		foreach(XmlNode node in elem.SelectNodes("Entry")){
			XmlElement entry = (XmlElement)node;
			// int.Parse throws on a missing or malformed value attribute.
			int value = int.Parse(entry.GetAttribute("value"), CultureInfo.InvariantCulture);
			// With a duplicate key the later entry overwrites the earlier one, yet both values are
			// still added to the returned total.
			dict[entry.GetAttribute("key")] = value;
			total += value;
		}
		return total;
	}

	#endregion
}
