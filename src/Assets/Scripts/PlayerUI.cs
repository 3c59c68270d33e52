/*
 * Drives the player's in-game HUD and info screens from one Animator, whose integer parameters
 * State, Info Tab and Station Info Tab pick the visible panel. The setters of those properties
 * also rebuild the chosen panel's contents. List panels are rebuilt by clearing a root and
 * instantiating one prefab per entry at fixed vertical steps. Station actions move crew between
 * the player's ship and the home station, spawn pooled boarding craft to show the transfer, and
 * buy a shipyard with credits. Update refreshes the engine, crew and credit gauges each frame and
 * sends the UI back to state 0 on Cancel.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class PlayerUI : MonoBehaviour {
    /// <summary>
    /// Returns the reference Awake stores in Game.playerUI, so it stays null until this component
    /// has woken.
    /// </summary>
    public static PlayerUI instance { get { return Game.playerUI; } }

    public List<SubsystemUI> subsystemControls = new List<SubsystemUI>();
    public List<TurretGroupUI> turretControls = new List<TurretGroupUI>();
    
    Faction faction { get { return Player.playerFaction; } }
    Player player { get { return Player.instance; } }
    Player controller { get { return Player.instance; } }
    Ship ship { get { return Player.playerShip; } }

    [SerializeField]
    ContextMenu _contextMenu;
    public ContextMenu contextMenu { get { return _contextMenu; } }

    [SerializeField]
    ModalDialog _modalDialog;
    public ModalDialog modalDialog { get { return _modalDialog; } }

    [SerializeField]
    LootDialog _lootDialog;
    public LootDialog lootDialog { get { return _lootDialog; } }

    [SerializeField]
    SectorIntroPanel _sectorIntroPanel;
    public SectorIntroPanel sectorIntroPanel { get { return _sectorIntroPanel; } }

    [SerializeField]
    Animator animator;
    public Animator anim { get { return animator; } }

    /// <summary>
    /// Writing State also prepares the new screen: 0 enables the context menu, and 3 re-applies the
    /// current info tab so that tab's content is rebuilt.
    /// </summary>
    public int animState {
        get { return animator.GetInteger("State"); }
        set {
            animator.SetInteger("State", value);
            switch (value) {
            case 0: // context menu
                ContextMenu.instance.enabled = true;
                break;
            case 3: // info tab
                infoTab = infoTab;
                break;
            }
        }
    }

    public bool visible {
        get { return animator.GetBool("Visible"); }
        // Assigning both tab properties to themselves reruns their setters, so the info and
        // station panels are refreshed whenever visibility changes.
        set { animator.SetBool("Visible", value); ContextMenu.instance.visible = value; infoTab = infoTab; stationInfoTab = stationInfoTab; }
    }

    /// <summary>
    /// Unlike the other tab setters, this one tolerates a missing animator. Tabs 0 to 4 each
    /// rebuild their own content, and any other value only writes the parameter.
    /// </summary>
    public int infoTab {
        get { return animator.GetInteger("Info Tab"); }
        set {
            if (animator) {
                animator.SetInteger("Info Tab", value);
            }

            switch (value) {
            case 0: // player info
                MyShipInfoPanel.target = ship;
                break;
            case 1: // fleet
                player.RefreshFleet();
                break;
            case 2: // faction
                BuildFactionPanel();
                break;
            case 3: // expertise
                BuildExpertisePanel();
                break;
            case 4: // station
                BuildStationPanel();
                break;
            }            
        }
    }

    [Header("Player Info")]
    public Toggle MyShipToggle;
    public Toggle MyFleetToggle;
    public Toggle MyFactionToggle;
    public Toggle ExpertiseToggle;
    public Toggle MyStationToggle;
    public ShipInfoPanel MyShipInfoPanel;
    public MissionBuilder missionBuilder;

    /// <summary>
    /// Write-only: true makes the first four tab toggles clickable and false locks them, while the
    /// station toggle is left as it is.
    /// </summary>
    public bool infoTabLocked {
        set {
            MyShipToggle.interactable = value;
            MyFleetToggle.interactable = value;
            MyFactionToggle.interactable = value;
            ExpertiseToggle.interactable = value;
        }
    }

    [Header("Expertise Panel")]
    public RectTransform expEntryRoot;
    public ExpertiseEntry expEntryPrefab;

    [Header("Fleet Panel")]
    public RectTransform fleetEntryRoot;
    public FleetShipEntry fleetEntryPrefab;

    [Header("Shop & Recruitment")]
    public Shop shop;
    public RecruitmentUI recruitment;

    [Header("Faction Panel")]
    public Text factionHeader;
    public Text factionDescription;

    [Header ("Station Panel")]
    public RectTransform AvailableShipsRoot;
    public RectTransform ActiveMissionsRoot;
    public Text StationCostLabel;
    public Text HomeSectorLabel;
    public Text CurrentCrewLabel;
    public Text CurrentMissionsLabel;
    public Text CurrentShipsLabel;
    public Text WarpingToLabel;
    

    public StoredShipView listPrefab;
    public MissionView missionViewPrefab;

    public InputField sendCrewHomeInput;
    public BoardingCraft boardingPrefab;

    public InputField takeCrewInput;
    public Button[] takeCrewButtons = new Button[0];

    public Button warpHomeButton;

    public GameObject buildShipyardButton;
    public GameObject toBuildShipsButton;

    [Header ("Warnings")]
    public GameObject WarpCoreHPWarning;
    public GameObject CrewWarning;

    [Header("Tutorial")]
    public GameObject TutorialStartObject;

    /// <summary>
    /// Lists unlocked turrets, then subsystems, then upgrades, each sorted by name. Entries stack
    /// downward 42 units apart, with an extra 42-unit gap between groups; for example, two turrets
    /// and one subsystem put the turrets at 0 and -42 and the subsystem at -126.
    /// </summary>
    public void BuildExpertisePanel() {
        var expIndex = 0f;

        Utility.DestroyChildren(expEntryRoot);

        var turrets = player.faction.GetUnlockedTurrets().OrderBy(t => t.name);
        foreach (var t in turrets) {
            var entry = Instantiate(expEntryPrefab);
            entry.transform.SetParent(expEntryRoot);
            entry.transform.localPosition = new Vector3(0f, expIndex, 0f);
            entry.item = t.item;

            expIndex -= 42f;
        }

        expIndex -= 42f;

        var subsystems = player.faction.GetUnlockedSubsystems().OrderBy(t => t.name);
        foreach (var t in subsystems) {
            var entry = Instantiate(expEntryPrefab);
            entry.transform.SetParent(expEntryRoot);
            entry.transform.localPosition = new Vector3(0f, expIndex, 0f);
            entry.item = t.item;

            expIndex -= 42f;
        }

        expIndex -= 42f;

        var ups = player.faction.GetUnlockedUpgrades().OrderBy(t => t.name);
        foreach (var t in ups) {
            var entry = Instantiate(expEntryPrefab);
            entry.transform.SetParent(expEntryRoot);
            entry.transform.localPosition = new Vector3(0f, expIndex, 0f);
            entry.item = t.item;

            expIndex -= 42f;
        }
    }

    /// <summary>
    /// Uses the same stacking as the expertise list, with one entry per allied ship placed 48 units
    /// apart; the root's size is not changed here.
    /// </summary>
    public void BuildFleetPanel() {
        var expIndex = 0f;

        Utility.DestroyChildren(fleetEntryRoot);

        var fleet = player.allies;
        for (int i = 0; i < fleet.Count; i++) {
            var entry = Instantiate(fleetEntryPrefab);
            entry.transform.SetParent(fleetEntryRoot);
            entry.transform.localPosition = new Vector3(0f, expIndex, 0f);
            entry.ship = fleet[i];

            expIndex -= 48f;
        }
    }

    /// <summary>
    /// Both labels are optional. The description's rect is grown to its text's preferred height
    /// plus 48, so long descriptions fit.
    /// </summary>
    public void BuildFactionPanel() {
        if (factionHeader) {
            factionHeader.text = faction.name;
        }
        if (factionDescription) {
            factionDescription.text = faction.GetMetadataDescription();
            factionDescription.rectTransform.sizeDelta = new Vector2(factionDescription.rectTransform.sizeDelta.x, factionDescription.preferredHeight + 48f);
        }
    }

    public void CancelWarp() {
        Player.instance.warpTarget = null;
    }


    /// <summary>
    /// Picks station tab 1 when the player has a station encounter and tab 0 otherwise, leaving the
    /// stationInfoTab setter to fill the labels.
    /// </summary>
    public void BuildStationPanel() {
        if (Player.stationEncounter) {
            stationInfoTab = 1;
        } else {
            stationInfoTab = 0;
        }
    }


    /// <summary>
    /// Orders missions by steps left, then by name, and places them 48 units apart. The root is
    /// sized one row taller than the entries, so three missions give a height of (3 + 1) × 48 =
    /// 192.
    /// </summary>
    public void BuildMissions() {
        Utility.DestroyChildren(ActiveMissionsRoot);
        var missionIndex = 0;
        var activeMissions = Player.stationEncounter.GetMissions().OrderBy(x => x.stepsLeft).ThenBy(x => x.name);
        foreach (var mission in activeMissions) {
            var entry = Instantiate(missionViewPrefab);
            entry.transform.SetParent(ActiveMissionsRoot);
            entry.transform.localPosition = new Vector3(0f, missionIndex * -48);
            entry.mission = mission;
            missionIndex++;
        }
        ActiveMissionsRoot.sizeDelta = new Vector2(ActiveMissionsRoot.sizeDelta.x, (missionIndex + 1) * 48);
    }

    public void BuildStoredShips() {
        Utility.DestroyChildren(AvailableShipsRoot);
        var shipIndex = 0;
        // Orders ships by minimum crew, then by name, and uses the same row spacing and sizing
        // rule as BuildMissions.
        var storedShips = Player.stationEncounter.GetStoredShips().OrderBy(x => x.entry.minCrew).ThenBy(x => x.entry.name);
        foreach (var storedShip in storedShips) {
            var entry = Instantiate(listPrefab);
            entry.transform.SetParent(AvailableShipsRoot);
            entry.transform.localPosition = new Vector3(0f, shipIndex * -48);
            entry.storedShip = storedShip;
            shipIndex++;
        }
        AvailableShipsRoot.sizeDelta = new Vector2(AvailableShipsRoot.sizeDelta.x, (shipIndex + 1) * 48);
    }

    public void MoveStation() {
        // On success the station panel is rebuilt to show the new home; on failure only the error
        // sound plays.
        if (Player.instance.MoveStation()) {
            BuildStationPanel(); // update it
        } else {
            Game.library.error.Play();
        }
    }
    // Ship Library
    public void ToBuildShips() {
        stationInfoTab = 2;
        Game.shipLibrary.visible = true;
        Game.shipLibrary.op = ShipLibrary.ShipLibraryOp.Build;
    }


    /// <summary>
    /// Tab 0 hides the ship library, 1 fills the station summary labels, 2 rebuilds the stored
    /// ships and 3 rebuilds the missions. Tabs 1 to 3 expect Player.stationEncounter to be set.
    /// </summary>
    public int stationInfoTab {
        get { return animator.GetInteger("Station Info Tab"); }
        set {
            animator.SetInteger("Station Info Tab", value);
            if (value == 0) {
                Game.shipLibrary.visible = false;

            } else if (value == 1) {
                Game.shipLibrary.visible = false;
                HomeSectorLabel.text = Player.stationEncounter.sector.fullName;
                CurrentCrewLabel.text = Player.stationEncounter.station.GetCrew().ToString() + " / " + Player.stationEncounter.station.maxCrew.ToString();
                CurrentMissionsLabel.text = Player.stationEncounter.missionCount.ToString();
                CurrentShipsLabel.text = Player.stationEncounter.shipCount.ToString();
                // The shipyard and warp-home controls are updated only when a current sector
                // exists. The build button shows only at home without a shipyard, and warping home
                // is enabled only from another sector.
                if (StarMap.sector) {
                    buildShipyardButton.SetActive(StarMap.sector == Player.stationEncounter.sector && !Player.stationEncounter.shipyard);
                    toBuildShipsButton.SetActive(Player.stationEncounter.shipyard);
                    warpHomeButton.interactable = StarMap.sector != Player.stationEncounter.sector;
                }
            } else if (value == 2) {
                BuildStoredShips();
            } else if (value == 3) { // build missions
                Game.shipLibrary.visible = false;
                BuildMissions();
            }
        }
    }

    /// <summary>
    /// Moves the typed number of crew from the ship to the station, but only if the ship keeps more
    /// than its minimum. For example, with 30 crew and a minimum of 10, sending 19 leaves 11 and
    /// succeeds, while 20 fails. Text that does not parse does nothing.
    /// </summary>
    public void SendCrewHome() {
        var shouldSend = 0;
        if (int.TryParse(sendCrewHomeInput.text, out shouldSend)) {
            if (shouldSend >= 0 && Player.playerShip.GetCrew() - shouldSend > Player.playerShip.minCrew) {
                Player.playerShip.RemoveCrew(shouldSend);
                Player.stationEncounter.station.AddCrew(shouldSend);
                BuildStationPanel();
                // lots of little boarding crafts for each person heading home
                var numLeft = shouldSend;
                var maxPerCraft = 10;
                // Splits the crew into craft of at most ten, so 25 crew launch craft carrying 10,
                // 10 and 5.
                while (numLeft > 0) {
                    var pos = Player.playerShip.hull.GetRandomPointOnSurface();
                    var dir = pos - Player.playerShip.transform.position;
                    var craft = Pool.Pop(boardingPrefab.gameObject, pos, Quaternion.LookRotation(dir.normalized)).GetComponent<BoardingCraft>();
                    craft.transform.SetParent(Player.playerShip.transform.root);
                    craft.origin = Player.playerShip;
                    craft.startPos = craft.transform.position;
                    craft.lastPos = craft.startPos;
                    craft.startRot = craft.transform.localRotation;
                    craft.time = 0f;
                    craft.crew = Mathf.Max(1, Mathf.Min(maxPerCraft, numLeft));
                    numLeft -= craft.crew;

                    // If the station is in another sector, the craft heads in that sector's
                    // direction and warps out. Otherwise it targets a random station hull part and
                    // is destroyed after maxTime.
                    if (Player.stationEncounter.sector != StarMap.sector) {
                        craft.targetDir = (Player.stationEncounter.sector.transform.position - StarMap.sector.transform.position).normalized;
                        craft.targetRot = Quaternion.LookRotation(craft.targetDir);
                        craft.PlayWarpOut(craft.maxTime);
                    } else {
                        craft.targetShip = Player.stationEncounter.station;
                        craft.target = Utility.GetRandom(Player.stationEncounter.station.hullParts).transform;
                        Destroy(craft.gameObject, craft.maxTime);
                    }
                }
            } else {
                // On an invalid amount, the input is reset to the most that can be sent while
                // keeping one above the minimum, and never below zero; 30 crew with a minimum of
                // 10 suggests 19.
                sendCrewHomeInput.text = Mathf.Max(Player.playerShip.GetCrew() - Player.playerShip.minCrew - 1, 0).ToString();
                Game.library.error.Play();
            }
        }
    }
    /// <summary>
    /// Moves crew from the station to the ship. The amount must fit both the ship's free space and
    /// the station's crew; for example, a ship at 40 of 50 with a station holding 6 allows at most
    /// 6.
    /// </summary>
    public void TakeOutCrew() {
        var shouldSend = 0;
        if (int.TryParse(takeCrewInput.text, out shouldSend)) {
            var makeRoom = Player.playerShip.maxCrew - Player.playerShip.GetCrew();
            var stationCrew = Player.stationEncounter.station.GetCrew();
            if (shouldSend >= 0 && shouldSend <= makeRoom && shouldSend <= stationCrew) {
                // The check above keeps shouldSend within the free space, so overflow works out to
                // zero and the ship gains the full amount.
                var overflow = Mathf.Max(0, Player.playerShip.GetCrew() + shouldSend - Player.playerShip.maxCrew);
                Player.playerShip.AddCrew(shouldSend - overflow);
                Player.stationEncounter.station.RemoveCrew(shouldSend);
                BuildStationPanel();
                // lots of little boarding crafts for each person heading to the ship
                var numLeft = shouldSend;
                var maxPerCraft = 10;
                while (numLeft > 0) {
                    // Craft appear from the station's direction, about three ship radii from the
                    // player with random scatter. When the station is in this sector, they start
                    // on its hull instead.
                    var dir = -(Player.stationEncounter.sector.transform.position - StarMap.sector.transform.position).normalized;
                    var pos = Player.instance.transform.position + dir * Player.playerShip.radius * 3f + Random.insideUnitSphere * Player.playerShip.radius;
                    // if we're in the same sector, then just have it originate from the station
                    if (Player.stationEncounter.sector == StarMap.sector) {
                        pos = Player.stationEncounter.station.hull.GetRandomPointOnSurface();
                    }

                    var craft = Pool.Pop(boardingPrefab.gameObject, pos, Quaternion.LookRotation(dir.normalized)).GetComponent<BoardingCraft>();
                    craft.transform.SetParent(Player.playerShip.transform.root);
                    craft.origin = Player.playerShip;
                    craft.startPos = craft.transform.position;
                    craft.lastPos = craft.startPos;
                    craft.startRot = craft.transform.localRotation;
                    craft.time = 0f;
                    craft.crew = Mathf.Max(1, Mathf.Min(maxPerCraft, numLeft));
                    numLeft -= craft.crew;

                    // Craft from another sector play a warp-in. Every craft then flies to a random
                    // hull part of the player's ship and is destroyed after maxTime.
                    if (Player.stationEncounter.sector != StarMap.sector) {
                        craft.PlayWarpIn();
                    }
                    craft.targetShip = Player.playerShip;
                    craft.target = Utility.GetRandom(Player.playerShip.hullParts).transform;
                    Destroy(craft.gameObject, craft.maxTime);
                }
                takeCrewInput.text = "0";
            } else {
                Debug.Log(shouldSend);
                Debug.Log(stationCrew);
                Debug.Log(makeRoom);
                var maxCanTake = Mathf.Min(makeRoom, stationCrew);
                // Clamps the input into the range the ship and station allow before the error
                // sound plays.
                takeCrewInput.text = Mathf.Clamp(shouldSend, 0, maxCanTake).ToString();
                Game.library.error.Play();
            }
        }
    }

    /// <summary>
    /// Fills the input with the largest amount the ship and station allow, then runs TakeOutCrew
    /// with it.
    /// </summary>
    public void MaxTakeOutCrew() {
        Debug.Log("maxing out take out crew");
        var heNeeds = Player.playerShip.maxCrew - Player.playerShip.GetCrew();
        var heCanTake = Mathf.Min(heNeeds, Player.stationEncounter.station.GetCrew());
        takeCrewInput.text = heCanTake.ToString();
        TakeOutCrew();
    }

    public void WarpHome() {
        Player.instance.warpTarget = Player.stationEncounter.sector;
    }
    public void NewResearchMission() {
        // Clones the first mission template whose exact type is ResearchMission and hands the copy
        // to the mission builder; the next method does the same for ExplorationMission.
        var mission = Instantiate(WorldBuilder.instance.missions.Find(x => x.GetType() == typeof(ResearchMission))) as ResearchMission;
        missionBuilder.Init(mission);
    }
    public void NewExplorationMission() {
        var mission = Instantiate(WorldBuilder.instance.missions.Find(x => x.GetType() == typeof(ExplorationMission))) as ExplorationMission;
        missionBuilder.Init(mission);
    }

    public void BuildShipyard() {
        // Requires no existing shipyard and enough credits. The cost is deducted and the flag set
        // even when no shipyard object is spawned.
        if (!Player.stationEncounter.shipyard && Player.instance.credits >= Player.stationEncounter.shipyardCost) {
            Cameras.instance.Flash(1f);
            Player.instance.credits -= Player.stationEncounter.shipyardCost;
            Player.stationEncounter.shipyard = true;
            // The shipyard object is spawned only in the home sector. It sits beside the station,
            // offset along the player ship's right axis by the station radius plus 100, snapped,
            // and is told the current warp state so it starts in the matching mode.
            if (StarMap.sector == Player.stationEncounter.sector) {
                var shipyard = Instantiate(Game.library.shipyard);
                shipyard.transform.SetParent(StarMap.sectorRoot);
                shipyard.transform.localPosition = Player.stationEncounter.station.transform.localPosition + Player.playerShip.transform.right * (Player.stationEncounter.station.radius + 100f);
                shipyard.transform.localPosition = Utility.Snap(shipyard.transform.localPosition);
                if (StarMap.warping) {
                    shipyard.BroadcastMessage("OnPlayerWarpBegin");
                } else {
                    shipyard.BroadcastMessage("OnPlayerWarpExit");
                }
                ShipEditor.instance.shipyard = shipyard;
            }
            BuildStationPanel();
        } else {
            Game.library.error.Play();
        }
    }

    /// <summary>
    /// Rebuilds the HUD controls for the current ship: one control plus one numbered widget per
    /// turret group, then one control per subsystem. The hull is excluded from that loop because it
    /// uses the fixed hullSSControl.
    /// </summary>
    public void BuildUI() {
        var turretIndex = 0;
        var turretFlip = 0;
        // Build turret UI
        Utility.DestroyChildren(Roots.instance.turretWidgets);

        Utility.DestroyChildren(turretRoot);
        turretControls.Clear();
        var widgetCounter = 0;
        foreach (var turretGroup in ship.turretGroups) {
            // Empty groups and groups whose first turret is anti-missile get no control.
            if (turretGroup.turrets.Count > 0 && turretGroup.turrets[0].turret.turretType != ETurretType.Anti_Missile) {
                var groupUI = Instantiate(turretControllerPrefab);
                groupUI.group = turretGroup;
                groupUI.transform.SetParent(turretRoot);
                groupUI.transform.localPosition = new Vector3(turretIndex * 36, turretFlip * 36, 0f);
                groupUI.transform.localScale = Vector3.one;
                turretControls.Add(groupUI);

                var widget = Instantiate(Game.library.turretGroupWidget);
                widget.group = turretGroup;
                // Widgets are numbered from 1 in the order their groups appear.
                widget.index = widgetCounter + 1;
                widget.transform.SetParent(Roots.instance.turretWidgets);
                widget.transform.localScale = Vector3.one;
                groupUI.widget = widget;
                turretGroup.ui = groupUI;

                turretIndex++;
                widgetCounter++;
                // Turret controls wrap after every 20 groups into a new row 36 units lower, so the
                // 21st group goes to (0, -36).
                if (turretIndex == 20) {
                    turretIndex = 0;
                    turretFlip--;
                }

            }
        }

        // Build subsystem ui
        hullSSControl.subsystem = Player.playerShip.hull;
        turretIndex = 0;
        Utility.DestroyChildren(subsystemUIRoot);
        subsystemControls.Clear();
        // Required and optional subsystems are combined and null entries are skipped. Because the
        // index counts down, controls run leftward 40 units apart.
        var subsystems = new List<Subsystem>();
        subsystems.AddRange(ship.subsystems);
        subsystems.AddRange(ship.optionalSubsystems);
        foreach (var subsystem in subsystems) {
            if (subsystem && subsystem != ship.hull) {
                var ssRoot = Instantiate(subsystemControllerPrefab);
                ssRoot.subsystem = subsystem;
                ssRoot.transform.SetParent(subsystemUIRoot);
                ssRoot.transform.localPosition = new Vector3(turretIndex * 40, 0f, 0f);
                ssRoot.transform.localScale = Vector3.one;
                subsystemControls.Add(ssRoot);
                turretIndex--;
            }
        }
    }
    // Subsystems
    [SerializeField]
    RectTransform subsystemUIRoot;
    [SerializeField]
    SubsystemUI subsystemControllerPrefab;

    public SubsystemUI hullSSControl;

    // Turrets
    [SerializeField]
    RectTransform turretRoot;
    [SerializeField]
    TurretGroupUI turretControllerPrefab;

    // Top corner vars
    [SerializeField]
    Image EngineFill;
    [SerializeField]
    Image EngineFillRecover;
    [SerializeField]
    Image CrewFill;
    [SerializeField]
    Text CrewValue;
    [SerializeField]
    Image CrewFillRecover;
    [SerializeField]
    Text CreditsLabel;

    void Awake() {
        Game.playerUI = this;
    }

    void Update() {

        if (ship) {
            if (faction) {
                CreditsLabel.text = faction.credits.ToString();
            }
            // The main fill shows the lower of the current and requested top speed, and the
            // recover fill shows the current top speed, both as fractions of the full-health top
            // speed.
            EngineFill.fillAmount = Mathf.Min(ship.maxSpeed, ship.maxSpeedRequested) / ship.maxSpeedAtFullHealth;
            EngineFillRecover.fillAmount = ship.maxSpeed / ship.maxSpeedAtFullHealth;
            CrewFill.fillAmount = ship.crewPercent;
            CrewFillRecover.fillAmount = ship.recoverableCrewPercent;
            CrewValue.text = ship.GetCrew().ToString();
            // The warnings show at or below 15% warp core health and 10% crew.
            WarpCoreHPWarning.SetActive(ship.warpCore.HPPercent <= 0.15f);
            CrewWarning.SetActive(ship.crewPercent <= 0.10f);
        }

        // Cancel returns states 1 to 3 to state 0; other states ignore it.
        if (Input.GetButtonDown("Cancel")) {
            switch (animState) {
            case 1:
            case 2:
            case 3:
                animState = 0;
                break;
            }
        }
    }

    /// <summary>
    /// Resets the HUD to state 0 and tells everything under the current sector and under the sector
    /// root that the player is ready, without requiring a receiver.
    /// </summary>
    void PlayerReady() {
        animState = 0;
        StarMap.sector.BroadcastMessage("OnPlayerReady", SendMessageOptions.DontRequireReceiver);
        StarMap.sectorRoot.BroadcastMessage("OnPlayerReady", SendMessageOptions.DontRequireReceiver);
    }

    public void StartTutorial() {
        TutorialStartObject.SetActive(true);
    }



    public void EndTutorial() {
        
    }

    public void SaveHelper() {
        Game.Save();
    }

    public void OptionsHelper() {
        // Hides the HUD before showing the options screen.
        visible = false;
        Options.instance.Show();
    }

    public void MainMenuHelper() {
        Game.instance.ToMainMenu();
    }

    public void OpenInfoPanel() {
        // State 3 is the info screen, and its setter refreshes the current info tab.
        animState = 3;
    }

    public void OpenMap() {
        StarMap.instance.OpenHelper();
    }
    public void ToggleEngines() {
        player.ship.enginesActive = !player.ship.enginesActive;
    }
}
