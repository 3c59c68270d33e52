// Stand-in for the Standard Assets image effects (UnityStandardAssets.ImageEffects): settings holders that draw nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Bloom : MonoBehaviour
	{
		public enum BloomQuality { Cheap, High }

		public BloomQuality quality = BloomQuality.High;
	}

	public class SunShafts : MonoBehaviour
	{
	}

	public class VignetteAndChromaticAberration : MonoBehaviour
	{
	}

	public class Antialiasing : MonoBehaviour
	{
	}

	public class CameraMotionBlur : MonoBehaviour
	{
	}

	public class ScreenOverlay : MonoBehaviour
	{
		public float intensity = 1.0f;
	}
}
