/*
 * Holds the name, cost and crew labels for one ship-building entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildShipView : MonoBehaviour {
    public Text nameLabel, costLabel, crewLabel;
    
}
