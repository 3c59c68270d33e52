using UnityEngine;

// a serializable holder of a Vector3
[System.Serializable]
public struct Vec3 {
	public float x;
	public float y;
	public float z;

	public Vec3(Vector3 v){
		x = v.x;
		y = v.y;
		z = v.z;
	}

	public Vector3 ToVector3(){
		return new Vector3(x, y, z);
	}
}
