// The World scene: the player UI (HUD, context menu, dialogs, info tabs, station, shop, recruitment, missions), the
// star map with its warp targeter, cursor and trail, the ship editor (editing at a shipyard), cameras, roots, options.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	// The star map's nodes (sectors, systems) are on R2's map layer; world clicks go to everything else.
	static int StarMapLayers { get { return 1 << WorldPrefabs.mapLayer; } }
	static int WorldLayers { get { return ~(IgnoreRaycast | StarMapLayers | (1 << ShipPart.BUILD_LAYER) | (1 << HandleLayer)); } }

	static SubsystemUI subsystemControllerPrefab, subsystemTargeterPrefab;
	static TurretGroupUI turretControllerPrefab;
	static ExpertiseEntry expertiseEntryPrefab;
	static FleetShipEntry fleetEntryPrefab;
	static StoredShipView storedShipPrefab, missionShipPrefab;
	static MissionView missionViewPrefab;
	static ShopEntry shopEntryPrefab;

	static void BuildWorldUIPrefabs()
	{
		subsystemControllerPrefab = SubsystemButton(Prefab("Subsystem Control"), SubsystemUI.Op.Use);
		subsystemTargeterPrefab = SubsystemButton(Prefab("Subsystem Target"), SubsystemUI.Op.Attack);

		GameObject turret = Prefab("Turret Group Control");
		turretControllerPrefab = turret.AddComponent<TurretGroupUI>();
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
		fleet.AddComponent<Button>().onClick.AddListener(fleetEntryPrefab.Select);
		fleetEntryPrefab.NameLabel = Label(fleet.transform, "NameLabel");
		fleetEntryPrefab.CategoryLabel = Label(fleet.transform, "CategoryLabel");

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
		shop.AddComponent<Button>().onClick.AddListener(shopEntryPrefab.BuyThis);
		shopEntryPrefab.NameLabel = Label(shop.transform, "NameLabel");
		shopEntryPrefab.CostLabel = Label(shop.transform, "CostLabel");
		shopEntryPrefab.Icon = Picture(shop.transform, "Icon");
	}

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
		Activate(BuildEventSystem(), BuildCameras(), BuildRoots(), BuildOptions(true, true), BuildPlayerUI(), BuildStarMap(), BuildShipEditor());
	}

	// The player's UI: HUD (credits, engine and crew, turret groups and subsystems), context menu, modal dialog, loot
	// dialog, sector intro, warp panel, info tabs (ship, fleet, faction, expertise, station), shop, recruitment,
	// mission builder, tutorial.
	static GameObject BuildPlayerUI()
	{
		GameObject root = Root("Player UI");
		Transform t = root.transform;
		PlayerUI ui = root.AddComponent<PlayerUI>();
		root.AddComponent<SectorIntroEvent>();
		ui.Set("animator", root.AddComponent<Animator>());

		ui.Set("_contextMenu", BuildContextMenu(t));
		ui.Set("_modalDialog", BuildModalDialog(t));
		ui.Set("_lootDialog", BuildLootDialog(t));
		SectorIntroPanel intro = Panel(t, "Sector Intro").AddComponent<SectorIntroPanel>();
		Wiring.FillBlanks(intro);
		ui.Set("_sectorIntroPanel", intro);

		// HUD
		RectTransform hud = Rect(t, "HUD");
		Btn(hud, "Quick Save", ui.SaveHelper);
		Btn(hud, "Options", ui.OptionsHelper);
		Btn(hud, "Map", ui.OpenMap);
		Btn(hud, "Engines", ui.ToggleEngines);
		Btn(hud, "Info", ui.OpenInfoPanel);
		ui.Set("subsystemUIRoot", Rect(hud, "Subsystems"));
		ui.Set("subsystemControllerPrefab", subsystemControllerPrefab);
		ui.hullSSControl = SubsystemButton(Panel(hud, "Hull"), SubsystemUI.Op.None);
		ui.hullSSControl.DisableOnNull = false;
		ui.Set("turretRoot", Rect(hud, "Turret Groups"));
		ui.Set("turretControllerPrefab", turretControllerPrefab);
		ui.Set("CreditsLabel", Label(hud, "Credits"));
		ui.Set("CrewValue", Label(hud, "Crew"));
		RectTransform warp = Rect(t, "Warp Panel");
		ui.WarpingToLabel = Label(warp, "Warping To");
		Btn(warp, "Cancel Warp", ui.CancelWarp);
		Btn(Rect(t, "Dead"), "Back to Main Menu", ui.MainMenuHelper);

		// Info tabs
		RectTransform info = Rect(t, "Info");
		Toggle[] tabs = Radio(info, "Info Tabs", new[] { "My Ship", "My Fleet", "My Faction", "Expertise", "My Station" }, i => ui.infoTab = i);
		ui.MyShipToggle = tabs[0];
		ui.MyFleetToggle = tabs[1];
		ui.MyFactionToggle = tabs[2];
		ui.ExpertiseToggle = tabs[3];
		ui.MyStationToggle = tabs[4];
		ui.MyShipInfoPanel = Panel(info, "Ship Info").AddComponent<ShipInfoPanel>();
		Wiring.FillBlanks(ui.MyShipInfoPanel);
		ui.fleetEntryRoot = Rect(info, "Fleet");
		ui.fleetEntryPrefab = fleetEntryPrefab;
		ui.expEntryRoot = Rect(info, "Expertise Entries");
		ui.expEntryPrefab = expertiseEntryPrefab;
		ui.factionHeader = Label(info, "Faction Name");
		ui.factionDescription = Label(info, "Faction Description");
		Btn(info, "Close Info", () => ui.animState = 0);

		// Home station tab
		RectTransform station = Rect(info, "Station");
		ui.listPrefab = storedShipPrefab;
		ui.missionViewPrefab = missionViewPrefab;
		ui.boardingPrefab = Prefabs.boardingCraft;
		ui.sendCrewHomeInput = Field(station, "Crew To Send Home");
		Btn(station, "Send Crew Home", ui.SendCrewHome);
		ui.takeCrewInput = Field(station, "Crew To Take Out");
		ui.takeCrewButtons = new[] { Btn(station, "Take Out Crew", ui.TakeOutCrew), Btn(station, "Take Out Max Crew", ui.MaxTakeOutCrew) };
		ui.warpHomeButton = Btn(station, "Warp Home", ui.WarpHome);
		ui.buildShipyardButton = Btn(station, "Build Shipyard", ui.BuildShipyard).gameObject;
		ui.toBuildShipsButton = Btn(station, "Build Ships", ui.ToBuildShips).gameObject;
		Btn(station, "Move Station", ui.MoveStation);
		Btn(station, "Station Overview", () => ui.stationInfoTab = 1);
		Btn(station, "Stored Ships", () => ui.stationInfoTab = 2);
		Btn(station, "Missions", () => ui.stationInfoTab = 3);
		Btn(station, "New Research Mission", ui.NewResearchMission);
		Btn(station, "New Exploration Mission", ui.NewExplorationMission);

		// Shop, recruitment, missions
		Shop shop = Panel(t, "Shop").AddComponent<Shop>();
		shop.animator = shop.gameObject.AddComponent<Animator>();
		shop.entryPrefab = shopEntryPrefab;
		shop.entryRoot = Rect(shop.transform, "Shop Entries");
		shop.buySound = Sound(shop.transform, "Buy Sound");
		Btn(shop.transform, "Close Shop", shop.Close);
		Wiring.FillBlanks(shop);
		ui.shop = shop;

		RecruitmentUI recruitment = Panel(t, "Recruitment").AddComponent<RecruitmentUI>();
		recruitment.Slider = Sld(recruitment.transform, "Crew To Hire", 0f, 1f, v => recruitment.crewf = v);
		recruitment.recruitSound = Sound(recruitment.transform, "Recruit Sound");
		Btn(recruitment.transform, "Hire", recruitment.Hire);
		Btn(recruitment.transform, "Close Recruitment", recruitment.Close);
		Wiring.FillBlanks(recruitment);
		ui.recruitment = recruitment;

		MissionBuilder missions = Panel(t, "Mission Builder").AddComponent<MissionBuilder>();
		missions.listPrefab = missionShipPrefab;
		missions.startMissionButton = Btn(missions.transform, "Start Mission", missions.StartMission);
		Btn(missions.transform, "Cancel New Mission", missions.Cancel);
		Wiring.FillBlanks(missions);
		ui.missionBuilder = missions;

		GameObject tutorial = Panel(t, "Tutorial");
		Label(tutorial.transform, "Tutorial Text", "Steer with Pitch, Yaw and Roll, throttle with Engine Force. Open the map to pick a sector and warp there.");
		Btn(tutorial.transform, "Close Tutorial", ui.EndTutorial).onClick.AddListener(() => tutorial.SetActive(false));
		tutorial.SetActive(false);
		ui.TutorialStartObject = tutorial;

		Wiring.FillBlanks(ui);
		return root;
	}

	static ContextMenu BuildContextMenu(Transform parent)
	{
		GameObject go = Panel(parent, "Context Menu");
		ContextMenu menu = go.AddComponent<ContextMenu>();
		Transform t = go.transform;
		menu.animator = go.AddComponent<Animator>();
		menu.layerMask = WorldLayers;
		GameObject target = Panel(t, "Target");
		menu.targetAnimator = target.AddComponent<Animator>();
		menu.attachRect = target.AddComponent<AttachRect>();
		Transform tt = target.transform;
		menu.HeaderLabel = Btn(tt, "Header", menu.OnHeaderClick).GetComponentInChildren<Text>(true);
		menu.attachRect.cam = sceneCamera;
		menu.ssRoot = Rect(tt, "Target Subsystems");
		menu.ssTargeterPrefab = subsystemTargeterPrefab;
		Btn(tt, "Focus Fire", menu.FocusFire);
		Btn(tt, "Ignore", menu.ToggleIgnore);
		Btn(tt, "Stop Attack", menu.Stop);
		Btn(tt, "Stop Ally", menu.StopAlly);
		Btn(tt, "Stop All", menu.StopAll);
		Btn(tt, "Salvage", menu.Salvage);
		menu.SendHomeButton = Btn(tt, "Send Home", menu.SendAllyHome);
		menu.EditShipButton = Btn(tt, "Edit Ship", menu.EditShip);
		menu.BuildShipButton = Btn(tt, "Build Ship", menu.BuildShip);
		menu.OpenShopButton = Btn(tt, "Open Shop", menu.OpenShop);
		menu.OpenRecruitButton = Btn(tt, "Recruit Crew", menu.OpenRecruitment);
		menu.SystemWarpButton = Btn(tt, "System Warp", menu.SystemWarp);
		menu.SystemWarpLabel = menu.SystemWarpButton.GetComponentInChildren<Text>(true);
		menu.AttackModuleButton = Btn(tt, "Attack Module", menu.AttackModule);
		menu.FocusFireModuleButton = Btn(tt, "Focus Fire Module", menu.FocusFireModule);
		Btn(tt, "Edit Station", menu.EditStation);
		Btn(tt, "Start Mining Mission", menu.StartMiningMission);
		Btn(tt, "Salvage Wreck", menu.SalvageShipWreck);
		Wiring.FillBlanks(menu);
		return menu;
	}

	static ModalDialog BuildModalDialog(Transform parent)
	{
		GameObject go = Panel(parent, "Modal Dialog");
		ModalDialog dialog = go.AddComponent<ModalDialog>();
		dialog.animator = go.AddComponent<Animator>();
		dialog.buttonRoot = Rect(go.transform, "Choices");
		for (int i = 0; i < 5; i++)
		{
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
		dialog.Set("animator", go.AddComponent<Animator>());
		dialog.confirmButton = Btn(go.transform, "Next Item", dialog.NextItem);
		dialog.image = Picture(go.transform, "Item Image");
		Wiring.FillBlanks(dialog);
		return dialog;
	}

	// The star map (off until a game starts it): warp targeter, map cursor, the sector indicator and the trail of the
	// sectors visited; R2's WorldPrefabs.ConfigureStarMap adds its effects, sounds,
	// starting sun and world light.
	static GameObject BuildStarMap()
	{
		GameObject root = Root("Star Map");
		Transform t = root.transform;
		root.GetComponent<Canvas>().enabled = false;
		StarMap map = root.AddComponent<StarMap>();
		map.enabled = false;

		GameObject targeterGO = Panel(t, "Warp Targeter");
		targeterGO.AddComponent<Animator>();
		WarpTargeter targeter = targeterGO.AddComponent<WarpTargeter>();
		targeter.rect = (RectTransform)targeterGO.transform;
		targeter.infoRect = Rect(targeterGO.transform, "Sector Info");
		targeter.Name = Label(targeter.infoRect, "Sector Name");
		targeter.Faction = Label(targeter.infoRect, "Sector Faction");
		targeter.Description = Label(targeter.infoRect, "Sector Description");
		targeter.warpButton = Btn(targeterGO.transform, "Warp", targeter.Warp);
		targeter.scaledRoot = Wiring.Child(t, "Target Marker").transform;
		targeter.Set("localViewLabel", Btn(t, "Local View", targeter.ToggleLocalView).GetComponent<Image>());
		targeter.Set("localViewIcon", blankSprite).Set("galaxyViewIcon", blankSprite);
		Btn(t, "Center", targeter.Center);
		Btn(t, "Home", targeter.SelectHome);
		Btn(t, "Close Map", map.CloseHelper);
		map.warpTargeter = targeter;

		GameObject cursorGO = Wiring.Child(t, "Star Map Cursor", typeof(RectTransform));
		StarMapCursor cursor = cursorGO.AddComponent<StarMapCursor>();
		cursor.rect = (RectTransform)cursorGO.transform;
		cursor.anim = cursorGO.AddComponent<Animator>();
		cursor.nodeLayer = StarMapLayers;
		cursor.scaledRoot = Wiring.Child(cursorGO.transform, "Cursor Marker").transform;
		cursor.enabled = false;
		map.cursor = cursor;

		map.sectorIndicator = Rect(t, "Sector Indicator");
		MapSpaceIndicator trail = Wiring.Child(t, "Map Space Indicator").AddComponent<MapSpaceIndicator>();
		trail.line = trail.gameObject.AddComponent<LineRenderer>();
		map.mapSpaceIndicator = trail;

		WorldPrefabs.ConfigureStarMap(map);
		return root;
	}
}
