// Stand-in for UnityEngine's Camera (real perspective projection, no drawing), Screen and Cursor.
using System.Linq;

namespace UnityEngine {
	public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

	public sealed class Camera : Behaviour {
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		// The viewport rectangle, in parts of the target (screen or targetTexture).
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;
		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
		float _aspect;
		bool aspectSet;

		// The first enabled camera tagged "MainCamera" in the scene.
		public static Camera main {
			get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
		}

		public RenderingPath actualRenderingPath { get { return renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath; } }

		float targetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float targetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public float aspect {
			get { return aspectSet ? _aspect : (rect.width * targetWidth) / (rect.height * targetHeight); }
			set { _aspect = value; aspectSet = true; }
		}

		public void Render() { }

		// View space: x right, y up, z along the camera's forward, in world units (the transform's scale is ignored).
		Vector3 ToView(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
		Vector3 ToWorld(Vector3 view) { return transform.position + transform.rotation * view; }
		float tanHalfFov { get { return System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		// Viewport: (0,0) bottom-left to (1,1) top-right; z = depth in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 v = ToView(position);
			float z = v.z;
			if (Mathf.Abs(z) < 1e-6f) z = z < 0 ? -1e-6f : 1e-6f;
			float t = tanHalfFov;
			return new Vector3(0.5f + 0.5f * v.x / (z * t * aspect), 0.5f + 0.5f * v.y / (z * t), v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position) {
			float t = tanHalfFov;
			Vector3 v = new Vector3((position.x * 2f - 1f) * t * aspect * position.z, (position.y * 2f - 1f) * t * position.z, position.z);
			return ToWorld(v);
		}

		// Screen: pixels from the bottom-left corner of the target; z = depth in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(rect.x * targetWidth + v.x * rect.width * targetWidth, rect.y * targetHeight + v.y * rect.height * targetHeight, v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewport(position)); }
		public Ray ScreenPointToRay(Vector3 position) {
			Vector3 v = ScreenToViewport(position);
			v.z = nearClipPlane;
			Vector3 origin = ViewportToWorldPoint(v);
			return new Ray(origin, (origin - transform.position).normalized);
		}
		Vector3 ScreenToViewport(Vector3 position) {
			return new Vector3((position.x - rect.x * targetWidth) / (rect.width * targetWidth), (position.y - rect.y * targetHeight) / (rect.height * targetHeight), position.z);
		}
	}

	// The screen the start program pretends to have.
	public static class Screen {
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		// kept across starts, as the player keeps its window mode: an entry of its own in the PlayerPrefs file
		public static bool fullScreen {
			get { return PlayerPrefs.GetInt("Screen fullScreen", 1) == 1; }
			set { PlayerPrefs.SetInt("Screen fullScreen", value ? 1 : 0); }
		}
	}

	public static class Cursor {
		public static bool visible { get; set; } = true;
	}
}
