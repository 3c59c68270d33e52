/*
 * Keeps one faction's identity, run statistics and research state, and reads and writes them as
 * XML. The Add methods raise the totals and the per-faction and per-category tallies that
 * SerializeMetadata, LoadMetadata and GetMetadataDescription report. Materials and storage sit in
 * fixed four-slot arrays indexed by EMaterial. Unlocking an Item routes it to the turret,
 * subsystem or upgrade list; for the player faction it also rebuilds the expertise panel, notifies
 * the loot manager and gives upgrades straight to the player ship. Load and Save cover the faction
 * definition: name, colour, ships, ranks and stations.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[DisallowMultipleComponent]
public class Faction : MonoBehaviour {

	public static readonly string FACTION_PATH = "Data/Factions/";

	/// <summary>
	/// A rank title; prefix marks it as written before the name. Save writes "pre" or "pos", and
	/// Load treats every value other than "pre" as a suffix.
	/// </summary>
	[System.Serializable]
	public class Rank {
		public string name;
		public bool prefix;
		public Rank(string _name, bool _prefix) {
			name = _name;
			prefix = _prefix;
		}
	}

	public Color color;
	public List<ShipLibraryEntry> availableShips = new List<ShipLibraryEntry>();
	public List<ShipLibraryEntry> availableStations = new List<ShipLibraryEntry>();
	public List<Rank> ranks = new List<Rank>();
	public Sector homeworld;
	public List<SolarSystem> systems = new List<SolarSystem>();

	public int kills;
	public int shipsCaptured;
	public int shipsLost;
	public int creditsGained;
	public int creditsSpent;
	public int nbJumps;
	public int nbSystemJumps;

	/// <summary>
	/// Tallies are keyed by faction name or ship category name, and each value is a count. The
	/// overall totals are kept in the separate int fields.
	/// </summary>
	public Dictionary<string, int> killsByCategory = new Dictionary<string, int>();
	public Dictionary<string, int> killsByFaction = new Dictionary<string, int>();

	public Dictionary<string, int> shipsCapturedByCategory = new Dictionary<string, int>();
	public Dictionary<string, int> shipsCapturedByFaction = new Dictionary<string, int>();

	public Dictionary<string, int> shipsLostByCategory = new Dictionary<string, int>();

	public int credits;

	public void AddKill(Ship ship) {
		kills++;
		// A killed ship whose controller has no faction is tallied under "Pirate".
		string fname = ship.controller.faction ? ship.controller.faction.name : "Pirate";
		if (killsByFaction.ContainsKey(fname)) {
			killsByFaction[fname]++;
		} else {
			killsByFaction[fname] = 1;
		}
		// Entries are created at 1 on first sight and then incremented.
		if (killsByCategory.ContainsKey(ship.category.name)) {
			killsByCategory[ship.category.name]++;
		} else {
			killsByCategory[ship.category.name] = 1;
		}
	}
	public void AddCapture(Ship ship) {
		shipsCaptured++;
		string fname = ship.controller.faction ? ship.controller.faction.name : "Pirate";
		if (shipsCapturedByFaction.ContainsKey(fname)) {
			shipsCapturedByFaction[fname]++;
		} else {
			shipsCapturedByFaction[fname] = 1;
		}
		if (shipsCapturedByCategory.ContainsKey(ship.category.name)) {
			shipsCapturedByCategory[ship.category.name]++;
		} else {
			shipsCapturedByCategory[ship.category.name] = 1;
		}
	}
	/// <summary>
	/// Losses are tallied by category only, with no per-faction breakdown.
	/// </summary>
	public void AddLoss(Ship ship) {
		shipsLost++;
		if (shipsLostByCategory.ContainsKey(ship.category.name)) {
			shipsLostByCategory[ship.category.name]++;
		} else {
			shipsLostByCategory[ship.category.name] = 1;
		}
	}
	public System.Xml.XmlElement SerializeMetadata(System.Xml.XmlDocument doc) {
		System.Xml.XmlElement root = doc.CreateElement("Metadata");

		// Unlock counts are written only for the player faction, and LoadMetadata does not read
		// them back.
		if (this == Player.playerFaction) {
			root.SetAttribute("turretsUnlocked", Player.playerFaction.GetUnlockedTurrets().Count.ToString());
			root.SetAttribute("subsystemsUnlocked", Player.playerFaction.GetUnlockedSubsystems().Count.ToString());
			root.SetAttribute("upgradesUnlocked", Player.playerFaction.GetUnlockedUpgrades().Count.ToString());
		}

		root.SetAttribute("creditsGained", creditsGained.ToString());
		root.SetAttribute("creditsSpent", creditsSpent.ToString());
		root.SetAttribute("nbJumps", nbJumps.ToString());
		root.SetAttribute("nbSystemJumps", nbSystemJumps.ToString());

		// dictionaries
		root.AppendChild(Utility.Serialize(killsByCategory, "killsByCategory", doc));
		root.AppendChild(Utility.Serialize(killsByFaction, "killsByFaction", doc));
		root.AppendChild(Utility.Serialize(shipsCapturedByCategory, "shipsCapturedByCategory", doc));
		root.AppendChild(Utility.Serialize(shipsCapturedByFaction, "shipsCapturedByFaction", doc));
		root.AppendChild(Utility.Serialize(shipsLostByCategory, "shipsLostByCategory", doc));

		return root;
	}

	public void LoadMetadata(System.Xml.XmlElement root) {
		// kills, shipsCaptured and shipsLost are set from what LoadFromXml returns for the
		// category dictionaries. The results of the by-faction calls are discarded.
		creditsGained = int.Parse(root.GetAttribute("creditsGained"));
		creditsSpent = int.Parse(root.GetAttribute("creditsSpent"));
		nbJumps = int.Parse(root.GetAttribute("nbJumps"));
		nbSystemJumps = int.Parse(root.GetAttribute("nbSystemJumps"));

		kills = Utility.LoadFromXml(killsByCategory, root.SelectSingleNode("killsByCategory") as System.Xml.XmlElement);
		Utility.LoadFromXml(killsByFaction, root.SelectSingleNode("killsByFaction") as System.Xml.XmlElement);
		shipsCaptured = Utility.LoadFromXml(shipsCapturedByCategory, root.SelectSingleNode("shipsCapturedByCategory") as System.Xml.XmlElement);
		Utility.LoadFromXml(shipsCapturedByFaction, root.SelectSingleNode("shipsCapturedByFaction") as System.Xml.XmlElement);
		shipsLost = Utility.LoadFromXml(shipsLostByCategory, root.SelectSingleNode("shipsLostByCategory") as System.Xml.XmlElement);

	}

	/// <summary>
	/// Builds a rich-text summary from &lt;b&gt; tags, with "\n" entries as line breaks, joined
	/// with no separator. Kill, capture and loss sections appear only when their total is above
	/// zero.
	/// </summary>
	public string GetMetadataDescription() {
		List<string> descr = new List<string>();

		
		descr.Add("<b>Warp Jumps</b> " + nbJumps);
		descr.Add("\n");

		descr.Add("<b>System Jumps</b> " + nbSystemJumps);
		descr.Add("\n");

		if (this == Player.playerFaction) {
			descr.Add("\n");
			descr.Add("<b>Turrets unlocked</b> " + Player.playerFaction.GetUnlockedTurrets().Count);
			descr.Add("\n");

			descr.Add("<b>Subsystems unlocked</b> " + Player.playerFaction.GetUnlockedSubsystems().Count);
			descr.Add("\n");

			descr.Add("<b>Upgrades </b> " + Player.playerFaction.GetUnlockedUpgrades().Count);
		}

		descr.Add("\n");
		descr.Add("<b>Credits Gained</b> " + creditsGained);

		descr.Add("\n");
		descr.Add("<b>Credits Spent</b> " + creditsSpent);


		if (kills > 0) {
			descr.Add("\n");
			descr.Add("\n");
			descr.Add("<b>Ships Destroyed</b> " + kills);
			// OrderBy sorts ascending, so the smallest count comes first: {A:3, B:1} lists " 1 B"
			// before " 3 A".
			foreach (var pair in killsByFaction.OrderBy((x) => x.Value)) {
				descr.Add("\n");
				descr.Add(" " + pair.Value + " " + pair.Key);
			}
			descr.Add("\n");
			foreach (var pair in killsByCategory.OrderBy((x) => x.Value)) {
				descr.Add("\n");
				descr.Add(" " + pair.Value + " " + pair.Key);
			}
		}

		if (shipsCaptured > 0) {
			descr.Add("\n");
			descr.Add("\n");
			descr.Add("<b>Ships Captured</b> " + shipsCaptured);
			foreach (var pair in shipsCapturedByFaction.OrderBy((x) => x.Value)) {
				descr.Add("\n");
				descr.Add(" " + pair.Value + " " + pair.Key);
			}
			descr.Add("\n");
			foreach (var pair in shipsCapturedByCategory.OrderBy((x) => x.Value)) {
				descr.Add("\n");
				descr.Add(" " + pair.Value + " " + pair.Key);
			}
		}

		if (shipsLost > 0) {
			descr.Add("\n");
			descr.Add("\n");
			descr.Add("<b>Ships Lost</b> " + shipsLost);

			foreach (var pair in shipsLostByCategory.OrderBy((x) => x.Value)) {
				descr.Add("\n");
				descr.Add(" " + pair.Value + " " + pair.Key);
			}
		}

		return string.Join(string.Empty, descr.ToArray());
	}

	#region Research Progress
	/// <summary>
	/// Current material counts and storage caps, one slot per EMaterial value 0 to 3.
	/// </summary>
	[SerializeField]
	private int[] materials = new int[4];

	[SerializeField]
	private int[] maxMaterials = new int[4];

	[SerializeField]
	private List<TurretPart> unlockedTurrets = new List<TurretPart>();

	[SerializeField]
	private List<Subsystem> unlockedSubsystems = new List<Subsystem>();

	[SerializeField]
	private List<Upgrade> unlockedUpgrades = new List<Upgrade>();

	public int GetMaterialCount(EMaterial type) {
		int idx = (int)type;
		// Casts outside 0 to 3 are logged and treated as zero, which keeps the array access in
		// range.
		if (idx < 0 || idx > 3) {
			Debug.LogError("Invalid material type " + idx, this);
			return 0;
		}

		return materials[idx];
	}

	public int GetMaxMaterialCount(EMaterial type) {
		int idx = (int)type;
		if (idx < 0 || idx > 3) {
			Debug.LogError("Invalid material type " + idx, this);
			return 0;
		}
		return maxMaterials[(int)type];
	}

	public void AddMaterial(EMaterial type, int count) {
		int idx = (int)type;
		if (idx < 0 || idx > 3) {
			Debug.LogError("Invalid material type " + idx, this);
			return;
		}

		// Material is added only while below the cap, and the sum is clamped to it: count 8, cap
		// 10, adding 5 gives 10. A count already over a lowered cap is left unchanged.
		if (!IsFilled(type)) {
			materials[idx] = Mathf.Min(materials[idx] + count, GetMaxMaterialCount(type));
		}
	}
	public void AddStorage(EMaterial type, int count) {
		int idx = (int)type;
		if (idx < 0 || idx > 3) {
			Debug.LogError("Invalid material type " + idx, this);
			return;
		}

		// Raising or lowering the cap never touches the stored count.
		maxMaterials[idx] += count;
	}

	public bool IsFilled(EMaterial type) {
		int idx = (int)type;
		if (idx < 0 || idx > 3) {
			Debug.LogError("Invalid material type " + idx, this);
			// Invalid types report as full, so nothing would be added for them.
			return true;
		}

		return materials[idx] >= maxMaterials[idx];
	}

	public void RemoveMaterial(EMaterial type, int count) {
		int idx = (int)type;
		if (idx < 0 || idx > 3) {
			Debug.LogError("Invalid material type " + idx, this);
			return;
		}

		// Removal floors at zero: count 3, removing 5 gives 0.
		materials[idx] = Mathf.Max(0, materials[idx] - count);
	}
	public void RemoveStorage(EMaterial type, int count) {
		int idx = (int)type;
		if (idx < 0 || idx > 3) {
			Debug.LogError("Invalid material type " + idx, this);
			return;
		}
		maxMaterials[idx] -= count;
	}

	/// <summary>
	/// Only the first non-null of turretPart, subsystem and upgrade is unlocked. Logging to the
	/// combat log can be turned off, as the loaders do.
	/// </summary>
	public void Unlock(Item item, bool log = true) {
		if (log) {
			CombatLogEntry.Log("Unlocked <b>" + item.name + "</b>");
		}
		if (item.turretPart) {
			Unlock(item.turretPart);
		} else if (item.subsystem) {
			Unlock(item.subsystem);
		} else if (item.upgrade) {
			Unlock(item.upgrade);
		}

		// For the player faction, every unlock rebuilds the expertise panel and informs the loot
		// manager, even when the item was already unlocked.
		if (this == Player.playerFaction) {
			Player.ui.BuildExpertisePanel();
			Game.lootManager.OnUnlock(item);
		}
	}

	/// <summary>
	/// Each item is unlocked with logging on, so every item writes a combat log entry.
	/// </summary>
	public void UnlockAllItems() {
		List<Item> items = Game.lootManager.GetAllItems();
		foreach(Item item in items) {
			Unlock(item);
		}
	}

	/// <summary>
	/// Resolves the key through the loot manager; an unknown key counts as locked.
	/// </summary>
	public bool IsUnlocked(string key) {
		Item item = Game.lootManager.GetItem(key);

		if (item) {
			return IsUnlocked(item);
		}

		return false;
	}
	public bool IsUnlocked(Item item) {
		// Checks turretPart, then upgrade, then subsystem, and answers from the first one present.
		if (item.turretPart) {
			return IsUnlocked(item.turretPart);
		} else if (item.upgrade) {
			return IsUnlocked(item.upgrade);
		} else if (item.subsystem) {
			return IsUnlocked(item.subsystem);
		} else {
			Debug.Log(item + " has nothing attached", item);
		}
		return IsUnlocked(item.upgrade) || IsUnlocked(item.turretPart) || IsUnlocked(item.subsystem);
	}

	public List<Item> GetLockedItems() {
		return Game.lootManager.GetAvailableItems();
	}

	#region TurretParts
	public bool IsUnlocked(TurretPart item) {
		// Turret parts and subsystems are matched by list membership, not by name.
		return unlockedTurrets.Contains(item);
	}

	private void Unlock(TurretPart item) {
		if (item && !IsUnlocked(item)) {
			unlockedTurrets.Add(item);
		}
	}
	public List<TurretPart> GetUnlockedTurrets() {
		return unlockedTurrets;
	}

	public System.Xml.XmlElement SerializeUnlockedTurrets(System.Xml.XmlDocument doc) {
		System.Xml.XmlElement root = doc.CreateElement("UnlockedTurrets");

		// Each part is stored only by its name, which the loader resolves back through the loot
		// manager.
		List<TurretPart> items = new List<TurretPart>(GetUnlockedTurrets());

		foreach (TurretPart i in items) {
			System.Xml.XmlElement elt = doc.CreateElement("Turret");
			elt.SetAttribute("prefabName", i.name);

			root.AppendChild(elt);
		}

		return root;
	}

	public void LoadUnlockedTurrets(System.Xml.XmlElement root) {
		if (root == null) {
			Debug.LogError("Could not find UnlockedTurrets root");
			return;
		}
		// Each name is re-unlocked through Unlock(Item) without logging, so the player-faction
		// side effects still run. Names the loot manager doesn't know are skipped.
		foreach (System.Xml.XmlElement node in root.SelectNodes("Turret")) {
			string prefabName = node.GetAttribute("prefabName");

			Item item = Game.lootManager.GetItem(prefabName);

			if (item) {
				Unlock(item, log: false);
			}
		}
	}
	#endregion
	#region Subsystems
	public bool IsUnlocked(Subsystem item) {
		return unlockedSubsystems.Contains(item);
	}
	private void Unlock(Subsystem item) {
		if (item && !IsUnlocked(item)) {
			unlockedSubsystems.Add(item);
		}
	}
	public List<Subsystem> GetUnlockedSubsystems() {
		return unlockedSubsystems;
	}

	public System.Xml.XmlElement SerializeUnlockedSubsystems(System.Xml.XmlDocument doc) {
		System.Xml.XmlElement root = doc.CreateElement("UnlockedSubsystems");

		List<Subsystem> items = new List<Subsystem>(GetUnlockedSubsystems());

		foreach (Subsystem i in items) {
			System.Xml.XmlElement elt = doc.CreateElement("Subsystem");
			elt.SetAttribute("prefabName", i.name);

			root.AppendChild(elt);
		}

		return root;
	}

	public void LoadUnlockedSubsystems(System.Xml.XmlElement root) {
		if (root == null) {
			Debug.LogError("Could not find UnlockedSubsystems root");
			return;
		}
		foreach (System.Xml.XmlElement node in root.SelectNodes("Subsystem")) {
			string prefabName = node.GetAttribute("prefabName");

			Item item = Game.lootManager.GetItem(prefabName);

			if (item) {
				Unlock(item, log: false);
			}
		}
	}
	#endregion
	#region Upgrades
	public bool IsUnlocked(Upgrade upgrade) {
		if (upgrade == null) {
			Debug.LogError("Cannot detect if null is unlocked");
			return false;
		}
		// Upgrades match by name, so a different instance with the same name counts as unlocked.
		return unlockedUpgrades.Find((x) => {
			return x.name == upgrade.name;
		}) != null;
	}
	private void Unlock(Upgrade item) {
		if (item && !IsUnlocked(item)) {
			unlockedUpgrades.Add(item);
			// instantly unlock for the playership
			if (this == Player.playerFaction) {
				Player.playerShip.AddUpgrade(item);
			}
		}
	}
	public List<Upgrade> GetUnlockedUpgrades() {
		return unlockedUpgrades;
	}
	public System.Xml.XmlElement SerializeUnlockedUpgrades(System.Xml.XmlDocument doc) {
		System.Xml.XmlElement root = doc.CreateElement("Upgrades");

		// Each upgrade writes its own element. LoadUnlockedUpgrades reads back Upgrade children by
		// their prefabName attribute.
		foreach (Upgrade i in unlockedUpgrades) {
			root.AppendChild(i.Serialize(doc));
		}

		return root;
	}
	public void LoadUnlockedUpgrades(System.Xml.XmlElement root) {
		if (root == null) {
			Debug.LogError("Could not find Upgrades root");
			return;
		}
		foreach (System.Xml.XmlElement node in root.SelectNodes("Upgrade")) {
			string prefabName = node.GetAttribute("prefabName");

			Item item = Game.lootManager.GetItem(prefabName);

			// An item is loaded here only if it carries an upgrade.
			if (item && item.upgrade) {
				Unlock(item, log: false);
			}
		}
	}
	#endregion

	#endregion

	/// <summary>
	/// Returns false without throwing when the file is absent; otherwise the result comes from
	/// Load.
	/// </summary>
	public bool LoadFromFile(string path) {
		if (!System.IO.File.Exists(path)) {
			Debug.Log("Faction " + path + " could not be found.");
			return false;
		}

		var doc = new System.Xml.XmlDocument();
		doc.Load(path);

		return Load(doc);
	}

	public bool Load(System.Xml.XmlDocument doc) {
		// The faction name is the root element's name attribute.
		name = doc.DocumentElement.GetAttribute("name");
		System.Xml.XmlElement colorNode = doc.SelectSingleNode("//Color") as System.Xml.XmlElement;
		if (colorNode != null) {
			// Only hue and saturation are stored, and brightness is always 1.
			float h = float.Parse(colorNode.GetAttribute("h"));
			float s = float.Parse(colorNode.GetAttribute("s"));
			color = new HSBColor(h, s, 1).ToColor();
		} else {
			// Without a Color node the faction gets a random hue and a saturation between 0.25 and
			// 1.
			color = new HSBColor(Random.value, Random.Range(0.25f, 1f), 1).ToColor(); 
		}


		// Ranks are replaced, while ships and stations below are appended to the existing lists.
		ranks = new List<Faction.Rank>();

		foreach (var node in doc.SelectNodes("//Ship")) {
			// The element's first child holds its text, the library entry name.
			availableShips.Add(Game.shipLibrary.GetShipEntry((node as System.Xml.XmlElement).FirstChild.Value));
		}

		foreach (var node in doc.SelectNodes("//Rank")) {
			string name = (node as System.Xml.XmlElement).FirstChild.Value;
			bool prefix = (node as System.Xml.XmlElement).GetAttribute("pos") == "pre";
			ranks.Add(new Rank(name, prefix));
		}

		foreach (var node in doc.SelectNodes("//Station")) {
			availableStations.Add(Game.shipLibrary.GetStationEntry((node as System.Xml.XmlElement).FirstChild.Value));
		}

		return true;
	}

	/// <summary>
	/// Writes to the document a Root element whose Color, Ships, Ranks and Stations children match
	/// the names Load searches for.
	/// </summary>
	public void Save(System.Xml.XmlDocument doc) {
		var node = doc.AppendChild(doc.CreateElement("Root"));
		doc.DocumentElement.SetAttribute("name", name);

		System.Xml.XmlElement col = node.AppendChild(doc.CreateElement("Color")) as System.Xml.XmlElement;
		// Only h and s are written, matching Load, which fixes brightness at 1.
		col.SetAttribute("h", new HSBColor(color).h.ToString());
		col.SetAttribute("s", new HSBColor(color).s.ToString());

		System.Xml.XmlNode ships = node.AppendChild(doc.CreateElement("Ships"));
		foreach (ShipLibraryEntry b in availableShips) {
			System.Xml.XmlElement elt = ships.AppendChild(doc.CreateElement("Ship")) as System.Xml.XmlElement;
			elt.InnerText = b.name;
		}

		System.Xml.XmlNode ranksNode = node.AppendChild(doc.CreateElement("Ranks"));
		foreach (Faction.Rank r in ranks) {
			System.Xml.XmlElement rank = ranksNode.AppendChild(doc.CreateElement("Rank")) as System.Xml.XmlElement;
			rank.SetAttribute("pos", r.prefix ? "pre" : "pos");
			rank.InnerText = r.name;
		}

		System.Xml.XmlNode stations = node.AppendChild(doc.CreateElement("Stations"));
		foreach (ShipLibraryEntry b in availableStations) {
			System.Xml.XmlElement elt = stations.AppendChild(doc.CreateElement("Station")) as System.Xml.XmlElement;
			elt.InnerText = b.name;
		}
	}
}
