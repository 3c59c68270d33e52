/*
 * A component holding an item's icon, cost and blueprint cost, plus references to the subsystem,
 * turret part, upgrade or module part it stands for; description reads the text from whichever of
 * these is set.
 */
using UnityEngine;

/// <summary>
/// The item class that holds the variables for any item
/// (any subsystem, turret part, or module part).
/// </summary>
[DisallowMultipleComponent]
public class Item : MonoBehaviour
{
    public Sprite icon;
    public Subsystem subsystem;
    public TurretPart turretPart;
    public Upgrade upgrade;
    public ModulePart modulePart;
    public int cost = 1;
    public int blueprintCost = 2;

    public string description
    {
        get
        {
            // Checked in the order subsystem, turret part, upgrade, module part, and the first one
            // set wins. With none set, the result is empty.
            if (this.subsystem)
            {
                return subsystem.description;
            }
            else if (this.turretPart)
            {
                // A turret part's text comes from the turret it belongs to.
                return this.turretPart.turret.description;
            }
            else if (this.upgrade)
            {
                // Upgrades get an extra grey rich-text note appended.
                return this.upgrade.description + "\n\n <i><size=10><color=#808080>Upgrades can be disabled in your ship's info panel (Upgrade panel)</color></size></i>";
            }
            else if (this.modulePart)
            {
                return modulePart.description;
            }
            return string.Empty;
        }
    }
}
