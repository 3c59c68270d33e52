/*
 * Holds the player's home station ship, the ships stored there and the missions attached to it.
 * Stored ships can be added, salvaged for credits, or warped to the player in exchange for station
 * crew, and each change rebuilds the stored-ships UI. Load places the station, plus an optional
 * shipyard, in front of the player, and Unload hides and detaches it. Serialize and LoadFromXML
 * save and rebuild the station ship, its crew, the shipyard flag, the storage and the missions.
 * LoadFromXML also creates the station object if none exists and registers it with the player.
 * MoveStationRoutine moves the encounter into the current sector after a 10-second effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

/// <summary>
/// Home station
/// </summary>
public class StationEncounter : Encounter
{
    /// <summary>
    /// The ship acting as the station; Init or LoadFromXML create it when it is unset.
    /// </summary>
    public Ship station;
    public FX stationWarpFX;    
    public int shipyardCost = 15000;
    public bool shipyard;

    /// <summary>
    /// Guards MoveStation against overlapping runs and ends the routine's loop once it is cleared.
    /// </summary>
    bool movingStation;

    [SerializeField]
    List<StoredShip> storedShips = new List<StoredShip>();

    [SerializeField]
    List<Mission> missions = new List<Mission>();

    public override string description
    {
        get
        {            
            return Player.playerFaction.name + " home station";
        }
    }
    #region Shipyard
    /// <summary>
    /// Returns a copy, so callers can iterate it while salvaging or warping ships out of storage.
    /// </summary>
    public List<StoredShip> GetStoredShips()
    {
        return new List<StoredShip>(storedShips);
    }
    public int shipCount {  get { return storedShips.Count; } }
    #endregion

    #region Missions
    public List<Mission> GetMissions()
    {
        return new List<Mission>(missions);
    }
    public int missionCount {  get { return missions.Count; } }
    #endregion

    /// <summary>
    /// Add a ship to storage
    /// </summary>
    /// <param name="ship"></param>
    public void AddShip(StoredShip ship)
    {
        // Every change to storage rebuilds the stored-ships UI.
        storedShips.Add(ship);
        Player.ui.BuildStoredShips();
    }

    /// <summary>
    /// Remove a ship from storage
    /// </summary>
    /// <param name="ship"></param>
    public void RemoveShip(StoredShip ship)
    {
        storedShips.Remove(ship);
        Player.ui.BuildStoredShips();
    }

    /// <summary>
    /// Store a ship by object
    /// </summary>
    /// <param name="ship"></param>
    public void StoreShip(Ship ship)
    {
        // Looks up the library entry by the ship's name and stores it in combat config; if no
        // entry matches, it only logs an error.
        var shipEntry = Game.shipLibrary.GetShipEntry(ship.name);

        if (shipEntry)
        {
            StoredShip storedShip = new StoredShip();
            storedShip.entry = shipEntry;
            storedShip.config = StoredShip.EStoredShipConfig.Combat;

            AddShip(storedShip);
        }
        else
        {
            Debug.LogError("Cannot store entry " + ship.name, ship);
        }
    }

    /// <summary>
    /// Salvage ship from storage
    /// </summary>
    /// <param name="storedShip"></param>
    public void SalvageShip(StoredShip storedShip)
    {
        // The Contains check means only ships actually in storage pay out; the credits equal the
        // prefab's salvageValueMax and go to the station controller's faction.
        if (storedShip != null && storedShips.Contains(storedShip))
        {
            station.controller.faction.credits += storedShip.entry.prefab.salvageValueMax;
            RemoveShip(storedShip);
        }
        else
        {
            Debug.LogError("Cannot salvage null!", this);
        }
    }

    /// <summary>
    /// Warp in a ship from stored ship list
    /// </summary>
    /// <param name="storedShip"></param>
    public void WarpShipToPlayer(StoredShip storedShip)
    {
        if (storedShip != null && storedShips.Contains(storedShip) && storedShip.entry)
        {
            // Needs station crew of at least the entry's minCrew and a player fleet below
            // maxShips; if either fails, it takes the error branch.
            if (station.GetCrew() >= storedShip.entry.minCrew && Player.instance.fleet.Count < Game.gameVars.maxShips)
            {
                // create the ship
                var ship = Instantiate(storedShip.entry.prefab);
                // setup ai and faction
                var npc = Utility.GetOrAddComponent<NPC>(ship);
                npc.aiActive = true;
                ship.transform.SetParent(Player.instance.transform.parent);
                // Places the ship in a random direction from the origin of the player's parent, at
                // twice the sum of both radii; for example, radii 20 and 10 give 60.
                ship.transform.localPosition = Random.onUnitSphere * (Player.playerShip.radius * 2f + ship.radius * 2f);
                ship.gameObject.SetActive(true);

                Player.instance.Capture(npc);

                // remove the required crew from the station
                station.RemoveCrew(ship.minCrew);

                ship.PlayWarpIn();

                // The entry is removed from storage only after the ship is live and captured.
                RemoveShip(storedShip);
            }
            else
            {
                Debug.LogError("Not enough crew to man this ship!", this);
                Game.library.error.Play();
            }
        }
        else
        {
            Debug.LogError("Cannot warp in null!", this);
        }
    }

    public override void OnPlayerReady()
    {
        base.OnPlayerReady();
        Player.ui.animState = 3;
        Player.ui.MyStationToggle.isOn = true;
    }

    public void AddMission(Mission m)
    {
        missions.Add(m);
        // Missions are parented to the encounter so they move with it.
        m.transform.SetParent(transform);
        Utility.ResetCoordinates(m.transform);
    }

    public void RemoveMission(Mission m)
    {
        missions.Remove(m);
    }

    public void SimulateMissions()
    {
        // Iterates a copy so the list can change during Simulate, and skips destroyed missions
        // through Unity's null check.
        var list = new List<Mission>(missions);

        foreach (var m in list)
        {
            if (m)
            {
                m.Simulate();
            }
        }
    }

    public override void Load()
    {
        base.Load();

        station.gameObject.SetActive(true);
        station.transform.SetParent(StarMap.sectorRoot);
        Utility.ResetCoordinates(station.transform);
        // The station goes along the player's forward at max(250, station radius + player radius),
        // so radii 300 and 50 give 350, and the result is snapped.
        station.transform.localPosition = Player.instance.transform.forward * Mathf.Max(250f, station.radius + Player.playerShip.radius);
        station.transform.localPosition = Utility.Snap(station.transform.localPosition);

        if (shipyard)
        {
            var sy = Instantiate(Game.library.shipyard);
            sy.transform.SetParent(StarMap.sectorRoot);
            // The shipyard is offset to the player ship's right by the station radius plus 1600.
            sy.transform.localPosition = station.transform.localPosition + Player.playerShip.transform.right * (station.radius + 100f + 1500f);
            sy.transform.localPosition = Utility.Snap(sy.transform.localPosition);

            // The message matches the current warp state, so the new shipyard starts in the same
            // state as the rest of the sector.
            if (StarMap.warping)
            {
                sy.BroadcastMessage("OnPlayerWarpBegin");
            }
            else
            {
                sy.BroadcastMessage("OnPlayerWarpExit");
            }

            // Unload clears this reference.
            ShipEditor.instance.shipyard = sy;
        }
    }

    public override void Unload()
    {
        base.Unload();
        station.gameObject.SetActive(false);
        station.transform.SetParent(null);
        ShipEditor.instance.shipyard = null;
    }

    public override XmlElement Serialize(XmlDocument doc)
    {
        var root = base.Serialize(doc);

        // The station ship is saved under "Ship", with crew and the shipyard flag as attributes;
        // storage and mission entries that serialize to null are skipped.
        var shipElem = root.AppendChild(doc.CreateElement("Ship")) as XmlElement;
        station.SaveToXml(shipElem);
        root.SetAttribute("crew", station.GetCrew().ToString());
        root.SetAttribute("shipyard", shipyard.ToString());
        // storage
        var storedShipsRoot = root.AppendChild(doc.CreateElement("StoredShips")) as XmlElement;
        foreach (var s in storedShips)
        {
            var storedShipElem = s.Serialize(doc);
            if (storedShipElem != null)
            {
                storedShipsRoot.AppendChild(storedShipElem);
            }
        }
        // missions
        var missionsRoot = root.AppendChild(doc.CreateElement("Missions")) as XmlElement;
        foreach (var m in missions)
        {
            var mElem = m.Serialize(doc);
            if (mElem != null)
            {
                missionsRoot.AppendChild(mElem);
            }
        }

        return root;
    }

    public override void LoadFromXML(XmlElement elem)
    {
        base.LoadFromXML(elem);

        showMarker = true;

        // Unity's bool overload is true here when the station is unassigned or destroyed. It then
        // builds a blank ship with a station controller and a fleet in the player faction.
        if (station == false)
        {
            station = Instantiate(Game.library.shipPrefab);
            Utility.GetOrAddComponent<StationController>(station);

            // create a station fleet
            var fleet = new Fleet();
            fleet.faction = Player.playerFaction;
            station.controller.fleet = fleet;
        }

        shipyard = bool.Parse(elem.GetAttribute("shipyard"));
        var shipElem = elem.SelectSingleNode("Ship") as XmlElement;
        // Runs the same order as Init: load, OnEditEnd, then ToStation.
        station.LoadFromXml(shipElem);
        station.OnEditEnd();
        station.ToStation();

        // The trail colour falls back to red when there is no player faction.
        station.engineCore.SetTrailColor(Player.playerFaction ? Player.playerFaction.color : Color.red);

        station.SetCrew(int.Parse(elem.GetAttribute("crew")));
        Player.instance.Capture(station.controller);
        Player.stationEncounter = this;

        // Stays hidden until Load activates it.
        station.gameObject.SetActive(false);

        var storedShipsRoot = elem.SelectSingleNode("StoredShips") as XmlElement;
        foreach (var n in storedShipsRoot.SelectNodes("StoredShip"))
        {
            StoredShip storedShip = new StoredShip();
            // Entries that fail to load are logged and skipped.
            if (storedShip.LoadFromXml(n as XmlElement))
            {
                storedShips.Add(storedShip);
            }
            else
            {
                Debug.LogError("Could not load stored ship data", this);
            }
        }
        // missions
        var missionsRoot = elem.SelectSingleNode("Missions") as XmlElement;

        if (missionsRoot != null)
        {
            foreach (var n in missionsRoot.SelectNodes("Mission"))
            {
                var mElem = n as XmlElement;
                // get the mission type, spawn a new one from library and let it initialize itself
                var prefabName = mElem.GetAttribute("prefabName");
                // Each mission is instantiated from the library prefab with the saved name;
                // unknown names are skipped without a log.
                var mission = WorldBuilder.instance.missions.Find(x => x.name == prefabName);

                if (mission)
                {
                    mission = Instantiate(mission);
                    mission.LoadFromXml(mElem);
                    missions.Add(mission);
                    mission.transform.SetParent(transform);
                    Utility.ResetCoordinates(mission.transform);
                }
            }
        }
        else
        {
            Debug.LogError("Missing mission root", this);
        }
    }

    /// <summary>
    /// Replaces any existing station with a new instance of the given prefab, set up as a
    /// player-owned station in the current sector.
    /// </summary>
    public void Init(ShipLibraryEntry prefab)
    {
        if (station)
        {
            Destroy(station.gameObject);
        }

        var newStation = Instantiate(prefab.prefab);
        var stationController = Utility.GetOrAddComponent<StationController>(newStation);
        newStation.transform.SetParent(StarMap.sectorRoot);
        Utility.ResetCoordinates(newStation.transform);

        newStation.OnEditEnd();
        newStation.ToStation();
        newStation.gameObject.SetActive(true);
        // Removes Unity's "(Clone)" suffix from the instance name.
        newStation.name = newStation.name.Replace("(Clone)", string.Empty);

        // create a station fleet
        var fleet = new Fleet();
        newStation.controller.fleet = fleet;

        Player.instance.Capture(stationController);
        // Puts the encounter at the station radius on every axis; radius 100 gives (100, 100,
        // 100).
        transform.localPosition = newStation.radius * Vector3.one;

        station = newStation;
        Player.stationEncounter = this;

        // Uses the same placement formula as Load.
        station.transform.localPosition = Player.instance.transform.forward * Mathf.Max(250f, station.radius + Player.playerShip.radius);
    }

    #region Station copy
    public void MoveStation()
    {
        if (!movingStation)
        {
            StartCoroutine(MoveStationRoutine());
        }
    }

    public IEnumerator MoveStationRoutine()
    {
        movingStation = true;
        // The cost is deducted as soon as the move starts.
        Player.instance.credits -= Game.gameVars.starterStationCost;
        // prevent warping while we're going
        StarMap.instance.canWarp = false;
        StarMap.Close();
        Player.instance.enabled = false;
        var enginesWereActive = Player.playerShip.enginesActive;
        Player.playerShip.enginesActive = false;
        var newStationLocalPos = Player.instance.transform.forward * Mathf.Max(250f, station.radius + Player.playerShip.radius);
        newStationLocalPos = Utility.Snap(newStationLocalPos);

        var fx = Instantiate(stationWarpFX);
        fx.transform.SetParent(StarMap.sectorRoot);
        fx.transform.position = newStationLocalPos;
        fx.transform.localScale = station.radius * Vector3.one;
        fx.Play();

        // The effect is destroyed after 20 seconds, which outlasts the 10-second move.
        Destroy(fx.gameObject, 20f);

        var t = 0f;
        var tMax = 10f; // swap to new station after this timer

        while (movingStation)
        {
            // Time builds up each frame. Once past tMax, Load places the station in front of the
            // player and the encounter moves into the current sector.
            t += Time.deltaTime;

            if (t > tMax)
            {
                Load();

                Cameras.instance.Flash(1f);
                Cameras.mouseOrbit.MaxShake();

                // The old sector is read before reparenting, so both the old and the new system
                // refresh their quest markers.
                var prevSector = sector;
                transform.SetParent(StarMap.sector.transform);
                Utility.ResetCoordinates(transform);

                prevSector.system.RefreshQuestMarkers();
                sector.system.RefreshQuestMarkers();

                movingStation = false;
            }

            yield return new WaitForEndOfFrame();
        }

        // Restores control, engines and warping after the move completes.
        Player.instance.enabled = true;
        Player.playerShip.enginesActive = enginesWereActive;
        StarMap.instance.canWarp = true;

        yield return null;
    }
    #endregion
}
