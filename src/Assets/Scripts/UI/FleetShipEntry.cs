/*
 * Displays a fleet ship's name and category, and on Select makes that ship the context menu
 * target.
 */
using UnityEngine;
using UnityEngine.UI;

public class FleetShipEntry : MonoBehaviour {
	Ship _ship;
	public Text NameLabel, CategoryLabel;

	public Ship ship {
		get { return _ship; }
		set {
			_ship = value;
			if (value) {
				NameLabel.text = value.name;
				CategoryLabel.text = value.category.name;
			}
			else {
				NameLabel.text = string.Empty;
				CategoryLabel.text = string.Empty;
			}
		}
	}

	public void Select() {
		// This passes through the context menu's tag-based checks, so the ship can still be
		// rejected there.
		ContextMenu.target = ship.gameObject;
	}

}
