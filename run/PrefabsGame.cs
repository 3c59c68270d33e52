// The managers of the ship side under the Game object (what the Menu scene's Game would hold), and Game's fields for them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Prefabs
{
	// The ship library's default folder (holds Misc/Trader.ship), relative to the working folder (the repository root).
	public const string SHIP_LIBRARY_PATH = "Data/ShipLibrary/";

	public static void ConfigureGame(GameObject gameObject)
	{
		// Needs Build to have run, since it reads the static lists and prefabs. Each manager
		// becomes a child of the Game object, and the references are written into Game's private
		// fields at the end.
		Game game = gameObject.GetComponent<Game>();
		Transform root = gameObject.transform;

		Library library = Manager<Library>(root, "Library");
		ConfigureLibrary(library);

		LootManager lootManager = Manager<LootManager>(root, "Loot Manager");
		lootManager.items = new List<Item>(items);
		// Starting items are picked by name; a name with no matching item just leaves fewer
		// starting items.
		lootManager.startingItems = items.FindAll(x => x.name == "Autocannon" || x.name == "Point Defense" || x.name == "Shield Generator");

		ShipLibrary shipLibrary = Manager<ShipLibrary>(root, "Ship Library");
		ConfigureShipLibrary(shipLibrary);

		StaticFX staticFX = Manager<StaticFX>(root, "Static FX");
		Wiring.FillBlanks(staticFX);

		CombatManager combatManager = Manager<CombatManager>(root, "Combat Manager");

		// the sandbox panel: off, as the game ships it; WARFLEET_CHEATS=1 switches it on as a developer does in the scene
		// (ShipLibrary.LoadSelected lets any ship load while it is active)
		Cheats cheats = Manager<Cheats>(root, "Cheats");
		// The cheats are wired up whether or not the panel ends up active, so switching the object
		// on later finds them ready; an unset variable or any value other than "1" leaves it
		// inactive.
		ConfigureCheats(cheats);
		cheats.gameObject.SetActive(Environment.GetEnvironmentVariable("WARFLEET_CHEATS") == "1");

		MusicManager musicManager = Manager<MusicManager>(root, "Music Manager");
		musicManager.ambient = Sound(musicManager.transform, "Ambient", true);
		musicManager.combat = Sound(musicManager.transform, "Combat", true);

		game.Set("_library", library);
		game.Set("_lootManager", lootManager);
		// GameVars is built fresh on each call, after Build has made the upgrades it looks up.
		game.Set("_gameVars", MakeGameVars());
		game.Set("_shipLibrary", shipLibrary);
		game.Set("_staticFX", staticFX);
		game.Set("_combatManager", combatManager);
		game.Set("_cheats", cheats);
		game.Set("_musicManager", musicManager);
	}

	// The cheat buttons, each calling its cheat (with the argument the scene's click event gave it), and the fields whose
	// text components the cheats read.
	static void ConfigureCheats(Cheats cheats)
	{
		Transform t = cheats.transform;
		cheats.addEncounter = WorldPrefabs.Get<FleetEncounter>();
		CheatButton(t, "Kill Target", cheats.KillTarget);
		CheatButton(t, "Capture Target", cheats.CaptureTarget);
		CheatButton(t, "Empty Target", cheats.EmptyTarget);
		// Fixed arguments: 10000 credits per click, one item unlocked per click.
		CheatButton(t, "Add Credits", () => cheats.AddCredits(10000));
		CheatButton(t, "Unlock Random Item", () => cheats.UnlockRandomItem(1));
		CheatButton(t, "Fill Inventory", cheats.FillInventory);
		CheatButton(t, "Fill Ship Library", cheats.FillShipLibrary);
		CheatButton(t, "Build Station", cheats.BuildStation);
		CheatButton(t, "Create Mission", cheats.CreateMission);
		((Toggle)Wiring.Blank(t, "God Mode", typeof(Toggle))).onValueChanged.AddListener(on => cheats.godmode = on);
		cheats.loadShipName = CheatField(t, "Load Ship Name");
		CheatButton(t, "Load Ship", cheats.loadShip);
		cheats.warpInShipName = CheatField(t, "Warp In Ship Name");
		CheatButton(t, "Warp In Ship", cheats.WarpInShip);
		cheats.warpInFleetValue = CheatField(t, "Warp In Fleet Value");
		CheatButton(t, "Warp In Random Fleet", cheats.WarpInRandomFleet);
		CheatButton(t, "Emit Hull Particles", cheats.EmitHullParticles);
		CheatButton(t, "Emit Warp Particles", cheats.EmitWarpParticles);
		CheatButton(t, "Toggle Camera Mode", cheats.ToggleCameraMode);
		CheatButton(t, "Add Encounter", cheats.AddEncounter);
		CheatButton(t, "Clear Encounters", cheats.ClearEncounters);
		// The upgrade is looked up once here, and the button passes that same object on every
		// click.
		Upgrade upgrade = upgrades.Find(x => x.name == "Reinforced Hull");
		CheatButton(t, "Add Upgrade", () => cheats.AddUpgrade(upgrade));
	}

	static void CheatButton(Transform parent, string name, UnityEngine.Events.UnityAction onClick)
	{
		Button button = (Button)Wiring.Blank(parent, name, typeof(Button));
		button.onClick.AddListener(onClick);
		// The button's caption is its own name.
		Caption(button, name);
	}

	static Text CheatField(Transform parent, string name)
	{
		InputField field = (InputField)Wiring.Blank(parent, name, typeof(InputField));
		// The field's Text child is both what the InputField shows its text in and what Cheats is
		// handed back.
		field.textComponent = Wiring.Child<Text>(field.transform, "Text");
		return field.textComponent;
	}

	static T Manager<T>(Transform root, string name) where T : Component
	{
		// Each manager gets its own child object named after it, with the component added to that
		// child.
		return Wiring.Child(root, name).AddComponent<T>();
	}

	static void ConfigureLibrary(Library library)
	{
		Transform t = library.transform;
		library.shipPrefab = ship;
		// NPCs use the same Ship prefab's object as the player's ship.
		library.npcPrefab = ship.gameObject;
		library.shipyard = shipyard;
		// Copies, so the Library's lists can change without touching the static lists here.
		library.blocks = new List<ShipPart>(blocks);
		library.debris = new List<ShipDebris>(debris);
		library.shipEdgeLight = shipEdgeLight;
		library.shipText = shipText;

		library.shipExplosion = shipExplosion;
		library.shipDamageFX = shipDamageFX;
		library.playerWarpChargeFX = warpChargeFX;

		library.widget = widget;
		library.combatLogEntry = combatLogEntry;
		library.turretGroupWidget = turretGroupWidget;
		library.createTurret = createTurretButton;
		library.subsystemMounter = subsystemUI;
		library.shipLibraryEntry = shipLibraryEntry;

		library.ship = shipMaterial;
		library.shipSelected = shipSelectedMaterial;
		library.engineGlow = engineGlowMaterial;
		library.engineTrail = engineTrailMaterial;

		library.shipLights = Child(t, "Ship Lights").transform;
		// Four light levels, intensity 0, 0.5, 1 and 1.5, all made disabled; only Med is switched
		// on afterwards.
		library.shipLightOff = ShipLight(library.shipLights, "Off", 0);
		library.shipLightLow = ShipLight(library.shipLights, "Low", 0.5f);
		library.shipLightMed = ShipLight(library.shipLights, "Med", 1);
		library.shipLightHigh = ShipLight(library.shipLights, "High", 1.5f);
		library.shipLightMed.enabled = true;

		library.confirm = Sound(t, "Confirm");
		library.error = Sound(t, "Error");
		library.hover = Sound(t, "Hover");
		library.reload = Sound(t, "Reload");
		library.ssDeath = Sound(t, "Subsystem Destroyed");
		library.warpExit = Sound(t, "Warp Exit");
		library.shipExplosionSoundA = Sound(t, "Ship Explosion A");
		library.shipExplosionSoundB = Sound(t, "Ship Explosion B");
	}

	static Light ShipLight(Transform parent, string name, float intensity)
	{
		Light light = Child(parent, name).AddComponent<Light>();
		light.intensity = intensity;
		light.enabled = false;
		return light;
	}

	// Folders: the default designs in Data/, the player's designs and downloads under Documents/Warfleet (beside Game.savePath's
	// Saves), the workshop where the Steam stand-in puts its items.
	static void ConfigureShipLibrary(ShipLibrary shipLibrary)
	{
		Transform t = shipLibrary.transform;
		// Paths are built by string concatenation, so each directory field ends with a slash.
		string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Warfleet";
		shipLibrary.directoryDefault = SHIP_LIBRARY_PATH;
		shipLibrary.directoryUser = documents + "/Ships/";
		shipLibrary.directoryDownload = documents + "/Downloads/";
		shipLibrary.workshopContentPath = Application.persistentDataPath + "/workshop/content/548020/";
		// The user and download folders are created if missing and left as they are if they exist;
		// the default folder is not created here.
		Directory.CreateDirectory(shipLibrary.directoryUser);
		Directory.CreateDirectory(shipLibrary.directoryDownload);

		shipLibrary.previewCamera = Child(t, "Preview Camera").AddComponent<Camera>();
		// The preview camera and preview mesh start off.
		shipLibrary.previewCamera.enabled = false;
		GameObject preview = Child(t, "Preview Mesh");
		shipLibrary.previewMesh = preview.AddComponent<MeshFilter>();
		preview.AddComponent<MeshRenderer>().sharedMaterial = shipMaterial;
		preview.SetActive(false);

		// the library's window: its view objects go into a panel shown while the animator's "Visible" is on
		GameObject panel = Wiring.Child(t, "Panel", typeof(RectTransform));
		// Children present before FillBlanks (Preview Camera, Preview Mesh and Panel) are
		// recorded, so that afterwards only the objects FillBlanks added are moved into the panel;
		// the Animator is excluded by reference below.
		List<Transform> others = new List<Transform>();
		foreach (Transform child in t)
			others.Add(child);
		shipLibrary.animator = Child(t, "Animator").AddComponent<Animator>();
		Wiring.FillBlanks(shipLibrary);
		// A snapshot list is iterated because reparenting while enumerating the transform directly
		// would change the child collection being walked.
		foreach (Transform child in t.Cast<Transform>().ToList())
			if (!others.Contains(child) && child != shipLibrary.animator.transform)
				child.SetParent(panel.transform, false);
		// what is shown of the selected design while the animator's "State" is 1 (0: none selected, 2: waiting for Steam)
		GameObject selection = Wiring.Child(panel.transform, "Selection", typeof(RectTransform));
		// The info panel goes into Selection, so it is shown and hidden with the selected design.
		shipLibrary.infoPanel = Wiring.Child<ShipInfoPanel>(selection.transform, "Info Panel");
		Wiring.FillBlanks(shipLibrary.infoPanel);
		// These controls were moved into Panel above; here they move again into Selection, keeping
		// their local position, rotation and scale.
		foreach (Component c in new Component[] { shipLibrary.loadButton, shipLibrary.buildButton, shipLibrary.warpInButton, shipLibrary.SelectedImagePreview,
			shipLibrary.WorkshopRoot.transform, shipLibrary.WorkshopSubmitButton, shipLibrary.WorkshopDescription })
			c.transform.SetParent(selection.transform, false);
		// Attached only after FillBlanks, since Attach turns off a Canvas on Selection and needs
		// the animator already made.
		AnimatorPanel.Attach(selection, shipLibrary.animator, "State", 1);
		shipLibrary.loadButton.onClick.AddListener(shipLibrary.LoadSelected);
		shipLibrary.buildButton.onClick.AddListener(shipLibrary.BuildSelected);
		shipLibrary.warpInButton.onClick.AddListener(shipLibrary.WarpInSelected);
		shipLibrary.WorkshopSubmitButton.onClick.AddListener(shipLibrary.SubmitToSteamWorkshop);
		Button cancel = (Button)Wiring.Blank(selection.transform, "Cancel", typeof(Button));
		cancel.onClick.AddListener(shipLibrary.Cancel);
		// the source filters (ShipLibraryEntry.Source, COUNT = all), the ships / stations toggles and closing the window
		string[] filters = { "Default Creations", "My Creations", "Downloaded Creations", "All Creations" };
		for (int i = 0; i < filters.Length; i++)
		{
			// A per-iteration copy, so each lambda captures its own index: "Default Creations"
			// calls Filter(0) and "All Creations" Filter(3). Capturing i directly would give every
			// button the final value 4.
			int source = i;
			Button filter = (Button)Wiring.Blank(panel.transform, filters[i], typeof(Button));
			filter.onClick.AddListener(() => shipLibrary.Filter(source));
			Caption(filter, filters[i]);
		}
		shipLibrary.ShowShipsToggle.onValueChanged.AddListener(on => shipLibrary.showShips = on);
		shipLibrary.ShowStationsToggle.onValueChanged.AddListener(on => shipLibrary.showStations = on);
		Button close = (Button)Wiring.Blank(panel.transform, "Close Library", typeof(Button));
		close.onClick.AddListener(() => shipLibrary.visible = false);
		Caption(close, "Close");
		Caption(shipLibrary.loadButton, "Load");
		Caption(shipLibrary.buildButton, "Build");
		Caption(shipLibrary.warpInButton, "Warp In");
		Caption(shipLibrary.WorkshopSubmitButton, "Submit to Workshop");
		Caption(cancel, "Cancel");
		Caption(shipLibrary.ShowShipsToggle, "Ships");
		Caption(shipLibrary.ShowStationsToggle, "Stations");
		// Attach turns the panel's Canvas off, so the window starts hidden until the animator's
		// "Visible" is 1.
		AnimatorPanel.Attach(panel, shipLibrary.animator, "Visible", 1);
	}

	static void Caption(Component c, string text)
	{
		// Every captioned control needs a direct child named "Text" with a Text component; without
		// one this throws.
		c.transform.Find("Text").GetComponent<Text>().text = text;
	}

	// GameVars with the ship categories sorted by minWeight (index = list index, the first at 0) and the station category.
	static GameVars MakeGameVars()
	{
		GameVars vars = new GameVars();
		// One empty array, shared as the essential list of every category but Battleship and as
		// both upgrade lists of the station.
		Upgrade[] none = new Upgrade[0];
		// Arguments in order: name, minWeight, baseHP, maxSpeed, maxAccel, weapon slots, minCrew,
		// essential, optional, optional count. A Frigate, for example, starts at weight 150 with
		// 2000 HP, speed 12, acceleration 6, 6 slots, 10 crew and 1 upgrade chosen from 3.
		vars.shipCategories = new List<ShipCategory> {
			Category("Corvette", 0, 1000, 14, 7, 4, 5, none, Upgrades("Thruster Tuning", "Targeting Computer"), 0),
			Category("Frigate", 150, 2000, 12, 6, 6, 10, none, Upgrades("Thruster Tuning", "Redundant Systems", "Ablative Plating"), 1),
			Category("Destroyer", 400, 4000, 10, 5, 8, 20, none, Upgrades("Redundant Systems", "Reinforced Hull", "Ablative Plating", "Thermal Amplifiers"), 1),
			Category("Cruiser", 1000, 8000, 8, 4, 10, 40, none, Upgrades("Redundant Systems", "Reinforced Hull", "Ablative Plating", "Thermal Amplifiers"), 2),
			Category("Battleship", 2500, 16000, 6, 3, 12, 80, Upgrades("Reinforced Hull"), Upgrades("Redundant Systems", "Ablative Plating", "Thermal Amplifiers", "Targeting Computer"), 2)
		};
		for (int i = 0; i < vars.shipCategories.Count; i++)
			vars.shipCategories[i].index = i;
		// The station has speed and acceleration 0 and no upgrades.
		vars.stationCategory = Category("Station", 0, 30000, 0, 0, 16, 0, none, none, 0);
		// The station takes the index after the last ship category, 5 with the five above.
		vars.stationCategory.index = vars.shipCategories.Count;
		return vars;
	}

	static ShipCategory Category(string name, float minWeight, float baseHP, float maxSpeed, float maxAccel, int weaponSlots, int minCrew,
		Upgrade[] essential, Upgrade[] optional, int optionalCount)
	{
		ShipCategory c = new ShipCategory();
		c.name = name;
		c.minWeight = minWeight;
		c.baseHP = baseHP;
		c.maxSpeed = maxSpeed;
		c.maxAccel = maxAccel;
		c.baseWeaponSlots = weaponSlots;
		c.minCrew = minCrew;
		c.essentialUpgrades = essential;
		c.optionalUpgrades = optional;
		c.optionalUpgradeCount = optionalCount;
		return c;
	}

	static Upgrade[] Upgrades(params string[] names)
	{
		// A name with no matching upgrade gives a null entry, so the array always has one slot per
		// name; upgrades must already be built.
		return Array.ConvertAll(names, n => upgrades.Find(x => x.name == n));
	}
}
