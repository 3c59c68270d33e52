// Stand-in for UnityEngine's global render state and draw calls (Graphics, Gizmos, QualitySettings, RenderSettings, StaticBatchingUtility): values kept, nothing drawn.
namespace UnityEngine {
	public static class Graphics {
		public static void Blit(Texture source, RenderTexture dest) { }
	}

	public static class Gizmos {
		public static Color color { get; set; } = Color.white;
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public static class QualitySettings {
		public static int vSyncCount { get; set; } = 1;
	}

	public static class RenderSettings {
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	public static class StaticBatchingUtility {
		public static void Combine(GameObject staticBatchRoot) { }
	}
}
