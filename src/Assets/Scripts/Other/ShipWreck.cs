/*
 * Turns a destroyed ship's hull into a static wreck that can be salvaged. Assigning the ship
 * property copies the hull mesh, jitters its vertices and greys its colors, then hands that copy
 * to the renderer, the collider and every child particle shape. Salvage marks the wreck taken and
 * pays the player. The warp callbacks turn the collider off and then restart the particles.
 */
using UnityEngine;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class ShipWreck : MonoBehaviour {
	
	public MeshFilter filter;
	public MeshRenderer meshRenderer;
	public MeshCollider meshCol;

	public GameObject smoke;

	public bool salvaged;
	public int salvageValue = 10;

	public Ship ship {
		set {
			Mesh mesh = value.hull.GetComponent<MeshFilter>().mesh;
			List<Vector3> verts = new List<Vector3>(mesh.vertices);
			List<Color> cols = new List<Color>(mesh.colors);

			// Spawns category index + 1 smoke objects, so index 2 gives three, each placed at a
			// random vertex before the jitter below.
			for (int i=0; i < value.category.index+1; i++) {
				GameObject smokeGO = Instantiate(smoke);
				smokeGO.transform.SetParent(transform);
				smokeGO.transform.localScale = Vector3.one * Random.Range(1, 3);
				smokeGO.transform.localPosition = verts.GetRandom();
			}

			//randomize verts
			for (int i=0; i < verts.Count; i++) {
				// The offset length is the product of two uniform values, so most vertices move
				// well under one unit.
				verts[i] += Random.onUnitSphere * Random.value * Random.value;
				cols[i] = new HSBColor(0,0, Random.Range(0.3f,0.5f)).ToColor();
			}

			Mesh newMesh = Instantiate(mesh);
			newMesh.SetVertices(verts);
			newMesh.SetColors(cols);

			filter.mesh = newMesh;
			meshCol.sharedMesh = newMesh;

			salvageValue = value.salvageValueMin;

			//deform all particle systems to shape of ship
			ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
			foreach (var p in particles) {
				var shape = p.shape;
				shape.mesh = newMesh;
			}
		}
	}

	public void Salvage() {
		salvaged = true;
		Player.instance.credits += salvageValue;
	}

	public void OnPlayerWarpBegin() {
		meshCol.enabled = false;
	}
	
	public void OnPlayerWarpExit() {
		meshCol.enabled = true;

		foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) {
			p.Play();
		}
	}
}
