/*
 * Encounter in which two factions' fleets fight each other, with a null faction B shown as
 * pirates. Randomize picks the factions and buys ship lists sized to the player's fleet. Load
 * spawns the two fleets mirrored across the sector centre, and OnPlayerWarpExit sets each ship
 * onto a random enemy. As ships die or are captured, their entries leave prefabsA and prefabsB,
 * and both lists being empty ends the encounter with an autosave. The lists are also saved to XML
 * and restored from it.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class BattleEncounter : Encounter
{

    public Faction factionA;
    public Fleet fleetA;
    public List<ShipLibraryEntry> prefabsA = new List<ShipLibraryEntry>();

    public Faction factionB;
    public Fleet fleetB;
    public List<ShipLibraryEntry> prefabsB = new List<ShipLibraryEntry>();

    public override string description
    {
        get
        {
            string des = "Battle Detected \n";
            des += factionA.name + " vs " + (factionB ? factionB.name : "pirates");
            return des;
        }
    }

    public override XmlElement Serialize(XmlDocument doc)
    {
        var newNode = base.Serialize(doc);
        // Fixed prefab name written with the record, alongside the faction names and both ship
        // lists.
        newNode.SetAttribute("prefabName", "Battle Encounter");
        if (factionA)
        {
            newNode.SetAttribute("factionA", factionA.name);
        }
        else
        {
            // A missing faction is written as an empty name so the attribute is always present
            // when loaded.
            newNode.SetAttribute("factionA", string.Empty);
        }
        newNode.AppendChild(Utility.Serialize(prefabsA, "PrefabsA", doc));
        if (factionB)
        {
            newNode.SetAttribute("factionB", factionB.name);
        }
        else
        {
            newNode.SetAttribute("factionB", string.Empty);
        }
        newNode.AppendChild(Utility.Serialize(prefabsB, "PrefabsB", doc));
        return newNode;
    }

    #region Initialization
    public override void LoadFromXML(XmlElement elem)
    {
        base.LoadFromXML(elem);

        // Lists are cleared before loading so entries from Randomize or inspector defaults do not
        // mix with the saved ones.
        prefabsA.Clear();
        factionA = sector.world.GetOrAddFaction(elem.GetAttribute("factionA"));
        Utility.LoadFromXml(prefabsA, elem.SelectSingleNode("PrefabsA") as XmlElement);
        prefabsB.Clear();
        factionB = sector.world.GetOrAddFaction(elem.GetAttribute("factionB"));
        Utility.LoadFromXml(prefabsB, elem.SelectSingleNode("PrefabsB") as XmlElement);
        // A battle with either side empty cannot be fought, so the encounter removes itself.
        if (prefabsA.Count == 0 || prefabsB.Count == 0)
        {
            Debug.Log(name + " found with no prefabs - deleting encounter");
            Destroy(this.gameObject);
        }
    }

    public override void Load()
    {
        base.Load();
        // Fleet A is placed at least 200 units out, or twice the player radius plus 100 if that is
        // larger, and fleet B is placed at the mirrored point. For example, a radius of 80 gives
        // 260.
        Vector3 pos = Utility.OnDisk(Mathf.Max(Player.playerShip.radius * 2f + 100f, 200f));
        fleetA = new Fleet(ref prefabsA, pos, factionA);
        fleetA.targetFaction = factionB;
        pos = -pos;
        fleetB = new Fleet(ref prefabsB, pos, factionB);
        fleetB.targetFaction = factionA;
    }
    #endregion

    public override void Randomize()
    {
        base.Randomize();

        // Copies the world's faction list so removing faction A does not alter the world.
        var factions = new List<Faction>(StarMap.world.factions);

        factionA = this.sector.faction;
        if (!factionA)
        {
            factionA = Utility.GetRandom(factions);
        }
        factions.Remove(factionA);
        factionB = Utility.GetRandom(factions);
        // Even when a second faction exists, there is a 10% chance (Random.value above 0.9) that
        // side B becomes pirates, a null faction.
        if (!factionB || Random.value > 0.9f)
        {
            factionB = null;
        }
        if (factionA)
        {
            // Budget per side is the player fleet cost times 0.5 to 2, floored at 500. For
            // example, a fleet cost of 2000 gives 1000 to 4000. The ship count is capped at three
            // times the player's ship count.
            var cost = Mathf.Max(500f, Player.instance.fleet.GetCost() * UnityEngine.Random.Range(0.5f, 2f));
            prefabsA = ShipLibrary.GetRandomShips(cost, factionA, Player.instance.fleet.GetShips().Count * 3);
            prefabsB = ShipLibrary.GetRandomShips(cost, factionB, Player.instance.fleet.GetShips().Count * 3);
        }
    }

    public override void OnPlayerWarpExit()
    {
        List<Ship> shipsA = fleetA.GetShips();
        List<Ship> shipsB = fleetB.GetShips();
        foreach (var sA in shipsA)
        {
            // Each ship on one side targets a random ship from the other side, so several can pick
            // the same target.
            sA.controller.Attack(Utility.GetRandom(shipsB));
        }
        foreach (var sB in shipsB)
        {
            sB.controller.Attack(Utility.GetRandom(shipsA));
        }
        MusicManager.instance.PlayCombat();
    }

    public override void OnDeath(ShipController controller)
    {
        base.OnDeath(controller);

        // Entries are matched by the dead ship controller's name and removed from whichever side
        // holds them first.
        var entry = prefabsA.Find(x => x.name == controller.name);
        if (entry)
        {
            prefabsA.Remove(entry);
        }
        else
        {
            entry = prefabsB.Find(x => x.name == controller.name);
            if (entry)
            {
                prefabsB.Remove(entry);
            }
        }

        if (prefabsA.Count == 0 && prefabsB.Count == 0)
        {
            MusicManager.instance.PlayAmbient();
            Destroy(this.gameObject);
            Game.Autosave();
        }
    }

    public override void OnCapture(ShipController controller)
    {
        // A captured ship counts as lost to its side, just like a destroyed one.
        OnDeath(controller);
    }
}
