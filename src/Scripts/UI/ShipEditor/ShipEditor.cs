/*
 * Drives an in-game ship editor as a Unity component: each frame Update raycasts under the mouse,
 * highlights the hovered part and hands input to a handler chosen by the current EEditorState, so
 * creating, placing, copying and selecting parts are steps of one state machine switched through
 * SetState. Selection lives in selectedParts with a combined ESelectionType, which
 * OnSelectionChange turns into button states, camera focus and a transform-editor mode. After a
 * change to the hull, the handlers call ship.UpdateFull, then refresh the info panel, the mass,
 * weapon-slot and cost labels, and rerun ValidateShip. Begin pauses time, hides the other ships
 * and the warp gates, and refunds the ship's cost to its faction; Finish validates, charges the
 * new cost and undoes the rest, so the two are called in pairs. Saving writes the ship's XML into
 * a per-name folder, and the nested ShipEditorUI holds the UI references plus the mass and
 * weapon-slot bar logic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class ShipEditor : MonoBehaviour
{
    #region Variables
    #region World Objects

    [Header("World Objects")]
    public Ship ship;
    public Shipyard shipyard;

    #endregion World Objects
    #region Editor Data

    /// <summary>
    /// Set in Update from this frame's GetHoverPart before the state handler runs, so the handlers
    /// see the current hover; on the next frame its highlight is cleared first, and handlers ignore
    /// clicks while it is null.
    /// </summary>
    private ShipPart lastHitPart;
    /// <summary>
    /// Filled by the raycasts in GetHoverPart; the placement and copy handlers read its point and
    /// normal to position previews, which works because Update runs the hover raycast before
    /// dispatching to them.
    /// </summary>
    private RaycastHit rayhit;
    /// <summary>
    /// Mask passed to GetHoverPart each frame; SetState swaps it between SELECT_LAYERMASK and
    /// PLACE_LAYERMASK depending on the mode.
    /// </summary>
    [SerializeField]
    private LayerMask
                    layer;
    /// <summary>
    /// Prefab given to the last NewPart call; OnPlaceEquipment reuses it to spawn another turret or
    /// module right after one is placed.
    /// </summary>
    private ShipPart lastSpawnedPrefab;

    /// <summary>
    /// Current selection. Select skips parts already present, and ClearSelection empties it after
    /// unsetting each part's selected flag.
    /// </summary>
    public List <ShipPart>
        selectedParts = new List <ShipPart>();
    /// <summary>
    /// Instance being positioned during PLACE_ORIGIN, PLACE_FINAL or PLACE_EQUIPMENT; once it is
    /// attached to the ship the field is set to null so CancelAll will not destroy it.
    /// </summary>
    private ShipPart previewPart;
    /// <summary>
    /// Temporary parent of the clones made by Copy; moving it moves all clones together, and it is
    /// destroyed when the copy is placed or cancelled.
    /// </summary>
    private Transform copyRoot;
    /// <summary>
    /// Mode that Update dispatches on; change it through SetState so the hover mask, the turret
    /// layer flags and the UI state follow.
    /// </summary>
    private EEditorState state;
    /// <summary>
    /// Combined kind of the selection: EMPTY until the first Select, then the first part's kind,
    /// and MIXED once a part of a different kind is added.
    /// </summary>
    private ESelectionType selectionType;
    /// <summary>
    /// Snapped start corner saved by OnPlaceOrigin; OnPlaceFinal stretches the preview from here to
    /// the second point.
    /// </summary>
    private Vector3 originPt;
    [Header("Sub Editors & UI")]
    public ShipMaterialEditor matEditor;
    public TransformEditor transformEditor;
    public ShipInfoPanel infoPanel;
    public Animator animator;

    #endregion Editor Data
    #region UI

    public ShipEditorUI ui;
    [SerializeField]
    AudioSource placeSound;
    [SerializeField]
    AudioSource deleteSound;
    [SerializeField]
    AudioSource paintSound;
    [SerializeField]
    AudioSource selectSound;

    /// <summary>
    /// Snapped average position of the selected parts, recomputed by CalcCenterOfSelection on every
    /// addition.
    /// </summary>
    private Vector3 _centerOfSelection;
    /// <summary>
    /// When set, OnSelectionChange recentres the camera after every selection change.
    /// </summary>
    private bool _autoCenter;

    #endregion UI
    #region Shortcuts

    /// <summary>
    /// Bit 11, that is physics layer 11, is raycast while selecting or placing equipment;
    /// PLACE_LAYERMASK (layer 8) is used while stretching blocks or placing copies.
    /// </summary>
    [SerializeField]
    private LayerMask
                    SELECT_LAYERMASK = 1 << 11;
    [SerializeField]
    private LayerMask
                    PLACE_LAYERMASK  = 1 <<  8;

    #endregion Shortcuts
    #region Subsystems

    /// <summary>
    /// Unlocked subsystems not yet equipped, rebuilt by RefreshSubsystems together with their list
    /// buttons.
    /// </summary>
    private List <Subsystem> availableSubsystems = new List <Subsystem>();

    /// <summary>
    /// Optional-subsystem slot chosen for the next Equip; -1 means none, and Update animates the
    /// slot arrow only when it is not -1.
    /// </summary>
    private int _ssToModifyIndex = -1;

    #endregion Subsystems
    #region AntiPadding

    /// <summary>
    /// Engine padding shown in the UI and handed to new or selected engines; the padding setter and
    /// Padding keep it at 1 or more.
    /// </summary>
    [SerializeField]
    private int _padding = 1;

    #endregion AntiPadding
    #region Turrets

    private List <TurretGroupWidget> turretGroupWidgets = new List <TurretGroupWidget>();

    #endregion Turrets
    #region Load/Save/New

    /// <summary>
    /// Ships and warp gates deactivated by Begin, kept so Finish or a later Begin can reactivate
    /// exactly these objects.
    /// </summary>
    private List <Ship> disabledShips = new List <Ship>();
    private List <WarpGate> disabledGates = new List <WarpGate>();
    /// <summary>
    /// Cache file written by BackupCurrentShip; ClearBackup empties it, and Finish calls
    /// ClearBackup.
    /// </summary>
    public string backupPath = string.Empty;

    #endregion Load/Save/New

    #endregion Variables
    #region Properties

    #region Misc Helper

    /// <summary>
    /// Returns the reference that Awake stores in Game.shipEditor, so it is null until an editor
    /// has awoken.
    /// </summary>
    public static ShipEditor instance
    {
        get { return Game.shipEditor; }
    }

    public string shipname
    {
        get { return ship.name; }
        set { ship.name = value; }
    }

    #endregion Misc
    #region Subsystems

    /// <summary>
    /// Setting the slot index rebuilds the subsystem lists at once, so Equip's reset to -1 also
    /// triggers a refresh.
    /// </summary>
    public int ssToModifyIndex
    {
        get { return _ssToModifyIndex; }
        set
        {
            _ssToModifyIndex = value;
            RefreshSubsystems();
        }
    }

    #endregion Subsystem
    #region AntiPadding

    /// <summary>
    /// The setter updates every padding label and disables the decrease button at 1; assigning the
    /// current value to itself therefore works as a pure UI refresh, which SetState relies on.
    /// </summary>
    public int padding
    {
        get { return _padding; }
        set
        {
            _padding = value;
            foreach (Text t in ui.PaddingTexts) {
                t.text = _padding.ToString();
            }
            ui.PaddingDecBtn.interactable = padding > 1;
        }
    }

    #endregion
    #region Turrets

    /// <summary>
    /// The getter reads the input field while the setter writes to every selected part, so the two
    /// can differ until the field is edited.
    /// </summary>
    public string blockText
    {
        get { return ui.BlockTextInput.text; }
        set
        {
            foreach (ShipPart sp in selectedParts) {
                sp.text = value;
            }
        }
    }

    #endregion
    #region PostionHelper

    public Vector3 centerOfSelection
    {
        get { return _centerOfSelection; }
    }

    #endregion PostionHelper
    #region LoadSaveNew

    /// <summary>
    /// Loads a library entry into the ship being edited, refreshes panels, turret widgets and
    /// camera, and ends with CancelAll so no selection or preview from the old design survives; a
    /// null entry does nothing.
    /// </summary>
    public void Load(ShipLibraryEntry selectedEntry)
    {
        if (selectedEntry) {
            ship.LoadFromXml(selectedEntry.path);
            infoPanel.Refresh();
            ui.RefreshMassProgress(ship);
            ui.RefreshWeaponSlots(ship);
            ui.nameInput.text = selectedEntry.name;

            RefreshTurretGroupWidgets();
            ResetCamera();
            CancelAll();
            selectedEntry = null;
        }
    }

    #endregion LoadSaveNew

    /// <summary>
    /// These properties read and write Animator parameters directly, and the animator drives panel
    /// visibility. uiMainState is set to 0 by the editing states, 1 by SELECTION, 2 by ToSave, 3 by
    /// ShowLibraryHelper and 4 by ToNew.
    /// </summary>
    public bool visible
    {
        get
        {
            return animator.GetBool("Visible");
        }
        set
        {
            animator.SetBool("Visible", value);
        }
    }

    public int uiMainState
    {
        get
        {
            return animator.GetInteger("Main State");
        }
        set
        {
            animator.SetInteger("Main State", value);
        }
    }

    public int rightPanelTab
    {
        get
        {
            return animator.GetInteger("Right Panel Tab");
        }
        set
        {
            animator.SetInteger("Right Panel Tab", value);
        }
    }

    public bool showHelp
    {
        get
        {
            return animator.GetBool("Show Help");
        }
        set
        {
            animator.SetBool("Show Help", value);
        }
    }

    private float _trailHue;

    /// <summary>
    /// Engine trails get the hue at 0.75 saturation and full brightness, while the faction color
    /// uses full saturation; with no ship in the editor only the stored value changes. Example: 0.5
    /// gives a paler trail and a stronger faction color of the same hue.
    /// </summary>
    public float trailHue
    {
        get { return _trailHue; }
        set
        {
            _trailHue = value;
            if (ship) {
                ship.engineCore.SetTrailColor(new HSBColor(_trailHue, 0.75f, 1.0f).ToColor());
                if (ship.controller.faction) {
                    ship.controller.faction.color = new HSBColor(value, 1f, 1f).ToColor();
                }
            }
        }
    }

    #endregion Properties
    #region Methods

    /// <summary>
    /// Registers this editor as the global one that instance returns.
    /// </summary>
    private void Awake()
    {
        Game.shipEditor = this;
    }

    /// <summary>
    /// Runs only while a ship is being edited, since Finish sets ship to null. Order matters: hover
    /// detection sets lastHitPart and rayhit before the state handler and shortcuts use them.
    /// </summary>
    private void Update()
    {
        if (ship) {
			#region SS Animation
			// Slides the arrow to the chosen slot's row, 46 units per row to match the list
			// spacing in RefreshSubsystems; unscaled time is needed because Begin sets
			// Time.timeScale to 0. Example: index 2 targets y = -92, moving at up to 1000 units
			// per second.
			if (_ssToModifyIndex != -1) {
				ui.ssArrow.anchoredPosition = Vector2.MoveTowards(ui.ssArrow.anchoredPosition, new Vector2(0, -_ssToModifyIndex*46), 1000*Time.unscaledDeltaTime);

			}
			#endregion SS Animation

            #region Error Check
            // A ship with no hull parts gets a fresh Cube at its origin, so deleting every block
            // still leaves something to build on.
            if (ship.hullParts.Count == 0) {
                Debug.LogWarning("Ship has no hull!", this);
                ShipPart newPart = Instantiate(Game.library.GetBlock("Cube"));
                if (newPart) {
                    newPart.AttachTo(ship, -1);
                    newPart.transform.ResetCoordinates(true, true, true);
                }
                else {
                    Debug.LogError("Could not find Cube", this);
                }
            }
            #endregion Error Check

            #region BlockOutline

            // The highlight goes only to the current hit, and only when a click would select or
            // paint it: in SELECTION, or in CREATING while no preview is being placed, and never
            // while the ship library is open.
            ShipPart hitPart = GetHoverPart(layer);
            if (lastHitPart)
            {
                lastHitPart.highlighted = false;
            }
            if (hitPart)
            {
                if (state == EEditorState.SELECTION || (state == EEditorState.CREATING && !previewPart))
                {
                    if(!Game.shipLibrary.visible)
                        hitPart.highlighted = true;
                }
            }
            lastHitPart = hitPart;

            #endregion
            #region SelectionBox

            // Input handling pauses while the ship library panel is shown, so clicks on it do not
            // edit the ship.
            if (!Game.shipLibrary.visible) {
                switch (state) {
                    case EEditorState.CREATING:
                    case EEditorState.SELECTION:
                        OnSelecting();
                        break;
                    case EEditorState.PLACE_ORIGIN:
                        OnPlaceOrigin();
                        break;
                    case EEditorState.PLACE_FINAL:
                        OnPlaceFinal();
                        break;
                    case EEditorState.PLACE_EQUIPMENT:
                        OnPlaceEquipment();
                        break;
                    case EEditorState.COPYING:
                        OnCopying();
                        break;
                    default:
                        break;
                }
            }
            #endregion SelectionBox
            #region InputMap
            if (!Game.shipLibrary.visible) {
                Shortcuts();
            }
            #endregion inputmap
            #region ShipyardBounds

            // The shipyard bounds appear once the ship's radius comes within 50 of the allowed
            // maximum. Example: maxShipRadius 200 shows them when the radius exceeds 150.
            if (ship && shipyard && ship.radius + 50 > Game.gameVars.maxShipRadius) {
                shipyard.boundsRoot.SetActive(true);
            }
            else if (shipyard) {
                shipyard.boundsRoot.SetActive(false);
            }

            #endregion ShipyardBounds
        }
    }

    /// <summary>
    /// Keys depend on the state: digits 1 to 5 start placing Cube, Slope, Corner In, Corner Out or
    /// Engine; in SELECTION, Z, X, C and V pick the transform mode when that toggle is
    /// interactable, and H, Shift+C, P and Delete hide, copy, paint and delete the selection.
    /// Because NewPart begins with CancelAll, a digit pressed mid-placement discards the current
    /// preview.
    /// </summary>
    private void Shortcuts()
    {
        #region Cancel

        if (Input.GetKeyDown(KeyCode.Escape)) {
            CancelAll();
        }
        
        #endregion Cancel
        #region Tabs

        switch (state) {
            case EEditorState.CREATING:
                if (Input.GetKeyDown(KeyCode.Alpha1)) {
                    NewPart(Game.library.GetBlock("Cube"));
                }
                if (Input.GetKeyDown(KeyCode.Alpha2)) {
                    NewPart(Game.library.GetBlock("Slope"));
                }
                if (Input.GetKeyDown(KeyCode.Alpha3)) {
                    NewPart(Game.library.GetBlock("Corner In"));
                }
                if (Input.GetKeyDown(KeyCode.Alpha4)) {
                    NewPart(Game.library.GetBlock("Corner Out"));
                }
                if (Input.GetKeyDown(KeyCode.Alpha5)) {
                    NewPart(Game.library.GetBlock("Engine"));
                }
                // Shift+Q adds every part of the ship; Select ignores parts that are already
                // selected.
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Q)) {
                    Debug.Log("SELECT ALL");
                    foreach (ShipPart p in ship.allParts) {
                        Select(p);
                    }
                }
                break;

            case EEditorState.SELECTION:
                if (Input.GetKeyDown(KeyCode.Z)) {
                    transformEditor.noneToggle.isOn = true;
                }
                if (Input.GetKeyDown(KeyCode.X) && transformEditor.translateToggle.interactable) {
                    transformEditor.translateToggle.isOn = true;
                }
                if (Input.GetKeyDown(KeyCode.C) && transformEditor.rotateToggle.interactable) {
                    transformEditor.rotateToggle.isOn = true;
                }
                if (Input.GetKeyDown(KeyCode.V) && transformEditor.scaleToggle.interactable) {
                    transformEditor.scaleToggle.isOn = true;
                }
                if (Input.GetKeyDown(KeyCode.H)) {
                    Hide();
                }
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.C)) {
                    Copy();
                }
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Q)) {
                    Debug.Log("SELECT ALL");
                    foreach (ShipPart p in ship.allParts) {
                        Select(p);
                    }
                }
                if (Input.GetKeyDown(KeyCode.P)) {
                    PaintSelection();
                }
                if (Input.GetKeyDown(KeyCode.Delete)) {
                    Delete();
                }
                break;
            case EEditorState.PLACE_ORIGIN:
            case EEditorState.PLACE_FINAL:
            case EEditorState.PLACE_EQUIPMENT:
            case EEditorState.COPYING:
                if (Input.GetKeyDown(KeyCode.Alpha1)) {
                    NewPart(Game.library.GetBlock("Cube"));
                }
                if (Input.GetKeyDown(KeyCode.Alpha2)) {
                    NewPart(Game.library.GetBlock("Slope"));
                }
                if (Input.GetKeyDown(KeyCode.Alpha3)) {
                    NewPart(Game.library.GetBlock("Corner In"));
                }
                if (Input.GetKeyDown(KeyCode.Alpha4)) {
                    NewPart(Game.library.GetBlock("Corner Out"));
                }
                if (Input.GetKeyDown(KeyCode.Alpha5)) {
                    NewPart(Game.library.GetBlock("Engine"));
                }
                break;
            default:
                break;
        }
        #endregion Input Map
    }

    /// <summary>
    /// Scene-view gizmo: a unit-length line from the ship's world center of mass along its forward
    /// axis.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (ship && ship.body) {
            Debug.DrawLine(ship.body.worldCenterOfMass, ship.body.worldCenterOfMass + ship.transform.forward);
        }
    }
    
    #region Modify Ship

    /// <summary>
    /// Click handling for the hovered part: Shift+Alt adds every part of the same color, Ctrl
    /// paints the part with the material editor's color, Alt alone copies its color into the
    /// material editor, and a plain click selects it, replacing the selection unless Shift is held.
    /// </summary>
    private void OnSelecting()
    {
        if (Input.GetMouseButtonDown(0) && lastHitPart)
        {
            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftAlt))
            {
                Debug.Log("SELECTING BY COLOR");
                if (!Input.GetKey(KeyCode.LeftShift))
                {
                    ClearSelection();
                }
                SelectByColor(lastHitPart);
                selectSound.Play();
            }
            else if (Input.GetKey(KeyCode.LeftControl))  //paint with current color
            {
                PaintPart(lastHitPart);
                paintSound.Play();
            }
            else if (Input.GetKey(KeyCode.LeftAlt))  //Pick color
            {
                matEditor.color = lastHitPart.color;
            }
            else    //Selection Ops
            {
                if (!Input.GetKey(KeyCode.LeftShift))
                {
                    ClearSelection();
                }
                Select(lastHitPart);
                selectSound.Play();
            }
        }
    }

    /// <summary>
    /// On a hit the preview sits at the snapped point half a normal out from the hit face, so a
    /// block lands beside the surface rather than inside it; with no hit it floats 20 units in
    /// front of the camera at the mouse. A click counts only over a part, and it stores that same
    /// snapped point as the start corner.
    /// </summary>
    private void OnPlaceOrigin()
    {
        if (lastHitPart) {
            Vector3 pos = rayhit.point + rayhit.normal / 2f;
            if(shipyard) {

            }
            previewPart.PlaceOrigin(pos.Snap(), rayhit.normal);
        }
        else {
            previewPart.PlaceOrigin(Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 20f)), rayhit.normal);
        }
        if (Input.GetMouseButtonDown(0) && lastHitPart) {
            originPt = (rayhit.point + rayhit.normal / 2f).Snap();
            SetState(EEditorState.PLACE_FINAL);
            placeSound.Play();
            Cameras.mouseOrbit.Shake(0.25f);
        }
    }

    /// <summary>
    /// Second click of block placement: the preview stretches between originPt and the current
    /// snapped point. On click it is attached, finalized and painted, and the state returns to
    /// CREATING; Select then runs OnSelectionChange, which moves the editor to SELECTION with the
    /// new part chosen.
    /// </summary>
    private void OnPlaceFinal()
    {
        if (lastHitPart) {
            previewPart.Stretch(originPt, (rayhit.point + rayhit.normal / 2f).Snap(), rayhit.normal);
        }
        if (Input.GetMouseButtonDown(0) && lastHitPart) {
            previewPart.AttachTo(ship, -1);
            previewPart.PlaceFinal();
            PaintPart(previewPart);
            SetState(EEditorState.CREATING);
            Select(previewPart);
            previewPart = null;
            placeSound.Play();
            Cameras.mouseOrbit.Shake(0.25f);
            // UpdateFull comes before the panel refreshes because they read mass, slot use and
            // cost from the updated ship.
            ship.UpdateFull();
            infoPanel.Refresh();
            ui.RefreshMassProgress(ship);
            ui.RefreshWeaponSlots(ship);
            this.ui.CostLabel.text = this.ship.cost.ToString();
            ValidateShip();
        }
    }

    /// <summary>
    /// Turrets and modules snap to a point that the hovered part provides and face along the hit
    /// normal; placement fires on mouse release, not press. Afterwards, if the last prefab's exact
    /// type is TurretPart or ModulePart, NewPart spawns another one so several can be placed in a
    /// row; subclasses do not match this check.
    /// </summary>
    private void OnPlaceEquipment()
    {
        if (lastHitPart) {
            previewPart.transform.position = lastHitPart.GetSnapPosition(rayhit);
            previewPart.transform.rotation = Quaternion.LookRotation(rayhit.normal);
        }
        else {
            previewPart.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 20f));
            previewPart.transform.rotation = Quaternion.identity;
        }
        if (Input.GetMouseButtonUp(0) && lastHitPart) {
            previewPart.AttachTo(ship, -1);
            PaintPart(previewPart);
            placeSound.Play();
            Cameras.mouseOrbit.Shake(0.25f);
            previewPart = null;
            ship.UpdateFull();
            infoPanel.Refresh();
            ui.RefreshMassProgress(ship);
            ui.RefreshWeaponSlots(ship);
            ui.CostLabel.text = ship.cost.ToString();

            ValidateShip();
            RefreshTurretGroupWidgets();
            if (lastSpawnedPrefab) {
                if (lastSpawnedPrefab.GetType() == typeof(TurretPart) || lastSpawnedPrefab.GetType() == typeof(ModulePart)) {
                    NewPart(lastSpawnedPrefab);
                }
            }
        }
    }

    /// <summary>
    /// Moves the clone group so its root follows the cursor; snapping happens in shipyard-local
    /// coordinates so copies line up with the shipyard grid even when the shipyard is rotated. On
    /// click every clone is attached, its layer flags are set back to true (Copy set them false)
    /// and it is selected, then the emptied root is destroyed.
    /// </summary>
    private void OnCopying()
    {
        if (lastHitPart) {
            copyRoot.position = shipyard.transform.TransformPoint((shipyard.transform.InverseTransformPoint(rayhit.point + rayhit.normal / 2f)).Snap());
        }
        else {
            copyRoot.localPosition = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 20));
        }
        if (Input.GetMouseButtonDown(0) && lastHitPart) {
            ShipPart[] newParts = copyRoot.GetComponentsInChildren<ShipPart>();
            foreach (ShipPart part in newParts) {
                part.AttachTo(ship, -1);
                part.SetLayer(ShipPart.BUILD_LAYER, true);
                part.SetLayer(ShipPart.SHIP_LAYER, true);
            }
            SetState(EEditorState.CREATING);
            foreach (ShipPart part in newParts) {
                Select(part);
            }
            Destroy(copyRoot.gameObject);
            ship.UpdateFull();
            placeSound.Play();
            infoPanel.Refresh();
            ui.RefreshMassProgress(ship);
            ui.RefreshWeaponSlots(ship);
            ui.CostLabel.text = ship.cost.ToString();

            ValidateShip();
        }
    }

    #endregion Modify Ship
    #region HoverRaycast

    /// <summary>
    /// Returns the ShipPart under the mouse, or null. The raycast runs only while the cursor lies
    /// inside one of ui.selectRect, each turned into a Rect from its bottom-left world corner and
    /// size, and never while the library is open. Transform-editor handles take priority: a hit
    /// handle goes to highlightedHandle and no part is returned, and parts are tested only when no
    /// handle is hit or held.
    /// </summary>
    private ShipPart GetHoverPart(LayerMask layerMask)
    {
        ShipPart result = null;
        transformEditor.highlightedHandle = null;

        bool mouseOnPanel = false;
        foreach (RectTransform r in ui.selectRect) {
            Vector3[] corners = new Vector3[4];
            r.GetWorldCorners(corners);
            Rect screenRect = new Rect(corners[0].x, corners[0].y, r.rect.width, r.rect.height);

            mouseOnPanel = mouseOnPanel || screenRect.Contains(Input.mousePosition, true);
        }

        if (mouseOnPanel && !Game.shipLibrary.visible) {
            Ray r = Cameras.main.ScreenPointToRay(Input.mousePosition);

            if (Physics.Raycast(r, out rayhit, 999999f, transformEditor.layermask)) {
                transformEditor.highlightedHandle = rayhit.collider.GetComponentInParent <TransformEditorHandle>();
            }
            else if (!transformEditor.selectedHandle && Physics.Raycast(r, out rayhit, 999999f, layerMask)) {
                // The part is looked up through the hit collider's parents, so a collider outside
                // any part yields null.
                result = rayhit.collider.transform.GetComponentInParent<ShipPart>(); //may be null
            }
        }
        return result;
    }

    #endregion HoverRaycast
    #region Selection

    /// <summary>
    /// Sums positions, scales by one over the count, then snaps. Example: parts at (0,0,0) and
    /// (2,0,4) give (1,0,2) before snapping. Expects at least one selected part; Select adds one
    /// before calling it.
    /// </summary>
    public void CalcCenterOfSelection()
    {
        _centerOfSelection = Vector3.zero;
        foreach (ShipPart sp in selectedParts) {
            _centerOfSelection += sp.transform.position;
        }
        _centerOfSelection *= 1 / (float)selectedParts.Count;
        _centerOfSelection = _centerOfSelection.Snap();
    }

    /// <summary>
    /// Adds a part once, recomputes the center and folds the part's kind into selectionType, so a
    /// block followed by an engine gives MIXED. If the part sits under a TurretGroup, the rest of
    /// that group is selected too, so clicking one turret picks its whole group; OnSelectionChange
    /// then updates the UI and state.
    /// </summary>
    private void Select(ShipPart part)
    {
        if (selectedParts.Contains(part)) {
            return;
        }
        selectedParts.Add(part);
        part.highlighted = false;
        part.selected = true;
        CalcCenterOfSelection();
        if (selectionType == ESelectionType.EMPTY) {
            selectionType = part.GetSelectionType();
        }
        else {
            if (selectionType != part.GetSelectionType()) {
                selectionType = ESelectionType.MIXED;
            }
        }
        #region Select Full Turret Group

        TurretGroup g = part.GetComponentInParent<TurretGroup>();
        if (g) {
            foreach (TurretPart p in g.turrets) {
                if (p != part) {
                    selectedParts.Add(p);
                    p.selected = true;
                    CalcCenterOfSelection();
                }
            }
        }

        #endregion Select Full Turret Group

        OnSelectionChange();
    }

    /// <summary>
    /// Selects the clicked part and then every part whose color matches it per Utility.ColorEquals;
    /// Select's duplicate check keeps the clicked part from being added twice.
    /// </summary>
    private void SelectByColor(ShipPart part)
    {
        Select(part);
        foreach (ShipPart p in ship.allParts) {
            if (Utility.ColorEquals(p.color, part.color)) {
                Select(p);
            }
        }
    }

    /// <summary>
    /// Resets only the data and the part flags; callers that need the UI and state to follow call
    /// OnSelectionChange themselves, as Delete and CancelAll do.
    /// </summary>
    public void ClearSelection()
    {
        foreach (ShipPart sp in selectedParts) {
            sp.selected = false;
        }
        selectedParts.Clear();
        selectionType = ESelectionType.EMPTY;
    }

    /// <summary>
    /// Maps the selection kind to a state and UI: empty returns to CREATING, any other kind enters
    /// SELECTION. Copy stays enabled for blocks and engines, text and edge-light panels appear for
    /// blocks, and merge and split are offered only for turrets that share one name with none of
    /// them anti-missile. The transform editor is told the kind last, then the camera recentres if
    /// autoCenter is on.
    /// </summary>
    private void OnSelectionChange()
    {
        switch (selectionType) {
            case ESelectionType.EMPTY:
            default:
                SetState(EEditorState.CREATING);
                ui.TextRoot.SetActive(false);
                ui.EdgeLightRoot.SetActive(false);
                break;
            case ESelectionType.BLOCKS:
                SetState(EEditorState.SELECTION);
                ui.MergeTurretsBtn.interactable = false;
                ui.SplitTurretsBtn.interactable = false;
                ui.CopyBtn.interactable = true;
                ui.TextRoot.SetActive(true);
                ui.EdgeLightRoot.SetActive(true);

                // The edge-light label shows the mode only for a single block: mode 0 reads "No
                // Lights", mode 3 reads "Config 3", and several blocks read "-".
                if (selectedParts.Count == 1) {
                    if (selectedParts[0].edgeLightMode == 0) {
                        ui.EdgeLightLabel.text = "No Lights";
                    }
                    else {
                        ui.EdgeLightLabel.text = "Config " + selectedParts[0].edgeLightMode;
                    }
                }
                else {
                    ui.EdgeLightLabel.text = "-";
                }
                break;
            case ESelectionType.TURRETS:
                SetState(EEditorState.SELECTION);
                bool sameTurrets = true;
                foreach (ShipPart p in selectedParts) {
                    // The cast relies on each part reporting the TURRETS kind being a TurretPart.
                    if (p.name != selectedParts[0].name || (p as TurretPart).turret.turretType == ETurretType.Anti_Missile) {
                        sameTurrets = false;
                        break;
                    }
                }
                ui.MergeTurretsBtn.interactable = sameTurrets;
                ui.SplitTurretsBtn.interactable = sameTurrets;
                ui.CopyBtn.interactable = false;
                ui.TextRoot.SetActive(false);
                ui.EdgeLightRoot.SetActive(false);
                break;
            case ESelectionType.ENGINES:
                SetState(EEditorState.SELECTION);
                // A single engine loads its padding into the shared value; several engines show
                // "-" without changing it.
                if (selectedParts.Count == 1) {
                    padding = (selectedParts[0] as Engine).maxPadding;
                }
                else {
                    foreach (Text t in ui.PaddingTexts) {
                        t.text = ("-");
                    }
                }
                ui.MergeTurretsBtn.interactable = false;
                ui.SplitTurretsBtn.interactable = false;
                ui.CopyBtn.interactable = true;
                ui.TextRoot.SetActive(false);
                ui.EdgeLightRoot.SetActive(false);
                break;
            case ESelectionType.MODULES:
            case ESelectionType.MIXED:
                SetState(EEditorState.SELECTION);
                ui.MergeTurretsBtn.interactable = false;
                ui.SplitTurretsBtn.interactable = false;
                ui.CopyBtn.interactable = false;
                ui.TextRoot.SetActive(false);
                ui.EdgeLightRoot.SetActive(false);
                break;
        }
        transformEditor.OnSelectionChange(selectionType);
        if (autoCenter) {
            ResetCamera();
        }
    }

    /// <summary>
    /// Brings back the parts deactivated by Hide.
    /// </summary>
    public void UnhideAll()
    {
        foreach (ShipPart p in ship.allParts) {
            p.gameObject.SetActive(true);
            p.color = p.color; //repaint to the correct hue
        }
    }

    /// <summary>
    /// Clones each selected part at its own world pose under a new root placed at the snapped
    /// selection center, so the group keeps its shape when the root moves. Clones get their layer
    /// flags set false and lose the "(Clone)" suffix, so their names still match the originals,
    /// which the turret merge check compares. The selection is cleared and the editor waits in
    /// COPYING for a click; an empty selection does nothing.
    /// </summary>
    public void Copy()
    {
        transformEditor.currentOp = TransformOp.None;
        if (selectedParts.Count > 0) {
            copyRoot = new GameObject("previewObj").transform;
            copyRoot.position = Utility.Snap(centerOfSelection);
            foreach (ShipPart part in selectedParts) {
                ShipPart newPart = Instantiate(part.gameObject, part.transform.position, part.transform.rotation).GetComponent<ShipPart>();
                newPart.transform.parent = copyRoot;
                newPart.SetLayer(ShipPart.BUILD_LAYER, false);
                newPart.SetLayer(ShipPart.SHIP_LAYER, false);
                newPart.name = newPart.name.Replace("(Clone)", string.Empty);
            }
            ClearSelection();
            SetState(EEditorState.COPYING);
        }
    }

    #endregion Selection
    #region SelectionOps

    /// <summary>
    /// Detaches every selected part, then ClearSelection and OnSelectionChange return the editor to
    /// CREATING before the usual rebuild and panel refresh.
    /// </summary>
    public void Delete()
    {
        foreach (ShipPart part in selectedParts) {
            part.Detach();
        }
        deleteSound.Play();
        ClearSelection();
        OnSelectionChange();
        ship.UpdateFull();
        infoPanel.Refresh();
        ui.RefreshMassProgress(ship);
        ui.RefreshWeaponSlots(ship);
        ui.CostLabel.text = ship.cost.ToString();

        ValidateShip();
    }

    /// <summary>
    /// Deactivates the selected parts without removing them; UnhideAll, which Finish also runs,
    /// brings them back.
    /// </summary>
    public void Hide()
    {
        foreach (ShipPart part in selectedParts) {
            part.gameObject.SetActive(false);
        }
        ClearSelection();
    }

    /// <summary>
    /// Applies the material editor's color to each selected part.
    /// </summary>
    public void PaintSelection()
    {
        foreach (ShipPart part in selectedParts) {
            PaintPart(part);
            part.selected = true;
        }
        paintSound.Play();
    }

    /// <summary>
    /// Returns true for every part, so callers can ignore the result.
    /// </summary>
    private bool PaintPart(ShipPart sp)
    {
        sp.color = matEditor.color;
        return true;
    }

    #endregion SelectionOps
    #region New Part

    /// <summary>
    /// Starts placing a new part: the current action is cancelled, a copy of the prefab is put
    /// under the ship with its layer flags off and painted, and the next state is chosen from the
    /// exact prefab type. Turrets and modules go to PLACE_EQUIPMENT for one-click placement;
    /// engines take the current padding and, like other blocks, go to PLACE_ORIGIN for a two-click
    /// stretch.
    /// </summary>
    public void NewPart(ShipPart prefab)
    {
        CancelAll();
        previewPart = Instantiate(prefab);
        previewPart.OnEditBegin();
        previewPart.transform.SetParent(ship.transform);
        previewPart.SetLayer(ShipPart.BUILD_LAYER, false);
        previewPart.SetLayer(ShipPart.SHIP_LAYER, false);
        PaintPart(previewPart);
        previewPart.name = previewPart.name.Replace("(Clone)", string.Empty);
        lastSpawnedPrefab = prefab;

        if (prefab.GetType() == typeof(TurretPart) || prefab.GetType() == typeof(ModulePart)) {
            SetState(EEditorState.PLACE_EQUIPMENT);
        }
        else if (previewPart.GetType() == typeof(Engine)) {
            (previewPart as Engine).maxPadding = padding;
            SetState(EEditorState.PLACE_ORIGIN);
        }
        else {
            SetState(EEditorState.PLACE_ORIGIN);
        }
    }

    /// <summary>
    /// Unloads the ship, attaches a single Cube at the origin with its "(Clone)" suffix removed,
    /// then refreshes subsystems, turret widgets, camera and panels and clears the name field.
    /// </summary>
    public void NewShip()
    {
        CancelAll();
        ship.UnLoad();
        ShipPart part = Instantiate(Game.library.GetBlock("Cube"));
        part.name = part.name.Replace("(Clone)", string.Empty);
        part.AttachTo(ship, -1);
        part.transform.ResetCoordinates(true, true, true);
        ship.UpdateFull();
        RefreshSubsystems();
        RefreshTurretGroupWidgets();
        ResetCamera();
        infoPanel.Refresh();
        ui.RefreshMassProgress(ship);
        ui.RefreshWeaponSlots(ship);
        ui.CostLabel.text = ship.cost.ToString();

        ui.nameInput.text = string.Empty;
        ValidateShip();
    }

    #endregion New Part

    /// <summary>
    /// Switches mode. Selecting and placing equipment raycast against SELECT_LAYERMASK, block
    /// stretching and copying against PLACE_LAYERMASK. The ship's turrets get SetLayer(SHIP_LAYER,
    /// true) in CREATING and false in the placing and copying modes; SELECTION leaves them alone.
    /// With cancel true, CancelAll runs first, and since CancelAll itself sets CREATING, the
    /// requested state is applied after it.
    /// </summary>
    private void SetState(EEditorState newState, bool cancel = false)
    {
        if (cancel) {
            CancelAll();
        }
        switch (newState) {
            case EEditorState.CREATING:
                layer = SELECT_LAYERMASK;
                uiMainState = 0;
                if (ship) {
                    foreach (TurretPart t in ship.turrets) {
                        t.SetLayer(ShipPart.SHIP_LAYER, true);
                    }
                }
                // With nothing selected, reassigning padding refreshes its labels, which an engine
                // selection may have set to "-".
                if (selectedParts.Count == 0) {
                    padding = padding;
                }
                break;
            case EEditorState.PLACE_ORIGIN:
            case EEditorState.PLACE_FINAL:
                layer = PLACE_LAYERMASK;
                if (ship) {
                    foreach (TurretPart t in ship.turrets) {
                        t.SetLayer(ShipPart.SHIP_LAYER, false);
                    }
                }
                uiMainState = 0;
                break;
            case EEditorState.PLACE_EQUIPMENT:
                layer = SELECT_LAYERMASK;
                uiMainState = 0;
                if (ship) {
                    foreach (TurretPart t in ship.turrets) {
                        t.SetLayer(ShipPart.SHIP_LAYER, false);
                    }
                }
                break;
            case EEditorState.COPYING:
                layer = PLACE_LAYERMASK;
                uiMainState = 0;
                if (ship) {
                    foreach (TurretPart t in ship.turrets) {
                        t.SetLayer(ShipPart.SHIP_LAYER, false);
                    }
                }
                break;
            case EEditorState.SELECTION:
                uiMainState = 1;
                break;
            default:
                break;
        }
        state = newState;
    }

    /// <summary>
    /// Drops any pending copy or preview, clears the selection, refreshes the panels and
    /// validation, and returns to CREATING. Load, NewPart, NewShip, Finish, Begin and the menu
    /// actions call it, whether or not anything is in progress.
    /// </summary>
    private void CancelAll()
    {
        Debug.Log("EDITOR CANCEL ALL");
        if (copyRoot) {
            Destroy(copyRoot.gameObject);
            copyRoot = null;
        }
        if (previewPart) {
            Destroy(previewPart.gameObject);
        }
        ClearSelection();
        OnSelectionChange();
        infoPanel.Refresh();
        ui.RefreshMassProgress(ship);
        ui.RefreshWeaponSlots(ship);
        ValidateShip();
        SetState(EEditorState.CREATING);
    }

    #region MiscPropHelper

    /// <summary>
    /// Steps padding by one, never below 1, and writes the new value to every selected part whose
    /// exact type is Engine.
    /// </summary>
    public void Padding(bool add)
    {
        if (add) {
            padding += 1;
        }
        else {
            padding = Mathf.Max(1, padding - 1);
        }
        foreach (ShipPart sp in selectedParts) {
            if (sp.GetType() == typeof(Engine)) {
                Engine engine = sp as Engine;
                engine.maxPadding = padding;
            }
        }
    }

    /// <summary>
    /// Moves the selected turrets into one new group whose type comes from the first of them; each
    /// part's previous group is looked up before Add so that group is the one it is removed from.
    /// Expects a non-empty turret selection, which the merge button's enabling rules in
    /// OnSelectionChange provide.
    /// </summary>
    public void CombineTurretControllers()
    {
        TurretGroup cont = ship.AddTurretGroup();
        cont.turretType = (selectedParts[0] as TurretPart).turret.turretType;
        foreach (ShipPart part in selectedParts) {
            TurretGroup otherCont = (part as TurretPart).GetComponentInParent<TurretGroup>();
            cont.Add(part as TurretPart);
            otherCont.Remove(part as TurretPart);
        }
        RefreshTurretGroupWidgets();
    }

    /// <summary>
    /// Gives each selected turret a new group of its own.
    /// </summary>
    public void SplitTurretControllers()
    {
        foreach (ShipPart part in selectedParts) {
            TurretGroup cont = ship.AddTurretGroup();
            cont.Add(part as TurretPart);
        }
        RefreshTurretGroupWidgets();
    }

    /// <summary>
    /// Rebuilds the turret group widgets from scratch. Empty groups get no widget; anti-missile
    /// groups get index -1 and the rest are numbered from 1 in order. Example: groups Gun,
    /// Anti_Missile, an empty one and Laser give 1, -1, no widget, 2.
    /// </summary>
    public void RefreshTurretGroupWidgets()
    {
        turretGroupWidgets.Clear();

        Utility.DestroyChildren(ui.TurretWidgetRoot);
        Utility.DestroyChildren(Roots.instance.turretWidgets);
        int i = 0;
        foreach (TurretGroup t in ship.turretGroups) {
            t.Refresh();
            if (t.turrets.Count > 0) {
                TurretGroupWidget widget = Instantiate(Game.library.turretGroupWidget);
                widget.transform.SetParent(ui.TurretWidgetRoot);
                widget.group = t;
                if (t.turretType != ETurretType.Anti_Missile) {
                    widget.index = i + 1;
                    i++;
                }
                else {
                    widget.index = -1;
                }
                turretGroupWidgets.Add(widget);
                widget.selected = true;
            }
        }
    }

    /// <summary>
    /// Free camera means the orbit camera has no target; changing the mode also recentres the view.
    /// </summary>
    public bool freeCam
    {
        get { return Cameras.mouseOrbit.target == null; }
        set
        {
            if (value) {
                Cameras.mouseOrbit.target = null;
            }
            else {
                Cameras.mouseOrbit.target = ship.transform;
            }
            ResetCamera();
        }
    }

    public bool autoCenter
    {
        get { return _autoCenter; }
        set{_autoCenter = value;}
    }

    /// <summary>
    /// In free mode the camera is placed back from the focus point along its own forward axis by
    /// the ship radius plus 5, aiming at the selection center or, with nothing selected, the center
    /// of mass; a radius of 10 puts it 15 units back. In orbit mode it targets the ship with the
    /// selection center, or zero, as offset.
    /// </summary>
    public void ResetCamera()
    {
        if (ship) {
            if (freeCam) {
                Cameras.mouseOrbit.target = null;
                if (selectedParts.Count != 0) {
                    Cameras.mouseOrbit.transform.position = centerOfSelection - Cameras.main.transform.forward * (ship.radius + 5);
                }
                else {
                    Cameras.mouseOrbit.transform.position = ship.body.worldCenterOfMass - Cameras.main.transform.forward * (ship.radius + 5);
                }
            }
            else {
                Cameras.mouseOrbit.target = ship.transform;
                if (selectedParts.Count != 0) {
                    Cameras.mouseOrbit.offset = centerOfSelection;
                }
                else {
                    Cameras.mouseOrbit.offset = Vector3.zero;
                }
                Cameras.mouseOrbit.distanceMin = 1;
            }
        }
    }

    /// <summary>
    /// Cycles each selected part's edge-light mode forward, wrapping to 0 at that part's own mode
    /// count, so a count of 3 goes 0, 1, 2, 0; the label follows the same rules as in
    /// OnSelectionChange.
    /// </summary>
    public void IncEdgeLights()
    {
        foreach (ShipPart sp in selectedParts) {
            int n = sp.edgeLightMode;
            n++;
            if (n >= sp.edgeLightModeCount) {
                n = 0;
            }
            sp.edgeLightMode = n;
        }
        if (selectedParts.Count == 1) {
            if (selectedParts[0].edgeLightMode == 0) {
                ui.EdgeLightLabel.text = "No Lights";
            }
            else {
                ui.EdgeLightLabel.text = "Config " + selectedParts[0].edgeLightMode;
            }
        }
        else {
            ui.EdgeLightLabel.text = "-";
        }
    }

    /// <summary>
    /// Steps backward, wrapping below 0 to count - 1, so a count of 3 goes 0, 2, 1, 0.
    /// </summary>
    public void DecEdgeLights()
    {
        foreach (ShipPart sp in selectedParts) {
            int n = sp.edgeLightMode;
            n--;
            if (n < 0) {
                n = sp.edgeLightModeCount -1;
            }
            sp.edgeLightMode = n;
        }
        if (selectedParts.Count == 1) {
            if (selectedParts[0].edgeLightMode == 0) {
                ui.EdgeLightLabel.text = "No Lights";
            }
            else {
                ui.EdgeLightLabel.text = "Config " + selectedParts[0].edgeLightMode;
            }
        }
        else {
            ui.EdgeLightLabel.text = "-";
        }
    }

    /// <summary>
    /// Cancels the current action, switches to the library UI state and opens or closes the ship
    /// library in load mode.
    /// </summary>
    public void ShowLibraryHelper(bool val)
    {
        CancelAll();
        uiMainState = 3;
        Game.shipLibrary.visible = val;
        Game.shipLibrary.op = ShipLibrary.ShipLibraryOp.Load;
    }

    #endregion MiscPropHelper

    /// <summary>
    /// Writes the ship to the temporary cache folder and records the path; the two-argument Save is
    /// called directly so no library subfolder is created.
    /// </summary>
    public void BackupCurrentShip()
    {
        backupPath = Application.temporaryCachePath + "/" + ship.name + ".ship";
        Save(ship.name, Application.temporaryCachePath + "/");
    }
    public void ClearBackup()
    {
        backupPath = string.Empty;
    }

    #region LoadSaveNew

    /// <summary>
    /// Enters edit mode: time is paused and the context menu and player are disabled. Objects
    /// hidden by an earlier Begin are reactivated before the current other ships and every warp
    /// gate are hidden. The ship's cost is refunded to its faction unless alreadyInEditor, and
    /// Finish charges the final cost, so the net charge is the difference: 50 credits and an old
    /// cost of 100 give 150 while editing, and finishing at cost 120 leaves 30.
    /// </summary>
    public void Begin(Ship shipToEdit, bool alreadyInEditor = false)
    {
        Debug.Log("Begin Editing ", shipToEdit);
        Time.timeScale = 0;
        ContextMenu.target = null;
        ContextMenu.instance.enabled = false;
        Player.instance.enabled = false;
        Cameras.main.GetComponent<Light>().enabled = true;

        foreach (Ship s in disabledShips) {
            s.gameObject.SetActive(true);
        }
        disabledShips.Clear();

        foreach (WarpGate wg in disabledGates) {
            wg.gameObject.SetActive(true);
        }
        disabledGates.Clear();

        disabledShips = new List< Ship>(Ship.allShips);
        disabledShips.Remove(shipToEdit);
        foreach (Ship s in disabledShips) {
            s.gameObject.SetActive(false);
        }

        disabledGates = new List<WarpGate>(WarpGate.allWarpgates);
        foreach (WarpGate wg in disabledGates) {
            wg.gameObject.SetActive(false);
        }

        ship = shipToEdit;
        ship.BroadcastMessage("OnEditBegin");
        // Non-station ships move to the shipyard's origin; stations stay where they are.
        if (shipyard && !ship.isStation) {
            ship.transform.SetParent(shipyard.transform);
            ship.transform.localPosition = Vector3.zero;
            ship.transform.localRotation = Quaternion.identity;
        }
        
        Cameras.mouseOrbit.target = ship.transform;
        ResetCamera();
        infoPanel.target = shipToEdit;
        ui.nameInput.text = ship.name;
        ui.CostLabel.text = ship.cost.ToString();
        ui.hueSlider.value = new HSBColor(shipToEdit.engineColor).h;
        matEditor.LoadColorsFromShip(ship);
        RefreshSubsystems();
        RefreshTurretGroupWidgets();
        if (ship.controller.faction && !alreadyInEditor) {
            ship.controller.faction.credits += ship.cost;
        }
        enabled = true;
        visible = true;
        // cancel true clears any preview or selection left over from an earlier session.
        SetState(EEditorState.CREATING, true);
        Game.shipLibrary.op = ShipLibrary.ShipLibraryOp.Load;

        // In the Editor level credits are hidden and every subsystem is restored to full HP.
        if (Game.level == Level.Editor) {
            ui.CreditsRoot.gameObject.SetActive(false);
            foreach (Subsystem s in ship.subsystems) {
                s.HP = s.HPMax;
            }
            foreach (Subsystem s in ship.optionalSubsystems) {
                if (s) {
                    s.HP = s.HPMax;
                }
            }
        }
        else {
            ui.CreditsRoot.gameObject.SetActive(true);
            if (ship.controller.faction) {
                ui.CreditsOwnedLabel.text = ship.controller.faction.credits.ToString();
            }
            else {
                ui.CreditsOwnedLabel.text = string.Empty;
            }
            ui.CostLabel.text = ship.cost.ToString();
        }
        // Only non-station ships get turret and engine panels, with one button per unlocked turret
        // 32 units apart and the list root sized to fit.
        if (!ship.isStation) {
            ui.TurretPanel.gameObject.SetActive(true);
            ui.EnginePanel.gameObject.SetActive(true);
            Utility.DestroyChildren(ui.CreateTurretRoot);
            int i = 0;
            foreach (TurretPart t in Player.playerFaction.GetUnlockedTurrets()) {
                if (t) {
                    CreateTurretButton c = Instantiate(Game.library.createTurret);
                    c.prefab = t;
                    c.transform.SetParent(ui.CreateTurretRoot);
                    c.transform.localPosition = new Vector3(0, -i * 32);
                    i++;
                }
            }
            ui.CreateTurretRoot.sizeDelta = new Vector2(ui.CreateTurretRoot.sizeDelta[0], 32 * ui.CreateTurretRoot.childCount);
        }
        else {
            ui.TurretPanel.gameObject.SetActive(false);
            ui.EnginePanel.gameObject.SetActive(false);
            ship.hullScale = 1.0f;
        }
        ui.RefreshWeaponSlots(ship);
        ui.RefreshMassProgress(ship);
    }

    /// <summary>
    /// Leaves edit mode only if ValidateShip passes; otherwise an error sound plays and nothing
    /// changes. Hidden parts are restored before CancelAll, then the hull is centered, the name
    /// taken from the info panel and the cost charged to the faction. The ship is cleared before
    /// the UI is hidden, which also stops Update, and finally time, player control, the camera
    /// target and the objects hidden by Begin are restored.
    /// </summary>
    public void Finish()
    {
        if (!ValidateShip()) {
            Game.library.error.Play();
            return;
        }
        UnhideAll();
        CancelAll();
        ship.CenterHull();
        ship.OnEditEnd();
        ship.name = infoPanel.Name.text;
        if (Game.level == Level.Editor) {
            ship.AddCrew(99999999);
        }
        if (shipyard && !ship.isStation) {
            ship.transform.SetParent(shipyard.transform.parent);
        }
        if (ship.controller.faction) {
            ship.controller.faction.credits -= ship.cost;
        }
        ship = null;

        visible = false;
        enabled = false;
        ClearBackup();

        Utility.DestroyChildren(ui.TurretWidgetRoot);
        turretGroupWidgets.Clear();
        Roots.instance.tooltip.target = null;
        Cameras.main.GetComponent<Light>().enabled = false;
        if (Game.level == Level.Editor) {
            Game.shipLibrary.op = ShipLibrary.ShipLibraryOp.WarpIn;
        }
        else if (Game.level == Level.Game) {
            Game.shipLibrary.op = ShipLibrary.ShipLibraryOp.None;
        }

        ContextMenu.instance.enabled = true;
        Player.instance.enabled = true;
        Cameras.mouseOrbit.target = Player.instance.transform;
        Time.timeScale = 1;

        foreach (Ship s in disabledShips) {
            s.gameObject.SetActive(true);
        }
        disabledShips.Clear();

        foreach (WarpGate wg in disabledGates) {
            wg.gameObject.SetActive(true);
        }
        disabledGates.Clear();
        if (shipyard)
            shipyard.boundsRoot.SetActive(false);
    }

    #region Ship Saving

    public void ToNew()
    {
        CancelAll();
        uiMainState = 4;
    }

    /// <summary>
    /// Prompts before saving: a ship without engines is announced as a station schematic, an
    /// existing file asks to overwrite, and anything else is announced as a new file.
    /// </summary>
    public void ToSave()
    {
        CancelAll();
        uiMainState = 2;
        if (ship.engines.Count == 0) {
            ui.SaveConfirmationText.text = "Save <b>" + ship.name + ".station</b>?\n This ship has no engines and will be saved a station schematic - all turrets will also be removed.";
        }
        else if (File.Exists(Game.shipLibrary.directoryUser + ship.name + "/" + ship.name + ".ship")) {
            ui.SaveConfirmationText.text = "<b>" + ship.name + ".ship</b> already exists.\nOverwrite ship save file?";
        }
        else {
            ui.SaveConfirmationText.text = "<b>" + ship.name + ".ship</b> is a new ship file.\nSave new ship file?";
        }
    }

    /// <summary>
    /// Takes the name from the info panel, saves into the library and returns to the main UI state.
    /// </summary>
    public void Save()
    {
        ship.name = infoPanel.Name.text;
        Save(ship.name);
        uiMainState = 0;
    }

    /// <summary>
    /// Saves into a folder named after the ship under the user ship directory, creating the folder
    /// if needed.
    /// </summary>
    private void Save(string name)
    {
        string path = Game.shipLibrary.directoryUser + "/" + name + "/";

        if (!Directory.Exists(path)) {
            Directory.CreateDirectory(path);
        }
        Save(name, path);
    }

    /// <summary>
    /// Rejects "DefaultShip" and empty names with an error. Otherwise builds a Ship root element,
    /// lets the ship fill it, writes it indented to path + name + ".ship", replacing any file of
    /// that name, and tells the library the entry changed.
    /// </summary>
    private void Save(string name, string path)
    {
        if (name == "DefaultShip" || name == string.Empty) {
            ui.ErrorLabel.text = "Ship name is invalid. Please select another name.";
            Game.library.error.Play();
            return;
        }
        ui.ErrorLabel.text = string.Empty;
        XmlDocument root = new XmlDocument();
        XmlNode node = root.AppendChild(root.CreateElement("Ship"));
        ship.SaveToXml(node);

        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;

        XmlWriter writer = XmlWriter.Create(path + name + ".ship", settings);

        root.Save(writer);
        writer.Close();

        Game.shipLibrary.OnModify(name);
        Game.library.confirm.Play();
    }

    #endregion Ship Saving

    /// <summary>
    /// Checks run in order and the first failure sets the error label: a player ship without
    /// engines, a faction that cannot afford the cost, a non-station ship with less crew than it
    /// needs, and more than 20 turret groups. In the Editor level every check is skipped. Because
    /// Begin refunds the old cost, the credit check compares the new cost with the refunded
    /// balance.
    /// </summary>
    public bool ValidateShip()
    {
        if (Game.level == Level.Editor) {
            ui.ErrorLabel.text = string.Empty;
            return true;
        }
        if (ship == Player.playerShip && ship.engines.Count == 0) {
            ui.ErrorLabel.text = "Ship has no engines!";
            return false;
        }
        if (ship.controller.faction && ship.controller.faction.credits < ship.cost) {
            ui.ErrorLabel.text = "Ship Cost is too high!";
            return false;
        }
        if (!ship.isStation && ship.GetCrew() < ship.minCrew) {
            ui.ErrorLabel.text = "You do not have enough crew to use this ship! Remove non-automatic turrets or reduce its size";
            return false;
        }
        if (ship.turretGroups.Count > 20) {
            ui.ErrorLabel.text = "Too many turret groups! Merge turrets together before saving";
            return false;
        }
        ui.ErrorLabel.text = string.Empty;
        return true;
    }
    #endregion LoadSaveNew

    #region Subsystems

    /// <summary>
    /// Replaces the optional subsystem in the chosen slot with a new instance under the ship's
    /// subsystem root, then clears the slot choice; with no slot chosen only the lists refresh.
    /// </summary>
    public void Equip(Subsystem subsystem)
    {
        if (ssToModifyIndex != -1) {
            if (ship.optionalSubsystems[ssToModifyIndex]) {
                Destroy(ship.optionalSubsystems[ssToModifyIndex].gameObject);
            }
            ship.optionalSubsystems[ssToModifyIndex] = Instantiate(subsystem, ship.center.position, ship.transform.rotation);
            ship.optionalSubsystems[ssToModifyIndex].transform.SetParent(ship.controller.subsystemRoot);
            ship.optionalSubsystems[ssToModifyIndex].transform.ResetCoordinates(true, true, true);
            ssToModifyIndex = -1;
        }
        RefreshSubsystems();
    }

    /// <summary>
    /// Counts a subsystem as equipped when a built-in one or any UI slot holds one with the same
    /// name.
    /// </summary>
    private bool isEquipped(Subsystem ss)
    {
        foreach (Subsystem s in ship.subsystems) {
            if (s && s.name == ss.name) {
                return true;
            }
        }
        for (int i = 0; i < ui.equippedSubsystemsUI.Count; i++) {
            if (ui.equippedSubsystemsUI[i].subsystem && ui.equippedSubsystemsUI[i].subsystem.name == ss.name) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Copies the first five optional slots into their UI entries first so isEquipped sees them,
    /// then lists every unlocked subsystem that is not equipped as a button, 46 units per row,
    /// growing the root's height by 46 per row.
    /// </summary>
    private void RefreshSubsystems()
    {
        for (int i = 0; i < 5; i++) {
            ui.equippedSubsystemsUI[i].subsystem = ship.optionalSubsystems[i];
        }
        Utility.DestroyChildren(ui.availableSubsystemsRoot);

        availableSubsystems.Clear();
        List<Subsystem> unlockedSS = Player.playerFaction.GetUnlockedSubsystems();
        int count = 0;
        foreach (Subsystem s in unlockedSS) {
            if (!isEquipped(s)) {
                SubsystemUI item = Instantiate(Game.library.subsystemMounter);
                item.subsystem = s;
                item.transform.SetParent(ui.availableSubsystemsRoot);
                item.transform.localPosition = new Vector3(0, -count * 46);
                availableSubsystems.Add(s);
                count++;
            }
        }
        ui.availableSubsystemsRoot.sizeDelta = new Vector2(ui.availableSubsystemsRoot.sizeDelta.x, ui.availableSubsystemsRoot.childCount * 46 + 21);
    }

    /// <summary>
    /// Destroys every optional subsystem and empties its slot before refreshing the lists.
    /// </summary>
    public void UnEquipAllSubsystem()
    {
        for (int i = 0; i < ship.optionalSubsystems.Length; i++) {
            if (ship.optionalSubsystems[i]) {
                Destroy(ship.optionalSubsystems[i].gameObject);
                ship.optionalSubsystems[i] = null;
            }
        }
        RefreshSubsystems();
    }

    #endregion Subsystems

    /// <summary>
    /// Serialized bundle of UI references set in the inspector, plus the mass-progress and
    /// weapon-slot bar updates.
    /// </summary>
    [Serializable]
    public class ShipEditorUI
    {
        #region Subsystems
        [Header("Subsystems")]
        public RectTransform availableSubsystemsRoot;
        public RectTransform availableSSRootContainer;
        public RectTransform ssArrow;
        public List<SubsystemUI> equippedSubsystemsUI;

        #endregion Subsystems
        #region Turrets
        [Header("Turrets")]
        public RectTransform
            CreateTurretRoot;
        public RectTransform
            TurretWidgetRoot;
        public RectTransform TurretPanel;
        public GameObject TurretSlotsIndicatorRoot;

        #endregion Turrets
        #region Controls
        [Header("Controls")]
        public InputField
            nameInput;
        public Slider
            hueSlider;
        public RectTransform[]
                    selectRect;
        public Text[]
            PaddingTexts;
        public Button
            PaddingDecBtn;
        public Button
            PaddingIncBtn;
        public Button
            MergeTurretsBtn;
        public Button
            SplitTurretsBtn;
        public Button
            CopyBtn;
        public RectTransform
            EnginePanel;


        #endregion Controls
        #region Budget

        [Header("Budget")]
        public Transform
            CreditsRoot;
        public Text CreditsOwnedLabel;
        public Text
            CostLabel;
        #endregion Budget
        #region Material

        [Header("Text")]
        public GameObject
            TextRoot;
        public InputField
            BlockTextInput;

        #endregion Material
        #region Edge Lights

        [Header("Edge Lights")]
        public GameObject
            EdgeLightRoot;
        public Text
            EdgeLightLabel;

        #endregion Edge Lights
        #region Progression

        [Header("Progression Bar")]
        public Text MassProgressLabel;
        public Text MassCategoryNextLabel;
        public Image MassProgressFill;
        public Text WeaponSlotWarning;
        public Image WeaponSlotFill;
        public Color WeaponSlotOkColor;
        public Material WeaponSlotTileMat;
        public Color WeaponSlotErrorColor;

        #endregion Progression

        public Text SaveConfirmationText;

        public Text ErrorLabel;

        /// <summary>
        /// Shows progress toward the next ship category by mass, with fill = 1 - remaining / gap
        /// between the two categories' minimum weights. Example: current minimum 400, next 1000,
        /// mass 700 leave 300 of 600, so fill is 0.5 and the label reads "300kg until " beside the
        /// next category's name. The last category clears the bar.
        /// </summary>
        public void RefreshMassProgress(Ship s)
        {
            if (s.category.index < Game.gameVars.shipCategories.Count - 1) {
                ShipCategory next = Game.gameVars.shipCategories[s.category.index + 1];
                MassCategoryNextLabel.text = next.name;
                float rem = next.minWeight - s.mass;
                float orig = next.minWeight - s.category.minWeight;
                MassProgressLabel.text = Mathf.RoundToInt(rem) + "kg until ";
                MassProgressFill.fillAmount = 1 - (rem / orig);
            }
            else {
                MassProgressLabel.text = string.Empty;
                MassCategoryNextLabel.text = string.Empty;
                MassProgressFill.fillAmount = 0;
            }
        }

        /// <summary>
        /// Tiles the slot texture once per base slot and fills by used / base: 3 of 4 gives 0.75,
        /// while 5 of 4 fills the bar and switches to the error color and warning text. Categories
        /// with no base slots hide the indicator.
        /// </summary>
        public void RefreshWeaponSlots(Ship s)
        {
            if (s.category.baseWeaponSlots > 0) {
                TurretSlotsIndicatorRoot.SetActive(true);

                WeaponSlotTileMat.mainTextureScale = new Vector2(s.category.baseWeaponSlots, 1);
                WeaponSlotFill.fillAmount = (float)s.weaponSlotsUsed / s.category.baseWeaponSlots;
                if (s.weaponSlotsUsed > s.category.baseWeaponSlots) {
                    WeaponSlotWarning.text = s.weaponSlotsUsed + "/" + s.category.baseWeaponSlots + " turret slots used - Ship Efficiency Reduced";
                    WeaponSlotFill.color = WeaponSlotErrorColor;
                }
                else {
                    WeaponSlotWarning.text = s.weaponSlotsUsed + "/" + s.category.baseWeaponSlots + " turret slots used";
                    WeaponSlotFill.color = WeaponSlotOkColor;
                }
            }
            else {
                TurretSlotsIndicatorRoot.SetActive(false);
            }
        }
    }
}
#endregion Methods
