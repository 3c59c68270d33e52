/*
 * Represents one saved game in the main menu list. LoadInfo reads a save folder's .save and
 * .faction files to build a Faction child, count fleet ships per category and record unlock
 * totals, and description turns those into rich text for display. Setting selected to true
 * registers the entry with MainMenu, while false does nothing.
 */
using UnityEngine;
using System.IO;
using System.Xml;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class GameEntry : MonoBehaviour
{
	public bool selected
	{
		set
		{
			if(value)
			{
				MainMenu.instance.selectedEntry = this;
			}
		}
	}
	public UnityEngine.UI.Text NameLabel;
	public UnityEngine.UI.Button button;
	public Faction faction;

    public int unlockedTurretCount;
    public int unlockedSubsystemCount;
    public int unlockedUpgrades;

	/// <summary>
	/// Keyed by ship category name, counting the saved fleet ships in each category.
	/// </summary>
	public Dictionary<string, int> shipCount = new Dictionary<string, int>();

    public string description
    {
        get
        {
            // The Fleet heading appears only when at least one category exists, and zero counts
            // are skipped; {Frigate: 2} adds a line reading two tabs then "2 Frigate".
            string s = string.Empty;
            s += unlockedTurretCount.ToString() + " turret types \n";
            s += unlockedSubsystemCount.ToString() + " subsystems \n";
            s += unlockedUpgrades.ToString() + " upgrades \n";

            s += "\n";
            if(shipCount.Count > 0)
            {
                s += "\n";
                s += "<b>Fleet</b>";
                foreach(KeyValuePair<string, int> entry in shipCount)
                {
                    if(entry.Value > 0)
                        s += "\n\t\t"  + entry.Value + " " + entry.Key;
                }
                s += "\n";
            }
		
            s += "\n" + faction.GetMetadataDescription();

            return s;
        }
    }

	/// <summary>
	/// Expects a save folder path: the entry's name is the path with savePath removed, so savePath
	/// + "Alpha" gives "Alpha", which also names the .save and .faction files. Only IOException
	/// returns false; other failures propagate to the caller.
	/// </summary>
	public bool LoadInfo(string path)
	{
        try
        {
            name = path.Replace(Game.instance.savePath, string.Empty);
            NameLabel.text = name;
        
            XmlDocument shipDoc = new XmlDocument();
            shipDoc.Load(path + "/ship.ship");
                    
            XmlDocument saveDoc = new XmlDocument();
            saveDoc.Load(path + "/" + name + ".save");

            XmlElement playerElement = saveDoc.DocumentElement.SelectSingleNode("Player") as XmlElement;
    
            XmlDocument factionDoc = new XmlDocument();
            factionDoc.Load(path + "/" + name + ".faction");
			faction = Utility.GetOrAddComponent<Faction>(Utility.AddChild(transform, name));
			faction.Load(factionDoc);
			faction.LoadMetadata(playerElement.SelectSingleNode("Metadata") as XmlElement);

			// Cleared so a repeated LoadInfo does not add to the previous counts.
			shipCount.Clear();
			XmlNode fleet = saveDoc.DocumentElement.SelectSingleNode("Fleet");
			foreach(XmlNode node in fleet.ChildNodes)
			{
				XmlElement fleetItem = node as XmlElement;
				ShipLibraryEntry fleetShipEntry = Game.shipLibrary.GetShipEntry(fleetItem.GetAttribute("prefab"));
				// A prefab missing from the ship library is logged and left out of the counts.
				if(fleetShipEntry)
				{
					if(!shipCount.ContainsKey(fleetShipEntry.category.name))
					{
						shipCount.Add(fleetShipEntry.category.name, 1);
					}
					else
					{
						shipCount[fleetShipEntry.category.name]++;
					}
				}
				else
				{
					Debug.LogError(fleetItem.GetAttribute("prefab") + " could not be found in ship library!");
				}
			}
			
			// The totals come from Metadata attributes; a missing or non-numeric attribute makes
			// int.Parse throw, which the IOException catch does not handle.
			this.unlockedTurretCount = int.Parse((playerElement.SelectSingleNode("Metadata") as XmlElement).GetAttribute("turretsUnlocked"));
			this.unlockedSubsystemCount = int.Parse((playerElement.SelectSingleNode("Metadata") as XmlElement).GetAttribute("subsystemsUnlocked"));
			this.unlockedUpgrades = int.Parse((playerElement.SelectSingleNode("Metadata") as XmlElement).GetAttribute("upgradesUnlocked"));

            return true;
        }
        catch(System.IO.IOException)
        {
            Debug.LogError("IO EXCEPTION - could not load game " + path);
            return false;
        }
	}
}
