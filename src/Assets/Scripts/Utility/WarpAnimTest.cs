/*
 * Test harness run from the context menu. It destroys any existing layer roots, then starts three
 * coroutines spaced half warpTime apart. Each coroutine creates a root warpDistance along +Z,
 * fills it with content, and slides it to the origin over warpTime with quadratic ease-out. With
 * warpTime 3, the system, sector and local layers start at 0, 1.5 and 3 seconds and overlap while
 * they move.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WarpAnimTest : MonoBehaviour {

	public Sun sunPrefab;
	Sun sun;
	public List<Asteroid> asteroidPrefabs;

	public Transform systemBackgroundRoot, sectorBackgroundRoot, localRoot;

	public float warpDistance = 100000;
	public float warpTime = 3;
	public int easePower = 2;

	[UnityEngine.ContextMenu("Test")]
	public void Test(){
		StartCoroutine(TestRoutine());
	}

	IEnumerator TestRoutine(){

		// Reset
		if(systemBackgroundRoot){
			// Destroy takes effect at the end of the frame; the coroutines then replace these
			// references with new roots.
			Destroy(systemBackgroundRoot.gameObject);
		}

		if(sectorBackgroundRoot){
			Destroy(sectorBackgroundRoot.gameObject);
		}

		if(localRoot){
			Destroy(localRoot.gameObject);
		}

		StartCoroutine(WarpInSystem());
		// Only the start times are staggered; TestRoutine does not wait for any warp to finish.
		yield return new WaitForSeconds(warpTime/2.0f);

		StartCoroutine(WarpInSector());
		yield return new WaitForSeconds(warpTime/2.0f);

		StartCoroutine(WarpInLocal());


		yield return null;
	}

	IEnumerator WarpInSystem(){

		Vector3 warpDir = Vector3.forward;
		systemBackgroundRoot = new GameObject("System Background").transform;
		systemBackgroundRoot.transform.position = warpDir*warpDistance;

		sun = Instantiate(sunPrefab);
		// Parented to the root, so the sun travels with it during the warp.
		sun.transform.parent = systemBackgroundRoot;
		sun.transform.localPosition = Utility.OnDisk(5);

		float t = 0;
		// The loop uses scaled delta time, so the warp pauses when time is stopped. The final snap
		// below sets the exact origin, which the last eased frame may fall short of.
		while(t <= warpTime){
			float warpFrac = Utility.Easing.EaseOut(t/warpTime, Utility.EasingType.Quadratic);
			systemBackgroundRoot.transform.position = Vector3.Lerp(warpDir*warpDistance, Vector3.zero, warpFrac);
			t += Time.deltaTime;
			// Resumes once per frame, after rendering.
			yield return new WaitForEndOfFrame();
		}

		systemBackgroundRoot.transform.position = Vector3.zero;
	}

	IEnumerator WarpInSector(){
		
		Vector3 warpDir = Vector3.forward;
		sectorBackgroundRoot = new GameObject("Sector Background").transform;
		sectorBackgroundRoot.transform.position = warpDir*warpDistance;
		// The 0.1 scale shrinks every child's local position and size tenfold in world space.
		sectorBackgroundRoot.transform.localScale = 0.1f*Vector3.one;

		for(int i = 0; i < 25; i++){
			Asteroid ast = Instantiate(asteroidPrefabs.GetRandom());
			ast.transform.parent = sectorBackgroundRoot;
			ast.transform.localScale =  Vector3.one * Random.Range(0.5f, 1.0f);
			ast.transform.localRotation = Quaternion.LookRotation(Random.onUnitSphere);
			// The distance from the center grows with the asteroid's radius field.
			ast.transform.localPosition = Utility.OnDisk(1) * (Random.Range(1f,2f) + ast.radius*10);
		}

		float t = 0;
		while(t <= warpTime){
			float warpFrac = Utility.Easing.EaseOut(t/warpTime, Utility.EasingType.Quadratic);
			sectorBackgroundRoot.transform.position = Vector3.Lerp(warpDir*warpDistance, Vector3.zero, warpFrac);
			t += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		sectorBackgroundRoot.transform.position = Vector3.zero;
	}

	IEnumerator WarpInLocal(){

		Vector3 warpDir = Vector3.forward;
		localRoot = new GameObject("Local").transform;
		localRoot.transform.position = warpDir*warpDistance;

		// Asteroids for this layer are loaded under localRoot, so they move with it.
		Game.asteroids.Load(EAsteroidType.Rock, localRoot);

		float t = 0;
		while(t <= warpTime){
			float warpFrac = Utility.Easing.EaseOut(t/warpTime, Utility.EasingType.Quadratic);
			localRoot.transform.position = Vector3.Lerp(warpDir*warpDistance, Vector3.zero, warpFrac);
			t += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		
		localRoot.transform.position = Vector3.zero;
		
		yield return null;
	}
}
