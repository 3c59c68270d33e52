/*
 * Defines the default mission behaviour: no ships, no crew cost, no start and no ship accepted.
 * MiningMission and ResearchMission override the ship, step and save logic. Awake strips the clone
 * suffix so the saved prefabName matches the prefab.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class Mission : MonoBehaviour
{
    public int stepsLeft = 5;
    public int stepsMax = 5;

    public virtual string description { get { return string.Empty; } }
    public virtual List<StoredShip> GetShips()
    {
        return null;
    }
    public virtual int crewCost{ get { return 0; } }
    /// <summary>
    /// Fraction of steps done; for example, 2 of 5 left gives 0.6.
    /// </summary>
    public float percent { get { return 1 - ((float)stepsLeft / (float)stepsMax); } }

    public virtual bool CanStart()
    {
        return false;
    }
    public virtual void Simulate()
    {
    }
    public virtual void Cancel()
    {
    }
    public virtual void Complete()
    {
    }

    public virtual bool AddShip(StoredShip ship){
        return false;
    }

    public virtual void RemoveShip(StoredShip ship)
    {
    }

    void Awake()
    {
        name = name.Replace( "(Clone)", string.Empty );
    }

    public virtual XmlElement Serialize(XmlDocument doc)
    {
        XmlElement elem = doc.CreateElement("Mission");
        elem.SetAttribute("prefabName", name);
        return elem;
    }

    public virtual void LoadFromXml(XmlElement elem)
    {
    }
}
