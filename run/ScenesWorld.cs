// The World scene: the player UI (HUD, context menu, dialogs, info tabs, station, shop, recruitment, missions), the
// star map with its warp targeter, cursor and trail, the ship editor (editing at a shipyard), cameras, roots, options.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	// The star map's nodes (sectors, systems) are on WorldPrefabs.mapLayer; world clicks go to everything else but the mines'
	// layer 13, whose triggers would take the clicks meant for what lies behind them.
	static int StarMapLayers { get { return 1 << WorldPrefabs.mapLayer; } }
	/// <summary>
	/// Physics.IgnoreRaycastLayer is already a mask (bit 2) and is OR'ed in as it is, while the
	/// other layers are indices shifted into bits; the complement keeps every other layer.
	/// StarMapLayers below is the single bit that this mask clears and the star map cursor
	/// searches.
	/// </summary>
	static int WorldLayers { get { return ~(Physics.IgnoreRaycastLayer | StarMapLayers | (1 << ShipPart.BUILD_LAYER) | (1 << HandleLayer) | (1 << 13)); } }

	/// <summary>
	/// BuildPlayerUI and BuildContextMenu copy these templates into the UI at build time, so
	/// BuildWorldUIPrefabs must run before them or they receive null.
	/// </summary>
	static SubsystemUI subsystemControllerPrefab, subsystemTargeterPrefab;
	static TurretGroupUI turretControllerPrefab;
	static ExpertiseEntry expertiseEntryPrefab;
	static FleetShipEntry fleetEntryPrefab;
	static StoredShipView storedShipPrefab, missionShipPrefab;
	static MissionView missionViewPrefab;
	static ShopEntry shopEntryPrefab;

	/// <summary>
	/// Builds each template once: a Prefab object, its component, and the named children whose Text
	/// and Image the component writes. Buttons are wired to the template's own methods, and each
	/// later entry is made from these.
	/// </summary>
	static void BuildWorldUIPrefabs()
	{
		// Both subsystem templates come from one builder and differ only in their Op: Use for the
		// player's own subsystems on the HUD, Attack for the target's subsystems in the context
		// menu.
		subsystemControllerPrefab = SubsystemButton(Prefab("Subsystem Control"), SubsystemUI.Op.Use);
		subsystemTargeterPrefab = SubsystemButton(Prefab("Subsystem Target"), SubsystemUI.Op.Attack);

		GameObject turret = Prefab("Turret Group Control");
		turretControllerPrefab = turret.AddComponent<TurretGroupUI>();
		// The icon, selection, auto fire and reload pictures hang under a "Content" child rather
		// than the root, and contentRoot holds that child.
		turretControllerPrefab.contentRoot = Panel(turret.transform, "Content");
		turretControllerPrefab.icon = Picture(turretControllerPrefab.contentRoot.transform, "Icon");
		turretControllerPrefab.selectedImage = Picture(turretControllerPrefab.contentRoot.transform, "Selected");
		turretControllerPrefab.autoFireIcon = Picture(turretControllerPrefab.contentRoot.transform, "Auto Fire");
		turretControllerPrefab.fill = Picture(turretControllerPrefab.contentRoot.transform, "Reload");

		GameObject expertise = Prefab("Expertise Entry");
		expertiseEntryPrefab = expertise.AddComponent<ExpertiseEntry>();
		expertiseEntryPrefab.button = expertise.AddComponent<Button>();
		expertiseEntryPrefab.NameLabel = Label(expertise.transform, "NameLabel");
		expertiseEntryPrefab.Icon = Picture(expertise.transform, "Icon");

		GameObject fleet = Prefab("Fleet Ship Entry");
		fleetEntryPrefab = fleet.AddComponent<FleetShipEntry>();
		// The whole entry is the button, and a click calls Select on this entry's own
		// FleetShipEntry.
		fleet.AddComponent<Button>().onClick.AddListener(fleetEntryPrefab.Select);
		fleetEntryPrefab.NameLabel = Label(fleet.transform, "NameLabel");
		fleetEntryPrefab.CategoryLabel = Label(fleet.transform, "CategoryLabel");

		// The stored ship and mission ship templates share StoredShipEntry's three labels. The
		// stored one gets separate salvage and warp-in buttons, while the mission one becomes a
		// single button over the whole entry.
		storedShipPrefab = StoredShipEntry(Prefab("Stored Ship"));
		Btn(storedShipPrefab.transform, "Salvage Stored Ship", storedShipPrefab.Salvage);
		Btn(storedShipPrefab.transform, "Warp In Stored Ship", storedShipPrefab.WarpIn);
		missionShipPrefab = StoredShipEntry(Prefab("Mission Ship"));
		missionShipPrefab.gameObject.AddComponent<Button>().onClick.AddListener(missionShipPrefab.TransferToMission);

		GameObject mission = Prefab("Mission View");
		missionViewPrefab = mission.AddComponent<MissionView>();
		missionViewPrefab.NameLabel = Label(mission.transform, "NameLabel");
		missionViewPrefab.CrewLabel = Label(mission.transform, "CrewLabel");
		missionViewPrefab.ShipLabel = Label(mission.transform, "ShipLabel");
		missionViewPrefab.DaysLabel = Label(mission.transform, "DaysLabel");
		missionViewPrefab.Fill = Picture(mission.transform, "Fill");
		Btn(mission.transform, "Cancel Mission", missionViewPrefab.CancelMission);

		GameObject shop = Prefab("Shop Entry");
		shopEntryPrefab = shop.AddComponent<ShopEntry>();
		// As with the fleet entry, a click anywhere on the shop entry calls BuyThis.
		shop.AddComponent<Button>().onClick.AddListener(shopEntryPrefab.BuyThis);
		shopEntryPrefab.NameLabel = Label(shop.transform, "NameLabel");
		shopEntryPrefab.CostLabel = Label(shop.transform, "CostLabel");
		shopEntryPrefab.Icon = Picture(shop.transform, "Icon");
	}

	/// <summary>
	/// Adds the SubsystemUI and its Animator and names the icon, HP, cooldown and repair pictures.
	/// The animator goes through Wiring.Set into the field "anim" at any visibility, and Set throws
	/// MissingFieldException if no class in the hierarchy declares that field.
	/// </summary>
	static SubsystemUI SubsystemButton(GameObject go, SubsystemUI.Op operation)
	{
		SubsystemUI ui = go.AddComponent<SubsystemUI>();
		ui.operation = operation;
		ui.Set("anim", go.AddComponent<Animator>());
		ui.Icon = Picture(go.transform, "Icon");
		ui.HPFill = Picture(go.transform, "HP");
		ui.CooldownFill = Picture(go.transform, "Cooldown");
		ui.RepairIcon = Picture(go.transform, "Repair");
		return ui;
	}

	/// <summary>
	/// The children are named exactly as StoredShipView's fields, lower case included, so
	/// FillBlanks-style names and these labels agree.
	/// </summary>
	static StoredShipView StoredShipEntry(GameObject go)
	{
		StoredShipView view = go.AddComponent<StoredShipView>();
		view.nameLabel = Label(go.transform, "nameLabel");
		view.crewCostLabel = Label(go.transform, "crewCostLabel");
		view.categoryLabel = Label(go.transform, "categoryLabel");
		return view;
	}

	// ---------- World ----------

	static void BuildWorld()
	{
		// Each builder returns the root it made, and C# evaluates these arguments left to right.
		// BuildCameras therefore runs before BuildPlayerUI, whose context menu reads sceneCamera.
		Activate(BuildEventSystem(), BuildCameras(), BuildRoots(), BuildOptions(true, true), BuildPlayerUI(), BuildStarMap(), BuildShipEditor());
	}

	// The player's UI: HUD (credits, engine and crew, turret groups and subsystems), context menu, modal dialog, loot
	// dialog, sector intro, warp panel, info tabs (ship, fleet, faction, expertise, station), shop, recruitment,
	// mission builder, tutorial. Its animator shows it while "Visible", and each panel in the states of "State" that
	// PlayerUI.animState's callers give it: 0 flying, 1 shop, 2 recruitment, 3 info, 4 dialog, 5 dead, 8 mission builder,
	// 9 loot, 10 sector intro, 11 warp charging.
	static GameObject BuildPlayerUI()
	{
		GameObject root = Root("Player UI");
		Transform t = root.transform;
		PlayerUI ui = root.AddComponent<PlayerUI>();
		root.AddComponent<SectorIntroEvent>();
		Animator animator = root.AddComponent<Animator>();
		// PlayerUI keeps this animator in a field that is set by reflection. Every panel below
		// attaches to the same animator, so setting its "State" switches all of them at once.
		ui.Set("animator", animator);
		AnimatorPanel.Attach(root, animator, "Visible", 1);

		// The context menu is parented here but is driven by its own animator, not by this one.
		ui.Set("_contextMenu", BuildContextMenu(t));
		ModalDialog dialog = BuildModalDialog(t);
		// The dialog shows under State 4 of this animator and also has an animator of its own,
		// which BuildModalDialog adds.
		AnimatorPanel.Attach(dialog.gameObject, animator, "State", 4);
		ui.Set("_modalDialog", dialog);
		LootDialog loot = BuildLootDialog(t);
		AnimatorPanel.Attach(loot.gameObject, animator, "State", 9);
		ui.Set("_lootDialog", loot);
		SectorIntroPanel intro = Panel(t, "Sector Intro").AddComponent<SectorIntroPanel>();
		// Nothing is assigned to the intro panel by hand, so FillBlanks gives each of its empty
		// serialized view fields a blank child named after the field.
		Wiring.FillBlanks(intro);
		AnimatorPanel.Attach(intro.gameObject, animator, "State", 10);
		ui.Set("_sectorIntroPanel", intro);

		// HUD: while flying, with the info panel open and while the warp charges
		RectTransform hud = Rect(t, "HUD");
		AnimatorPanel.Attach(hud.gameObject, animator, "State", 0, 3, 11);
		Btn(hud, "Quick Save", ui.SaveHelper);
		Btn(hud, "Options", ui.OptionsHelper);
		Btn(hud, "Map", ui.OpenMap);
		Btn(hud, "Engines", ui.ToggleEngines);
		Btn(hud, "Info", ui.OpenInfoPanel);
		ui.Set("subsystemUIRoot", Rect(hud, "Subsystems"));
		ui.Set("subsystemControllerPrefab", subsystemControllerPrefab);
		// The hull control comes from the same builder as the subsystem template but with Op.None.
		// It is parented to the HUD itself rather than under subsystemUIRoot.
		ui.hullSSControl = SubsystemButton(Panel(hud, "Hull"), SubsystemUI.Op.None);
		ui.hullSSControl.DisableOnNull = false;
		ui.Set("turretRoot", Rect(hud, "Turret Groups"));
		ui.Set("turretControllerPrefab", turretControllerPrefab);
		ui.Set("CreditsLabel", Label(hud, "Credits"));
		ui.Set("CrewValue", Label(hud, "Crew"));
		RectTransform warp = Rect(t, "Warp Panel");
		AnimatorPanel.Attach(warp.gameObject, animator, "State", 11);
		ui.WarpingToLabel = Label(warp, "Warping To");
		Btn(warp, "Cancel Warp", ui.CancelWarp);
		RectTransform dead = Rect(t, "Dead");
		AnimatorPanel.Attach(dead.gameObject, animator, "State", 5);
		Btn(dead, "Back to Main Menu", ui.MainMenuHelper);

		// Info tabs: open on their own, and beside the shop and the recruitment (which open it on Expertise); "Info Tab" shows one
		RectTransform info = Rect(t, "Info");
		AnimatorPanel.Attach(info.gameObject, animator, "State", 1, 2, 3);
		// Radio returns the toggles in the order of the names and passes the toggle's index to
		// ui.infoTab. That order must match the "Info Tab" values attached below: My Ship 0, Fleet
		// 1, Faction 2, Expertise 3, Station 4.
		Toggle[] tabs = Radio(info, "Info Tabs", new[] { "My Ship", "My Fleet", "My Faction", "Expertise", "My Station" }, i => ui.infoTab = i);
		ui.MyShipToggle = tabs[0];
		ui.MyFleetToggle = tabs[1];
		ui.MyFactionToggle = tabs[2];
		ui.ExpertiseToggle = tabs[3];
		ui.MyStationToggle = tabs[4];
		ui.MyShipInfoPanel = Panel(info, "Ship Info").AddComponent<ShipInfoPanel>();
		Wiring.FillBlanks(ui.MyShipInfoPanel);
		AnimatorPanel.Attach(ui.MyShipInfoPanel.gameObject, animator, "Info Tab", 0);
		ui.fleetEntryRoot = Rect(info, "Fleet");
		AnimatorPanel.Attach(ui.fleetEntryRoot.gameObject, animator, "Info Tab", 1);
		ui.fleetEntryPrefab = fleetEntryPrefab;
		GameObject faction = Panel(info, "Faction");
		AnimatorPanel.Attach(faction, animator, "Info Tab", 2);
		ui.factionHeader = Label(faction.transform, "Faction Name");
		ui.factionDescription = Label(faction.transform, "Faction Description");
		ui.expEntryRoot = Rect(info, "Expertise Entries");
		AnimatorPanel.Attach(ui.expEntryRoot.gameObject, animator, "Info Tab", 3);
		ui.expEntryPrefab = expertiseEntryPrefab;
		// State 0 hides the info panel, which is shown for States 1, 2 and 3, and keeps the HUD,
		// which is shown for State 0.
		Btn(info, "Close Info", () => ui.animState = 0);

		// Home station tab: "Station Info Tab" 0 without a station, else 1 overview, 2 stored ships, 3 missions
		RectTransform station = Rect(info, "Station");
		// The station panel sits inside the info panel, so it needs both State 1–3 and Info Tab 4
		// to be visible.
		AnimatorPanel.Attach(station.gameObject, animator, "Info Tab", 4);
		ui.listPrefab = storedShipPrefab;
		ui.missionViewPrefab = missionViewPrefab;
		ui.boardingPrefab = Prefabs.boardingCraft;
		RectTransform tabButtons = Rect(station, "Station Tabs");
		// The tab buttons and every sub-panel match only values 1 to 3, so with "Station Info Tab"
		// at 0 the station panel shows none of them.
		AnimatorPanel.Attach(tabButtons.gameObject, animator, "Station Info Tab", 1, 2, 3);
		Btn(tabButtons, "Station Overview", () => ui.stationInfoTab = 1);
		Btn(tabButtons, "Stored Ships", () => ui.stationInfoTab = 2);
		Btn(tabButtons, "Missions", () => ui.stationInfoTab = 3);
		RectTransform overview = Rect(station, "Overview");
		AnimatorPanel.Attach(overview.gameObject, animator, "Station Info Tab", 1);
		ui.HomeSectorLabel = Label(overview, "HomeSectorLabel");
		ui.CurrentCrewLabel = Label(overview, "CurrentCrewLabel");
		ui.CurrentMissionsLabel = Label(overview, "CurrentMissionsLabel");
		ui.CurrentShipsLabel = Label(overview, "CurrentShipsLabel");
		ui.StationCostLabel = Label(overview, "StationCostLabel");
		ui.sendCrewHomeInput = Field(overview, "Crew To Send Home");
		Btn(overview, "Send Crew Home", ui.SendCrewHome);
		ui.takeCrewInput = Field(overview, "Crew To Take Out");
		// Both take-out buttons are kept together in one array, while the send-home button is not
		// stored.
		ui.takeCrewButtons = new[] { Btn(overview, "Take Out Crew", ui.TakeOutCrew), Btn(overview, "Take Out Max Crew", ui.MaxTakeOutCrew) };
		ui.warpHomeButton = Btn(overview, "Warp Home", ui.WarpHome);
		// These two are kept as GameObjects rather than Buttons, so they can be switched on and
		// off as whole objects.
		ui.buildShipyardButton = Btn(overview, "Build Shipyard", ui.BuildShipyard).gameObject;
		ui.toBuildShipsButton = Btn(overview, "Build Ships", ui.ToBuildShips).gameObject;
		Btn(overview, "Move Station", ui.MoveStation);
		ui.AvailableShipsRoot = Rect(station, "AvailableShipsRoot");
		AnimatorPanel.Attach(ui.AvailableShipsRoot.gameObject, animator, "Station Info Tab", 2);
		RectTransform missionsTab = Rect(station, "Missions Tab");
		AnimatorPanel.Attach(missionsTab.gameObject, animator, "Station Info Tab", 3);
		ui.ActiveMissionsRoot = Rect(missionsTab, "ActiveMissionsRoot");
		Btn(missionsTab, "New Research Mission", ui.NewResearchMission);
		Btn(missionsTab, "New Exploration Mission", ui.NewExplorationMission);

		// Shop, recruitment, missions
		Shop shop = Panel(t, "Shop").AddComponent<Shop>();
		AnimatorPanel.Attach(shop.gameObject, animator, "State", 1);
		// The shop is shown by the player UI's State 1 and also carries its own Animator for its
		// inner states.
		shop.animator = shop.gameObject.AddComponent<Animator>();
		shop.entryPrefab = shopEntryPrefab;
		shop.entryRoot = Rect(shop.transform, "Shop Entries");
		shop.buySound = Sound(shop.transform, "Buy Sound");
		Btn(shop.transform, "Close Shop", shop.Close);
		// FillBlanks skips fields that already hold an object, so calling it after the explicit
		// assignments fills only what is still empty. The same order holds for recruitment,
		// missions and ui below.
		Wiring.FillBlanks(shop);
		ui.shop = shop;

		RecruitmentUI recruitment = Panel(t, "Recruitment").AddComponent<RecruitmentUI>();
		AnimatorPanel.Attach(recruitment.gameObject, animator, "State", 2);
		// The slider runs from 0 to 1 and stores the raw fraction in crewf; the number of crew to
		// hire is worked out from it elsewhere.
		recruitment.Slider = Sld(recruitment.transform, "Crew To Hire", 0f, 1f, v => recruitment.crewf = v);
		recruitment.recruitSound = Sound(recruitment.transform, "Recruit Sound");
		Btn(recruitment.transform, "Hire", recruitment.Hire);
		Btn(recruitment.transform, "Close Recruitment", recruitment.Close);
		Wiring.FillBlanks(recruitment);
		ui.recruitment = recruitment;

		MissionBuilder missions = Panel(t, "Mission Builder").AddComponent<MissionBuilder>();
		AnimatorPanel.Attach(missions.gameObject, animator, "State", 8);
		missions.listPrefab = missionShipPrefab;
		missions.startMissionButton = Btn(missions.transform, "Start Mission", missions.StartMission);
		Btn(missions.transform, "Cancel New Mission", missions.Cancel);
		Wiring.FillBlanks(missions);
		ui.missionBuilder = missions;

		GameObject tutorial = Panel(t, "Tutorial");
		Label(tutorial.transform, "Tutorial Text", "Steer with Pitch, Yaw and Roll, throttle with Engine Force. Open the map to pick a sector and warp there.");
		// Btn adds EndTutorial as the first listener, and this second listener then hides the
		// panel, so EndTutorial runs while the panel is still active.
		Btn(tutorial.transform, "Close Tutorial", ui.EndTutorial).onClick.AddListener(() => tutorial.SetActive(false));
		// The tutorial starts hidden, and ui keeps it as TutorialStartObject to show it again.
		tutorial.SetActive(false);
		ui.TutorialStartObject = tutorial;

		// This call comes last, once every PlayerUI field named above is set, so only the
		// remaining empty view fields become blanks.
		Wiring.FillBlanks(ui);
		return root;
	}

	// The context menu, shown while its animator's "Visible" is on: the target's header and labels, and the buttons that
	// ContextMenu sets up for the target's type ("Tgt", ContextMenu.TargetType), each group shown for its own type.
	static ContextMenu BuildContextMenu(Transform parent)
	{
		GameObject go = Panel(parent, "Context Menu");
		ContextMenu menu = go.AddComponent<ContextMenu>();
		Transform t = go.transform;
		menu.animator = go.AddComponent<Animator>();
		AnimatorPanel.Attach(go, menu.animator, "Visible", 1);
		// The menu raycasts with WorldLayers, so clicks pass through star map nodes, build parts,
		// handles and the mines' layer to the object behind them.
		menu.layerMask = WorldLayers;
		GameObject target = Panel(t, "Target");
		// The shared target panel shows for every Tgt from 1 to 10 and hides at 0. The per-type
		// groups inside it narrow this down to one value each.
		AnimatorPanel.Attach(target, menu.animator, "Tgt", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10);
		menu.targetAnimator = target.AddComponent<Animator>();
		// The AttachRect sits on the Target panel, so TargetGroup parents each group to this same
		// panel through attachRect.transform.
		menu.attachRect = target.AddComponent<AttachRect>();
		Transform tt = target.transform;
		// The header is a button, and its label is the Text found among its children, inactive
		// ones included.
		menu.HeaderLabel = Btn(tt, "Header", menu.OnHeaderClick).GetComponentInChildren<Text>(true);
		menu.NameLabel = Label(tt, "NameLabel");
		menu.FactionLabel = Label(tt, "FactionLabel");
		menu.DescriptionLabel = Label(tt, "DescriptionLabel");
		menu.DistanceLabel = Label(tt, "DistanceLabel");
		// sceneCamera is read now, at build time, so whatever sets it must have run before
		// BuildContextMenu.
		menu.attachRect.cam = sceneCamera;

		Transform ship = TargetGroup(menu, "Ship", ContextMenu.TargetType.Ship);
		menu.ssRoot = Rect(ship, "Target Subsystems");
		menu.ssTargeterPrefab = subsystemTargeterPrefab;
		menu.targetCrewFill = Picture(ship, "targetCrewFill");
		menu.targetCrewValue = Label(ship, "targetCrewValue");
		Btn(ship, "Focus Fire", menu.FocusFire);
		Btn(ship, "Ignore", menu.ToggleIgnore);
		Btn(ship, "Stop Attack", menu.Stop);
		Btn(ship, "Stop All", menu.StopAll);
		Btn(ship, "Salvage", menu.Salvage);
		Transform ally = TargetGroup(menu, "Ally Ship", ContextMenu.TargetType.Ally);
		menu.AllyBehaviourLabel = Label(ally, "AllyBehaviourLabel");
		Btn(ally, "Stop Ally", menu.StopAlly);
		menu.SendHomeButton = Btn(ally, "Send Home", menu.SendAllyHome);
		Transform shipyard = TargetGroup(menu, "Shipyard", ContextMenu.TargetType.Shipyard);
		menu.EditShipButton = Btn(shipyard, "Edit Ship", menu.EditShip);
		menu.BuildShipButton = Btn(shipyard, "Build Ship", menu.BuildShip);
		menu.OpenShopButton = Btn(TargetGroup(menu, "Shop", ContextMenu.TargetType.Shop), "Open Shop", menu.OpenShop);
		menu.OpenRecruitButton = Btn(TargetGroup(menu, "Recruit", ContextMenu.TargetType.Recruit), "Recruit Crew", menu.OpenRecruitment);
		menu.SystemWarpButton = Btn(TargetGroup(menu, "Warpgate", ContextMenu.TargetType.Warpgate), "System Warp", menu.SystemWarp);
		menu.SystemWarpLabel = menu.SystemWarpButton.GetComponentInChildren<Text>(true);
		Transform module = TargetGroup(menu, "Module", ContextMenu.TargetType.Module);
		menu.AttackModuleButton = Btn(module, "Attack Module", menu.AttackModule);
		menu.FocusFireModuleButton = Btn(module, "Focus Fire Module", menu.FocusFireModule);
		Btn(TargetGroup(menu, "Station", ContextMenu.TargetType.Station), "Edit Station", menu.EditStation);
		Btn(TargetGroup(menu, "Asteroid", ContextMenu.TargetType.Asteroid), "Start Mining Mission", menu.StartMiningMission);
		Btn(TargetGroup(menu, "Ship Wreck", ContextMenu.TargetType.ShipWreck), "Salvage Wreck", menu.SalvageShipWreck);
		Wiring.FillBlanks(menu);
		return menu;
	}

	/// <summary>
	/// The group is parented under the Target panel but keyed to the menu's own animator with the
	/// enum's numeric value. Each group therefore appears only when "Tgt" equals its own
	/// TargetType.
	/// </summary>
	static Transform TargetGroup(ContextMenu menu, string name, ContextMenu.TargetType type)
	{
		GameObject group = Panel(menu.attachRect.transform, name);
		AnimatorPanel.Attach(group, menu.animator, "Tgt", (int)type);
		return group.transform;
	}

	static ModalDialog BuildModalDialog(Transform parent)
	{
		GameObject go = Panel(parent, "Modal Dialog");
		ModalDialog dialog = go.AddComponent<ModalDialog>();
		dialog.animator = go.AddComponent<Animator>();
		dialog.buttonRoot = Rect(go.transform, "Choices");
		// Builds five fixed choice buttons named "Choice 1" to "Choice 5", which report indexes 0
		// to 4. Each starts with an empty label and cannot be clicked.
		for (int i = 0; i < 5; i++)
		{
			// The copy is needed because a C# for loop shares one i across all iterations. Lambdas
			// capturing i would all report 5 after the loop, while each index keeps 0, 1, 2, 3 or
			// 4.
			int index = i;
			Button choice = Btn(dialog.buttonRoot, "Choice " + (i + 1), () => dialog.OnResponse(index));
			choice.GetComponentInChildren<Text>(true).text = string.Empty;
			choice.interactable = false;
		}
		Wiring.FillBlanks(dialog);
		return dialog;
	}

	static LootDialog BuildLootDialog(Transform parent)
	{
		GameObject go = Panel(parent, "Loot Dialog");
		LootDialog dialog = go.AddComponent<LootDialog>();
		// LootDialog's animator field is set by reflection, while its confirm button and image are
		// assigned directly.
		dialog.Set("animator", go.AddComponent<Animator>());
		dialog.confirmButton = Btn(go.transform, "Next Item", dialog.NextItem);
		dialog.image = Picture(go.transform, "Item Image");
		Wiring.FillBlanks(dialog);
		return dialog;
	}

	// The star map (off until a game starts it): warp targeter, map cursor, the sector indicator and the trail of the
	// sectors visited; WorldPrefabs.ConfigureStarMap adds its effects, sounds,
	// starting sun and world light.
	static GameObject BuildStarMap()
	{
		GameObject root = Root("Star Map");
		Transform t = root.transform;
		root.GetComponent<Canvas>().enabled = false;
		StarMap map = root.AddComponent<StarMap>();
		map.enabled = false;

		GameObject targeterGO = Panel(t, "Warp Targeter");
		// The targeter has its own animator and is shown while its "Show" is 1, apart from the map
		// root.
		AnimatorPanel.Attach(targeterGO, targeterGO.AddComponent<Animator>(), "Show", 1);
		WarpTargeter targeter = targeterGO.AddComponent<WarpTargeter>();
		// The cast succeeds only if Panel gives the object a RectTransform; it throws
		// InvalidCastException otherwise.
		targeter.rect = (RectTransform)targeterGO.transform;
		targeter.infoRect = Rect(targeterGO.transform, "Sector Info");
		targeter.Name = Label(targeter.infoRect, "Sector Name");
		targeter.Faction = Label(targeter.infoRect, "Sector Faction");
		targeter.Description = Label(targeter.infoRect, "Sector Description");
		targeter.warpButton = Btn(targeterGO.transform, "Warp", targeter.Warp);
		// Wiring.Child adds no RectTransform unless asked, so the target marker is a plain
		// Transform child of the map root.
		targeter.scaledRoot = Wiring.Child(t, "Target Marker").transform;
		targeter.Set("localViewLabel", Btn(t, "Local View", targeter.ToggleLocalView).GetComponent<Image>());
		// Set returns its target, so both icons are chained onto one call, and each is the blank
		// sprite.
		targeter.Set("localViewIcon", blankSprite).Set("galaxyViewIcon", blankSprite);
		Btn(t, "Center", targeter.Center);
		Btn(t, "Home", targeter.SelectHome);
		Btn(t, "Close Map", map.CloseHelper);
		map.warpTargeter = targeter;

		// The RectTransform is requested explicitly here, because Wiring.Child only creates one
		// when it is listed; without it the cast on the next line would throw.
		GameObject cursorGO = Wiring.Child(t, "Star Map Cursor", typeof(RectTransform));
		StarMapCursor cursor = cursorGO.AddComponent<StarMapCursor>();
		cursor.rect = (RectTransform)cursorGO.transform;
		cursor.anim = cursorGO.AddComponent<Animator>();
		// The cursor searches only the map layer bit, which is exactly the bit that WorldLayers
		// clears.
		cursor.nodeLayer = StarMapLayers;
		cursor.scaledRoot = Wiring.Child(cursorGO.transform, "Cursor Marker").transform;
		cursor.enabled = false;
		map.cursor = cursor;

		map.sectorIndicator = Rect(t, "Sector Indicator");
		MapSpaceIndicator trail = Wiring.Child(t, "Map Space Indicator").AddComponent<MapSpaceIndicator>();
		// The trail of visited sectors is drawn by a LineRenderer on its own child object.
		trail.line = trail.gameObject.AddComponent<LineRenderer>();
		map.mapSpaceIndicator = trail;

		// This runs after every field of the map, targeter and cursor is set, so the configuration
		// can use them.
		WorldPrefabs.ConfigureStarMap(map);
		return root;
	}
}
