/*
 * Multi-stage dig site that trades player crew for item rewards through modal dialogs. level
 * indexes the next entry in rewards. OnPlayerReady shows either a leave-only dialog or an offer to
 * send crew, depending on what remains and how much spare crew the ship has. OnResponse moves
 * through send crew, accept and leave. Accepting spends the crew and sets destroyOnLeave, and the
 * following leave grants the reward, advances level, shows the loot and removes the encounter.
 * level is saved to XML, and the encounter removes itself once every reward is claimed.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class BloodGodEncounter : Encounter
{
    /// <summary>
    /// The dialog strings double as response identifiers in OnResponse's switch, so changing one
    /// changes both the label and the matching.
    /// </summary>
    const string sendCrew = "Send crew to investigate";
    const string accept = "Continue excavation";
    const string leave = "Leave";
    const string leavewithCrew = "Abandon excavation";
    /// <summary>
    /// Set once crew has been spent; the next leave or abandon then consumes the encounter.
    /// </summary>
    bool destroyOnLeave = false;

    [UnityEngine.TextArea(5, 10)]
    public string discoverText = string.Empty;
    public override string description
    {
        get
        {
            return "Massive Energy Signature Detected";
        }
    }

    [Serializable]
    public class Reward
    {
        public Item reward;
        public int crewCost = 50;
        [UnityEngine.TextArea(5, 10)]
        public string preDecisionText = string.Empty;
        [UnityEngine.TextArea(5, 10)]
        public string postDecisionText = string.Empty;
    }

    public List<Reward> rewards = new List<Reward>(4);
    int level = 0;
    public override void Simulate()
    {
        base.Simulate();
        // Once every reward has been claimed, the site has nothing left and is destroyed during
        // simulation.
        if (level >= rewards.Count)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }

    public override void Randomize()
    {
        base.Randomize();
    }

    public override void OnPlayerReady()
    {
        base.OnPlayerWarpExit();

        Reward reward = null;
        if (level < rewards.Count)
        {
            reward = rewards[level];
        }
        if (level >= rewards.Count)
        {
            // show dialog asking to leave
            string title = "Crypt";
            string text = "The planet is dead of all life or features to explore. Staying here would be a waste of time.";
            List<string> responses = new List<string>();
            responses.Add(leave);
            ModalDialog.instance.encounter = this;
            ModalDialog.instance.Init(title, text, ref responses);
        }
        else if (Player.playerShip.GetCrew() - Player.playerShip.minCrew < reward.crewCost)
        {
            string title = "Crypt";
            string text = discoverText;
            text += "\n\nIt appears the complex is too large to explore with your current crew.";
            text += "\nCrew required : " + reward.crewCost.ToString();
            List<string> responses = new List<string>();
            responses.Add(leave);
            ModalDialog.instance.encounter = this;
            ModalDialog.instance.Init(title, text, ref responses);

        }
        else
        {
            string title = "Crypt";
            string text = discoverText;
            text += "\nCrew required : " + reward.crewCost.ToString();
            List<string> responses = new List<string>();
            responses.Add(sendCrew);
            responses.Add(leave);
            ModalDialog.instance.encounter = this;
            ModalDialog.instance.Init(title, text, ref responses);
        }
    }

    public override void OnResponse(int response, string responseString)
    {
        base.OnResponse(response, responseString);

        switch (responseString)
        {
            case leave:
                // This path runs after accept: it unlocks the current reward for the player
                // faction, advances level and shows the loot dialog before the object is
                // destroyed.
                if (destroyOnLeave)
                {
                    var reward = rewards[level];
                    Player.playerFaction.Unlock(reward.reward, true);
                    level++;
                    ModalDialog.instance.Dismiss();
                    Player.ui.lootDialog.Init(reward.reward);
                    Destroy(this.gameObject);
                    Game.Autosave();
                }
                else
                {
                    ModalDialog.instance.Dismiss();
                }
                break;
            case leavewithCrew:
                ModalDialog.instance.Dismiss();
                // Abandoning only removes the site if crew was already spent or no rewards remain;
                // otherwise the player can come back.
                if (destroyOnLeave || level >= rewards.Count)
                {
                    Destroy(this.gameObject);
                }
                Game.Autosave();
                break;
            case sendCrew:
                {
                    var reward = rewards[level];
                    string title = "Crypt";
                    string text = reward.preDecisionText;
                    List<string> responses = new List<string>();
                    responses.Add(accept);
                    responses.Add(leavewithCrew);
                    ModalDialog.instance.encounter = this;
                    ModalDialog.instance.Init(title, text, ref responses);
                }
                break;
            case accept:
                {
                    var reward = rewards[level];
                    // Crew are deducted here on acceptance, not when the reward is handed out on
                    // leaving.
                    Player.playerShip.RemoveCrew(reward.crewCost);
                    destroyOnLeave = true;
                    string title = "Crypt";
                    string text = reward.postDecisionText;
                    List<string> responses = new List<string>();
                    responses.Add(leave);
                    ModalDialog.instance.encounter = this;
                    ModalDialog.instance.Init(title, text, ref responses);
                }
                break;
            default:
                break;
        }
    }

    #region Serialization & Loading
    public override void LoadFromXML(XmlElement elem)
    {
        base.LoadFromXML(elem);
        // Throws if the attribute is missing or not an integer. A saved level equal to the reward
        // count means the site was fully used.
        level = int.Parse(elem.GetAttribute("level"));
        if (level == rewards.Count)
        {
            UnityEngine.Object.Destroy(this.gameObject);
        }
    }

    public override XmlElement Serialize(XmlDocument doc)
    {
        var newNode = base.Serialize(doc);
        // Only progress is stored; reward data comes from the prefab's inspector list.
        newNode.SetAttribute("level", level.ToString());

        return newNode;
    }
    #endregion
}
