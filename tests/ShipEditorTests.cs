using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 7-8: ship builder mode and the ship editor's tools, played with the editor's keys, buttons and mouse clicks on the ship.
public class ShipEditorTests
{
	static ShipEditor editor { get { return ShipEditor.instance; } }

	// Moves the mouse onto a point of the ship (the editor's camera looks at its stern) and clicks, holding keys.
	public static void ClickAt(Vector3 world, params string[] keys)
	{
		MouseAt(Cameras.main.WorldToScreenPoint(world));
		foreach (string k in keys) Playing.Play("hold " + k);
		Playing.Play("mouseclick", "wait");
		foreach (string k in keys) Playing.Play("release " + k);
	}

	static void MouseAt(Vector3 s)
	{
		// Formatted with the invariant culture so that the command text stays the same while a
		// test sets CurrentCulture to de-DE.
		Playing.Play("mouse " + s.x.ToString(CultureInfo.InvariantCulture) + " " + s.y.ToString(CultureInfo.InvariantCulture));
	}

	// The middle of a block's stern face, seen by the camera.
	public static Vector3 Stern(ShipPart p)
	{
		// Vector3.back is world -Z, so this is the stern only while the block's depth runs along
		// world Z. A block at z = -1 with a lossy z scale of 2 gives a point at z = -2.
		return p.transform.position + Vector3.back * p.transform.lossyScale.z / 2f;
	}

	// Drags a transform handle: press on it, move the mouse along an axis for two frames, let go.
	static void Drag(string handle, string axis, float amount)
	{
		MouseAt(Cameras.main.WorldToScreenPoint(editor.transformEditor.handles.First(h => h.name == handle).transform.position));
		// The axis is set for a single frame and then zeroed before mouseup, so the handle moves
		// by one step of the given amount.
		Playing.Play("mousedown", "axis " + axis + " " + amount.ToString(CultureInfo.InvariantCulture), "wait", "axis " + axis + " 0", "mouseup", "wait");
	}

	[Fact]
	public void BuilderModeOpensTheEditorOnTraderAndItsToolsEditTheShip()
	{
		Playing.BootInTempHome();
		Playing.Play("click Ship Builder");
		// All three conditions are needed. The level switches before the editor is enabled and
		// before the loading screen goes.
		Playing.StepUntil(() => Game.level == Level.Editor && editor && editor.enabled && !Game.instance.loadingScreenActive, 30f);
		Ship ship = editor.ship;
		Assert.Equal(Player.playerShip, ship);
		Assert.Equal("Trader", ship.name);
		Assert.True(editor.visible);
		Assert.Equal(Prefabs.turrets.Count, Player.playerFaction.GetUnlockedTurrets().Count);
		Assert.Equal(Prefabs.subsystems.Count, Player.playerFaction.GetUnlockedSubsystems().Count);
		// Trader's own values; later assertions rely on 257 as its starting cost.
		Assert.Equal("257", editor.ui.CostLabel.text);
		Assert.Equal("3/4 turret slots used", editor.ui.WeaponSlotWarning.text);
		Assert.Equal("Frigate", editor.ui.MassCategoryNextLabel.text);

		// a cube: its origin on the port block's stern, stretched to the right (a click on nothing places nothing); Delete
		ShipPart starboard = ship.hullParts.Find(p => p.transform.localPosition.x > 2), port = ship.hullParts.Find(p => p.transform.localPosition.x < -2);
		// The mouse is near the screen corner, away from the ship, so this click must leave the
		// four hull blocks as they are.
		Playing.Play("key 1", "mouse 5 5", "mouseclick", "wait");
		Assert.Equal(4, ship.hullParts.Count);
		ClickAt(Stern(port) + new Vector3(-0.5f, 0, 0));
		// The first click sets the cube's origin and the second stretches it, so two clicks add
		// one block.
		ClickAt(Stern(port) + new Vector3(0.5f, 0, 0));
		Assert.Equal(5, ship.hullParts.Count);
		Assert.True(ship.cost > 257);
		// The label must follow the cost after every edit, not only when the editor opens.
		Assert.Equal(ship.cost.ToString(), editor.ui.CostLabel.text);
		Assert.Single(editor.selectedParts);
		Playing.Play("key Delete", "wait");
		Assert.Equal(4, ship.hullParts.Count);

		// select, add with Shift, select by colour with Shift+Alt; paint with P
		ClickAt(Stern(starboard));
		Assert.Equal(new[] { starboard }, editor.selectedParts);
		ClickAt(Stern(port), "LeftShift");
		Assert.Equal(new[] { starboard, port }, editor.selectedParts);
		Playing.Play("key Escape", "wait");
		ClickAt(Stern(ship.engines[0]), "LeftShift", "LeftAlt");
		// Shift+Alt adds every part of the clicked part's colour. The engine is alone in its
		// colour, while the two side blocks share theirs.
		Assert.Equal(new ShipPart[] { ship.engines[0] }, editor.selectedParts); // the only part of its colour
		Playing.Play("key Escape", "wait");
		ClickAt(Stern(starboard), "LeftShift", "LeftAlt");
		Assert.Equal(new[] { starboard, port }, editor.selectedParts);
		Playing.Play("click Colour 1", "key P", "wait");
		Assert.Equal(editor.matEditor.materials[0].color, starboard.color);
		Assert.Equal(editor.matEditor.materials[0].color, port.color);

		// move both up (Z/X/C/V choose the handles), then scale and rotate the starboard block; edge lights and text
		Playing.Play("key X", "wait");
		Drag("Translate +Y", "Mouse Y", 1.5f);
		Assert.Equal(new Vector3(2.5f, 2f, -1f), starboard.transform.localPosition);
		Assert.Equal(new Vector3(-2.5f, 2f, -1f), port.transform.localPosition);
		ClickAt(Stern(starboard));
		Playing.Play("key V", "wait");
		Drag("Scale +X", "Mouse X", 1.2f);
		Assert.Equal(4f, starboard.transform.localScale.x);
		Playing.Play("key C", "wait");
		Drag("Rotate +Y", "Mouse Y", 3.5f);
		Assert.Equal(180f, starboard.transform.localEulerAngles.y, 1);
		Playing.Play("click Edge Lights +", "type Block Text NX-01");
		Assert.Equal(1, starboard.edgeLightMode);
		Assert.Equal("Config 1", editor.ui.EdgeLightLabel.text);
		Assert.Equal("NX-01", starboard.text);

		// hide (H) and show again; copy with Shift+C, place the copy on the port block, delete it
		Playing.Play("key H", "wait");
		Assert.False(starboard.gameObject.activeSelf);
		Playing.Play("click Unhide All");
		Assert.True(starboard.gameObject.activeSelf);
		ClickAt(Stern(starboard));
		// Shift is held because C alone switches to the rotate handles.
		Playing.Play("hold LeftShift", "key C", "release LeftShift", "wait");
		ClickAt(Stern(port));
		Assert.Equal(5, ship.hullParts.Count);
		// The pasted copy keeps the block text set above.
		Assert.Equal("NX-01", editor.selectedParts[0].text);
		Playing.Play("click Delete", "wait");
		Assert.Equal(4, ship.hullParts.Count);

		// two lasers (their button named by its label) on the side blocks' sterns, merged into one group and split again
		Playing.Play("key Escape", "click Laser");
		ClickAt(Stern(starboard));
		ClickAt(Stern(port));
		Playing.Play("key Escape", "wait");
		Assert.Equal(5, ship.turrets.Count);
		// Trader starts with three turrets ("3/4 turret slots used"), so the two just placed are
		// at indices 3 and 4.
		Assert.All(ship.turrets.Skip(3), t => Assert.Equal("Laser", t.turret.name));
		Assert.Equal(ship.cost.ToString(), editor.ui.CostLabel.text);
		Assert.Equal("5/4 turret slots used - Ship Efficiency Reduced", editor.ui.WeaponSlotWarning.text);
		TurretPart a = ship.turrets[3], b = ship.turrets[4];
		// Turrets are clicked at their position, not at Stern, because Stern is only for blocks.
		ClickAt(a.transform.position);
		ClickAt(b.transform.position, "LeftShift");
		Assert.Equal(new ShipPart[] { a, b }, editor.selectedParts);
		Playing.Play("click Merge Turrets", "wait 2");
		Assert.Same(a.GetComponentInParent<TurretGroup>(), b.GetComponentInParent<TurretGroup>());
		Playing.Play("click Split Turrets", "wait 2");
		Assert.NotSame(a.GetComponentInParent<TurretGroup>(), b.GetComponentInParent<TurretGroup>());

		// subsystems in the five slots; an engine (origin, then stretch) and its padding; the engine hue
		Playing.Play("key Escape", "click Slot 2", "click Available Subsystems/EMP");
		Assert.Equal("EMP", ship.optionalSubsystems[1].name);
		Playing.Play("click Unequip All", "wait");
		Assert.All(ship.optionalSubsystems, s => Assert.Null(s));
		Playing.Play("key 5");
		// With the engine tool, the first click places the origin and the second, half a unit to
		// the right, stretches it into one engine.
		ClickAt(Stern(port) + new Vector3(0, -0.5f, 0));
		ClickAt(Stern(port) + new Vector3(0.5f, -0.5f, 0));
		Assert.Equal(2, ship.engines.Count);
		Playing.Play("click Padding +", "click Padding +");
		Assert.Equal(3, ship.engines[1].maxPadding);
		Playing.Play("slide Engine Hue 0.5");
		// The slider sets only the hue. The expected saturation 0.75 and brightness 1 are those
		// the editor keeps for engines.
		Assert.Equal(new HSBColor(0.5f, 0.75f, 1f).ToColor(), ship.engineColor);

		// a storage module gives the faction room for its material, until it is deleted
		Playing.Play("key Escape", "click New Storage Module");
		ClickAt(Stern(starboard) + new Vector3(1f, 1f, 0));
		Playing.Play("key Escape", "wait");
		ModulePart module = (ModulePart)ship.allParts.Find(p => p is ModulePart);
		Assert.Equal(10, Player.playerFaction.GetMaxMaterialCount(EMaterial.Common_Metals));
		ClickAt(module.transform.position);
		Assert.Equal(new ShipPart[] { module }, editor.selectedParts);
		Playing.Play("key Delete", "wait");
		// The room came only from the module, so deleting it takes the count back to 0.
		Assert.Equal(0, Player.playerFaction.GetMaxMaterialCount(EMaterial.Common_Metals));

		// Finish: the ship flies again, the library now warps designs in
		Playing.Play("click Finish", "wait");
		Assert.False(editor.enabled);
		Assert.Null(editor.ship);
		Assert.Equal(1f, Time.timeScale);
		Playing.Play("click Warp In Ships", "wait");
		Assert.Equal(ShipLibrary.ShipLibraryOp.WarpIn, Game.shipLibrary.op);
	}

	[Fact]
	public void ACopyPastedAtATurnedShipyardFreeCameraAndEmptySlots()
	{
		Playing.BootInTempHome();
		Playing.Play("click Ship Builder");
		Playing.StepUntil(() => Game.level == Level.Editor && editor && editor.enabled && !Game.instance.loadingScreenActive, 30f);
		Ship ship = editor.ship;

		// the shipyard rolled a quarter turn (the ship with it): a copy of the starboard block is pasted on the port block's stern
		editor.shipyard.transform.rotation = Quaternion.Euler(0, 0, 90);
		ShipPart starboard = ship.hullParts.Find(p => p.transform.localPosition.x > 2), port = ship.hullParts.Find(p => p.transform.localPosition.x < -2);
		ClickAt(Stern(starboard));
		Playing.Play("hold LeftShift", "key C", "release LeftShift", "wait");
		ClickAt(Stern(port));
		// Local coordinates: the copy must land on the port block's stern in the ship's frame,
		// whatever the shipyard's turn.
		Vector3 copy = editor.selectedParts.Single().transform.localPosition;
		Assert.Equal(5, ship.hullParts.Count);
		Assert.InRange(copy.x, -3f, -1f);
		Assert.Equal(0f, copy.y, 3);
		Assert.Equal(-4f, copy.z, 3);

		// Free Camera lets go of the ship, and takes it back when unticked
		Playing.Play("toggle Free Camera on", "wait");
		Assert.True(editor.freeCam);
		Assert.Null(Cameras.mouseOrbit.target);
		Playing.Play("toggle Free Camera off", "wait");
		Assert.Equal(ship.transform, Cameras.mouseOrbit.target);

		// a right click on an empty subsystem slot has nothing to mark for repair
		Commands.Listen();
		// Only lines logged after this count are checked, so earlier exceptions don't fail the
		// test.
		int logged = Commands.Log.Count();
		Playing.Play("click Unequip All", "wait", "rclick Slot 1/NONE", "wait");
		Assert.DoesNotContain(Commands.Log.Skip(logged), x => x.StartsWith("Exception"));
	}
}
