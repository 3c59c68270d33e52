/*
 * Drives the ship editor's transform gizmo. A left press while a handle is highlighted selects it.
 * Each frame, mouse motion projected onto that handle's axis is accumulated and converted into
 * whole translate, rotate or scale steps on the selected parts. Apply reverts a step that makes
 * the ship too large. Releasing the button ends the drag, and OnSelectionChange enables the op
 * toggles allowed for the current selection.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class TransformEditor : MonoBehaviour {
	public TransformEditorHandle[] handles;
	public Toggle noneToggle;
	public Toggle translateToggle;
	public Toggle rotateToggle;
	public Toggle scaleToggle;

	[SerializeField]
	private TransformEditorHandle _highlightedHandle;
	public TransformEditorHandle highlightedHandle {
		get {
			return _highlightedHandle;
		}
		set {
			// Highlighting is ignored while a handle is being dragged. A left press in the same
			// frame as highlighting starts the drag.
			if(selectedHandle == null) {
				if(_highlightedHandle) _highlightedHandle.OnUnHighlight();
				_highlightedHandle = value;
				if(value) {
					_highlightedHandle.OnHighlight();
					if(Input.GetMouseButtonDown(0)) {
						selectedHandle = _highlightedHandle;
					}
				}
			}
		}
	}

	[SerializeField]
	private TransformEditorHandle _selectedHandle;
	public TransformEditorHandle selectedHandle {
		get {
			return _selectedHandle;
		}
		set {
			_selectedHandle = value;
			if(value) {
			} else {
				// Clearing the selection zeroes the accumulator so leftover motion never carries
				// into the next drag.
				Reset();
			}
		}
	}
	[SerializeField]
	private TransformOp _currentOp = TransformOp.Translate;
	public TransformOp currentOp {
		set {
			// Changing the op discards accumulated motion. Only handles whose op matches stay
			// active.
			if(value != _currentOp) Reset();
			_currentOp = value;
			foreach(var handle in handles) {
				handle.gameObject.SetActive(handle.op == value);
			}
		}
		get { return _currentOp; }
	}
	public int currentIntOp {
		set { currentOp = (TransformOp)value; }
		get { return (int)_currentOp; }
	}

	public float accumulator;

	public LayerMask layermask;

	void Awake() {
		// _currentOp starts as Translate, so this resets and hides every handle not tagged None
		// until an op is chosen.
		currentOp = TransformOp.None;
	}

	void LateUpdate() {
		if(Input.GetMouseButtonUp(0)) {
			selectedHandle = null;
			Reset();
		}

		if(selectedHandle) {
			Vector3 axis = selectedHandle.direction.normalized;
			Vector3 mouseDelta = new Vector3(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
			mouseDelta = Cameras.main.transform.TransformDirection(mouseDelta);
			Vector3 projected = Vector3.Project(mouseDelta, axis);
			Debug.DrawRay(transform.position, mouseDelta, Color.green);
			Debug.DrawRay(transform.position, axis, Color.blue);
			Debug.DrawRay(transform.position, projected * 500, Color.red);
			// axis is normalized, so projMag is the signed length of the mouse motion along the
			// handle direction.
			float projMag = Mathf.Sign(Vector3.Dot(projected, axis)) * projected.magnitude / axis.magnitude;
			accumulator += projMag;
			float threshold = currentOp == TransformOp.Rotate ? 3 : 1;
			// Each whole threshold of motion applies one step and keeps the remainder. For
			// example, 2.5 while translating applies two positive steps and leaves 0.5.
			while(Mathf.Abs(accumulator) > threshold) {
				bool dir = accumulator > 0;
				Apply(ref ShipEditor.instance.selectedParts, dir);
				accumulator -= dir ? threshold : -threshold;
			}
		}
		// Places the gizmo 35 units from the camera on the line toward the selection's center.
		transform.position = Cameras.main.transform.position + (Cameras.main.transform.position - ShipEditor.instance.centerOfSelection).normalized * -35f;

	}

	public void Reset() {
		accumulator = 0;
	}

	/// <summary>
	/// Steps every selected part, backing up local transforms in lists indexed like selectedParts.
	/// If the rebuilt ship's radius exceeds the maximum, all parts are restored and the ship is
	/// rebuilt, so a step applies to the whole selection or not at all. The UI, validation and
	/// selection center are refreshed either way.
	/// </summary>
	public void Apply(ref List<ShipPart> selectedParts, bool positive) {

		List<Vector3> oldLocalPositions = new List<Vector3>();
		List<Quaternion> oldLocalRotations = new List<Quaternion>();
		List<Vector3> oldLocalScales = new List<Vector3>();

		for(int i = 0; i < selectedParts.Count; i++) {
			ShipPart sp = selectedParts[i];
			//Make backup for Undo revert
			oldLocalPositions.Add(sp.transform.localPosition);
			oldLocalRotations.Add(sp.transform.localRotation);
			oldLocalScales.Add(sp.transform.localScale);
			//Apply transformations
			switch(currentOp) {
			case TransformOp.Translate:
				sp.Translate(positive ? selectedHandle.direction : -selectedHandle.direction);
				break;
			case TransformOp.Rotate:
				// Each step turns by 90 degrees about the shared selection center.
				sp.Rotate(90, positive ? selectedHandle.rotAxis : -selectedHandle.rotAxis, ShipEditor.instance.centerOfSelection);
				break;
			case TransformOp.Scale:
				sp.Scale(positive ? 1 : -1, selectedHandle.direction);
				break;
			}
		}
		//Update the whole thing after the transformation is done
		ShipEditor.instance.ship.UpdateFull();
		if(ShipEditor.instance.ship.radius > Game.gameVars.maxShipRadius) {
			//Undo this batch right away
			Debug.Log("SHIP TOO LARGE, REVERTING");
			for(int i = 0; i < selectedParts.Count; i++) {
				ShipPart sp = selectedParts[i];
				sp.transform.localPosition = oldLocalPositions[i];
				sp.transform.localRotation = oldLocalRotations[i];
				sp.transform.localScale = oldLocalScales[i];
			}
			ShipEditor.instance.ship.UpdateFull();
		}

		ShipEditor.instance.infoPanel.Refresh();
		ShipEditor.instance.ui.RefreshWeaponSlots(ShipEditor.instance.ship);
		ShipEditor.instance.ui.RefreshMassProgress(ShipEditor.instance.ship);
		ShipEditor.instance.ui.CostLabel.text = ShipEditor.instance.ship.cost.ToString();
		ShipEditor.instance.ValidateShip();
		ShipEditor.instance.CalcCenterOfSelection();
	}

	public void OnSelectionChange(ESelectionType selectionType) {
		// BLOCKS enables all ops and ENGINES enables only translation, leaving the current op
		// unchanged. Every other type, including unknown ones via default, turns each toggle off
		// and sets the op to None.
		switch(selectionType) {
		default:
		case ESelectionType.EMPTY:
			translateToggle.interactable = translateToggle.isOn = false;
			rotateToggle.interactable = rotateToggle.isOn = false;
			scaleToggle.interactable = scaleToggle.isOn = false;
			currentOp = TransformOp.None;
			break;
		case ESelectionType.MIXED:
			translateToggle.interactable = translateToggle.isOn = false;
			rotateToggle.interactable = rotateToggle.isOn = false;
			scaleToggle.interactable = scaleToggle.isOn = false;
			currentOp = TransformOp.None;
			break;
		case ESelectionType.BLOCKS:
			translateToggle.interactable = true;
			rotateToggle.interactable = true;
			scaleToggle.interactable = true;
			break;
		case ESelectionType.MODULES:
			translateToggle.interactable = translateToggle.isOn = false;
			rotateToggle.interactable = rotateToggle.isOn = false;
			scaleToggle.interactable = scaleToggle.isOn = false;
			currentOp = TransformOp.None;
			break;
		case ESelectionType.TURRETS:
			translateToggle.interactable = translateToggle.isOn = false;
			rotateToggle.interactable = rotateToggle.isOn = false;
			scaleToggle.interactable = scaleToggle.isOn = false;
			currentOp = TransformOp.None;
			break;
		case ESelectionType.ENGINES:
			translateToggle.interactable = true;
			rotateToggle.interactable = false;
			scaleToggle.interactable = false;
			break;
		}
	}
}
