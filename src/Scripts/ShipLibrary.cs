/*
 * Keeps a catalogue of ship and station entries loaded from ".ship" files in default, user and
 * downloaded directories, and drives the library panel that shows them. Init clears everything,
 * collects each source through AddLibraryEntry, which sorts every loaded entry into ships or
 * stations by whether its prefab has engines, then loads screenshots over time and sends Steam UGC
 * queries for the user's published and subscribed items. Selection and the waiting flag share the
 * animator's "State" integer: 0 with nothing selected, 1 with a selection, 2 while a Steam query
 * is pending. The source filter and the show toggles combine in UpdateVisibleEntries to switch
 * entry GameObjects on or off. The static GetShips and GetRandomShips spend a budget on entries to
 * build a fleet list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class ShipLibrary : MonoBehaviour
{
    /// <summary>
    /// The op setter activates the button that matches the value and hides the other two, so None
    /// hides all three.
    /// </summary>
    public enum ShipLibraryOp { None, Load, WarpIn, Build }

    public Animator         animator = default(Animator);

    [Header("Directories")]
    public string           directoryDefault = string.Empty;
    public string           directoryUser = string.Empty;
    public string           directoryDownload = string.Empty;

    [Header("Ships/Stations")]
    [SerializeField] List<ShipLibraryEntry> ships = new List<ShipLibraryEntry>();
    [SerializeField] List<ShipLibraryEntry> stations = new List<ShipLibraryEntry>();
    public string           workshopContentPath = "../../workshop/content/548020";

    /// <summary>
    /// COUNT means no source filter, so entries from every source pass. Filter sets this from an
    /// int.
    /// </summary>
    private ShipLibraryEntry.Source _srcFilter = ShipLibraryEntry.Source.COUNT;

    public  Transform       entryRoot = null;
    public  Camera          previewCamera = null;
    public  MeshFilter      previewMesh = null;
    public  ShipInfoPanel   infoPanel = null;
    public  Button          warpInButton = null;
    public  Button          buildButton = null;
    public  Button          loadButton = null;
    public  Text            FilterLabel = null;
    public  RawImage        SelectedImagePreview = null;
    public  Scrollbar       scrollbar = null;
    public  Toggle          ShowShipsToggle = null;
    public  Toggle          ShowStationsToggle = null;

    [Header("Steam Workshop")]
    public  GameObject      WorkshopRoot = null;
    public  Button          WorkshopSubmitButton = null;
    public  InputField      WorkshopDescription = null;
    /// <summary>
    /// Keyed by item title, while isPublished looks entries up by name, so a published title must
    /// equal the entry name to match. CheckPublishedItemsHandler rebuilds it from public items
    /// only.
    /// </summary>
    public  Dictionary<string, Steamworks.SteamUGCDetails_t> publishedItems = new Dictionary<string, Steamworks.SteamUGCDetails_t>();
    /// <summary>
    /// Keyed by published file id. CheckSubscribedItemsHandler clears it and refills it with public
    /// items.
    /// </summary>
    public  Dictionary<ulong, Steamworks.SteamUGCDetails_t> susbcribedItems = new Dictionary<ulong, Steamworks.SteamUGCDetails_t>();
    /// <summary>
    /// Each query's CallResult is kept in a field until its handler runs. Every call to the
    /// matching Check method assigns a new one.
    /// </summary>
    protected Steamworks.CallResult<Steamworks.SteamUGCQueryCompleted_t> checkPublishedItemsCallback = null;
    protected Steamworks.CallResult<Steamworks.SteamUGCQueryCompleted_t> checkSubscribedItemsCallback = null;

    /// <summary>
    /// The selection is stored on infoPanel.libraryTarget, not in this class. The setter also
    /// updates the preview image, the button states, animState and the workshop panel.
    /// </summary>
    public ShipLibraryEntry selected
    {
        get => infoPanel.libraryTarget;
        set
        {
            infoPanel.libraryTarget = value;

            if (value != null)
            {
                SelectedImagePreview.texture = value.imagePreviewTexture;
                loadButton.interactable = value.loadable;
                buildButton.interactable = value.buildable;

                // Warp-in is enabled for any selection, while load and build follow the entry's
                // own flags.
                warpInButton.interactable = true;

                animState = 1;

                // The workshop panel is only touched when Steam is initialised; otherwise
                // WorkshopRoot keeps whatever state it had.
                if (SteamManager.Initialized)
                {
                    if (value.source == ShipLibraryEntry.Source.User)
                    {
                        WorkshopRoot.SetActive(true);

                        // A published user entry shows its stored workshop description. Any other
                        // user entry gets a default text made from its category name and the
                        // player's Steam persona name.
                        if (isPublished(value))
                            WorkshopDescription.text = publishedItems[value.name].m_rgchDescription;
                        else
                            WorkshopDescription.text = value.category.name + " created by " + Steamworks.SteamFriends.GetPersonaName();
                    }
                    else
                    {
                        WorkshopRoot.SetActive(false);
                    }
                }
            }
            else
            {
                // While a query is pending, State stays at 2, so clearing the selection does not
                // cut the waiting animation short.
                if (!waiting)
                {
                    animState = 0;
                }                
            }
        }
    }

    /// <summary>
    /// Clears the selection through the selected setter, so the buttons and animState are updated
    /// as well.
    /// </summary>
    public void Cancel()
    {        
        selected = null;
    }   

    [UnityEngine.ContextMenu("Get all published items")]
    public void CheckAllPublishedItems()
    {
        if (SteamManager.Initialized)
        {
            // Asks for the current account's published, ready-to-use items, sorted by title
            // ascending, page 1, with Game.appid as both creator and consumer app.
            Steamworks.UGCQueryHandle_t createQueryUserUGCRequest = Steamworks.SteamUGC.CreateQueryUserUGCRequest(Steamworks.SteamUser.GetSteamID().GetAccountID(), Steamworks.EUserUGCList.k_EUserUGCList_Published, Steamworks.EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items_ReadyToUse, Steamworks.EUserUGCListSortOrder.k_EUserUGCListSortOrder_TitleAsc, Game.appid, Game.appid, 1u);
            Steamworks.SteamAPICall_t hAPICall = Steamworks.SteamUGC.SendQueryUGCRequest(createQueryUserUGCRequest);
            checkPublishedItemsCallback = Steamworks.CallResult<Steamworks.SteamUGCQueryCompleted_t>.Create(CheckPublishedItemsHandler);
            checkPublishedItemsCallback.Set(hAPICall, null);
            // The handler sets waiting back to false when the result arrives. If Steam is not
            // initialised, no query is sent and waiting is left unchanged.
            waiting = true;
        }
    }

    /// <summary>
    /// Rebuilds publishedItems from each returned result, keeping only public items. If a title
    /// appears twice, the later result overwrites the earlier one. It then releases the query
    /// handle and clears waiting, which returns State to 1 or 0.
    /// </summary>
    void CheckPublishedItemsHandler(Steamworks.SteamUGCQueryCompleted_t cb, bool bIOFailure)
    {
        publishedItems.Clear();

        for (uint i = 0; i < cb.m_unNumResultsReturned; i++)
        {
            Steamworks.SteamUGCDetails_t pDetails = new Steamworks.SteamUGCDetails_t();
            Steamworks.SteamUGC.GetQueryUGCResult(cb.m_handle, i, out pDetails);

            if (pDetails.m_eVisibility == Steamworks.ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic)
            {
                Debug.Log("Added " + pDetails.m_rgchTitle + " to published list");
                publishedItems[pDetails.m_rgchTitle] = pDetails;
            }
        }

        Steamworks.SteamUGC.ReleaseQueryUGCRequest(cb.m_handle);
        waiting = false;
    }

    /// <summary>
    /// Returns true only for a non-null entry from the User source whose name is a key in
    /// publishedItems. Default and downloaded entries are never treated as published.
    /// </summary>
    public bool isPublished(ShipLibraryEntry entry)
    {
        if (entry != null && entry.source == ShipLibraryEntry.Source.User && publishedItems.ContainsKey(entry.name))
        {
            return true;
        }

        return false;
    }

    [UnityEngine.ContextMenu("Get all subscribed items")]
    public void CheckAllSubscribedItems()
    {
        if (SteamManager.Initialized)
        {
            Steamworks.UGCQueryHandle_t createQueryUserUGCRequest = Steamworks.SteamUGC.CreateQueryUserUGCRequest(Steamworks.SteamUser.GetSteamID().GetAccountID(), Steamworks.EUserUGCList.k_EUserUGCList_Subscribed, Steamworks.EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items_ReadyToUse, Steamworks.EUserUGCListSortOrder.k_EUserUGCListSortOrder_TitleAsc, Game.appid, Game.appid, 1u);
            Steamworks.SteamAPICall_t hAPICall = Steamworks.SteamUGC.SendQueryUGCRequest(createQueryUserUGCRequest);
            checkSubscribedItemsCallback = Steamworks.CallResult<Steamworks.SteamUGCQueryCompleted_t>.Create(CheckSubscribedItemsHandler);
            checkSubscribedItemsCallback.Set(hAPICall, null);
            waiting = true;
        }
    }

    /// <summary>
    /// Rebuilds susbcribedItems from public results. It looks up each item by steamid, first in
    /// ships and then in stations, and sets includeInGame on any match. That makes subscribed
    /// downloads pass the includeInGame checks in UpdateVisibleEntries, GetAllShips and
    /// GetAllStations.
    /// </summary>
    void CheckSubscribedItemsHandler(Steamworks.SteamUGCQueryCompleted_t cb, bool bIOFailure)
    {
        Debug.Log("Received Subscribed Items " + cb.m_unNumResultsReturned);

        susbcribedItems.Clear();

        for (uint i = 0; i < cb.m_unNumResultsReturned; i++)
        {
            Steamworks.SteamUGCDetails_t pDetails = new Steamworks.SteamUGCDetails_t();
            Steamworks.SteamUGC.GetQueryUGCResult(cb.m_handle, i, out pDetails);

            if (pDetails.m_eVisibility == Steamworks.ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic)
            {
                Debug.Log("Added " + pDetails.m_rgchTitle + " to subscribed list with pfid " + pDetails.m_nPublishedFileId.m_PublishedFileId);
                susbcribedItems.Add(pDetails.m_nPublishedFileId.m_PublishedFileId, pDetails);

                // List.Find returns null when nothing matches, which lets ?? fall through to the
                // stations search.
                ShipLibraryEntry entry = ships.Find(x => x.steamid == pDetails.m_nPublishedFileId.m_PublishedFileId) ?? stations.Find(x => x.steamid == pDetails.m_nPublishedFileId.m_PublishedFileId);

                // Unity's implicit bool conversion is false for a null or destroyed entry.
                if (entry)
                {
                    entry.includeInGame = true;
                    Debug.Log("Found in Downloads section with id " + entry);
                }
                else
                {
                    Debug.LogWarning("Could not find ship with steam id " + pDetails.m_nPublishedFileId.m_PublishedFileId);
                }
            }            
        }

        Steamworks.SteamUGC.ReleaseQueryUGCRequest(cb.m_handle);
        waiting = false;
    }

    /// <summary>
    /// Only clears the flag and resets animState. The pending query is not cancelled, and its
    /// handler can still run and clear waiting later.
    /// </summary>
    public void CancelWaitForSteam()
    {
        waiting = false;
    }

    /// <summary>
    /// The getter checks which button's GameObject is active in the hierarchy, in the order WarpIn,
    /// Load, Build. While the panel itself is inactive, every check fails and it returns None.
    /// </summary>
    public ShipLibraryOp op
    {
        get
        {
            if (warpInButton.gameObject.activeInHierarchy)
                return ShipLibraryOp.WarpIn;
            else if (loadButton.gameObject.activeInHierarchy)
                return ShipLibraryOp.Load;
            else if (buildButton.gameObject.activeInHierarchy)
                return ShipLibraryOp.Build;

            return ShipLibraryOp.None;
        }
        set
        {
            warpInButton.gameObject.SetActive(value == ShipLibraryOp.WarpIn);
            loadButton.gameObject.SetActive(value == ShipLibraryOp.Load);
            buildButton.gameObject.SetActive(value == ShipLibraryOp.Build);
        }
    }
    
    /// <summary>
    /// Needs a non-null selection. Loading is allowed if the entry is loadable or the cheats object
    /// is active. A backup is made only when backupPath is empty, so the first load keeps the ship
    /// that was there before. The editor then loads the entry, the panel closes, and editing begins
    /// on the player's ship.
    /// </summary>
    public void LoadSelected()
    {
        bool allowed = selected.loadable || Game.cheats.gameObject.activeInHierarchy;

        if (allowed)
        {
            if (ShipEditor.instance.backupPath.Length == 0)
            {
                ShipEditor.instance.BackupCurrentShip();
            }

            ShipEditor.instance.Load(selected);
            Cancel();
            visible = false;

            ShipEditor.instance.Begin(Player.playerShip, true);
        }
        else
        {
            Game.library.error.Play();
        }
    }

    /// <summary>
    /// Needs credits of at least the cost and an active station encounter. For example, 500 credits
    /// and a cost of 300 add one StoredShip to the encounter and leave 200 credits. A cost equal to
    /// the credits is accepted.
    /// </summary>
    public void BuildSelected()
    {
        if (selected.cost <= Player.playerFaction.credits && Player.stationEncounter != null)
        {
            StoredShip stored = new StoredShip();
            stored.entry = selected;

            Player.stationEncounter.AddShip(stored);
            Player.playerFaction.credits -= selected.cost;

            Game.library.confirm.Play();
        }
        else
        {
            Game.library.error.Play();
        }
    }

    /// <summary>
    /// Spawns the selected entry and plays the warp-in effect. There is no cost or availability
    /// check here.
    /// </summary>
    public void WarpInSelected()
    {
        Ship ship = selected.Spawn();
        ship.PlayWarpIn();
    }

    /// <summary>
    /// Setting the flag also sets animState: true gives 2; false gives 1 with a selection, or 0
    /// without one.
    /// </summary>
    public bool waiting
    {
        get { return _waiting; }
        set
        {
            _waiting = value;
            if (value)
                animState = 2;
            else if (selected)
                animState = 1;
            else
                animState = 0;
        }
    }
    private bool _waiting = false;

    /// <summary>
    /// Backed by the animator's "Visible" bool. Opening the panel turns both show toggles on,
    /// resets the filter to all sources, notifies every entry, reloads previews and re-queries
    /// published items. Closing it resets the editor's uiMainState to 0 if an editor exists.
    /// </summary>
    public bool visible
    {
        get { return animator.GetBool("Visible"); }
        set
        {
            animator.SetBool("Visible", value);

            if (value)
            {
                showShips = ShowShipsToggle.isOn = true;
                showStations = ShowStationsToggle.isOn = true;

                // The showShips and showStations setters have already refiltered once each; this
                // call also resets the source filter and its label to "All".
                Filter((int)ShipLibraryEntry.Source.COUNT);

                foreach (ShipLibraryEntry ship in ships)
                {
                    ship.OnShipLibraryOpen();
                }

                foreach (ShipLibraryEntry station in stations)
                {
                    station.OnShipLibraryOpen();
                }

                RefreshAllPreviews();

                CheckAllPublishedItems();
            }
            else
            {
                if (ShipEditor.instance != null)
                    ShipEditor.instance.uiMainState = 0;
            }
        }
    }

    /// <summary>
    /// Only runs in the Game level and only affects ships. A ship stays active only if the player
    /// faction lists it as available and its prefab has engines.
    /// </summary>
    public void HideUnavailable()
    {
        if (Game.level == Level.Game)
        {
            int i = 0;
            foreach (ShipLibraryEntry ship in ships)
            {
                if (!Player.playerFaction.availableShips.Contains(ship) || ship.prefab.engines.Count <= 0)
                {
                    ship.gameObject.SetActive(false);
                }
                else
                {
                    ship.gameObject.SetActive(true);
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// Maps straight onto the animator's "State" integer parameter.
    /// </summary>
    public int animState
    {
        get { return animator.GetInteger("State"); }
        set { animator.SetInteger("State", value); }
    }

    // SHIPS
    public ShipLibraryEntry GetShipEntry(string name)
    {
        // Matches by name only, so if the same name exists under several sources, the one earliest
        // in the list is returned.
        return ships.Find(x => x.name == name);
    }
    /// <summary>
    /// Matches on both name and source. AddLibraryEntry uses this overload to find duplicates.
    /// </summary>
    public ShipLibraryEntry GetShipEntry(string name, ShipLibraryEntry.Source source)
    {
        return ships.Find(x => x.name == name && x.source == source);
    }
    /// <summary>
    /// Picks from all ships with cost up to maxCost, including ones not marked includeInGame. If
    /// the pick is null, it logs an error and returns null.
    /// </summary>
    public ShipLibraryEntry GetRandomShipEntry(int maxCost=999999999)
    {
        List<ShipLibraryEntry> list = ships.FindAll(x => x.cost <= maxCost);
        ShipLibraryEntry entry = Utility.GetRandom(list);

        if (entry == null)
        {
            Debug.LogError("Could not find random entry with max cost " + maxCost, this);
        }

        return entry;
    }
    public ShipLibraryEntry GetHighestCostShipEntry(int maxCost = 999999999)
    {
        // Sorts the affordable ships by cost, highest first, and returns the first one. For
        // example, costs 100, 400 and 250 with maxCost 300 give [250, 100], so 250 is returned.
        // Among equal costs, the first in list order wins because the sort is stable.
        List<ShipLibraryEntry> list = new List<ShipLibraryEntry>(ships.FindAll(x => x.cost <= maxCost).OrderByDescending(x => x.cost));

        if (list.Count == 0)
        {
            Debug.LogError("Could not find highest cost entry with max cost " + maxCost, this);
            return null;
        }

        return list[0];
    }
    /// <summary>
    /// Returns a new list in both cases, so callers can change it freely. When filtering, it keeps
    /// only ships marked includeInGame that have turretsOffense above zero.
    /// </summary>
    public List<ShipLibraryEntry> GetAllShips(bool filterNonIncluded=true)
    {
        if (filterNonIncluded)
            return new List<ShipLibraryEntry>(ships).FindAll(x => x.includeInGame && x.turretsOffense > 0);
        else
            return new List<ShipLibraryEntry>(ships);
    }
    /// <summary>
    /// Removes the first ship with this name, from any source, and destroys its GameObject. It does
    /// nothing if no ship has that name.
    /// </summary>
    public void RemoveShipEntry(string name)
    {
        ShipLibraryEntry entry = GetShipEntry(name);

        if (entry)
        {
            ships.Remove(entry);
            Destroy(entry.gameObject);
        }
    }
    // STATIONS
    public ShipLibraryEntry GetStationEntry(string name)
    {
        // Returns the first station with this name, from any source.
        return stations.Find(x => x.name == name);
    }
    public ShipLibraryEntry GetStationEntry(string name, ShipLibraryEntry.Source source)
    {
        return stations.Find(x => x.name == name && x.source == source);
    }
    /// <summary>
    /// Works like GetRandomShipEntry but over stations.
    /// </summary>
    public ShipLibraryEntry GetRandomStationEntry(int maxCost = 999999999)
    {
        List<ShipLibraryEntry> list = stations.FindAll(x => x.cost <= maxCost);
        ShipLibraryEntry entry = Utility.GetRandom(list);

        if (entry == null)
        {
            Debug.LogError("Could not find random entry with max cost " + maxCost, this);
        }

        return entry;
    }
    public ShipLibraryEntry GetHighestCostStationEntry(int maxCost = 999999999)
    {
        // Works like GetHighestCostShipEntry but over stations; equal costs keep list order.
        List<ShipLibraryEntry> list = new List<ShipLibraryEntry>(stations.FindAll(x => x.cost <= maxCost).OrderByDescending(x => x.cost));

        if (list.Count == 0)
        {
            Debug.LogError("Could not find highest cost entry with max cost " + maxCost, this);
            return null;
        }

        return list[0];
    }
    /// <summary>
    /// When filtering, it checks only includeInGame, with no turret condition as there is for
    /// ships.
    /// </summary>
    public List<ShipLibraryEntry> GetAllStations(bool filterNonIncluded = true)
    {
        if (filterNonIncluded)
            return new List<ShipLibraryEntry>(stations).FindAll(x => x.includeInGame);
        else
            return new List<ShipLibraryEntry>(stations);
    }
    /// <summary>
    /// Removes the first station with this name and destroys its GameObject.
    /// </summary>
    public void RemoveStationEntry(string name)
    {
        ShipLibraryEntry entry = GetStationEntry(name);

        if (entry)
        {
            stations.Remove(entry);
            Destroy(entry.gameObject);
        }
    }

    // INITIALIZATION
    [UnityEngine.ContextMenu("Init")]
    public void Init()
    {
        // The lists must be refilled before the subscribed query returns, because its handler
        // marks includeInGame on entries already collected. Both queries set waiting, and
        // whichever handler runs first clears it.
        Clear();
        CollectAll();
        RefreshAllPreviews();
        CheckAllPublishedItems();
        CheckAllSubscribedItems();
    }
    public void Clear()
    {
        // Destroys every child of entryRoot, which is where AddLibraryEntry parents entries, then
        // empties both lists.
        Utility.DestroyChildren(entryRoot);

        ships.Clear();
        stations.Clear();
    }
    public void CollectAll()
    {
        // Duplicates are detected per name and source, so the same name from two sources gives two
        // entries. RefreshList then sorts the ships.
        CollectDefault();
        CollectUser();
        CollectDownload();

        RefreshList();
    }
    public void CollectDefault()
    {
        // Searches subfolders too, so any .ship file under directoryDefault is collected.
        string[] shipFiles = Directory.GetFiles(directoryDefault, "*.ship", SearchOption.AllDirectories);

        foreach (string file in shipFiles)
        {
            AddLibraryEntry(file, ShipLibraryEntry.Source.Default);
        }
    }
    /// <summary>
    /// First moves each .ship file in the top folder into a folder of its own name, then collects
    /// every .ship file below directoryUser as a User entry.
    /// </summary>
    public void CollectUser()
    {
        // update old directories
        string[] shipFilesOld = Directory.GetFiles(directoryUser, "*.ship", SearchOption.TopDirectoryOnly);
        foreach (string file in shipFilesOld)
        {
            Debug.LogWarning("MIGRATING " + file);

            // For example, with directoryUser "Ships/", the file "Ships/Falcon.ship" gives the
            // name "Falcon" and the target "Ships/Falcon/Falcon.ship".
            string shipName = file.Split('/').Last().Replace(".ship", string.Empty);
            if (!Directory.Exists(directoryUser + shipName))
            {
                Directory.CreateDirectory(directoryUser + shipName);
            }

            string path = directoryUser + shipName + "/" + shipName + ".ship";
            Debug.LogWarning("TO " + path);
            if (!File.Exists(path))
            {
                File.Copy(file, path);
            }

            // The top-level file is deleted even when the target already existed, so in that case
            // the copy in the folder wins.
            File.Delete(file);
        }

        // and then process new ones
        string[] shipFiles = Directory.GetFiles(directoryUser, "*.ship", SearchOption.AllDirectories);
        foreach (string file in shipFiles)
        {
            AddLibraryEntry(file, ShipLibraryEntry.Source.User);
        }
    }

    /// <summary>
    /// Each subfolder of the workshop content path is named by an item's published file id, which
    /// becomes the entry's steamid. A folder name that is not a number makes ulong.Parse throw and
    /// stops the collection. After that, directoryDownload is scanned for .ship files with steamid
    /// 0.
    /// </summary>
    public void CollectDownload()
    {
        if (SteamManager.Initialized)
        {
            string path = workshopContentPath;
            // In debug mode, a fixed absolute path replaces workshopContentPath.
            if (Game.instance.DEBUG_MODE)
            {
                path = "C:/SteamLibrary/steamapps/workshop/content/548020";
            }

            if (Directory.Exists(path))
            {
                string[] dirs = Directory.GetDirectories(path);

                foreach (string dir in dirs)
                {
                    string[] tokens = dir.Split('\\', '/');
                    ulong steamid = ulong.Parse(tokens[tokens.Length - 1]);

                    string[] files = Directory.GetFiles(dir, "*.ship", SearchOption.TopDirectoryOnly);
                    for (int i = 0; i < files.Length; i++)
                    {
                        string file = files[i];
                        ShipLibraryEntry entry = AddLibraryEntry(file, ShipLibraryEntry.Source.Download, steamid);

                        // These entries stay hidden until CheckSubscribedItemsHandler finds a
                        // matching subscription and turns includeInGame back on. This also applies
                        // when AddLibraryEntry returns an existing duplicate.
                        if (entry)
                        {
                            entry.includeInGame = false;
                        }

                        // only accept first
                        break;
                    }
                }
            }
        }

        string[] shipFiles = Directory.GetFiles(directoryDownload, "*.ship", SearchOption.AllDirectories);
        foreach (string file in shipFiles)
        {
            AddLibraryEntry(file, ShipLibraryEntry.Source.Download);
        }
    }

    /// <summary>
    /// Does nothing without a selection; otherwise the entry does the upload itself.
    /// </summary>
    public void SubmitToSteamWorkshop()
    {
        if (selected)
        {
            selected.UploadToWorkshop();
        }
    }

    public void RefreshAllPreviews()
    {
        StartCoroutine(RefreshPreviewsRoutine());
    }
    /// <summary>
    /// Loads one screenshot every 0.05 seconds of real time, ships first and then stations, so 40
    /// entries take about 2 seconds. Because WaitForSecondsRealtime ignores timeScale, this keeps
    /// going while the game is paused.
    /// </summary>
    IEnumerator RefreshPreviewsRoutine()
    {
        foreach (ShipLibraryEntry entry in ships)
        {
            entry.LoadScreenshot();
            yield return new WaitForSecondsRealtime(0.05f);
        }

        foreach (ShipLibraryEntry entry in stations)
        {
            entry.LoadScreenshot();
            yield return new WaitForSecondsRealtime(0.05f);
        }
    }

    /// <summary>
    /// Takes an int so UI events can call it. Any value that names no source shows the label "All",
    /// but only COUNT actually turns the source filter off.
    /// </summary>
    public void Filter(int src_int)
    {
        _srcFilter = (ShipLibraryEntry.Source)src_int;

        switch (_srcFilter)
        {
            case ShipLibraryEntry.Source.Default:
                FilterLabel.text = "Default Creations";
                break;
            case ShipLibraryEntry.Source.User:
                FilterLabel.text = "My Creations";
                break;
            case ShipLibraryEntry.Source.Download:
                FilterLabel.text = "Downloaded Creations";
                break;
            default:
                FilterLabel.text = "All";
                break;
        }

        UpdateVisibleEntries();
    }

    /// <summary>
    /// Each entry is switched on first, and each failing rule switches it off again, so an entry
    /// ends up visible only if it passes every rule. The rules are: the source matches the filter
    /// or the filter is COUNT; its kind's toggle is on; in the Game level it is a User entry or the
    /// faction lists it; and it is marked includeInGame.
    /// </summary>
    public void UpdateVisibleEntries()
    {
        foreach (ShipLibraryEntry entry in ships)
        {
            entry.gameObject.SetActive(true);

            if (_srcFilter != ShipLibraryEntry.Source.COUNT && _srcFilter != entry.source)
            {
                entry.gameObject.SetActive(false);
            }
            if (!_showShips)
            {
                entry.gameObject.SetActive(false);
            }
            if (Game.level == Level.Game && entry.source != ShipLibraryEntry.Source.User && !Player.playerFaction.availableShips.Contains(entry))
            {
                entry.gameObject.SetActive(false);
            }
            if (!entry.includeInGame)
            {
                entry.gameObject.SetActive(false);
            }
        }

        foreach (ShipLibraryEntry station in stations)
        {
            station.gameObject.SetActive(true);

            if (_srcFilter != ShipLibraryEntry.Source.COUNT && _srcFilter != station.source)
            {
                station.gameObject.SetActive(false);
            }
            if (!_showStations)
            {
                station.gameObject.SetActive(false);
            }
            if (Game.level == Level.Game && station.source != ShipLibraryEntry.Source.User && !Player.playerFaction.availableStations.Contains(station))
            {
                station.gameObject.SetActive(false);
            }
            if (!station.includeInGame)
            {
                station.gameObject.SetActive(false);
            }
        }

        // Moves the scrollbar to value 1.0 after every refilter.
        scrollbar.value = 1.0f;
    }

    /// <summary>
    /// Changing either toggle refilters the list straight away.
    /// </summary>
    public bool showShips
    {
        get { return _showShips; }
        set
        {
            _showShips = value;
            UpdateVisibleEntries();
        }
    }
    public bool showStations
    {
        get { return _showStations; }
        set
        {
            _showStations = value;
            UpdateVisibleEntries();
        }
    }
    private bool _showShips = true;
    private bool _showStations = true;

    [UnityEngine.ContextMenu("Refresh List")]
    public void RefreshList()
    {        
        // Ordering by the bool puts entries without engines first, then sorts by category index
        // and then by name. Every ship has engines, so in practice the order comes from category
        // and name.
        List<ShipLibraryEntry> list = new List<ShipLibraryEntry>(ships.OrderBy(x => x.prefab.engines.Count > 0).ThenBy(x => x.category.index).ThenBy(x => x.name));
        ships = new List<ShipLibraryEntry>(list);

        int i = 0;
        foreach (ShipLibraryEntry entry in ships)
        {
            // Gives the ships sibling indices 0 to n−1 under entryRoot, which pushes the stations
            // after them.
            entry.transform.SetSiblingIndex(i);
            i++;
        }        
    }

    /// <summary>
    /// Refreshes an existing ship with this name, from any source. Otherwise it adds a User entry
    /// from directoryUser/name/name.ship. Stations are not searched here, but AddLibraryEntry's
    /// duplicate check then finds and refreshes a User station with that name.
    /// </summary>
    public void OnModify(string name)
    {
        Debug.Log("OnModify " + name, this);

        ShipLibraryEntry entry = GetShipEntry(name);
        if (entry)
        {
            entry.Refresh();
        }
        else
        {
            Debug.Log("OnModify " + name + " - no ship exists with that name - new entry created");
            AddLibraryEntry(Game.shipLibrary.directoryUser + "/" + name + "/" + name + ".ship", ShipLibraryEntry.Source.User);
        }
    }

    /// <summary>
    /// Makes a new entry from the template and sets steamid before Load. If Load fails, the new
    /// entry is destroyed and null is returned. If an entry with the same name and source already
    /// exists in either list, that one is refreshed and returned, and the new copy is destroyed.
    /// The name compared is the one the entry has after Load.
    /// </summary>
    public ShipLibraryEntry AddLibraryEntry(string path, ShipLibraryEntry.Source source, ulong steamid = 0)
    {
        ShipLibraryEntry entry = Instantiate(Game.library.shipLibraryEntry);
        entry.steamid = steamid;

        if (entry.Load(path))
        {
            if (GetShipEntry(entry.name, source))
            {
                // already exists
                ShipLibraryEntry existing = GetShipEntry(entry.name, source);
                existing.Refresh();
                Destroy(entry.gameObject);
                Debug.LogWarning(entry.name + " already exists with source " + source, existing);
                return existing;
            }
            else if (GetStationEntry(entry.name, source))
            {
                ShipLibraryEntry existing = GetStationEntry(entry.name, source);
                existing.Refresh();
                Destroy(entry.gameObject);
                Debug.LogWarning(entry.name + " already exists with source " + source, existing);
                return existing;
            }

            // Having any engine makes it a ship; otherwise it becomes a station. The new entry is
            // appended unsorted until RefreshList runs.
            if (entry.prefab.engines.Count > 0)
                ships.Add(entry);
            else
                stations.Add(entry);

            entry.transform.SetParent(entryRoot);
            entry.source = source;
            return entry;
        }
        else
        {
            Debug.LogWarning("Could not load " + path);
            Destroy(entry.gameObject);
            return null;
        }
    }

    // LOADING
    public static List<ShipLibraryEntry> GetShips(float budget, Faction faction, int maxShips = 200)
    {
        // Greedy fill: the most expensive entry is taken again and again while its cost is
        // strictly below the remaining budget, and dropped once it isn't. For example, a budget of
        // 1000 with costs 400, 300 and 100 gives 400 (600 left), 400 (200 left), then drops 400
        // and 300, takes 100 (100 left), and drops 100 since 100 is not below 100, giving [400,
        // 400, 100].
        List<ShipLibraryEntry> list = new List<ShipLibraryEntry>();
        List<ShipLibraryEntry> available = new List<ShipLibraryEntry>(
            (faction ? faction.availableShips : Game.shipLibrary.GetAllShips())
            .OrderByDescending(x => x.cost));

        // The loop also stops at the smaller of Game.gameVars.maxShips and maxShips, which is what
        // ends it for an entry that costs nothing.
        while (budget > 0f && available.Count > 0 && list.Count < Mathf.Min(Game.gameVars.maxShips, maxShips))
        {
            ShipLibraryEntry next = available[0];

            if (next.cost < budget)
            {
                budget -= next.cost;
                list.Add(next);
            }
            else
            {
                available.Remove(next);
            }
        }

        return list;
    }
    
    /// <summary>
    /// Works like GetShips, but each step picks an entry at random. An affordable pick is added,
    /// with repeats allowed, and an unaffordable one is removed. The loop ends when the budget runs
    /// out, no entries remain, or the count cap is reached.
    /// </summary>
    public static List<ShipLibraryEntry> GetRandomShips(float budget, Faction faction, int maxShips = 200)
    {
        List<ShipLibraryEntry> list = new List<ShipLibraryEntry>();
        List<ShipLibraryEntry> available = new List<ShipLibraryEntry>();
        
        if (faction)
            available.AddRange(faction.availableShips);
        else
            available.AddRange(Game.shipLibrary.GetAllShips());
        
        while (budget > 0f && available.Count > 0 && list.Count < Mathf.Min(Game.gameVars.maxShips, maxShips))
        {
            ShipLibraryEntry entry = Utility.GetRandom(available);

            // The check is strict: an entry costing exactly the remaining budget is removed
            // instead of bought.
            if (entry.cost < budget)
            {
                budget -= entry.cost;
                list.Add(entry);
            }
            else
            {
                available.Remove(entry);
            }
        }

        return list;
    }
}
