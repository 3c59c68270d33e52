using UnityEngine;

namespace UnityEngine
{
#if (!UNITY_5_3_6 && !UNITY_5_4_0 && !UNITY_5_4_1 && !UNITY_5_4_2 && !UNITY_5_5_OR_NEWER)
	
	// Workaround for a problem in deferred rendering: GrabPasses can't be done
	// between multiple lights. This script copies the rendered frame back into
	// the active render target to work around it.
	// http://forum.unity3d.com/threads/command-buffer-framebuffer-effects-and-reflective-or-refractive-grabpass.186276/
	[ExecuteInEditMode]
	public class GrabPassFix : MonoBehaviour {
		public Camera cam;
		private RenderTexture activeRT;
		
		void OnPreRender () {
			if (cam.actualRenderingPath == RenderingPath.DeferredShading) {
				activeRT = RenderTexture.active;
			} else activeRT = null;
		}
		void OnRenderImage(RenderTexture src, RenderTexture dest) {
			if (cam.actualRenderingPath == RenderingPath.DeferredShading && activeRT) {
				if (src.format == activeRT.format) {
					Graphics.Blit (src, activeRT);
				} else {
					Debug.LogWarning ("Cant resolve texture, because of different formats!");
				}
			}
			Graphics.Blit (src, dest);
		}
	}
#endif // (!UNITY_5_3_6 && !UNITY_5_4_0 && !UNITY_5_4_1 && !UNITY_5_4_2 && !UNITY_5_5_OR_NEWER)
}
