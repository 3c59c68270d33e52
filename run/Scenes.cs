// The game's scenes ("Menu", "World", "ShipBuilder") as Unity would load them from its scene files: each root is built
// inactive, its fields are wired, then it is switched on (Awake and OnEnable run then, parents first).
// This file: registration, the UI building helpers, the scene objects every scene has (cameras, roots, options, event
// system) and the Menu scene. ScenesWorld.cs: the World scene, the player UI and the star map. ScenesBuilder.cs: the
// ShipBuilder scene and the ship editor.
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public static partial class Scenes
{
	// Layer of the ship editor's transform handles (ShipPart: ships on 11, building on 12; star map nodes: WorldPrefabs.mapLayer).
	public const int HandleLayer = 14;

	static AudioMixer mixer;
	static Camera sceneCamera;
	static Sprite blankSprite;

	public static void Register()
	{
		// One mixer for the process, created at registration and handed to every Options menu, so
		// each scene's volume sliders drive the same mixer.
		mixer = new AudioMixer { name = "Mixer" };
		// The 1x1 sprite with a centred pivot that every Image built here shows. It must exist
		// before BuildUIPrefabs, whose labels, pictures and buttons use it.
		blankSprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
		// All list prefabs are built once here, before any scene is registered or built, so every
		// scene builder can hand them out.
		BuildUIPrefabs();
		EngineLoop.RegisterScene("Menu", BuildMenu);
		EngineLoop.RegisterScene("World", BuildWorld);
		EngineLoop.RegisterScene("ShipBuilder", BuildShipBuilder);
	}

	// ---------- helpers: plain UI objects as a scene holds them ----------

	static GameObject Root(string name, bool canvas = true)
	{
		// With canvas false the root is a plain object with only a Transform. The Cameras,
		// EventSystem, Game and background ship roots use that.
		GameObject go = canvas ? new GameObject(name, typeof(RectTransform), typeof(Canvas)) : new GameObject(name);
		// Built inactive, so no Awake or OnEnable runs while its fields are still unset. Activate
		// switches it on once wiring is done.
		go.SetActive(false);
		return go;
	}

	static GameObject Prefab(string name)
	{
		return EngineLoop.MakePrefab(new GameObject(name, typeof(RectTransform)));
	}

	static GameObject Panel(Transform parent, string name)
	{
		return Wiring.Child(parent, name, typeof(RectTransform));
	}

	static RectTransform Rect(Transform parent, string name)
	{
		return (RectTransform)Panel(parent, name).transform;
	}

	static Text Label(Transform parent, string name, string text = "")
	{
		Text label = Wiring.Child<Text>(parent, name);
		// Label's default text is empty, so a label with no text shows nothing until its owner
		// fills it.
		label.text = text;
		return label;
	}

	static Image Picture(Transform parent, string name)
	{
		Image image = Wiring.Child<Image>(parent, name);
		image.sprite = blankSprite;
		return image;
	}

	// A button named as its caption, so a player clicks it by what it says.
	static Button Btn(Transform parent, string name, UnityAction onClick)
	{
		GameObject go = Panel(parent, name);
		go.AddComponent<Image>().sprite = blankSprite;
		Button button = go.AddComponent<Button>();
		Label(go.transform, "Text", name);
		// A null onClick adds no listener. The palette colours and the storage module button pass
		// null and attach their own handler once their component exists.
		if (onClick != null) button.onClick.AddListener(onClick);
		return button;
	}

	static Toggle Tgl(Transform parent, string name, ToggleGroup group, UnityAction<bool> onValueChanged)
	{
		GameObject go = Panel(parent, name);
		go.AddComponent<Image>().sprite = blankSprite;
		Toggle toggle = go.AddComponent<Toggle>();
		// A null group leaves the toggle on its own, as every single on/off option here is.
		if (group) toggle.group = group;
		if (onValueChanged != null) toggle.onValueChanged.AddListener(onValueChanged);
		return toggle;
	}

	// One toggle per choice in a radio set: choosing toggle i calls onChoose(i).
	static Toggle[] Radio(Transform parent, string group, string[] names, UnityAction<int> onChoose)
	{
		GameObject root = Panel(parent, group);
		ToggleGroup toggleGroup = root.AddComponent<ToggleGroup>();
		Toggle[] toggles = new Toggle[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			// This is a per-iteration copy. The lambda would otherwise capture the shared loop
			// variable and see names.Length after the loop.
			int index = i;
			// Only the toggle being switched on reports. The one a ToggleGroup switches off passes
			// false and is ignored, so one choice means one onChoose call.
			toggles[i] = Tgl(root.transform, names[i], toggleGroup, onChoose == null ? null : (UnityAction<bool>)(on => { if (on) onChoose(index); }));
		}
		return toggles;
	}

	static Slider Sld(Transform parent, string name, float min, float max, UnityAction<float> onValueChanged)
	{
		Slider slider = Wiring.Child(parent, name, typeof(RectTransform)).AddComponent<Slider>();
		slider.maxValue = max;
		slider.minValue = min;
		// The listener is added after the range, so no change made while the range is set reaches
		// it.
		if (onValueChanged != null) slider.onValueChanged.AddListener(onValueChanged);
		return slider;
	}

	static InputField Field(Transform parent, string name, UnityAction<string> onEndEdit = null)
	{
		GameObject go = Panel(parent, name);
		go.AddComponent<Image>().sprite = blankSprite;
		InputField field = go.AddComponent<InputField>();
		if (onEndEdit != null) field.onEndEdit.AddListener(onEndEdit);
		return field;
	}

	static AudioSource Sound(Transform parent, string name)
	{
		AudioSource source = Wiring.Child<AudioSource>(parent, name);
		// The clip has 4410 samples at 44100 Hz in one channel, which is 0.1 s. No sample data is
		// set here.
		source.clip = AudioClip.Create(name, 4410, 1, 44100, false);
		return source;
	}

	// A rect covering the whole 1920x1080 screen.
	static RectTransform ScreenRect(Transform parent, string name)
	{
		RectTransform rect = Rect(parent, name);
		// The size is read from Screen when the scene is built, not fixed. On a 1920x1080 screen
		// the rect is 1920x1080 and centred at 960,540.
		rect.sizeDelta = new Vector2(Screen.width, Screen.height);
		rect.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
		return rect;
	}

	static void Activate(params GameObject[] roots)
	{
		// Roots are switched on in the order given. Each caller lists first the objects the others
		// look up.
		foreach (GameObject root in roots) root.SetActive(true);
	}

	// ---------- what every scene holds ----------

	static GameObject BuildEventSystem()
	{
		GameObject root = Root("EventSystem", false);
		// Without an EventSystem in the scene, none of the buttons, toggles or sliders built here
		// would take clicks.
		root.AddComponent<EventSystem>();
		return root;
	}

	// Cameras: the world camera (tagged MainCamera, with the image effects Options switches and the editor's light) and
	// the star map camera, each driven by a MouseOrbit.
	static GameObject BuildCameras()
	{
		GameObject root = Root("Cameras", false);
		Cameras cameras = root.AddComponent<Cameras>();

		GameObject mainGO = Wiring.Child(root.transform, "Main Camera");
		mainGO.tag = "MainCamera";
		Camera main = mainGO.AddComponent<Camera>();
		// Both cameras draw out to 100000 units.
		main.farClipPlane = 100000f;
		// The static is overwritten by each BuildCameras call. BuildContextMenu reads it, so a
		// scene must build its cameras before its player UI.
		sceneCamera = main;
		mainGO.AddComponent<Light>().enabled = false;
		mainGO.AddComponent<Bloom>();
		mainGO.AddComponent<SunShafts>();
		mainGO.AddComponent<DeferredAO>();
		mainGO.AddComponent<VignetteAndChromaticAberration>();
		mainGO.AddComponent<Antialiasing>();
		mainGO.AddComponent<CameraMotionBlur>();
		RadialBlur radialBlur = mainGO.AddComponent<RadialBlur>();
		MouseOrbit orbit = mainGO.AddComponent<MouseOrbit>();
		orbit.Set("cam", main);
		orbit.radialBlur = radialBlur;

		GameObject mapGO = Wiring.Child(root.transform, "Star Map Camera");
		Camera map = mapGO.AddComponent<Camera>();
		map.farClipPlane = 100000f;
		// The star map camera starts disabled, and its orbit takes no mouse input.
		map.enabled = false;
		MouseOrbit mapOrbit = mapGO.AddComponent<MouseOrbit>();
		mapOrbit.Set("cam", map);
		mapOrbit.receiveInput = false;

		// Set returns the component, so the four private camera fields are wired in one chain.
		cameras.Set("_main", main).Set("_starMap", map).Set("_mouseOrbit", orbit).Set("_mouseOrbitStarMap", mapOrbit);
		cameras.worldCams.Add(main);
		cameras.mapCams.Add(map);
		cameras.dustoverlay = Wiring.Child<MeshRenderer>(mainGO.transform, "Dust Overlay");
		cameras.iceoverlay = Wiring.Child<MeshRenderer>(mainGO.transform, "Ice Overlay");
		cameras.blackoverlay = Wiring.Child<MeshRenderer>(mainGO.transform, "Black Overlay");
		cameras.fullbrightoverlayforeground = mainGO.AddComponent<ScreenOverlay>();
		// This is a second ScreenOverlay on the same camera. With intensity 0 it adds nothing
		// until its intensity is raised.
		cameras.flashOverlay = mainGO.AddComponent<ScreenOverlay>();
		cameras.flashOverlay.intensity = 0f;
		return root;
	}

	// Roots: the parents of widgets and log lines, the background roots, the tooltip and the cursor.
	static GameObject BuildRoots()
	{
		GameObject root = Root("Roots");
		Roots roots = root.AddComponent<Roots>();
		roots.backgroundSystem = Wiring.Child(root.transform, "Background System").transform;
		roots.backgroundFX = Wiring.Child(root.transform, "Background FX").transform;
		roots.logEntries = Rect(root.transform, "Log Entries");
		roots.turretWidgets = Rect(root.transform, "Turret Widgets");
		roots.npcWidgets = Rect(root.transform, "NPC Widgets");

		Tooltip tooltip = Panel(root.transform, "Tooltip").AddComponent<Tooltip>();
		tooltip.contentRoot = Rect(tooltip.transform, "Content");
		tooltip.nameLabel = Label(tooltip.contentRoot, "Tooltip Name");
		tooltip.expertise = Picture(tooltip.contentRoot, "Tooltip Expertise");
		tooltip.description = Label(tooltip.contentRoot, "Tooltip Description");
		roots.tooltip = tooltip;

		Cursor cursor = Panel(root.transform, "Cursor").AddComponent<Cursor>();
		cursor.rect = (RectTransform)cursor.transform;
		cursor.anim = cursor.gameObject.AddComponent<Animator>();
		// Clicks start on the world layers. The star map's node layer is kept as the other mask
		// for the cursor to switch to.
		cursor.defaultMask = WorldLayers;
		cursor.starMapMask = StarMapLayers;
		cursor.mask = cursor.defaultMask;
		roots.cursor = cursor;
		return root;
	}

	// Options: its toggles and sliders, wired to its settings as the scene's inspector did; the image effects it switches
	// are on the cameras. In a game it also saves and leaves to the main menu.
	static GameObject BuildOptions(bool canSave, bool canLeave)
	{
		GameObject root = Root("Options Menu");
		AnimatorPanel.Attach(root, root.AddComponent<Animator>(), "Show").hideTrigger = "Hide";
		Options options = root.AddComponent<Options>();
		Transform t = root.transform;
		options.mixer = mixer;
		// The toggle index is the value stored, so the names' order fixes the meaning:
		// shadowQuality 0 is Off and 3 is High. The same holds for vSync and bloom.
		options.ShadowToggles = Radio(t, "Shadows", new[] { "Shadows Off", "Shadows Low", "Shadows Medium", "Shadows High" }, i => options.shadowQuality = i);
		options.vSyncToggles = Radio(t, "VSync", new[] { "VSync Off", "VSync Every Frame", "VSync Every Second Frame" }, i => options.vSync = i);
		options.bloomToggles = Radio(t, "Bloom", new[] { "Bloom Off", "Bloom Cheap", "Bloom High" }, i => options.bloom = i);
		options.AAToggle = Tgl(t, "Anti-aliasing", null, on => options.AAQuality = on);
		options.lightShaftToggle = Tgl(t, "Light Shafts", null, on => options.lightShafts = on);
		options.SSAOToggle = Tgl(t, "SSAO", null, on => options.ssao = on);
		options.VignetteToggle = Tgl(t, "Vignette", null, on => options.vignette = on);
		options.fullScreenToggle = Tgl(t, "Full Screen", null, on => options.fullScreen = on);
		options.fullScreenToggle.isOn = Screen.fullScreen;	// ticked as the screen is (Options loads no setting into it)
		options.radialToggle = Tgl(t, "Radial Blur", null, on => options.radialBlur = on);
		options.motionBlurToggle = Tgl(t, "Motion Blur", null, on => options.motionBlur = on);
		options.ptLightsToggle = Tgl(t, "Point Lights", null, on => options.pointLights = on);
		options.simpleControlsToggle = Tgl(t, "Simple Flight Controls", null, on => options.simpleControls = on);
		options.logDmgToEnemiesToggle = Tgl(t, "Log Damage To Enemies", null, on => options.logDmgToEnemies = on);
		options.logDmgToAlliesToggle = Tgl(t, "Log Damage To Allies", null, on => options.logDmgToAllies = on);
		options.logDmgToPlayerToggle = Tgl(t, "Log Damage To Player", null, on => options.logDmgToPlayer = on);
		options.logResourceGainToggle = Tgl(t, "Log Resource Gain", null, on => options.logResourceGain = on);
		options.tutorialToggle = Tgl(t, "Tutorial", null, on => options.tutorial = on);
		options.autosaveToggle = Tgl(t, "Autosave", null, on => options.autosave = on);
		// All four volumes run from 0 to 1.
		options.masterVolumeSlider = Sld(t, "Master Volume", 0f, 1f, v => options.masterVolume = v);
		options.musicVolumeSlider = Sld(t, "Music Volume", 0f, 1f, v => options.musicVolume = v);
		options.fxVolumeSlider = Sld(t, "Sound Effects Volume", 0f, 1f, v => options.fxVolume = v);
		options.uiVolumeSlider = Sld(t, "Interface Volume", 0f, 1f, v => options.uiVolume = v);
		Btn(t, "Save Options", options.Save);
		Button close = Btn(t, "Close Options", options.Hide);
		// Only the World scene passes canSave. Menu and ShipBuilder get no Save button and no
		// listener that touches Player.ui.
		if (canSave)
		{
			close.onClick.AddListener(() => Player.ui.visible = true);	// in a game the player UI that Options hid comes back
			Btn(t, "Save", options.SaveHelper);
		}
		// ShipBuilder and World can leave to the main menu. The Menu itself cannot.
		if (canLeave)
			Btn(t, "Main Menu", options.ToMainMenu);
		return root;
	}

	// ---------- prefabs of the scenes' own UI lists ----------

	static GameEntry gameEntryPrefab;

	static void BuildUIPrefabs()
	{
		GameObject entry = Prefab("GameEntry");
		gameEntryPrefab = entry.AddComponent<GameEntry>();
		entry.AddComponent<Image>().sprite = blankSprite;
		gameEntryPrefab.button = entry.AddComponent<Button>();
		gameEntryPrefab.NameLabel = Label(entry.transform, "NameLabel");
		// The World prefabs are built in the same pass, so all list prefabs exist once Register
		// returns.
		BuildWorldUIPrefabs();
	}

	// ---------- Menu ----------

	static void BuildMenu()
	{
		GameObject gameGO = Root("Game", false);
		Game game = gameGO.AddComponent<Game>();
		// Only the exact value "1" turns demo mode on. An unset or any other value leaves it off.
		game.demoGame = System.Environment.GetEnvironmentVariable("WARFLEET_DEMO") == "1";	// the demo build's flag, ticked in the editor
		game.steamCallbackTimer = gameGO.AddComponent<Timer>();
		game.steamCallbackTimer.description = "Steam Callbacks";
		GameObject loading = Panel(gameGO.transform, "Loading Screen");
		loading.AddComponent<Canvas>();
		// The loading screen gets its own Canvas and stays hidden until Game shows it.
		loading.SetActive(false);
		game.loadingRoot = loading;
		game.loadingLabel = Label(loading.transform, "Loading Label", "Loading...");
		Prefabs.ConfigureGame(gameGO);
		WorldPrefabs.ConfigureGame(gameGO);
		// The Game object survives the load of World or ShipBuilder. A new one is built each time
		// Menu is built.
		Object.DontDestroyOnLoad(gameGO);

		GameObject menuGO = Root("Main Menu");
		MainMenu menu = menuGO.AddComponent<MainMenu>();
		Transform t = menuGO.transform;
		Label(t, "Title", "Warfleet");
		menu.entryPrefab = gameEntryPrefab;
		menu.entryRoot = Rect(t, "Saved Games");
		menu.descriptionLabel = Label(t, "Description");
		menu.loadButton = Btn(t, "Load", menu.Load);
		Label(t, "Game Name Label", "Name");
		menu.nameInput = Field(t, "Game Name");
		Label(t, "Seed Label", "Seed (empty: random)");
		menu.seedInput = Field(t, "Seed");
		menu.hueSlider = Sld(t, "Hue", 0f, 1f, null);
		menu.colorPreview = Picture(t, "Colour");
		// No listener is attached, so MainMenu reads the toggles itself.
		menu.difficultyToggles = Radio(t, "Difficulty", new[] { "Easy", "Normal", "Hard" }, null);
		// The index is the Difficulty value, so the enum must keep the order Easy, Normal, Hard
		// for Normal to be the ticked default.
		menu.difficultyToggles[(int)Difficulty.Normal].isOn = true;
		Btn(t, "New Game", menu.NewGame);
		Btn(t, "Ship Builder", menu.LoadBuilder);
		Btn(t, "Options", menu.ShowOptions);
		Btn(t, "Quit", menu.Quit);

		GameObject ships = Root("Background Ships", false);
		ships.AddComponent<MainMenuShips>();

		// The scene objects the others look up in Awake first (Unity finds them all, active, before any Awake runs).
		Activate(BuildEventSystem(), BuildCameras(), BuildRoots(), BuildOptions(false, false), gameGO, menuGO, ships);
	}
}
