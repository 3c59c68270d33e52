/*
 * Runs a research mission that takes exactly one ship, whose category sets the duration, and
 * unlocks one random item when it completes. AddShip accepts a ship only when none is held and
 * resets both step counters from the ship's category index. Simulate counts down to Complete,
 * which returns the crew and the ship to the station encounter and destroys the mission; Cancel
 * does the same without the unlock. Saving stores the step counters and the ship list.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ResearchMission : Mission
{
    [SerializeField]
    int stepsMaximumByCategory = 15; 
    [SerializeField]
    List<StoredShip> ships = new List<StoredShip>();

    public override string description
    {
        get
        {
            return "Use a single ship as research for modules or equipment. The larger the ship, the more crew can be used and the faster the project will complete. " +
                "\n\nCrew available\t\t" + Player.stationEncounter.station.GetCrew() +
                "\nCrew required\t\t" + crewCost +
                "\nEstimated time\t\t" + stepsMax + " days";
                
        }
    }

    public override List<StoredShip> GetShips()
    {
        return ships;
    }

    public override int crewCost
    {
        get
        {
            int crewCost = 0;
            foreach (StoredShip ss in ships)
            {
                crewCost += ss.entry.prefab.minCrew;
            }
            return crewCost;
        }
    }
    

    public override bool AddShip(StoredShip ship)
    {
        // A second ship is refused, so MissionBuilder keeps it in storage and plays the error
        // sound.
        if (ships.Count>0)
        {
            return false;
        }
        ships.Add( ship );
        // For example, category index 4 gives 15 - 4 = 11 steps, while index 20 would give -5 and
        // is raised to 1.
        stepsMax = Mathf.Max( 1, stepsMaximumByCategory - ship.entry.category.index );
        stepsLeft = stepsMax;
        return true;
    }

    public override void RemoveShip(StoredShip ship)
    {
        // Clears the whole list whatever ship is passed, which matches the one-ship limit.
        ships.Clear();
        stepsMax = stepsMaximumByCategory;
    }

    public override bool CanStart()
    {
        // Only a ship is needed here; crew is not compared with the station's.
        return ships.Count > 0;
    }

    public override void Simulate()
    {
        base.Simulate();

        stepsLeft--;

        if ( stepsLeft <= 0 )
        {
            Complete();
        }
    }

    public override void Cancel()
    {
        base.Cancel();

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

        // Unlocks one random item before the crew and the ship are returned.
        Player.UnlockRandomItem( 1, false );
        Player.stationEncounter.station.AddCrew( crewCost );
        foreach ( StoredShip ss in ships )
        {
            Player.stationEncounter.AddShip( ss );
        }
        Player.stationEncounter.RemoveMission( this );
        Destroy( gameObject );
    }


    public override XmlElement Serialize(XmlDocument doc)
    {
        XmlElement elem = base.Serialize( doc );

        elem.SetAttribute( "stepsLeft", stepsLeft.ToString() );
        elem.SetAttribute( "stepsMax", stepsMax.ToString() );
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
        stepsLeft = int.Parse( elem.GetAttribute( "stepsLeft" ) );
        stepsMax = int.Parse( elem.GetAttribute( "stepsMax" ) );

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
