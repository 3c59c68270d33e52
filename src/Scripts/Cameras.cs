/*
 * Gives static access to the scene's one Cameras object, with its world and star-map cameras and
 * orbit controllers, and plays a fading screen flash through flashOverlay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Parent of the scene's cameras (world and star map), with their image effects and screen overlays.
/// </summary>
[DisallowMultipleComponent]
public class Cameras : MonoBehaviour
{
	private static Cameras m_Instance = null;
	public static Cameras instance
	{
		get
		{
			// The lookup runs on first use and again after the cached object is destroyed, because
			// Unity's == treats a destroyed object as null.
			if(m_Instance == null)
			{
				m_Instance = FindObjectOfType<Cameras>();
			}
			return m_Instance;
		}
	}

	[SerializeField] Camera _main;
	[SerializeField] Camera _starMap;
	[SerializeField] MouseOrbit _mouseOrbit;
	[SerializeField] MouseOrbit _mouseOrbitStarMap;

	public static Camera main{ get { return (instance) ? instance._main : null; } }
	public static Camera starMap{ get { return (instance) ? instance._starMap : null; } }
	public static MouseOrbit mouseOrbit{ get { return (instance) ? instance._mouseOrbit : null; } }
	public static MouseOrbit mouseOrbitStarMap{ get { return (instance) ? instance._mouseOrbitStarMap : null; } }

	// shown while the star map is closed / open
	public List<Camera> worldCams = new List<Camera>();
	public List<Camera> mapCams = new List<Camera>();

	[Header("Overlays")]
	public Renderer dustoverlay;
	public Renderer iceoverlay;
	public Renderer blackoverlay;
	public ScreenOverlay fullbrightoverlayforeground;
	public ScreenOverlay flashOverlay;
	public float flashDuration = 0.5f;

	// a white flash of the screen that fades out
	public void Flash(float intensity)
	{
		if(flashOverlay)
		{
			// A new flash cuts any running one short, so it restarts at full intensity; stopping
			// by name works only because the coroutine was started by name.
			StopCoroutine("FlashRoutine");
			StartCoroutine("FlashRoutine", intensity);
		}
	}

	IEnumerator FlashRoutine(float intensity)
	{
		for(float t = 0; t < flashDuration; t += Time.deltaTime)
		{
			// With intensity 1 and flashDuration 0.5, at t = 0.25 the overlay is at 0.5.
			flashOverlay.intensity = Mathf.Lerp(intensity, 0, t / flashDuration);
			yield return null;
		}
		// The loop ends before t reaches the duration, so this step leaves the overlay at exactly
		// 0; with a duration of 0 or less it is the only step.
		flashOverlay.intensity = 0;
	}

	public void ScreenShot(string path)
	{
		Application.CaptureScreenshot(path);
	}
}
