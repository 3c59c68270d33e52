/*
 * Simulates an off-screen exploration run for ships sent out from the player's station. Ships are
 * added through AddShip up to maxShips, and CanStart checks the crew and ship-count limits. Each
 * Simulate call is one step: it may lose a ship, then rolls for one of a new ship, an item, extra
 * crew or credits, then counts down stepsLeft. Complete or Cancel hands the surviving ships and
 * their crew back to the station, removes the mission and destroys it. Progress and ships are
 * saved to XML.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

public class ExplorationMission : Mission
{
    public int creditReward;
    public int crewReward;

    [SerializeField]
    private int minShips = 1;
    [SerializeField]
    private int maxShips = 20;

    /// <summary>
    /// Ships on the mission; crewCost, the rewards and the completion check are all derived from
    /// this list.
    /// </summary>
    [SerializeField]
    private List<StoredShip> ships = new List<StoredShip>();

    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float newShipChance = 0.1f;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float loseShipChance = 0.05f;
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float newItemChance = 0.1f;

    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float addCrewChance = 0.1f;

    [SerializeField]
    private int crewAddedMinPerShip = 1;
    [SerializeField]
    private int crewAddedMaxPerShip = 5;

    [SerializeField]
    private int itemCount = 0;
    [SerializeField]
    private int maxItemCount = 3;

    public override string description
    {
        get
        {
            return "Send ships on an exploration mission. Discoveries unpredictable. \n\nCrew available\t\t\t" +
                Player.stationEncounter.station.GetCrew().ToString() +
                "\nCrew required\t\t\t" + crewCost.ToString() +
                "\nMinimum ships\t\t\t" + minShips.ToString() +
                "\nMaximum ships\t\t" + maxShips.ToString();
        }
    }

    public override List<StoredShip> GetShips()
    {
        return ships;
    }

    /// <summary>
    /// Crew is tied up by ship count rather than stored, so losing a ship during Simulate also
    /// lowers the crew handed back later.
    /// </summary>
    public override int crewCost
    {
        get
        {
            int cost = 0;
            foreach (StoredShip ship in ships)
            {
                cost += ship.entry.prefab.minCrew;
            }
            return cost;
        }
    }

    public override bool CanStart()
    {
        return Player.stationEncounter.station.GetCrew() >= crewCost && ships.Count >= minShips && ships.Count <= maxShips;
    }

    public override void Simulate()
    {
        base.Simulate();

        // A loss roll happens before the reward roll, so the crew reward below uses the count
        // after any loss.
        if (Random.value <= loseShipChance)
        {
            var stored = Utility.GetRandom(ships);
            CombatLogEntry.Log(name+" status report - ship " + stored.entry.name + " destroyed, " + stored.entry.minCrew + " crew lost");
            ships.Remove(stored);
        }

        // The reward rolls are chained: a new ship first, otherwise an item while under
        // maxItemCount, otherwise crew, otherwise credits. At most one reward is gained per step.
        if (Random.value <= newShipChance)
        {
            var entry = Utility.GetRandom(ShipLibrary.GetRandomShips(Player.playerShip.cost, null, 1));
            if (entry)
            {
                var stored = new StoredShip();
                stored.entry = entry;

                ships.Add(stored);
            }
        }
        else
        {
            if(itemCount < maxItemCount && Random.value <= newItemChance)
            {
                itemCount += 1;
            }
            else
            {
                if (Random.value <= addCrewChance)
                {
                    // Random.Range with integers excludes its maximum, hence the + 1s. With 3
                    // ships and the defaults this adds 1–5 × 1–3, that is 1 to 15 crew.
                    crewReward += Random.Range(crewAddedMinPerShip, crewAddedMaxPerShip + 1)*Random.Range(1, ships.Count + 1);
                }
                else
                {
                    // Up to a third of the current fleet's total cost. For example, ships worth
                    // 3000 add a rounded value from 0 to 990.
                    creditReward += Mathf.RoundToInt(Random.Range(0.0f, 0.33f*GetShips().Sum(x => x.entry.cost)));
                }
            }
        }

        stepsLeft--;

        // Losing the last ship ends the mission early, on the same step.
        if (stepsLeft <= 0 || ships.Count == 0)
        {
            Complete();
        }
    }

    public override void Cancel()
    {
        base.Cancel();

        // Cancelling returns the crew of the ships still assigned and the ships themselves, but no
        // rewards.
        Player.stationEncounter.station.AddCrew(crewCost);
        foreach (StoredShip ship in ships)
        {
            Player.stationEncounter.AddShip(ship);
        }

        Player.stationEncounter.RemoveMission(this);
        Destroy(this.gameObject);
    }

    public override void Complete()
    {
        base.Complete();

        // Rewards are paid only if at least one ship survived; an empty fleet returns nothing.
        if (ships.Count > 0)
        {
            CombatLogEntry.Log(name + " complete - " + ships.Count + " ship" + (ships.Count > 1 ? "s" : string.Empty) + " and " + (crewCost) + " crew returned to station");

            Player.instance.credits += creditReward;
            Player.stationEncounter.station.AddCrew(crewReward);

            if(itemCount > 0)
            {
                CombatLogEntry.Log(name + " has returned with new technological discoveries");
            }

            // Called even when itemCount is 0.
            Player.UnlockRandomItem(itemCount);

            // Returns crew only for the surviving ships, on top of crewReward.
            Player.stationEncounter.station.AddCrew(crewCost);
            foreach (StoredShip ship in ships)
            {
                Player.stationEncounter.AddShip(ship);
            }
        }
        else
        {
            CombatLogEntry.Log(name + " status report - lost contact, all ships destroyed");
        }

        Player.stationEncounter.RemoveMission(this);

        Destroy(this.gameObject);
    }

    public override bool AddShip(StoredShip ship)
    {
        // Returns false once maxShips ships are assigned, so the caller keeps the ship.
        if(ships.Count < maxShips)
        {
            ships.Add(ship);
            return true;
        }
        return false;
    }

    public override void RemoveShip(StoredShip ship)
    {
        ships.Remove(ship);
    }

    public override XmlElement Serialize(XmlDocument doc)
    {
        XmlElement elem = base.Serialize(doc);
        // The limits and chances aren't written here; they come from the serialized fields on the
        // object.
        elem.SetAttribute("stepsLeft", stepsLeft.ToString());
        elem.SetAttribute("stepsMax", stepsMax.ToString());
        elem.SetAttribute("itemCount", itemCount.ToString());
        elem.SetAttribute("creditReward", creditReward.ToString());
        elem.SetAttribute("crewReward", crewReward.ToString());

        XmlElement shipsElem = elem.AppendChild(doc.CreateElement("Ships")) as XmlElement;

        foreach(StoredShip ship in ships)
        {
            shipsElem.AppendChild(ship.Serialize(doc));
        }

        return elem;
    }

    public override void LoadFromXml(XmlElement elem)
    {
        base.LoadFromXml(elem);

        stepsLeft = int.Parse(elem.GetAttribute("stepsLeft"));
        stepsMax = int.Parse(elem.GetAttribute("stepsMax"));
        itemCount = int.Parse(elem.GetAttribute("itemCount"));
        creditReward = int.Parse(elem.GetAttribute("creditReward"));
        crewReward = int.Parse(elem.GetAttribute("crewReward"));

        // Clearing first keeps the editor-assigned list from mixing with saved ships; a StoredShip
        // whose load fails is dropped.
        ships.Clear();
        XmlElement shipsElem = elem.SelectSingleNode("Ships") as XmlElement;

        foreach(XmlElement shipElem in shipsElem.SelectNodes("StoredShip"))
        {
            StoredShip ship = new StoredShip();
            if(ship.LoadFromXml(shipElem))
            {
                ships.Add(ship);
            }
        }
    }

}
