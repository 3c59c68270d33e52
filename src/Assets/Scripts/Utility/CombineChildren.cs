/*
 * On Start, groups the enabled child mesh renderers by shared material and merges each group with
 * MeshCombineUtility.Combine. The result goes on this object, or on one new child per material
 * when there are several. The child renderers are switched off, so only the merged meshes draw.
 */
using UnityEngine;
using System.Collections.Generic;

// Combines the meshes of its children into one mesh per material, and hides the children's renderers.
public class CombineChildren : MonoBehaviour {

	void Start(){
		Matrix4x4 myTransform = transform.worldToLocalMatrix;
		List<Material> materials = new List<Material>();
		List<List<MeshCombineUtility.MeshInstance>> instances = new List<List<MeshCombineUtility.MeshInstance>>();

		foreach(MeshFilter filter in GetComponentsInChildren<MeshFilter>()){
			Renderer curRenderer = filter.GetComponent<Renderer>();
			// This object's own mesh, disabled renderers and filters without a mesh are left out.
			if(filter.gameObject == gameObject || !curRenderer || !curRenderer.enabled || !filter.sharedMesh){
				continue;
			}
			MeshCombineUtility.MeshInstance instance = new MeshCombineUtility.MeshInstance();
			instance.mesh = filter.sharedMesh;
			// Maps child vertices into this object's local space: this object's world-to-local
			// times the child's local-to-world.
			instance.transform = myTransform * filter.transform.localToWorldMatrix;

			// Children A and C with material X and B with Y give materials [X, Y] and instances
			// [[A, C], [B]].
			int m = materials.IndexOf(curRenderer.sharedMaterial);
			if(m < 0){
				materials.Add(curRenderer.sharedMaterial);
				instances.Add(new List<MeshCombineUtility.MeshInstance>());
				m = materials.Count - 1;
			}
			instances[m].Add(instance);
			curRenderer.enabled = false;
		}

		for(int m = 0; m < materials.Count; m++){
			GameObject go = gameObject;
			// several materials: one child object per material
			if(materials.Count > 1){
				go = Utility.AddChild(transform, "Combined mesh").gameObject;
				go.layer = gameObject.layer;
			}
			go.GetOrAddComponent<MeshFilter>().mesh = MeshCombineUtility.Combine(instances[m].ToArray());
			Renderer rend = go.GetOrAddComponent<MeshRenderer>();
			rend.sharedMaterial = materials[m];
			rend.enabled = true;
		}
	}
}
