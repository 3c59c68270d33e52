/*
 * Runs a bounty quest as a small state machine kept in step. The first offer names the nearest
 * sector with no encounter, and accepting moves this encounter into that sector and picks a target
 * ship from the library. In the Track step, Load spawns that target and OnPlayerReady offers a
 * payoff. Taking the payoff sends the target away; refusing gives it fleeDelay seconds before it
 * warps out, and killing or capturing it first ends the quest with an item unlock. The step, the
 * reward and the target entry are saved, so a reloaded quest resumes at the same step.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

public class TrackDownEncounter : Encounter
{
    /// <summary>
    /// Steps in order of progress: Accept until the first offer is taken, Track once a target is
    /// chosen, Fleeing after the payoff is refused, and Killed once the target dies.
    /// </summary>
    public enum ETrackDownStep
    {
        Accept,
        Track,
        Fleeing,
        Killed,
    }

    /// <summary>
    /// Set to a third of the target entry's cost when the payoff is offered, and saved so the
    /// amount survives a reload.
    /// </summary>
    private int rewardCredits;
    private Sector sect;
    /// <summary>
    /// Picked on acceptance and saved by name; Load spawns the live target from it.
    /// </summary>
    private ShipLibraryEntry prefab;
    /// <summary>
    /// Watched by FixedUpdate during the Fleeing step to detect the escape.
    /// </summary>
    private Ship trackShip;
    private ETrackDownStep step;

    /// <summary>
    /// Seconds passed to PlayWarpOut once the player answers the fleeing dialog, which is the
    /// window for destroying the target.
    /// </summary>
    public float fleeDelay = 45.0f;
    
    public string questName = string.Empty;
    [TextArea(5, 10)]
    public string offerDialogue = string.Empty;
    [TextArea(5, 10)]
    public string secondOfferDialogue = string.Empty;
    [TextArea(5, 10)]
    public string finalDialogueKilled = string.Empty;
    [TextArea(5, 10)]
    public string finalDialogueFleeing = string.Empty;

    public override string description
    {
        get
        {
            switch(step)
            {
                case ETrackDownStep.Accept:
                    return "Bounty Notice " + questName;
                case ETrackDownStep.Track:
                    return "Bounty Target " + questName;
                default:
                    return base.description;
            }
        }
    }

    private void FixedUpdate()
    {
        // A destroyed target reads as false here. OnDeath moves step to Killed first, so only a
        // target that warped out trips this check while the step is still Fleeing.
        if (step == ETrackDownStep.Fleeing)
            if (!trackShip)
            {
                Debug.LogError("SHIP HAS FLED");
                showMarker = false;
                Destroy(gameObject);
            }
    }

    public override void Load()
    {
        base.Load();

        // The spawn radius is the largest of the two doubled ship radii plus 50, with a floor of
        // 50. For example, a player radius of 20 and a target radius of 30 give max(90, 110, 50) =
        // 110.
        if (step == ETrackDownStep.Track)
        {
            trackShip = prefab.Spawn();
            trackShip.transform.SetParent(StarMap.sectorRoot);
            trackShip.transform.localPosition = Utility.OnDisk(Mathf.Max(Player.playerShip.radius*2.0f + 50.0f, trackShip.radius*2.0f + 50.0f, 50.0f));
        }
    }

    public override void OnPlayerReady()
    {
        base.OnPlayerReady();

        switch (step)
        {
            case ETrackDownStep.Accept:

                // Recomputed each time the first offer is shown, so the named sector is the one
                // that acceptance later uses.
                sect = sector.GetClosestSectorWithoutEncounter();

                List<string> buttons = new List<string>();
                buttons.Add("Accept");
                buttons.Add("Refuse");

                // The result is stored back into the field, so later calls find no token left and
                // the first sector name stays in the text.
                offerDialogue = offerDialogue.Replace("SECTOR_NAME", sect.fullName);

                ModalDialog.instance.encounter = this;
                ModalDialog.instance.Init(questName, offerDialogue, ref buttons);
                break;
            case ETrackDownStep.Track:

                // Integer division truncates, so a cost of 1000 gives 333 credits.
                rewardCredits = prefab.cost/3;

                List<string> twobuttons = new List<string>();
                twobuttons.Add("Accept");
                twobuttons.Add("Refuse");

                secondOfferDialogue = secondOfferDialogue.Replace("CREDIT_COUNT", rewardCredits.ToString());

                ModalDialog.instance.encounter = this;
                ModalDialog.instance.Init(questName, secondOfferDialogue, ref twobuttons);
                break;
        }
    }

    public override void OnPlayerWarpExit()
    {

    }

    public override void OnResponse(int response, string responseString)
    {
        base.OnResponse(response, responseString);

        // Response indexes follow the button order: 0 is Accept and 1 is Refuse.
        switch (step)
        {
            case ETrackDownStep.Accept:
                if (response == 0)
                {
                    ModalDialog.instance.Dismiss();
                    step = ETrackDownStep.Track;
                    // Reparenting and then resetting coordinates places the encounter at the
                    // target sector's origin before the quest markers are refreshed.
                    this.transform.SetParent(sect.transform);

                    Utility.ResetCoordinates(this.transform);

                    this.showMarker = true;
                    this.sect.system.RefreshQuestMarkers();
                    // The budget is the fleet cost with a floor of 500, and the count is three per
                    // fleet ship. For example, a fleet costing 300 with 2 ships asks for entries
                    // within 500, up to 6 of them, and takes the first.
                    prefab = ShipLibrary.GetRandomShips(Mathf.Max(Player.instance.fleet.GetCost(), 500.0f), null, Player.instance.fleet.GetShips().Count*3)[0];
                    StarMap.Open();
                    StarMap.instance.warpTargeter.target = sect.transform;
                }
                else if(response == 1)
                {
                    ModalDialog.instance.Dismiss();
                    Destroy(this.gameObject);
                }
            break;
            case ETrackDownStep.Track:
                if (response == 0)
                {
                    ModalDialog.instance.Dismiss();
                    // Taking the payoff pays out and sends the target away unharmed.
                    Player.instance.credits += rewardCredits;
                    trackShip.PlayWarpOut(1.0f);

                    showMarker = false;
                    Destroy(gameObject);
                }
                else if (response == 1)
                {

                    // The fleeing dialog replaces the open one without a Dismiss, and step changes
                    // afterwards, so the next response is handled by the Fleeing case.
                    var buttons = new List<string>();
                    buttons.Add("Attack");
                    ModalDialog.instance.Init(questName, finalDialogueFleeing, ref buttons);

                    step = ETrackDownStep.Fleeing;
                }
            break;
            // Any response starts the escape countdown; the only button offered here is Attack.
            case ETrackDownStep.Fleeing:
                ModalDialog.instance.Dismiss();
                trackShip.PlayWarpOut(fleeDelay);
                MusicManager.instance.PlayCombat();
            break;
            // Closing the kill dialog grants one random item and ends the quest.
            case ETrackDownStep.Killed:
                ModalDialog.instance.Dismiss();
                showMarker = false;
                sector.system.RefreshQuestMarkers();

                Player.UnlockRandomItem(1, true);

                Destroy(gameObject);
            break;
        }

        // Autosave runs after every response, even those that destroy this object, because Unity
        // defers Destroy until the end of the frame.
        Game.Autosave();
    }

    public override void OnDeath(ShipController controller)
    {
        base.OnDeath(controller);

        // Only the tracked ship's death advances the quest; other deaths pass through to the base
        // handler.
        if(trackShip == controller.ship)
        {
            step = ETrackDownStep.Killed;
            List<string> buttons = new List<string>();
            buttons.Add("Ok");
            ModalDialog.instance.Init(questName, finalDialogueKilled, ref buttons);

            MusicManager.instance.PlayAmbient();
        }
    }

    public override void OnCapture(ShipController controller)
    {
        // A captured target counts the same as a killed one.
        OnDeath(controller);
    }

    public override XmlElement Serialize(XmlDocument doc)
    {
        var elem = base.Serialize(doc);

        elem.SetAttribute("step", ((int)step).ToString());
        elem.SetAttribute("credits", rewardCredits.ToString());
        // prefab stays unset until the first offer is accepted, so a save made in the Accept step
        // carries no prefab attribute.
        if (prefab)
        {
            elem.SetAttribute("prefab", prefab.name);
        }

        return elem;
    }

    public override void LoadFromXML(XmlElement elem)
    {
        base.LoadFromXML(elem);

        step = (ETrackDownStep)int.Parse(elem.GetAttribute("step"));
        rewardCredits = int.Parse(elem.GetAttribute("credits"));
        prefab = Game.shipLibrary.GetShipEntry(elem.GetAttribute("prefab"));

        // A quest saved in the Killed step is discarded on load instead of reshowing its final
        // dialog.
        if(step == ETrackDownStep.Killed)
        {
            Destroy(this.gameObject);
        }
    }
}
