/*
 * Base class for ship upgrades that can be chained through subUpgrade. Apply calls
 * ship.RemoveUpgrade for each entry in incompatibilityList, marks this upgrade active, then
 * applies the chain. Revert clears the flag and reverts the chain, and each damage hook passes its
 * event down the chain. Subclasses call the base method first, and Serialize records the object
 * name and the active flag.
 */
using UnityEngine;
using System.Xml;

public class Upgrade : MonoBehaviour
{
    public virtual Ship ship
    {
        // Looked up from this object's parents on every read, so it is null when there is no Ship
        // above the upgrade.
        get { return GetComponentInParent<Ship>(); }
    }
    public bool activated;
    public Sprite icon
    {
        get { return item.icon; }
    }
    public virtual string description
    {
        get { return "This is an upgrade"; }
    }
    public int cost
    {
        get { return item.blueprintCost; }
    }
    public Item item;
    public Upgrade subUpgrade;
    public Upgrade[] incompatibilityList;

    public virtual void Apply(Ship ship)
    {
        foreach (Upgrade u in incompatibilityList)
        {
            ship.RemoveUpgrade(u);
        }
        activated = true;
        if (subUpgrade)
        {
            subUpgrade.Apply(ship);
        }
    }
    public virtual void Revert(Ship ship)
    {
        activated = false;
        if (subUpgrade)
        {
            subUpgrade.Revert(ship);
        }
    }
    public virtual void OnDamageDealt(DamageEvent dmgEvent)
    {
        if (subUpgrade)
        {
            subUpgrade.OnDamageDealt(dmgEvent);
        }
    }
    public virtual void OnKill(DamageEvent dmgEvent)
    {
        if (subUpgrade)
        {
            subUpgrade.OnKill(dmgEvent);
        }
    }
    public virtual void OnDamageReceived(DamageEvent dmgEvent)
    {
        if (subUpgrade)
        {
            subUpgrade.OnDamageReceived(dmgEvent);
        }
    }
    public XmlElement Serialize(XmlDocument doc)
    {
        XmlElement e = doc.CreateElement("Upgrade");
        e.SetAttribute("prefabName", name);
        e.SetAttribute("activated", activated.ToString());
        return e;
    }
}
