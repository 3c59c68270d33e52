/*
 * Slope is a ship hull part that can carry a text label on its slanted face and a chosen set of
 * edge lights. Setting text creates a canvas child on first use and sizes it from the part's local
 * scale, and Scale re-runs that setter so the label follows resizing. GetSnapPosition uses plain
 * grid snapping for axis-aligned hits and whole steps along the two slanted edges otherwise.
 * Setting edgeLightMode destroys the current light objects and spawns one per transform in the
 * chosen collection; UpdateLightScale later retunes those same objects.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Slope : ShipPart {
	[SerializeField]
	private Canvas uiCanvas;
	[SerializeField]
	private UnityEngine.UI.Text uiText;
	[SerializeField][Header("Edge Lights")]
	private Transform[] allEdgeLightPositions;
	/// <summary>
	/// Index into edgeLightPositions; the setter sends any out-of-range value back to 0.
	/// </summary>
	private int _edgeLightMode = 0;
	[SerializeField]
	private List<TransformCollection> edgeLightPositions = new List<TransformCollection>();
	[SerializeField]
	private List<GameObject> activeEdgeLights = new List<GameObject>();
	[System.Serializable]
	struct TransformCollection {
		public List<Transform> transforms;
	}

	//virtual functions that you can optionally override
	public override MeshRenderer[] GetStaticMeshes() {
		return GetComponentsInChildren<MeshRenderer>();
	}

	public override Color color {
		get {
			return base.color;
		}
		set {
			base.color = value;
			if (GetComponentInChildren<MeshRenderer>())
				GetComponentInChildren<MeshRenderer>().material.color = value;
		}
	}

	public override float volume {
		get {
			return base.volume * 0.5f;
		}
	}

	public override bool selected {
		set {
			base.selected = value;
			GetComponent<MeshRenderer>().material = value ? Game.library.shipSelected : Game.library.ship;
			// Assigning a new material drops the earlier tint, so re-setting color applies it
			// again on the new material.
			color = color;
		}
	}

	public override bool highlighted {
		set {
			base.highlighted = value;
			GetComponent<MeshRenderer>().material.SetFloat("_Emission", value ? 1 : 0);
		}
	}

	public override bool supportsText {
		get {
			return true;
		}
	}

	public override string text {
		get {
			if (!uiText)
				return string.Empty;
			return uiText.text;
		}
		set {
			if (value.Length > 0) {
				if (!uiCanvas) {
					uiCanvas = Instantiate(Game.library.shipText);
					uiCanvas.transform.SetParent(transform);
					// The local z offset is divided by the part's z scale, so after parenting the
					// canvas sits 0.01 world units off the surface at any scale.
					uiCanvas.transform.localPosition = new Vector3(0, 0, 1f / transform.localScale.z * 0.01f);
					uiCanvas.transform.localRotation = Quaternion.Euler(45, 180, 0);
					uiText = uiCanvas.GetComponentInChildren<UnityEngine.UI.Text>();
				}
				//Compute our own scale
				Vector3 worldPoint1 = new Vector3(0.5f*transform.localScale.x, 0.5f*transform.localScale.y, -0.5f * transform.localScale.z);
				Vector3 worldPoint2 = new Vector3(-0.5f * transform.localScale.x, -0.5f * transform.localScale.y, 0.5f * transform.localScale.z);
				// These are scaled local corners, not world points; at scale (1,1,1) distance is
				// √3 ≈ 1.732, so the size below becomes (88, 161.2).
				float distance = Vector3.Distance(worldPoint2, worldPoint1);

				// Inverting the parent scale and dividing by 100 makes one canvas unit equal 0.01
				// units at any part scale; the sizeDelta values are in those units, minus a
				// 12-unit margin.
				uiCanvas.transform.localScale = new Vector3(1f / transform.localScale.x, 1f / transform.localScale.y, 1f / transform.localScale.z) / 100f;
				RectTransform rt = uiCanvas.GetComponent<RectTransform>();
				rt.sizeDelta = new Vector2((transform.localScale.x * 100f)-12f, distance * 100f-12f);
				uiText.text = value;
			}
			else { //remove text
				if (uiCanvas)
					Destroy(uiCanvas.gameObject);
				// Clearing both references makes the next non-empty text build a fresh canvas.
				uiCanvas = null;
				uiText = null;
			}
		}
	}

	public override void Scale(int offset, Vector3 axis) {
		base.Scale(offset, axis);
		// With a non-empty label this resizes the canvas for the new scale; with an empty one it
		// only removes any canvas.
		text = text; //re-set our text so it updates scale
	}

	public override Vector3 GetSnapPosition(RaycastHit rayhit) {
		// Only hits on a slanted face go through the edge-stepping below.
		if (Utility.IsOrtho(rayhit.normal))
			return Utility.Snap(rayhit.point + rayhit.normal / 2);
		//point is true point
		//point2 is position we'd be if we used the old system
		Vector3 point2 = transform.TransformPoint(new Vector3(0.5f, 0.5f, -0.5f));

		//Compute X,Y,Z vectors when we're at the corner of the plane as if we're not rotated
		Vector3 a = transform.TransformPoint(new Vector3(0.5f, -0.5f, 0.5f)) - point2;
		// Each edge length and projection drops its first unit and is clamped at 0, so the
		// distances count from one unit in from the corner.
		float aLength = a.magnitude;
		aLength = Mathf.Max(0, aLength - 1);
		Vector3 b = transform.TransformPoint(new Vector3(-0.5f, 0.5f, -0.5f)) - point2;
		float bLength = b.magnitude;
		bLength = Mathf.Max(0, bLength- 1);
		Vector3 aProj = Vector3.Project(rayhit.point-point2, a);
		float aProjLength = aProj.magnitude;
		aProjLength = Mathf.Max(0, aProjLength - 1);
		Vector3 bProj = Vector3.Project(rayhit.point - point2, b);
		float bProjLength = bProj.magnitude;
		bProjLength = Mathf.Max(0, bProjLength - 1);

		//step size should always add up to (normal FLEET size) units
		float stepAmountA = aLength / (((int)aLength)+1);
		// For an edge of length 3, the length becomes 2, so stepAmountA = 2/3 ≈ 0.667 while
		// stepAmountB = 2/2 = 1; the Max keeps B from dividing by zero.
		float stepAmountB = bLength / Mathf.Max((int)bLength, 1);
		//proj/step amount must be > 1 to contribute to our snapping, ugh
		float aDistPercRaw = Utility.Round(aProjLength / stepAmountA);
		// The projected distance is rounded to a whole number of steps; for example, 1.4 with a
		// step of 1 gives one step, an offset of 1.
		float bDistPercRaw = Utility.Round(bProjLength / stepAmountB);
		float aDistPerc = aDistPercRaw * stepAmountA;
		float bDistPerc = bDistPercRaw * stepAmountB;

		//Apply Changes
		point2 += a.normalized * 0.5f + b.normalized * 0.5f;
		// The result is the corner, plus half a unit inward along each edge, plus the stepped
		// offsets, plus half a unit out along the hit normal.
		point2 = point2 + a.normalized * aDistPerc + b.normalized * bDistPerc + rayhit.normal*0.5f;
		return point2;
	}

	public override int edgeLightModeCount {
		get {
			return edgeLightPositions.Count;
		}
	}

	public override int edgeLightMode {
		get {
			return _edgeLightMode;
		}
		set {
			_edgeLightMode = value;
			// Index 0 is read afterwards, so edgeLightPositions must hold at least one collection.
			if (_edgeLightMode < 0 || _edgeLightMode >= edgeLightPositions.Count)
				_edgeLightMode = 0;
			foreach (var g in activeEdgeLights)
				Destroy(g);
			activeEdgeLights.Clear();
			var elc = edgeLightPositions[_edgeLightMode];
			foreach (var p in elc.transforms) {
				var el = Instantiate(Game.library.shipEdgeLight);
				// Lights are parented to the ship's hull root rather than this part and placed at
				// each marker's world position, so ship must already be set.
				el.transform.SetParent(ship.hullRoot);
				el.transform.position = p.transform.position;
				el.transform.localRotation = Quaternion.identity;
				el.GetComponent<Light>().enabled = Options.instance.pointLights;
				activeEdgeLights.Add(el);

				var mr = el.GetComponent<MeshRenderer>();
				mr.sharedMaterial = ship.hull.edgeLightMaterial;
			}
		}
	}

	public override void Detach() {
		// Going back to mode 0 rebuilds the lights from the first collection before the base
		// detach runs.
		edgeLightMode = 0; //Default light
		base.Detach();
	}

	public override void UpdateLightScale(bool isStation) {
		base.UpdateLightScale(isStation);
		foreach (var g in activeEdgeLights) {
			// Station lights use range 32, intensity 3 and scale 0.05; other lights use 4, 1 and
			// 0.075.
			g.GetComponent<Light>().range = isStation ? 32 : 4;
			g.GetComponent<Light>().intensity = isStation ? 3f : 1f;
			g.transform.localScale = isStation ? Vector3.one * 0.05f : Vector3.one * 0.075f;
		}
	}
}
