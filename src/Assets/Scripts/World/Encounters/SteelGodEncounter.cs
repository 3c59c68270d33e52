/*
 * Offers a sequence of rewards, one per level. On arrival it picks the cheapest allied ship that
 * meets the current reward's minimum category and asks whether to sacrifice it. Accepting abandons
 * and destroys that ship, unlocks the reward for the player faction and advances the level.
 * Leaving closes the dialog and, if a reward was given on this visit, shows it in the loot dialog.
 * Only the level is saved, and once it reaches the reward count the encounter destroys itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// Alien steel god encounter
/// </summary>
public class SteelGodEncounter : Encounter
{
    [System.Serializable]
    public class Reward 
    {
        public int minCategory;
        public Item reward;
    }

    /// <summary>
    /// Order matters: level indexes into this list.
    /// </summary>
    public List<Reward> rewards = new List<Reward>(4);

    public string header = "Techno Forge";

    [TextArea(5, 10)]
    public string preDecisionText = string.Empty;
    [TextArea(5, 10)]
    public string postDecisionText = string.Empty;
    [TextArea(5, 10)]
    public string noValidShipText = string.Empty;
    [TextArea(5, 10)]
    public string noRewardText = string.Empty;

    private const string accept = "Melt down ship";
    private const string leave = "Leave";

    /// <summary>
    /// Reset on every arrival, so the loot dialog shows only a reward earned on the current visit.
    /// </summary>
    bool rewardGiven = false;
    Ship ship;
    int level = 0;

    public override string description
    {
        get
        {
            return "Massive Energy Spike Detected";
        }
    }

    public override void Simulate()
    {
        base.Simulate();

        // Removes the encounter once every reward has been given.
        if (level >= rewards.Count)
        {
            Destroy(gameObject);
        }
    }

    public override void Randomize()
    {
        base.Randomize();
    }

    public override void OnPlayerReady()
    {
        base.OnPlayerReady();

        rewardGiven = false;

        if (level < rewards.Count)
        {
            // pick the cheapest ship at or above a minimum category
            var currentReward = rewards[level];
            // Sorting by cost descending and taking the last item gives the cheapest qualifying
            // ally, or null if there is none; for example, costs 800 and 500 pick the 500 ship.
            ship = Player.instance.allies.Where(x => x.category.index >= currentReward.minCategory).OrderByDescending(x => x.cost).LastOrDefault();
            
            if (ship)
            {
                var msg = preDecisionText;
                msg += "\n\n One of your ships contains enough mass to activate the artefact - " + ship.name + ", a " + ship.category.name + ".\nYou could abandon the ship, keep the crew and get a reward in return.";

                var responses = new List<string>();
                responses.Add(accept);
                responses.Add(leave);

                ModalDialog.instance.encounter = this;
                ModalDialog.instance.Init(header, msg, ref responses);
            }
            else
            {
                var responses = new List<string>();
                responses.Add(leave);

                ModalDialog.instance.encounter = this;
                ModalDialog.instance.Init(header, noValidShipText, ref responses);
            }
        }
        else
        {
            var responses = new List<string>();
            responses.Add(leave);

            ModalDialog.instance.encounter = this;
            ModalDialog.instance.Init(header, noRewardText, ref responses);
        }
    }

    public override void OnPlayerWarpExit()
    {
        Game.musicManager.PlayCombat();
    }

    public override void OnResponse(int response, string responseString)
    {
        base.OnResponse(response, responseString);

        // Switches on text rather than index because the dialogs differ: "Leave" is index 1 in the
        // offer dialog but index 0 in the others.
        switch (responseString)
        {
            // accept
            case accept:
                Player.instance.Abandon(ship.controller);
                // The reward is read before the increment, so level 0 unlocks rewards[0] and then
                // becomes 1.
                var reward = rewards[level];
                Player.playerFaction.Unlock(reward.reward);
                level++;

                var responses = new List<string>();
                responses.Add(leave);

                // Disables selection and targeting right away, because Unity applies Destroy at
                // the end of the frame.
                ship.selectable = ship.targetable = false;
                Destroy(ship.gameObject);

                rewardGiven = true;

                ModalDialog.instance.encounter = this;
                // Shows a follow-up dialog with only "Leave"; choosing it goes through the leave
                // branch, which then shows the loot.
                ModalDialog.instance.Init(header, postDecisionText, ref responses);
                break;

            case leave:
            default:
                ModalDialog.instance.Dismiss();

                if (level >= rewards.Count)
                {
                    Destroy(gameObject);
                }

                if (rewardGiven)
                {
                    // level - 1 is the reward unlocked on this visit.
                    Player.ui.lootDialog.Init(rewards[level - 1].reward);
                }
                break;                
        }

        Game.Autosave();
    }

    public override void LoadFromXML(XmlElement elem)
    {
        base.LoadFromXML(elem);

        level = int.Parse(elem.GetAttribute("level"));
        // A saved level equal to the reward count means nothing is left to give.
        if (level == rewards.Count)
        {
            Destroy(gameObject);
        }
    }

    public override XmlElement Serialize(XmlDocument doc)
    {
        var root = base.Serialize(doc);

        root.SetAttribute("level", level.ToString());

        return root;
    }
}
