// The ShipBuilder scene (ship builder mode from the main menu: the editor at a shipyard, with the player UI it calls on)
// and the ship editor the World scene has too (editing at a shipyard or the home station).
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Builds the ShipBuilder scene: a dock that holds the shipyard copy, the ship editor, a
	/// one-button HUD and the objects every scene has. Each root comes from Root or BuildShipEditor
	/// inactive and is only switched on in the closing Activate call, so no component's Awake sees
	/// a half-wired field.
	/// </summary>
	static void BuildShipBuilder()
	{
		GameObject shipyard = Root("Shipyard Dock", false);
		GameObject editor = BuildShipEditor();
		// The shipyard is copied only when the library and its shipyard both exist; otherwise the
		// editor's shipyard field is left as it was. Passing false keeps the prefab's local
		// placement under the dock.
		if (Game.library && Game.library.shipyard)
			editor.GetComponent<ShipEditor>().shipyard = Object.Instantiate(Game.library.shipyard, shipyard.transform, false);
		// after Finish the library warps designs in (ShipLibraryOp.WarpIn): a button shows it
		GameObject hud = Root("Builder HUD");
		// Game.shipLibrary is read when the button is clicked, not while the scene is built, so it
		// only has to exist by the time a player presses it.
		Btn(hud.transform, "Warp In Ships", () => Game.shipLibrary.visible = true);
		// BuildOptions(false, true) gives this scene a Main Menu button but no Save button and no
		// close listener that brings back the player UI. The player UI is built here because the
		// editor calls on it.
		Activate(BuildEventSystem(), BuildCameras(), BuildRoots(), BuildOptions(false, true), BuildPlayerUI(), shipyard, editor, hud);
	}

	// The ship editor (off until Begin): block and equipment placement, selection tools, paint palette, transform
	// handles, subsystem slots, turret groups, costs and mass, save / new / library, and the checks' error label.
	// Its animator shows it while "Visible"; "Main State" 0 and 1 (placing, a selection) show the editing panels,
	// 2 the save confirmation, 3 the library (its own window), 4 the new ship confirmation.
	static GameObject BuildShipEditor()
	{
		// The root starts inactive and the ShipEditor component is also disabled, so activating
		// the root at scene start still leaves the editor off.
		GameObject root = Root("Ship Editor");
		ShipEditor editor = root.AddComponent<ShipEditor>();
		editor.enabled = false;
		editor.animator = root.AddComponent<Animator>();
		AnimatorPanel.Attach(root, editor.animator, "Visible", 1);
		GameObject editing = Panel(root.transform, "Editing");
		// The editing panels show for Main State 0 and 1 only, so the confirmation states 2 and 4
		// and the library state 3 hide them.
		AnimatorPanel.Attach(editing, editor.animator, "Main State", 0, 1);
		Transform t = editing.transform;
		// Only the ship layer's bit is set: with ships on layer 11, the mask is 1 << 11 = 2048.
		editor.Set("PLACE_LAYERMASK", (LayerMask)(1 << ShipPart.SHIP_LAYER)); // blocks are placed on the ship's blocks
		ShipEditor.ShipEditorUI ui = editor.ui;

		// Blocks and tools
		RectTransform tools = Rect(t, "Tools");
		// Each lambda captures its own foreach variable and looks its block up in the library at
		// click time, so the library needs to be loaded only by the first click.
		foreach (string block in new[] { "Cube", "Slope", "Corner In", "Corner Out", "Engine" })
			Btn(tools, "New " + block, () => editor.NewPart(Game.library.GetBlock(block)));
		ui.CopyBtn = Btn(tools, "Copy", editor.Copy);
		Btn(tools, "Delete", editor.Delete);
		Btn(tools, "Hide", editor.Hide);
		Btn(tools, "Unhide All", editor.UnhideAll);
		Btn(tools, "Paint", editor.PaintSelection);
		Btn(tools, "Reset Camera", editor.ResetCamera);
		Tgl(tools, "Free Camera", null, on => editor.freeCam = on);
		Tgl(tools, "Auto Center", null, on => editor.autoCenter = on);
		Tgl(tools, "Show Help", null, on => editor.showHelp = on);
		ui.MergeTurretsBtn = Btn(tools, "Merge Turrets", editor.CombineTurretControllers);
		ui.SplitTurretsBtn = Btn(tools, "Split Turrets", editor.SplitTurretControllers);
		// The viewport rect spans the whole screen, so a selection drag may start anywhere.
		ui.selectRect = new[] { ScreenRect(t, "Viewport") };

		// Engines: padding; blocks: text and edge lights
		ui.EnginePanel = Rect(t, "Engine Panel");
		ui.PaddingDecBtn = Btn(ui.EnginePanel, "Padding -", () => editor.Padding(false));
		ui.PaddingIncBtn = Btn(ui.EnginePanel, "Padding +", () => editor.Padding(true));
		ui.PaddingTexts = new[] { Label(ui.EnginePanel, "Padding", "1") };
		ui.TextRoot = Panel(t, "Block Text Panel");
		ui.BlockTextInput = Field(ui.TextRoot.transform, "Block Text", s => editor.blockText = s);
		ui.EdgeLightRoot = Panel(t, "Edge Light Panel");
		ui.EdgeLightLabel = Label(ui.EdgeLightRoot.transform, "Edge Lights");
		Btn(ui.EdgeLightRoot.transform, "Edge Lights +", editor.IncEdgeLights);
		Btn(ui.EdgeLightRoot.transform, "Edge Lights -", editor.DecEdgeLights);

		// Name, engine colour, palette
		ui.nameInput = Field(t, "Ship Name", s => editor.shipname = s);
		ui.hueSlider = Sld(t, "Engine Hue", 0f, 1f, v => editor.trailHue = v);
		ShipMaterialEditor palette = Panel(t, "Palette").AddComponent<ShipMaterialEditor>();
		palette.preview = Picture(palette.transform, "Paint Colour");
		palette.materials = new MaterialUI[8];
		for (int i = 0; i < palette.materials.Length; i++)
		{
			// Btn's Image doubles as the swatch that the MaterialUI colours.
			MaterialUI material = Btn(palette.transform, "Colour " + (i + 1), null).gameObject.AddComponent<MaterialUI>();
			material.matEditor = palette;
			material.img = material.GetComponent<Image>();
			// material is declared inside the loop body, so each button selects its own swatch
			// rather than the last one.
			material.GetComponent<Button>().onClick.AddListener(() => material.selected = true);
			palette.materials[i] = material;
		}
		// The three sliders have different ranges: hue 0 to 60, saturation 0 to 5, brightness 0 to
		// 10.
		palette.hSlider = Sld(palette.transform, "Paint Hue", 0f, 60f, v => palette.hue = v);
		palette.sSlider = Sld(palette.transform, "Paint Saturation", 0f, 5f, v => palette.saturation = v);
		palette.bSlider = Sld(palette.transform, "Paint Brightness", 0f, 10f, v => palette.brightness = v);
		editor.matEditor = palette;

		// Transform handles: move, rotate and scale along each axis
		TransformEditor handles = Wiring.Child(root.transform, "Transform Editor").AddComponent<TransformEditor>();
		// Handle raycasts see only layer 14, the layer each handle object is put on below.
		handles.layermask = 1 << HandleLayer;
		Vector3[] axes = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
		string[] axisNames = { "+X", "-X", "+Y", "-Y", "+Z", "-Z" };
		// There are three operations for each of the six axes, so 18 handles in all.
		handles.handles = new TransformEditorHandle[axes.Length * 3];
		for (int op = 1; op <= 3; op++)
			for (int a = 0; a < axes.Length; a++)
			{
				// The op numbers 1 to 3 are cast to TransformOp, and the object is named after the
				// enum value plus the axis label.
				GameObject go = Wiring.Child(handles.transform, (TransformOp)op + " " + axisNames[a], typeof(BoxCollider));
				go.layer = HandleLayer;
				// Every handle sits three units out along its axis.
				go.transform.localPosition = axes[a] * 3f;
				TransformEditorHandle handle = go.AddComponent<TransformEditorHandle>();
				handle.op = (TransformOp)op;
				handle.direction = axes[a];
				handle.rotAxis = axes[a];
				handle.highlightColor = Color.yellow;
				handle.meshRenderer = new[] { go.AddComponent<MeshRenderer>() };
				// Handles are stored in blocks of six, one block per op: op 2 on -Y (a = 3) lands
				// at (2 - 1) * 6 + 3 = 9.
				handles.handles[(op - 1) * axes.Length + a] = handle;
			}
		// The toggle index becomes currentIntOp directly: 0 for Select, then 1 to 3 for the same
		// op numbers the handles were built with.
		Toggle[] ops = Radio(t, "Transform", new[] { "Select", "Move", "Rotate", "Scale" }, i => handles.currentIntOp = i);
		handles.noneToggle = ops[0];
		handles.translateToggle = ops[1];
		handles.rotateToggle = ops[2];
		handles.scaleToggle = ops[3];
		editor.transformEditor = handles;

		// Subsystems: five slots to equip, the unlocked ones to choose from
		RectTransform subsystems = Rect(t, "Subsystem Panel");
		ui.availableSSRootContainer = Rect(subsystems, "Available Subsystems Container");
		ui.availableSubsystemsRoot = Rect(ui.availableSSRootContainer, "Available Subsystems");
		ui.ssArrow = Rect(subsystems, "Slot Arrow");
		for (int i = 0; i < 5; i++)
		{
			// The for variable is shared by all the lambdas, so it is copied first; without the
			// copy every slot button would set index 5.
			int slot = i;
			Button button = Btn(subsystems, "Slot " + (i + 1), () => editor.ssToModifyIndex = slot);
			SubsystemUI slotUI = SubsystemButton(Panel(button.transform, "Equipped"), SubsystemUI.Op.None);	// named after what it holds
			slotUI.DisableOnNull = false;
			ui.equippedSubsystemsUI.Add(slotUI);
		}
		Btn(subsystems, "Unequip All", editor.UnEquipAllSubsystem);

		// Turrets, costs, mass and slots
		ui.TurretPanel = Rect(t, "Turret Panel");
		ui.CreateTurretRoot = Rect(ui.TurretPanel, "New Turrets");
		// The button is made with no listener because the CreateModuleButton that handles the
		// click only exists after Btn returns.
		CreateModuleButton storage = Btn(ui.TurretPanel, "New Storage Module", null).gameObject.AddComponent<CreateModuleButton>();
		storage.GetComponent<Button>().onClick.AddListener(storage.OnClick);
		storage.Icon = storage.GetComponent<Image>();
		storage.CostText = Label(storage.transform, "Cost");
		storage.prefab = Prefabs.storageModule.modulePart;
		ui.TurretWidgetRoot = Rect(t, "Turret Group Widgets");
		ui.TurretSlotsIndicatorRoot = Panel(t, "Turret Slots");
		ui.WeaponSlotWarning = Label(ui.TurretSlotsIndicatorRoot.transform, "Turret Slots Used");
		ui.WeaponSlotFill = Picture(ui.TurretSlotsIndicatorRoot.transform, "Turret Slots Fill");
		ui.WeaponSlotTileMat = new Material(Shader.Find("UI/Default"));
		ui.WeaponSlotOkColor = Color.white;
		ui.WeaponSlotErrorColor = Color.red;
		ui.CreditsRoot = Panel(t, "Credits").transform;
		ui.CreditsOwnedLabel = Label(ui.CreditsRoot, "Credits Owned");
		ui.CostLabel = Label(ui.CreditsRoot, "Cost");
		ui.MassProgressLabel = Label(t, "Mass Progress");
		ui.MassCategoryNextLabel = Label(t, "Next Category");
		ui.MassProgressFill = Picture(t, "Mass Progress Fill");
		ui.ErrorLabel = Label(t, "Error");
		editor.infoPanel = Panel(t, "Editor Ship Info").AddComponent<ShipInfoPanel>();
		Wiring.FillBlanks(editor.infoPanel);
		// This second listener runs after the one that Field registered, so shipname is already
		// set when the info panel refreshes.
		ui.nameInput.onEndEdit.AddListener(s => editor.infoPanel.Refresh());

		// Files and leaving
		Btn(t, "Finish", editor.Finish);
		Btn(t, "Save Ship", editor.ToSave);
		Btn(t, "New Ship", editor.ToNew);
		Btn(t, "Open Library", () => editor.ShowLibraryHelper(true));
		GameObject confirm = Panel(root.transform, "Confirmation");
		// The confirmation parent shows for Main State 2 and 4, and each dialog inside it shows
		// for just one of those states.
		AnimatorPanel.Attach(confirm, editor.animator, "Main State", 2, 4);
		GameObject save = Panel(confirm.transform, "Save Dialog");
		AnimatorPanel.Attach(save, editor.animator, "Main State", 2);
		ui.SaveConfirmationText = Label(save.transform, "Save Confirmation");
		Btn(save.transform, "Confirm Save", editor.Save);
		GameObject newShip = Panel(confirm.transform, "New Ship Dialog");
		AnimatorPanel.Attach(newShip, editor.animator, "Main State", 4);
		Btn(newShip.transform, "Confirm New", editor.NewShip);
		// Going back to state 0 shows the editing panels again, since they are attached for states
		// 0 and 1.
		Btn(confirm.transform, "Back To Editor", () => editor.uiMainState = 0);

		Wiring.FillBlanks(editor);
		return root;
	}
}
