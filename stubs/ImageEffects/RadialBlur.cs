// Stand-in for the RadialBlur camera image effect: holds its strength and centre, draws nothing.
using UnityEngine;

public class RadialBlur : MonoBehaviour
{
	public float blurStrength;
	public Vector3 point;
}
