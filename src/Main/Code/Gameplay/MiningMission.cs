/*
 * Runs a mining mission that holds any number of stored ships for a set number of steps, then pays
 * credits and gives everything back. Crew cost and reward are sums over the held ships' prefabs,
 * so both change as ships are added or removed. Simulate counts stepsLeft down and calls Complete.
 * Complete and Cancel both return the crew and ships to the station encounter, unregister the
 * mission and destroy its GameObject. Serialize and LoadFromXml store the step counters, the
 * reward factor and the ships.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;

public class MiningMission : Mission
{
    [SerializeField]
    List<StoredShip> ships = new List<StoredShip>();

    /// <summary>
    /// Multiplies the summed salvage value when Complete pays out credits.
    /// </summary>
    public float creditRewardFactor = 1;

    public int requiredShips = 1;

    public override string description
    {
        get
        {
            return "Send ships to this location to mine. Valuable minerals will be sold and credits added to your inventory. The more ships sent, the higher the success of the mission. " +
                "\n\nCrew available\t\t" + Player.stationEncounter.station.GetCrew() +
                "\nCrew required\t\t" + crewCost;
        }
    }

    public override List<StoredShip> GetShips()
    {
        return ships;
    }

    /// <summary>
    /// Sum of salvageValueMax over the held ships, before creditRewardFactor is applied. For
    /// example, ships worth 300 and 200 give 500, and no ships give 0.
    /// </summary>
    public int creditReward
    {
        get
        {
            int creditReward = 0;
            foreach ( StoredShip ss in ships )
            {
                creditReward += ss.entry.prefab.salvageValueMax;
            }
            return creditReward;
        }
    }

    /// <summary>
    /// Sum of minCrew over the held ships' prefabs, recomputed on each read.
    /// </summary>
    public override int crewCost
    {
        get
        {
            int crewCost = 0;
            foreach ( StoredShip ss in ships )
            {
                crewCost += ss.entry.prefab.minCrew;
            }
            return crewCost;
        }
    }

    /// <summary>
    /// Needs at least one ship and enough station crew to cover crewCost.
    /// MissionBuilder.StartMission removes that crew only after this check passes.
    /// </summary>
    public override bool CanStart()
    {
        return Player.stationEncounter.station.GetCrew() >= crewCost && ships.Count > 0;
    }

    public override void Simulate()
    {
        base.Simulate();

        // One step per call: starting from stepsLeft 5, the fifth call reaches 0 and completes the
        // mission.
        stepsLeft--;

        if ( stepsLeft <= 0 )
        {
            Complete();
        }
    }

    public override void Cancel()
    {
        base.Cancel();

        // Gives back the crew taken at start and puts each ship back into station storage, before
        // the mission unregisters and destroys itself.
        Player.stationEncounter.station.AddCrew( crewCost );
        foreach ( StoredShip ss in ships )
        {
            Player.stationEncounter.AddShip( ss );
        }
        Player.stationEncounter.RemoveMission( this );
        Destroy( gameObject );
    }

    public override void Complete()
    {
        base.Complete();
        CombatLogEntry.Log( name + " complete - " + ships.Count + " ship" + (ships.Count > 1 ? "s" : string.Empty) + " and " + crewCost + " crew returned to station" );


        // The reward is rounded to whole credits; for example, 500 at factor 0.75 pays 375.
        Player.instance.credits += Mathf.RoundToInt( creditReward * creditRewardFactor );
        
        Player.stationEncounter.station.AddCrew( crewCost );
        foreach ( StoredShip ss in ships )
        {
            Player.stationEncounter.AddShip( ss );
        }
        Player.stationEncounter.RemoveMission( this );
        Destroy( gameObject );
    }

    

    public override bool AddShip(StoredShip ship)
    {
        ships.Add( ship );
        return true;
    }

    public override void RemoveShip(StoredShip ship)
    {
        ships.Remove( ship );
    }

    public override XmlElement Serialize(XmlDocument doc)
    {
        XmlElement elem = base.Serialize( doc );

        elem.SetAttribute( "stepsLeft", stepsLeft.ToString() );
        elem.SetAttribute( "stepsMax", stepsMax.ToString() );
        elem.SetAttribute( "creditRewardFactor", creditRewardFactor.ToString() );
        XmlElement shipsElem = elem.AppendChild( doc.CreateElement( "Ships" ) ) as XmlElement;
        foreach ( StoredShip ss in ships )
        {
            shipsElem.AppendChild( ss.Serialize( doc ) );
        }
        return elem;
    }

    public override void LoadFromXml(XmlElement elem)
    {
        base.LoadFromXml( elem );
        // A missing or non-numeric attribute makes int.Parse throw.
        stepsLeft = int.Parse( elem.GetAttribute( "stepsLeft" ) );
        stepsMax = int.Parse( elem.GetAttribute( "stepsMax" ) );
        creditRewardFactor = float.Parse( elem.GetAttribute( "creditRewardFactor" ) );

        // The list is cleared first so ships already on this instance are not kept next to the
        // loaded ones. Ships whose entry cannot be found are skipped.
        ships.Clear();
        XmlElement shipsElem = elem.SelectSingleNode( "Ships" ) as XmlElement;
        foreach ( XmlElement child in shipsElem.SelectNodes( "StoredShip" ) )
        {
            StoredShip ss = new StoredShip();
            if ( ss.LoadFromXml( child ) )
            {
                ships.Add( ss );
            }
        }
    }
}
