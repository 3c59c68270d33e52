/*
 * Moves a pooled boarding craft either along a curve to a target transform or forward while
 * turning, and destroys it when neither applies. Setting origin tints its engine trails and glows
 * with the origin ship's engine colour. Warp in and warp out play a pooled effect, and warp out
 * then accelerates the craft away before destroying it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BoardingCraft : MonoBehaviour {
	
	[SerializeField]
	private Ship _origin;
	/// <summary>
	/// Material copies are made on the first non-null assignment and reused afterwards, so tinting
	/// one craft leaves the shared library materials unchanged.
	/// </summary>
	public Ship origin {
		get {
			return _origin;
		}
		set {
			_origin = value;

			if (value) {
				if (!engGlowMat) {
					engGlowMat = Instantiate(Game.library.engineGlow);
					engTrailMat = Instantiate(Game.library.engineTrail);
				}
				Color col = value.engineColor;
				col.a = 1;

				engGlowMat.SetColor("_TintColor", col);
				engTrailMat.SetColor("_TintColor", col);

				// apply materials
				foreach (Trail t in trails) {
					t.lineRenderer.sharedMaterial = engTrailMat;
				}
				foreach (MeshRenderer r in glows) {
					r.sharedMaterial = engGlowMat;
				}
			}
		}
	}

	/// <summary>
	/// Used only as a flag: a magnitude above 0.1 selects the free-flight branch in Update.
	/// </summary>
	public Vector3 targetDir = Vector3.zero;
	public Ship targetShip;
	public Transform target;
	public int crew;
	public FX deathFX;

	public float time = 0;
	public float maxTime = 5;
	public Vector3 lastPos;
	public Vector3 startPos;

	public Quaternion startRot;
	public Quaternion targetRot;

	[SerializeField]
	private float speed = 10;

	// trails and warp particles
	public Material engGlowMat;
	public Material engTrailMat;
	[SerializeField]
	private Trail[] trails;
	[SerializeField]
	private MeshRenderer[] glows;

	public FX warpOutFX;

	void Update() {

		lastPos = transform.position;
		// just update manualy
		if (target) {
			// Slerp clamps time/maxTime at 1, so after maxTime seconds the craft sits on the
			// target. The craft faces its per-frame direction of motion.
			transform.position = Vector3.Slerp(startPos, target.transform.position, time / maxTime);
			if (transform.position != lastPos) {
				transform.localRotation = Quaternion.LookRotation(transform.position - lastPos);
			}

			time += Time.deltaTime;
		} else if (targetDir.magnitude > 0.1f) {
			transform.position += transform.forward * speed * Time.deltaTime;
			transform.localRotation = Quaternion.Slerp(startRot, targetRot, time / maxTime);

			time += Time.deltaTime;
		} else {
			Destroy(gameObject);
		}	
	}

	/// <summary>
	/// Resets a craft reused from the pool. Stopping coroutines keeps an earlier warp-out from
	/// moving or destroying it.
	/// </summary>
	public void OnPop() {
		enabled = true;
		foreach (Trail t in trails) {
			t.Clear();
		}
		foreach (MeshRenderer r in glows) {
			r.enabled = true;
		}

		StopAllCoroutines();
	}

	// returns true if within the arming distance of the origin ship
	public bool InArmedShipRadius() {
		// The arming distance is the origin's radius plus 3.
		return origin && Vector3.Distance(transform.position, origin.transform.position) <= origin.radius + 3;
	}

	public void PlayWarpOut(float delay=0) {
		StartCoroutine(WarpOutAnimation(delay));
	}
	IEnumerator WarpOutAnimation(float delay=0) {
		yield return new WaitForSeconds(delay);
		if (warpOutFX) {
			FX fx = Pool.Pop(warpOutFX.gameObject).GetComponent<FX>();
			fx.transform.position = transform.position;
			fx.transform.rotation = transform.rotation;
			fx.transform.SetParent(transform.parent);

			foreach (ParticleSystem p in fx.particles) {
				p.startColor = origin.engineCore.engineColor;
			}
			fx.Play();
		}

		// animate an object moving in a straight line, accelerate
		Vector3 dir = transform.forward;
		// Speed starts at 500, grows 1.2 times per frame and caps at 5000, which it reaches on the
		// 13th frame.
		Vector3 velocity = dir.normalized * 500;
		float maxVelocity = 5000;

		float t = 0;
		float maxT = 3 + Random.Range(-0.5f, 0.5f);
		while ((t += Time.deltaTime) < maxT) {

			// jerk forward
			transform.position += velocity * Time.deltaTime;
			velocity *= 1.2f;
			if (velocity.magnitude > maxVelocity) {
				velocity = velocity.normalized * maxVelocity;
			}

			yield return new WaitForEndOfFrame();
		}

		Destroy(gameObject);
	}

	public void PlayWarpIn() {
		if (warpOutFX) {
			FX fx = Pool.Pop(warpOutFX.gameObject).GetComponent<FX>();
			fx.transform.position = transform.position;
			fx.transform.rotation = transform.rotation;
			fx.transform.SetParent(transform.parent);

			foreach (ParticleSystem p in fx.particles) {
				p.startColor = origin.engineCore.engineColor;
			}
			fx.Play();
		}
	}
}
