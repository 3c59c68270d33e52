/*
 * Merges several meshes into one new mesh. A first pass sums vertex and index counts so the arrays
 * are sized once, and a second pass copies each mesh's data into them at a running offset.
 * CombineChildren supplies one group of child meshes per material.
 */
using UnityEngine;

public class MeshCombineUtility {

	public struct MeshInstance {
		public Mesh mesh;
		/// <summary>
		/// Only this submesh's triangles are copied; a default struct gives submesh 0.
		/// </summary>
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	// one mesh of all instances, each moved by its matrix; vertex colours kept (white where a mesh has none)
	public static Mesh Combine(MeshInstance[] combines){
		int vertexCount = 0;
		int triangleCount = 0;
		foreach(MeshInstance combine in combines){
			// Instances without a mesh are skipped here and again below, so the counts match what
			// is copied.
			if(combine.mesh){
				vertexCount += combine.mesh.vertexCount;
				triangleCount += combine.mesh.GetTriangles(combine.subMeshIndex).Length;
			}
		}

		Vector3[] vertices = new Vector3[vertexCount];
		Vector3[] normals = new Vector3[vertexCount];
		Vector2[] uv = new Vector2[vertexCount];
		Color[] colors = new Color[vertexCount];
		int[] triangles = new int[triangleCount];

		int offset = 0;
		int triangleOffset = 0;
		foreach(MeshInstance combine in combines){
			if(!combine.mesh){
				continue;
			}
			Mesh mesh = combine.mesh;
			int count = mesh.vertexCount;

			Vector3[] meshVertices = mesh.vertices;
			for(int i = 0; i < count; i++){
				vertices[offset + i] = combine.transform.MultiplyPoint(meshVertices[i]);
			}

			// normals go through the inverse transpose
			Vector3[] meshNormals = mesh.normals;
			// Normals, like UVs below, are copied only when the mesh has one per vertex; otherwise
			// the combined mesh keeps zero there.
			if(meshNormals.Length == count){
				Matrix4x4 inv = combine.transform.inverse;
				for(int i = 0; i < count; i++){
					Vector3 n = meshNormals[i];
					normals[offset + i] = new Vector3(
						inv[0, 0] * n.x + inv[1, 0] * n.y + inv[2, 0] * n.z,
						inv[0, 1] * n.x + inv[1, 1] * n.y + inv[2, 1] * n.z,
						inv[0, 2] * n.x + inv[1, 2] * n.y + inv[2, 2] * n.z).normalized;
				}
			}

			Vector2[] meshUV = mesh.uv;
			if(meshUV.Length == count){
				System.Array.Copy(meshUV, 0, uv, offset, count);
			}

			Color[] meshColors = mesh.colors;
			for(int i = 0; i < count; i++){
				colors[offset + i] = meshColors.Length == count ? meshColors[i] : Color.white;
			}

			int[] meshTriangles = mesh.GetTriangles(combine.subMeshIndex);
			for(int i = 0; i < meshTriangles.Length; i++){
				// Indices shift by the vertices already written: after a 4-vertex first mesh, the
				// second mesh's index 0 becomes 4.
				triangles[triangleOffset + i] = meshTriangles[i] + offset;
			}

			offset += count;
			triangleOffset += meshTriangles.Length;
		}

		Mesh combined = new Mesh();
		combined.name = "Combined Mesh";
		combined.vertices = vertices;
		combined.normals = normals;
		combined.uv = uv;
		combined.colors = colors;
		combined.triangles = triangles;
		return combined;
	}
}
