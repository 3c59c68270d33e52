/*
 * Lists the items the player's faction has not unlocked yet and sells their blueprints for
 * credits. Build replaces all entries under entryRoot from an item list; Buy checks credits and
 * unlock state, unlocks the item, charges its blueprint cost, removes it from the current sector's
 * neutral hub stock and rebuilds from that stock. Init and Buy keep the credits label current, and
 * Close resets the player UI animation state.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shop controller
/// Managed by MenuUI, but refreshed generally after a neutral hub encounter.
/// </summary>
[DisallowMultipleComponent]
public class Shop : MonoBehaviour
{
    public Animator animator;
    public List<ShopEntry> entries = new List<ShopEntry>();
    public ShopEntry entryPrefab;
    public Transform entryRoot;

    [Header("UI")]
    public Text MyCreditsLabel;
    public AudioSource buySound;

    /// <summary>
    /// Create ShopEntries based on a list of Items.
    /// </summary>
    /// <param name="refitems"></param>
    public void Build(ref List<Item> refitems)
    {
        Utility.DestroyChildren(entryRoot);
        entries.Clear();
        float y = 0;
        // Unlocked items are skipped and take no slot; entries stack downward 48 units apart, e.g.
        // the third shown entry sits at y = -96.
        foreach (Item i in refitems)
        {
            if (!Player.playerFaction.IsUnlocked(i))
            {
                ShopEntry instance = Instantiate(entryPrefab);
                instance.transform.SetParent(entryRoot);
                instance.transform.localPosition = new Vector3(0, y, 0);
                instance.item = i;
                y -= 48;
                entries.Add(instance);
            }
        }
    }

    public void Buy(ShopEntry entry)
    {
        // A null entry, too few credits or an already unlocked item plays the library error sound
        // instead.
        if(entry && Player.instance.credits >= entry.item.blueprintCost && !Player.playerFaction.IsUnlocked(entry.item))
        {
            Player.playerFaction.Unlock(entry.item, true);
            Player.instance.credits -= entry.item.blueprintCost;
            NeutralHubEncounter hub = StarMap.sector.GetComponentInChildren<NeutralHubEncounter>();
            if (hub)
            {
                hub.items.Remove(entry.item);
                Build(ref hub.items);
            }
            buySound.Play();
            MyCreditsLabel.text = Player.instance.credits.ToString();
        }
        else
            Game.library.error.Play();
    }

	public void Init()
	{
		MyCreditsLabel.text = Player.instance.credits.ToString();
	}
		
	public void Close()
	{
		Player.ui.animState = 0;
	}
}
