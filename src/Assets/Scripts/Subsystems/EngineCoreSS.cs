/*
 * Drives a ship's engine glow, particles and sound as a subsystem. SetTrailColor derives a base
 * color, a fully saturated color and transparent minimums from one hue. Each OnUpdate moves the
 * current colors toward either the full targets or the transparent ones, depending on engine
 * activity and ship state, and pushes them to the combined glow meshes and to every engine.
 * OnEditEnd rebuilds the two combined glow meshes from the individual engine glows and fits the
 * warp particle root to the ship, which EmitParticlesWarp also does before playing them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EngineCoreSS : Subsystem {

	public Transform engineRoot;

	public AudioSource engineSound;
	//coloring

	[SerializeField] private float _hue;

	public Color engineColor {
		get { return _baseColor;  }
	}

	public float engineHue {
		get { return _hue; }
	}

	[Header("Color")]
	[SerializeField] private Color _baseColor = Color.white;
	[SerializeField] private Color _fullSatColor = Color.white;
	private Color currentBaseColor;
	private Color currentFullSatColor;
	public float activationColorRate = 2;
	public float deactivationColorRate = 1;

	/// <summary>
	/// Both minimums are copies of _fullSatColor with zero alpha, so fading out keeps the saturated
	/// hue and only drops opacity.
	/// </summary>
	private Color minBaseColor = Color.white;
	private Color minFullSatColor = Color.white;
	public void SetTrailColor(float hue) {
		_baseColor = new HSBColor(hue, 0.75f, 1, 1).ToColor();
		_hue = hue;
		_fullSatColor = new HSBColor(hue, 1, 1, 1).ToColor();

		minBaseColor = _fullSatColor; minBaseColor.a = 0;
		minFullSatColor = _fullSatColor; minFullSatColor.a = 0;
		ship.hull.SetEdgeLightColors(_baseColor);
		UpdateEngineColors(_baseColor, _fullSatColor);
	}

	/// <summary>
	/// Only the hue of col is kept; saturation and brightness are replaced by the fixed values
	/// above, and the hull lights get the fully saturated color.
	/// </summary>
	public void SetTrailColor(Color col) {
		SetTrailColor(new HSBColor(col).h);
		Light[] lights = ship.hull.blockRoot.GetComponentsInChildren<Light>();
		foreach (var light in lights) {
			light.color = _fullSatColor;
		}
	}

	//control
	[SerializeField][Header("Control Variables")]
	private bool _enginesActive;
	public bool enginesActive {
		// Reads false once HP reaches zero, even while the stored flag is true.
		get { return _enginesActive && HP > 0; }
		set { _enginesActive = value; }
	}
	/// <summary>
	/// The thrust cap steps down with damage: 40% HP gives 0.66, 20% gives 0.33, and exactly 10% or
	/// less gives 0.1; a dead core gives 0.
	/// </summary>
	public float maxThrustPercent {
		get {
			if (!alive) { return 0; }
			if (HPPercent > 0.5f) { return 1; }
			if (HPPercent > 0.25f) { return 0.66f; }
			if (HPPercent > 0.1f) { return 0.33f; }
			return 0.1f;
		}
	}

	//graphics
	public MeshRenderer glowMesh;
	public MeshRenderer glowTiledMesh;

	[Header("Particles")]
	[SerializeField] private GameObject particleRoot;

	public void OnEditBegin() {
		glowMesh.enabled = false;
		glowTiledMesh.enabled = false;
	}

	public void OnEditEnd() {
		glowMesh.enabled = true;
		glowTiledMesh.enabled = true;
		// Building these disables each source glow renderer, so afterwards only the combined
		// meshes draw the glow.
		glowMesh.GetComponent<MeshFilter>().mesh = BuildCombinedGlowMeshes();
		glowTiledMesh.GetComponent<MeshFilter>().mesh = BuildCombinedGlowTiledMeshes();

		// The root scales with the ship radius and sits at the rear of the ship's bounding box.
		particleRoot.transform.localScale = Vector3.one * ship.radius;
		particleRoot.transform.localPosition = Vector3.forward * -ship.boxMax.z;
		var particles = particleRoot.GetComponentsInChildren<ParticleSystem>();
		foreach (var p in particles) {
			// Uses the hue of minBaseColor at full alpha, since the stored minimum is transparent.
			Color col = minBaseColor;
			col.a = 1;
			p.startColor = col;
		}
	}
	public Mesh BuildCombinedGlowMeshes() {
		List<MeshCombineUtility.MeshInstance> combines = new List<MeshCombineUtility.MeshInstance>();
		// Each glow is brought into this object's local space, so the combined mesh only stays
		// correct while the engines keep their placement relative to it.
		Matrix4x4 myTransform = transform.worldToLocalMatrix;
		//need engines
		foreach (var eng in ship.engines) {
			foreach (var g in eng.glowsEdge) {
				MeshCombineUtility.MeshInstance m = new MeshCombineUtility.MeshInstance();
				m.mesh = g.GetComponent<MeshFilter>().sharedMesh;

				Vector3[] verts = m.mesh.vertices;
				Color[] cols = new Color[verts.Length];
				for (int i=0; i < cols.Length; i++) {
					
					Vector3 v = verts[i];
					// Vertices past z 0.31 in the glow's own mesh space turn black and the rest
					// white; this writes into the shared mesh, so every user of that mesh sees
					// these colors.
					if (v.z > 0.31f) { cols[i] = Color.black; }
					else { cols[i] = Color.white; }
				}
				m.mesh.colors = cols;

				m.transform = myTransform * g.transform.localToWorldMatrix;
				m.subMeshIndex = 0;
				combines.Add(m);

				g.enabled = false;
			}
		}

		return MeshCombineUtility.Combine(combines.ToArray());
	}
	public Mesh BuildCombinedGlowTiledMeshes() {
		List<MeshCombineUtility.MeshInstance> combines = new List<MeshCombineUtility.MeshInstance>();
		Matrix4x4 myTransform = transform.worldToLocalMatrix;

		//engines
		Engine[] engines = engineRoot.GetComponentsInChildren<Engine>();
		foreach (var eng in engines) {
			foreach (var g in eng.glowsTiled) {
				MeshCombineUtility.MeshInstance m = new MeshCombineUtility.MeshInstance();
				m.mesh = g.GetComponent<MeshFilter>().sharedMesh;
				m.transform = myTransform * g.transform.localToWorldMatrix;
				m.subMeshIndex = 0;
				combines.Add(m);

				g.enabled = false;
			}
		}

		return MeshCombineUtility.Combine(combines.ToArray());
	}
	internal override void OnUpdate ()
	{
		base.OnUpdate();

		// While dying, the colors stay where OnKilledBy left them.
		if (ship.shipState != EShipState.Dying) {
			if (enginesActive || ship.shipState == EShipState.Warping || ship.shipState == EShipState.Editing) {
				// While editing, the step uses the fixed timestep rather than the frame delta.
				float t = ship.shipState == EShipState.Editing ? Time.fixedDeltaTime : Time.deltaTime;
				// MoveTowards caps the change per channel, so with rate 2 a channel goes from 0 to
				// 1 in about half a second.
				currentBaseColor = Vector4.MoveTowards(currentBaseColor, _baseColor, t * activationColorRate);
				currentFullSatColor = Vector4.MoveTowards(currentFullSatColor, _fullSatColor, t * activationColorRate);
			}
			else {
				currentBaseColor = Vector4.MoveTowards(currentBaseColor, minBaseColor, Time.deltaTime * deactivationColorRate);
				currentFullSatColor = Vector4.MoveTowards(currentFullSatColor, minFullSatColor, Time.deltaTime * deactivationColorRate);
			}

			UpdateEngineColors(currentBaseColor, currentFullSatColor);
		}

		// Volume follows the absolute speed factor, and it is zero when the engines are off or the
		// core is dead.
		engineSound.volume = enginesActive ? Mathf.Abs(ship.maxSpeedFactor) : 0;
	}

	private void UpdateEngineColors(Color targetColor, Color targetFullSat) {
		glowMesh.material.SetColor("_TintColor", targetColor);
		glowTiledMesh.material.SetColor("_TintColor", targetColor);
		
		foreach (var eng in ship.engines) {
			eng.UpdateColors(targetColor, targetFullSat);
		}
	}

	public override void OnKilledBy (DamageEvent dmgEvent)
	{
		base.OnKilledBy(dmgEvent);
		UpdateEngineColors(minBaseColor, minFullSatColor);
	}
	public void OnExplode() {
		glowMesh.gameObject.SetActive(false);
		glowTiledMesh.gameObject.SetActive(false);
	}

	public void EmitParticlesWarp() {
		particleRoot.transform.localScale = Vector3.one * ship.radius;
		particleRoot.transform.localPosition = Vector3.forward * -ship.boxMax.z;
		var particles = particleRoot.GetComponentsInChildren<ParticleSystem>();
		foreach (var p in particles) {
			p.startColor = _baseColor;
			p.Play();
		}

		if (Game.level != Level.None && Vector3.Distance(transform.position, Cameras.main.transform.position) < ship.radius*3)
			Cameras.mouseOrbit.Shake(100);
	}
}
