// The UI prefabs the Library holds: target widget, combat log entry, turret group widget, create-turret button,
// subsystem mounter and ship library entry. Their view fields are blank objects (Wiring.FillBlanks).
using UnityEngine;
using UnityEngine.UI;

public static partial class Prefabs
{
	/// <summary>
	/// Each prefab gets its component, then its hand-wired fields, then FillBlanks. FillBlanks
	/// skips fields that already hold an object, so explicit assignments must come before it.
	/// </summary>
	static void BuildUI()
	{
		GameObject go = UIPrefab("Widget");
		widget = go.AddComponent<Widget>();
		widget.animator = Wiring.Child<Animator>(go.transform, "Animator");
		// The widget's images are made one at a time with Blank instead of through FillBlanks.
		widget.OnScreenImage = (Image)Wiring.Blank(go.transform, "On Screen", typeof(Image));
		widget.OffScreenImage = (Image)Wiring.Blank(go.transform, "Off Screen", typeof(Image));
		widget.ToTarget = (Image)Wiring.Blank(go.transform, "To Target", typeof(Image));

		go = UIPrefab("Combat Log Entry");
		combatLogEntry = go.AddComponent<CombatLogEntry>();
		combatLogEntry.timer = AddTimer(go, "Fade");
		Wiring.FillBlanks(combatLogEntry);

		go = UIPrefab("Turret Line");
		// Only a RectTransform with a "Fill" image child. It is handed to the turret group widget
		// as t2cPrefab.
		turretLine = go.GetComponent<RectTransform>();
		Wiring.Child<Image>(go.transform, "Fill");

		go = UIPrefab("Turret Group Widget");
		turretGroupWidget = go.AddComponent<TurretGroupWidget>();
		turretGroupWidget.attachRect = go.AddComponent<AttachRect>();
		turretGroupWidget.t2cPrefab = turretLine;
		Wiring.FillBlanks(turretGroupWidget);
		// Reads the animator after FillBlanks, which gives it a blank Animator if the field was
		// empty.
		AnimatorPanel.Attach(go, (Animator)turretGroupWidget.Get("animator"), "Visible", 1);	// shown while its group is selected

		go = UIPrefab("Create Turret Button");
		createTurretButton = go.AddComponent<CreateTurretButton>();
		// The Button sits on the prefab root, and its onClick calls the component's OnClick.
		go.AddComponent<Button>().onClick.AddListener(createTurretButton.OnClick);
		Wiring.FillBlanks(createTurretButton);

		go = UIPrefab("Subsystem Mounter");
		subsystemUI = go.AddComponent<SubsystemUI>();
		subsystemUI.operation = SubsystemUI.Op.Equip;
		Wiring.FillBlanks(subsystemUI);

		go = UIPrefab("Ship Library Entry");
		shipLibraryEntry = go.AddComponent<ShipLibraryEntry>();
		go.AddComponent<Button>().onClick.AddListener(shipLibraryEntry.OnClick);
		Wiring.FillBlanks(shipLibraryEntry);
	}
}
