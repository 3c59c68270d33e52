/*
 * Spawns a roaming hostile fleet sized from the player's fleet cost and marks one random ship in
 * it as carrying slaves. Randomize picks the ship entries and a crew count, and Load builds the
 * fleet from those entries. OnDeath and OnCapture drop each lost ship's entry, so Serialize saves
 * only the ships still alive. Destroying or capturing the marked ship opens a dialog offering the
 * crew. OnResponse adds the crew only on the first answer, then removes the encounter and
 * autosaves.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml;

/// <summary>
/// Slaver encounter
/// </summary>
public class SlaverEncounter : Encounter
{
    private readonly string containerShipDescription = "Slaves onboard";

    private int crew;
    private Fleet fleet;
    private Ship containingShip;

    /// <summary>
    /// Ship entries for the fleet, trimmed as ships are lost; LoadFromXML destroys the encounter
    /// once this is empty.
    /// </summary>
    private List<ShipLibraryEntry> prefabs = new List<ShipLibraryEntry>();

    public override string description
    {
        get
        {
            return "Slavers detected";
        }
    }

    public override void Randomize()
    {
        base.Randomize();

        // The budget is the player's fleet cost times a random factor from 0.5 to 1.5, with a
        // floor of 500; for example, cost 2000 and factor 0.75 give 1500. The last argument is
        // three times the player's ship count, so 4 ships pass 12.
        prefabs = ShipLibrary.GetRandomShips(Mathf.Max(Player.instance.fleet.GetCost() * Random.Range(.5f, 1.5f), 500f), null, Player.instance.fleet.GetShips().Count * 3);
        // Unity's integer Random.Range excludes the upper bound, so minCrew 30 gives a crew of 40
        // to 59.
        crew = Random.Range(Player.playerShip.minCrew + 10, Player.playerShip.minCrew * 2);
    }

    public override void Load()
    {
        base.Load();

        // The spawn radius is the largest of 150, twice the player's radius and the biggest fleet
        // ship's radius. First() throws on an empty list, so Load needs at least one entry.
        Vector3 spawnLocation = Utility.OnDisk(Mathf.Max(150, Player.playerShip.radius * 2, prefabs.OrderByDescending(x => x.radius).First().radius));

        fleet = new Fleet(ref prefabs, spawnLocation);
        fleet.routine = Fleet.AIRoutine.ROAMING;

        // The slave ship is picked again on every Load and is not saved.
        containingShip = fleet.GetShips().GetRandom();
        containingShip.description = containerShipDescription;
    }

    public override void OnDeath(ShipController controller)
    {
        base.OnDeath(controller);

        // slave ship first to die?
        if (controller.ship == containingShip)
        {
            // Destroying the ship halves the crew with integer division and a minimum of 1; for
            // example, 45 becomes 22 and 1 stays 1.
            crew = Mathf.Max(1, crew / 2);

            var header = "Precious Cargo";
            var message = "Destroying the slaver ship, you find only a few surviving slaves, of which only " + crew + " are willing to join your crew.";
            var responses = new List<string>();
            responses.Add("Allow them to join your crew");
            responses.Add("Refuse, leaving them at the next station");

            // Points the dialog at this encounter before showing it.
            ModalDialog.instance.encounter = this;
            ModalDialog.instance.Init(header, message, ref responses);
        }

        // Removes the first entry with the lost ship's name so it is not saved; if several entries
        // share a name, each loss removes one of them.
        var entry = prefabs.Find(x => x.name == controller.name);
        if (entry)
        {
            prefabs.Remove(entry);
        }

        // When no fleet ships remain, the music returns to ambient.
        if (fleet.Count == 0)
        {
            Game.musicManager.PlayAmbient();
        }
    }

    public override void OnCapture(ShipController controller)
    {
        base.OnCapture(controller);

        // slave ship captured?
        if (controller.ship == containingShip)
        {
            var header = "Precious Cargo";
            var message = "Capturing the slaver ship, you find the slaves on board safe, " + crew + " offering to join your crew.";
            var responses = new List<string>();
            responses.Add("Allow them to join your crew");
            responses.Add("Refuse, leaving them at the next station");

            ModalDialog.instance.encounter = this;
            ModalDialog.instance.Init(header, message, ref responses);
        }

        var entry = prefabs.Find(x => x.name == controller.name);
        if (entry)
        {
            prefabs.Remove(entry);
        }

        if (fleet.Count == 0 )
        {
            Game.musicManager.PlayAmbient();
        }
    }

    public override void OnResponse(int response, string responseString)
    {
        base.OnResponse(response, responseString);

        // Response 0 is "Allow them to join your crew"; both answers then end the encounter.
        if (response == 0)
        {
            Player.playerShip.AddCrew(crew);
        }        

        ModalDialog.instance.Dismiss();
        Destroy(gameObject);
        Game.Autosave();
    }

    public override void OnPlayerWarpExit()
    {
        base.OnPlayerWarpExit();
        MusicManager.instance.PlayCombat();
    }

    public override XmlElement Serialize(XmlDocument doc)
    {
        var root = base.Serialize(doc);

        // Only the entries and crew are saved; the slave ship choice is not.
        root.AppendChild(Utility.Serialize(prefabs, "Ships", root.OwnerDocument));
        root.SetAttribute("crew", crew.ToString());

        return root;
    }

    public override void LoadFromXML(XmlElement elem)
    {
        base.LoadFromXML(elem);
        Utility.LoadFromXml(prefabs, elem.SelectSingleNode("Ships") as XmlElement);
        crew = int.Parse(elem.GetAttribute("crew"));

        if (prefabs.Count == 0)
        {
            Destroy(gameObject);
        }
    }
}
