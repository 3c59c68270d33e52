/*
 * Holds the single scene-wide hub that other code reaches through static properties, and drives
 * starting a campaign, saving it, loading it and opening the ship builder. NewGame, Load and
 * LoadBuilder each start a coroutine that waits a second, begins an async scene load, and then
 * spins until OnLevelWasLoaded clears the shared static waitForLoad flag, after which it builds
 * the Player, a Faction and a Fleet. Save writes four XML files and a screenshot into a folder
 * named after the player faction under savePath, and LoadRoutine reads those same files back, so
 * element and attribute names in the two must stay in step. ApplyDifficulty runs in both new and
 * loaded games, and on load the saved credits and crew then overwrite what it set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.IO;
using System.Xml;
using UnityEngine.UI;
using Steamworks;

/// <summary>
/// This class manages the global game state and gameflow
/// </summary>
[DisallowMultipleComponent]
public class Game : MonoBehaviour
{
    /// <summary>
    /// Set in Awake only when Steam is initialized; otherwise it keeps its default value.
    /// </summary>
    public static AppId_t appid;
	public bool DEBUG_MODE;
	[SerializeField] Player _player;
	[SerializeField] PlayerUI _playerUI;
	[SerializeField] ShipEditor _shipEditor;
	[SerializeField] StarMap _starMap;
	[SerializeField] StaticFX _staticFX;
	[SerializeField] CombatManager _combatManager;
	[SerializeField] WorldBuilder _worldBuilder;
	[SerializeField] SkyboxManager _skyboxManager;
	[SerializeField] AsteroidZone _asteroids;
	[SerializeField] ShipLibrary _shipLibrary;
	[SerializeField] LootManager _lootManager;
	[SerializeField] Cheats _cheats;
	[SerializeField] MusicManager _musicManager;
	[SerializeField] Library _library;
	[SerializeField] GameVars _gameVars;
    public Text loadingLabel;

    public GameObject loadingRoot;

    public Timer steamCallbackTimer;

    public List<Faction> enabledFactions = new List<Faction>();
	public bool _floatingText = true;
	public Difficulty difficulty = Difficulty.Normal;

    /// <summary>
    /// Cached result of the lazy lookup in instance.
    /// </summary>
    private static Game m_Instance = null;
	public static Game instance
	{
		get
		{
			// FindObjectOfType runs only while the cache is null, so if no Game exists each access
			// searches again and returns null, and getters below that dereference instance without
			// a check will throw.
			if(m_Instance == null)
			{
				m_Instance = GameObject.FindObjectOfType<Game>();
			}
			return m_Instance;
		}
	}
	public static Player player
	{
		get { return instance._player; }
		// The setter assigns even a null value and only logs an error for it.
		set 
		{
			instance._player = value; 
			if(value)
			{
				Debug.Log("Player object linked", value);
			}
			else
			{
				Debug.LogError("Error linking player object");
			}
		}
	}
	public static PlayerUI playerUI
	{
		// Unlike the player getter, this returns null rather than throwing when no Game exists.
		get { return (instance) ? instance._playerUI : null; }
		set 
		{
			instance._playerUI = value; 
			if(value)
			{
				Debug.Log("Player UI linked", value);
			}
			else
			{
				Debug.LogError("Error linking player UI");
			}
		}
	}
	public static ShipEditor shipEditor
	{
		get { return instance._shipEditor; }
		set 
		{
			instance._shipEditor = value; 
			if(value)
			{
				Debug.Log("Ship Editor linked", value);
			}
			else
			{
				Debug.LogError("Error linking Ship Editor");
			}
		}
	}
	public static StarMap starMap
	{
		get { return instance._starMap; }
		set 
		{
			instance._starMap = value; 
			if(value)
			{
				Debug.Log("Star Map linked", value);
			}
			else
			{
				Debug.LogError("Error linking Star Map");
			}
		}
	}
	public static StaticFX staticFX{ get { return instance._staticFX; } }
	public static CombatManager combatManager{ get { return instance._combatManager; } }
	public static WorldBuilder worldBuilder{ get { return instance._worldBuilder; } }
	public static SkyboxManager skyboxManager{ get { return instance._skyboxManager; } }
	public static AsteroidZone asteroids{ get { return instance._asteroids; } }
	public static ShipLibrary shipLibrary{ get { return (instance) ?  instance._shipLibrary : null; } }
	public static LootManager lootManager{ get { return (instance) ?  instance._lootManager : null; } }
	public static Cheats cheats{ get { return instance._cheats; } }
	public static MusicManager musicManager{ get { return (instance) ? instance._musicManager : null; } }
	public static Library library{ get { return (instance) ?  instance._library : null; } }
	public static GameVars gameVars{ get { return instance._gameVars; } }
    /// <summary>
    /// Reads activeSelf, so it reports the root's own flag even if a parent is inactive.
    /// </summary>
    public bool loadingScreenActive
    {
        get { return loadingRoot.activeSelf; }
        set { loadingRoot.SetActive(value); }
    }
	public static bool floatingText{ get { return instance._floatingText; } }
	/// <summary>
	/// Casts with no range check; a value outside the enum reaches no case in ApplyDifficulty.
	/// </summary>
	public int difficultyInt
	{	
		get { return (int)difficulty; } 
		set { difficulty = (Difficulty)value; }
	}
    public static Level level
    {
        // Falls back to Level.None when no Game exists, but the setter needs an instance.
        get { return (instance) ? instance._level : Level.None; }
        set { instance._level = value; }
    }
    public Level _level;
    public bool demoGame;
	
	/// <summary>
	/// Builds Documents/Warfleet/Saves/ and creates each missing folder on every read; the trailing
	/// slash lets callers append a game folder name directly.
	/// </summary>
	public string savePath
	{
		get
		{
			string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
			path					+= "/Warfleet";
			if(!Directory.Exists(path)) Directory.CreateDirectory(path);
			path					+= "/Saves";

			if(!Directory.Exists(path)) Directory.CreateDirectory(path);
			path					+= "/";

			return path;
		}
	}
    /// <summary>
    /// Steam is queried only when SteamManager reports it initialized; the library calls run either
    /// way.
    /// </summary>
    void Awake()
    {
		if(SteamManager.Initialized)
		{
			string name = SteamFriends.GetPersonaName();
			appid = (AppId_t) 548020;
		}
		
		shipLibrary.Init();
		library.LoadAvailableFactions();
    }

	/// <summary>
	/// Saves only when the autosave option is on.
	/// </summary>
	public static void Autosave()
	{
		if(Options.instance.autosave) Save();
	}
	/// <summary>
	/// Writes ship.ship, &lt;faction&gt;.faction, &lt;faction&gt;.save and &lt;faction&gt;.world
	/// plus Img.png into savePath/&lt;faction name&gt;/, creating that folder if needed;
	/// LoadRoutine reads them back by the same names.
	/// </summary>
	public static void Save()
	{
		if(!Directory.Exists(instance.savePath + Player.playerFaction.name))
			Directory.CreateDirectory(instance.savePath + Player.playerFaction.name);

		XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;

		XmlWriter file;
		XmlDocument doc = new XmlDocument();
		// The ship's XML is written under a root element named Ship.
		XmlNode docNode = doc.AppendChild(doc.CreateElement("Ship"));

		Player.playerShip.SaveToXml(docNode);

        Player.playerShip.OnEditEnd();

		file = XmlWriter.Create(instance.savePath + Player.playerFaction.name + "/ship.ship", settings);
		doc.Save(file);
		file.Close();

		XmlDocument factionDoc = new XmlDocument();
		Player.playerFaction.Save(factionDoc);

		file = XmlWriter.Create(instance.savePath + Player.playerFaction.name + "/" + Player.playerFaction.name + ".faction", settings);
		factionDoc.Save(file);
		file.Close();

        XmlDocument saveDoc = new XmlDocument();
        XmlNode saveRoot = saveDoc.AppendChild(saveDoc.CreateElement("Root"));
        XmlElement playerElement = (XmlElement)saveRoot.AppendChild(saveDoc.CreateElement("Player"));
		playerElement.SetAttribute("sector", StarMap.sector.fullName);
		playerElement.SetAttribute("difficulty", instance.difficultyInt.ToString());

		// i counts every optional slot, empty ones included, so the saved slot matches the slot
		// position: subsystems [A, null, B] save A at slot 0 and B at slot 2.
		int i = 0;
        XmlNode subListNode = playerElement.AppendChild(saveDoc.CreateElement("Subsystems"));
		foreach(Subsystem s in Player.playerShip.optionalSubsystems)
		{
			if(s)
			{
				XmlElement newSub = (subListNode.AppendChild(saveDoc.CreateElement("Subsystem")) as XmlElement);
				newSub.SetAttribute("name", s.name);
				newSub.SetAttribute("slot", i.ToString());
			}
			i++;
		}

        // One item per subsystem in GetAllSubsystems order, with no name; LoadRoutine matches
        // items back by position, so both must list subsystems in the same order.
        XmlNode repairListNode = playerElement.AppendChild(saveDoc.CreateElement("RepairList"));
		foreach(Subsystem s in Player.playerShip.GetAllSubsystems())
		{
			XmlElement repairItem = (repairListNode.AppendChild(saveDoc.CreateElement("RepairListItem")) as XmlElement);
			repairItem.SetAttribute("repair", s.repair.ToString());
		}

		// Also matched by position on load, one item per turret group.
		XmlNode autofireListNode = playerElement.AppendChild(saveDoc.CreateElement("AutoFireList"));
		foreach(TurretGroup t in Player.playerShip.turretGroups)
		{
			XmlElement autofireItem = (autofireListNode.AppendChild(saveDoc.CreateElement("AutoFireListItem")) as XmlElement);
			autofireItem.SetAttribute("autofire", t.autoFire.ToString());
		}

		// Deactivated upgrades are the unlocked ones not installed on the ship, matched by name:
		// unlocked {X, Y, Z} with Y installed saves X and Z.
		List<Upgrade> upgrades = new List<Upgrade>(Player.playerFaction.GetUnlockedUpgrades());
		foreach(Upgrade upg in Player.playerShip.upgrades)
		{
			Upgrade fup = upgrades.Find(x=>x.name == upg.name);
			if(fup)upgrades.Remove(fup);
		}

        XmlNode deactivatedListNode = playerElement.AppendChild(saveDoc.CreateElement("DeactivatedUpgradeList"));
		foreach(Upgrade upg in upgrades)
		{
			Debug.Log("Found " + upg.name + " as deactivated");
			XmlElement upgradeItem = (deactivatedListNode.AppendChild(saveDoc.CreateElement("DeactivatedUpgrade")) as XmlElement);
			upgradeItem.SetAttribute("name", upg.name);
		}

		// LoadRoutine looks these up as UnlockedTurrets, UnlockedSubsystems and Upgrades, so the
		// serializers' element names must match.
		playerElement.AppendChild(Player.playerFaction.SerializeUnlockedTurrets(saveDoc));
		playerElement.AppendChild(Player.playerFaction.SerializeUnlockedSubsystems(saveDoc));
		playerElement.AppendChild(Player.playerFaction.SerializeUnlockedUpgrades(saveDoc));
		playerElement.AppendChild(StarMap.instance.mapSpaceIndicator.Serialize(saveDoc));

        // The fleet sits under Root rather than Player and records only each ally's object name as
        // its prefab.
        XmlElement fleetListNode = saveRoot.AppendChild(saveDoc.CreateElement("Fleet")) as XmlElement;
        foreach(Ship s in Player.instance.allies)
        {
            XmlElement fleetItem = fleetListNode.AppendChild(saveDoc.CreateElement("Ship")) as XmlElement;
            fleetItem.SetAttribute("prefab", s.name);
        }

        // Credits and crew are saved here and restored after ApplyDifficulty on load, so they
        // override its starting values.
        playerElement.SetAttribute("credits", Player.instance.credits.ToString());
        playerElement.SetAttribute("crew", Player.instance.ship.GetCrew().ToString());
        playerElement.SetAttribute("recoverableCrew", Player.instance.ship.GetRecoverableCrew().ToString());

		playerElement.AppendChild(Player.playerFaction.SerializeMetadata(saveDoc));

		file = XmlWriter.Create(instance.savePath + Player.playerFaction.name + "/" + Player.playerFaction.name + ".save", settings);
		saveDoc.Save(file);
		file.Close();

        XmlDocument worldDoc = new XmlDocument();
        StarMap.world.Save(worldDoc);
        file = XmlWriter.Create(instance.savePath + Player.playerFaction.name + "/" + Player.playerFaction.name + ".world", settings);
        worldDoc.Save(file);
        file.Close();

		// The screenshot is taken after all files are written.
		Cameras.instance.ScreenShot(instance.savePath + Player.playerFaction.name + "/Img.png");

		CombatLogEntry.Log("Game Saved - " + Player.playerFaction.name);
    }

    /// <summary>
    /// Shared by all three load routines: each sets it before loading a scene and spins until
    /// OnLevelWasLoaded clears it.
    /// </summary>
    static bool waitForLoad;
	/// <summary>
	/// Cached in statics because a coroutine started by name receives only the single gameName
	/// argument.
	/// </summary>
	static Color factionColorCache;
	static int seedCache;
	public static void NewGame(string gameName, Color factionColor, int seed)
	{
		factionColorCache	= factionColor;
		seedCache			= seed;

		// Started by method name, so renaming NewGameRoutine breaks this call without a compile
		// error.
		instance.StartCoroutine("NewGameRoutine", gameName);
	}
	public IEnumerator NewGameRoutine(string gameName)
	{
		// The Screenshots subfolder is created only when the game folder is new.
		if(!Directory.Exists(savePath + gameName))
		{
			Directory.CreateDirectory(savePath + gameName);
			Directory.CreateDirectory(savePath + gameName + "/Screenshots");
		}

		waitForLoad = true;
		yield return new WaitForSeconds(1.0f);
		
		// The async operation is not kept; completion is detected through waitForLoad instead.
		SceneManager.LoadSceneAsync("World");

		loadingScreenActive = true;
		while(waitForLoad)
		{
			yield return null;
		}
		
		level = Level.Game;

		//create faction and fleet
		Utility.GetOrAddComponent<Player>(Instantiate(library.shipPrefab));
		
		// The faction object is a child of the Game object, named after the game.
		Faction newFaction = Utility.GetOrAddComponent<Faction>(Utility.AddChild(Game.instance.transform, gameName));
		newFaction.name		= gameName;
		newFaction.color	= factionColorCache;
		Fleet newFleet		= new Fleet();
		newFleet.faction	= newFaction;
		newFleet.mainShip	= Player.playerShip;
		Player.instance.fleet	= newFleet;

		library.factions.Add(gameName, newFaction);

        // A demo game unlocks every item and starts in a different ship; a normal game unlocks
        // only the starting items.
        if(!demoGame)
        {
            foreach(Item item in lootManager.startingItems)
			  Player.playerFaction.Unlock(item, false);

		    Player.playerShip.LoadFromXml(shipLibrary.directoryDefault + "Misc/Trader.ship");
        }
        else
        {
            List<Item> allItems = lootManager.GetAllItems();
            foreach(Item item in allItems)
			  Player.playerFaction.Unlock(item, false);

            Player.playerShip.LoadFromXml("Data/Ships/Skoll.ship");
        }
        
		// OnEditEnd runs after the ship's layout is loaded.
		Player.playerShip.OnEditEnd();
		
		// World generation is polled once per fixed update until WorldBuilder reports done.
		WorldBuilder.CreateWorld(seedCache);
		while(!WorldBuilder.instance.done)
		{
			yield return new WaitForFixedUpdate();
		}
		
		StarMap.instance.SetWorld(WorldBuilder.GetCreatedWorld());

		// The starting sector is picked at random from all sectors.
		Sector playerSector = Utility.GetRandom(StarMap.sectors);

		StarMap.instance.Init(playerSector, true);

		List<Sector> startIndicatorRange = new List<Sector>();
		startIndicatorRange.Add(playerSector);

		// The known-space indicator starts out covering only the starting sector.
		StarMap.instance.mapSpaceIndicator.Init(ref startIndicatorRange);
		
		// The main encounter is placed in the starting sector with its local coordinates reset.
		MainEncounter encounter = Instantiate(WorldBuilder.instance.mainEncounter);
		encounter.transform.SetParent(playerSector.transform);
		Utility.ResetCoordinates(encounter.transform);
		Player.playerShip.transform.SetParent(StarMap.sectorRoot);
		
		Game.library.shipLights.rotation = Quaternion.LookRotation(-Vector3.forward);

        // Applied before the first save, so the saved credits and crew already reflect the chosen
        // difficulty.
        ApplyDifficulty();
		
		Game.Save();
		
		Player.playerShip.enginesActive = false;
		// DontRequireReceiver lets objects in the sector without an OnPlayerWarpExit handler
		// ignore the message without an error.
		StarMap.sector.BroadcastMessage("OnPlayerWarpExit", SendMessageOptions.DontRequireReceiver);
		
		loadingScreenActive = false;

        if(Options.instance.tutorial) Player.ui.StartTutorial();
	}

    /// <summary>
    /// Resistances are added to the current bonus while repair rate, credits and crew are assigned
    /// outright; Hard leaves resistance unchanged. Normal with minCrew 20 gives 20 * 3 + 10 = 70
    /// crew, and Easy with maxCrew 75 gives 75 / 2 = 37 by integer division.
    /// </summary>
    void ApplyDifficulty()
    {
        switch(difficulty)
        {
            case Difficulty.Easy:
                Player.instance.statBonus.resistance[(int)(EDmgType.Thermal)] += 0.3f;
                Player.instance.statBonus.resistance[(int)(EDmgType.Explosive)] += 0.3f;
                Player.instance.statBonus.resistance[(int)(EDmgType.True)] += 0.3f;
                Player.instance.statBonus.repairRate = 2.0f;
                Player.instance.credits = 3000;
                Player.playerShip.SetRecoverableCrew(Player.playerShip.maxCrew / 2);
                Player.playerShip.SetCrew(Player.playerShip.maxCrew / 2);
                break;
            case Difficulty.Normal:
                Player.instance.statBonus.resistance[(int)(EDmgType.Thermal)] += 0.125f;
                Player.instance.statBonus.resistance[(int)(EDmgType.Explosive)] += 0.125f;
                Player.instance.statBonus.resistance[(int)(EDmgType.True)] += 0.125f;
                Player.instance.statBonus.repairRate = 1.50f;
                Player.instance.credits = 1000;
                Player.playerShip.SetRecoverableCrew(Player.playerShip.minCrew * 3 + 10);
                Player.playerShip.SetCrew(Player.playerShip.minCrew * 3 + 10);
                break;
            case Difficulty.Hard:
                Player.instance.statBonus.repairRate = 1.0f;
                Player.instance.credits = 500;
                Player.playerShip.SetRecoverableCrew(Player.playerShip.minCrew * 2);
                Player.playerShip.SetCrew(Player.playerShip.minCrew * 2);
                break;
        }
    }

    /// <summary>
    /// The flag is cleared and the cursor hidden only when a load routine is waiting, so other
    /// scene loads leave both alone.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        if(waitForLoad)
        {
            waitForLoad = false;
            UnityEngine.Cursor.visible = false;
        }
    }

    public static void Load(string gameName)
    {
        instance.StartCoroutine("LoadRoutine", gameName);
    }
    /// <summary>
    /// Follows the same scene-load handshake as NewGameRoutine, then restores the faction from the
    /// .save and .faction files before the world, ship and player state.
    /// </summary>
    public IEnumerator LoadRoutine(string gameName)
    {
        waitForLoad = true;
        yield return new WaitForSeconds(1.0f);

        SceneManager.LoadSceneAsync("World");

        loadingScreenActive = true;
        while(waitForLoad)
        {
            yield return null;
        }

        level = Level.Game;

        Utility.GetOrAddComponent<Player>(Instantiate(library.shipPrefab));

        Faction newFaction = Utility.GetOrAddComponent<Faction>(Utility.AddChild(Game.instance.transform, gameName));
        newFaction.name = gameName;
        Fleet newFleet = new Fleet();
        newFleet.faction = newFaction;
        newFleet.mainShip = Player.playerShip;
        Player.instance.fleet = newFleet;

        library.factions.Add(gameName, newFaction);

        XmlDocument saveFileDoc = new XmlDocument();
        saveFileDoc.Load(savePath + gameName + "/" + gameName + ".save");

        XmlElement playerElement = (XmlElement)saveFileDoc.DocumentElement.SelectSingleNode("Player");
        newFaction.LoadUnlockedTurrets(playerElement.SelectSingleNode("UnlockedTurrets") as XmlElement);
        newFaction.LoadUnlockedSubsystems(playerElement.SelectSingleNode("UnlockedSubsystems") as XmlElement);
        newFaction.LoadUnlockedUpgrades(playerElement.SelectSingleNode("Upgrades") as XmlElement);

        XmlDocument factionDoc = new XmlDocument();
        factionDoc.Load(savePath + gameName + "/" + gameName + ".faction");
        newFaction.Load(factionDoc);

        // SetWorld is given a file path instead of a world, and the loop waits until StarMap.world
        // becomes non-null.
        StarMap.instance.SetWorld(null, savePath + gameName + "/" + gameName + ".world");
        while(!StarMap.world)
        {
            yield return null;
        }

        XmlDocument shipDoc = new XmlDocument();
        shipDoc.Load(savePath + gameName + "/ship.ship");
        Player.playerShip.LoadFromXml(shipDoc.DocumentElement);
        // Each saved optional subsystem is looked up by name in the loot manager and equipped at
        // its saved slot index.
        foreach(XmlElement subsystemItem in playerElement.SelectSingleNode("Subsystems").ChildNodes)
            Player.playerShip.Equip(Game.lootManager.GetItem(subsystemItem.GetAttribute("name")).subsystem, int.Parse(subsystemItem.GetAttribute("slot")));
        Player.playerShip.OnEditEnd();

        // The starting sector is found by the fullName written by Save.
        Sector startingSector = StarMap.GetSector(((XmlElement)saveFileDoc.DocumentElement.SelectSingleNode("Player")).GetAttribute("sector"));
        StarMap.instance.Init(startingSector, false);
        Player.playerShip.transform.SetParent(StarMap.sectorRoot);
        StarMap.instance.mapSpaceIndicator.LoadFromXml(((XmlElement)saveFileDoc.DocumentElement.SelectSingleNode("Player")).SelectSingleNode("SectorMemory") as XmlElement);
		
		// Difficulty is restored before ApplyDifficulty so the same resistance and repair bonuses
		// apply again; its credits and crew are replaced further down.
		difficulty = (Difficulty)int.Parse(((XmlElement)saveFileDoc.DocumentElement.SelectSingleNode("Player")).GetAttribute("difficulty"));
        ApplyDifficulty();

        XmlElement repairItem;
        int index = 0;
        XmlNode repairListNode = playerElement.SelectSingleNode("RepairList");
        // Items are read by position; a missing item or an unparsable value lands in the empty
        // catch and leaves that subsystem's current setting.
        foreach(Subsystem s in Player.playerShip.GetAllSubsystems())
        {
            repairItem = repairListNode.ChildNodes[index] as XmlElement;
            try
            {
                s.repair = System.Boolean.Parse(repairItem.GetAttribute("repair"));
            }
            catch
            {

            }
            index++;
        }

        XmlElement autofireItem;
        index = 0;
        XmlNode autofireListNode = playerElement.SelectSingleNode("AutoFireList");
        // Same positional matching and fallback as the repair list, one item per turret group.
        foreach(TurretGroup t in Player.playerShip.turretGroups)
        {
            autofireItem = autofireListNode.ChildNodes[index] as XmlElement;
            try
            {
                t.autoFire = System.Boolean.Parse(autofireItem.GetAttribute("autofire"));
            }
            catch
            {

            }
            index++;
        }

        Upgrade upgrade;
		string upgradeName;
        XmlNode deactivatedListNode = playerElement.SelectSingleNode("DeactivatedUpgradeList");
		// Each saved deactivated upgrade is removed from the ship; a name the faction has not
		// unlocked is only logged.
		foreach(XmlNode node in deactivatedListNode.ChildNodes)
		{
			XmlElement upgradeItem = (XmlElement)node;
			upgradeName = upgradeItem.GetAttribute("name");
			upgrade = Player.playerFaction.GetUnlockedUpgrades().Find(x=>x.name == upgradeName);
			if(upgrade)
			{
				Player.playerShip.RemoveUpgrade(upgrade);
			}
			else
			{
				Debug.LogError("Failed to load " + upgradeName);
			}
		}

        // These replace the credits and crew that ApplyDifficulty just set.
        Player.instance.credits = int.Parse(playerElement.GetAttribute("credits"));
        Player.playerShip.SetCrew(int.Parse(playerElement.GetAttribute("crew")));
        Player.playerShip.SetRecoverableCrew(int.Parse(playerElement.GetAttribute("recoverableCrew")));

        XmlNode fleet = saveFileDoc.DocumentElement.SelectSingleNode("Fleet");
        // Each ally is recreated from the NPC prefab, loaded from a per-ship file in the save
        // folder when one exists and otherwise from its ship library entry, then captured into the
        // player's fleet.
        foreach(XmlNode node in fleet.ChildNodes)
        {
            XmlElement shipElement = (XmlElement)node;
            ShipLibraryEntry fleetShipEntry = Game.shipLibrary.GetShipEntry(shipElement.GetAttribute("prefab"));
            Ship fleetShip = Instantiate(Game.library.npcPrefab).GetComponent<Ship>();

            string path = (savePath + gameName + "/" + Player.playerFaction.name + "/" + fleetShip.name + ".ship");
            if(File.Exists(path))
            {
                fleetShip.LoadFromXml(path);
            }
            else
            {
                fleetShip.LoadFromXml(fleetShipEntry.path);
            }
            fleetShip.OnEditEnd();
            NPC npc = fleetShip.gameObject.AddComponent<NPC>();
            Player.instance.Capture(npc);
            npc.fleet = Player.instance.fleet;
        }
        newFaction.LoadMetadata(playerElement.SelectSingleNode("Metadata") as XmlElement);

        StarMap.sector.BroadcastMessage("OnPlayerWarpExit", SendMessageOptions.DontRequireReceiver);

        Game.library.shipLights.rotation = Quaternion.LookRotation(-Vector3.forward);
        

        // Writes the just-loaded state straight back to disk when autosave is on.
        if(Options.instance.autosave) Autosave();

        loadingScreenActive = false;
    }

    public static void LoadBuilder()
    {
        instance.StartCoroutine("LoadBuilderRoutine");
    }
    /// <summary>
    /// Opens the ship builder scene with a throwaway faction that has every item unlocked, puts the
    /// player's ship straight into the editor and hides the player UI.
    /// </summary>
    public IEnumerator LoadBuilderRoutine()
    {
        waitForLoad = true;
        yield return new WaitForSeconds(1.0f);

        SceneManager.LoadSceneAsync("ShipBuilder");

        loadingScreenActive = true;
        while(waitForLoad)
        {
            yield return null;
        }
        
        level = Level.Editor;

		//create faction and fleet
		Utility.GetOrAddComponent<Player>(Instantiate(library.shipPrefab));
		
		Faction newFaction = Utility.GetOrAddComponent<Faction>(Utility.AddChild(Game.instance.transform, "Faction"));
		Fleet newFleet		= new Fleet();
		newFleet.faction	= newFaction;
		newFleet.mainShip	= Player.playerShip;
		Player.instance.fleet	= newFleet;
        Player.playerShip.LoadFromXml(shipLibrary.directoryDefault + "Misc/Trader.ship");
        Player.playerShip.OnEditEnd();
        ModalDialog.instance.Dismiss();
	    Player.playerFaction.UnlockAllItems();
        ContextMenu.instance.EditShipButton.interactable = true;
	
        Game.library.shipLights.rotation = Quaternion.LookRotation(-Vector3.forward);

        ShipEditor.instance.Begin(Player.instance.ship, false);
        Player.ui.visible = false;

        loadingScreenActive = false;
    }

    /// <summary>
    /// Gives the static Save an instance entry point.
    /// </summary>
    public void SaveHelper()
    {
        Save();
    }

    /// <summary>
    /// Time scale is reset to 1 so a paused game does not carry its pause into the menu, and the
    /// Game object is destroyed before the Menu scene loads.
    /// </summary>
    public void ToMainMenu()
    {
        Time.timeScale = 1.0f;
        Destroy(gameObject);
        Destroy(instance.gameObject);
        SceneManager.LoadScene("Menu");
    }

	/// <summary>
	/// Adds this method as an entry in the component's Inspector context menu.
	/// </summary>
	[UnityEngine.ContextMenu("Run Steam Callbacks")]
	public void RunCallbacks()
	{
	    if(SteamManager.Initialized)
		{
			SteamAPI.RunCallbacks();
		}
		else
		{
			Debug.LogError("Could not run Steam Callbacks");
		}
	}

	/// <summary>
	/// Timers other than steamCallbackTimer are ignored; restarting it after each run makes the
	/// callbacks run again on every expiry.
	/// </summary>
	public void OnTimerEnd(Timer t)
	{
		if(t == steamCallbackTimer)
		{
			RunCallbacks();
			t.StartTimer();
		}
	}
}
