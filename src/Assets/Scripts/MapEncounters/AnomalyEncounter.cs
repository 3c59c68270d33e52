/*
 * Map encounter that places one hazardous anomaly prefab in the sector. Randomize chooses the
 * prefab from availableAnomalies, and Load instantiates it under the sector root at an offset that
 * grows with the player ship's radius. The prefab is saved by name, and on load it is looked up
 * again by that name; if no match exists, the encounter's object is destroyed.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

public class AnomalyEncounter : Encounter
{
    public GameObject prefab;
    public GameObject anomaly;
    public List<GameObject> availableAnomalies = new List<GameObject>();

    public override string description
    {
        get
        {
            return "Hazardous";
        }
    }

    public override void Randomize()
    {
        base.Randomize();
        prefab = Utility.GetRandom(availableAnomalies);
    }

    public override void Load()
    {
        base.Load();
        anomaly = Instantiate(prefab);
        anomaly.transform.SetParent(StarMap.sectorRoot);
        // Distance passed to OnDisk is max(100, twice the player ship radius) + 100. For example,
        // a ship radius of 80 gives max(100, 160) + 100 = 260.
        anomaly.transform.localPosition = Utility.OnDisk(Mathf.Max(100f, Player.playerShip.radius * 2f) + 100f);
    }

    public override void OnPlayerWarpExit()
    {
    }

    public override XmlElement Serialize(XmlDocument doc)
    {
        var newNode = base.Serialize(doc);
        newNode.SetAttribute("anomaly", prefab.name);

        return newNode;
    }

    #region Loading
    public override void LoadFromXML(XmlElement elem)
    {
        base.LoadFromXML(elem);
        string prefabName = elem.GetAttribute("anomaly");
        // Lookup is by exact object name, so renaming an anomaly prefab stops older saves from
        // matching it.
        prefab = availableAnomalies.Find(x => x.name == prefabName);
        if (!prefab)
        {
            Destroy(this.gameObject);
        }
    }
    #endregion
}
