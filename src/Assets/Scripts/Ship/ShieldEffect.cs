/*
 * Add and Update both end in Refresh, so the material changes on the frame of a hit as well as on
 * every later frame. Hit positions are kept in the shield's local space and turned back into world
 * space at each Refresh, so a ripple moves with the shield.
 */
using System.Collections.Generic;
using UnityEngine;

//Impact ripples on a shield: each hit fades over its lifetime; the strongest one is passed to the shield material.
public class ShieldEffect : MonoBehaviour {
	public MeshRenderer mr;

	class Hit {
		public Vector3 localPos;
		public float intensity;
		public float radius;
		public float lifetime;
		public float time;
		/// <summary>
		/// Falls linearly from intensity to zero across the lifetime: intensity 2, lifetime 1 and
		/// time 0.25 give 1.5.
		/// </summary>
		public float strength { get { return intensity * (1 - time / lifetime); } }
	}

	List<Hit> hits = new List<Hit>();

	public void Add(Vector3 pos, float intensity, float radius, float lifetime) {
		// The 0.01 floor keeps strength from dividing by zero when a hit has no lifetime.
		hits.Add(new Hit { localPos = transform.InverseTransformPoint(pos), intensity = intensity, radius = radius, lifetime = Mathf.Max(0.01f, lifetime) });
		Refresh();
	}

	void Update() {
		// Walks backward so that RemoveAt never shifts an unvisited hit into the current index.
		for (int i = hits.Count - 1; i >= 0; i--) {
			hits[i].time += Time.deltaTime;
			if (hits[i].time >= hits[i].lifetime)
				hits.RemoveAt(i);
		}
		Refresh();
	}

	void Refresh() {
		if (!mr)
			return;
		Hit strongest = null;
		foreach (Hit h in hits) {
			if (strongest == null || h.strength > strongest.strength)
				strongest = h;
		}
		if (strongest != null) {
			Vector3 p = transform.TransformPoint(strongest.localPos);
			// The radius travels in the vector's w component.
			mr.material.SetVector("_HitPosition", new Vector4(p.x, p.y, p.z, strongest.radius));
			mr.material.SetFloat("_HitIntensity", strongest.strength);
		} else {
			mr.material.SetFloat("_HitIntensity", 0);
		}
	}
}
