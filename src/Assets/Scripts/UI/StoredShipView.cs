/*
 * A row for a stored ship, with buttons to move it to the mission builder, salvage it or warp it
 * to the player.
 */
using UnityEngine;

using UnityEngine.UI;
public class StoredShipView : MonoBehaviour
{
	[SerializeField]
	StoredShip _storedShip;

	public Text nameLabel;
	public Text crewCostLabel;
	public Text categoryLabel;

	public StoredShip storedShip {
		get {
			return _storedShip;
		}

		set {
			_storedShip = value;

			// The labels are filled only when the stored ship has a library entry; the crew label
			// shows the entry's minimum crew.
			if (value != null && value.entry) {
				nameLabel.text = value.entry.name;
				crewCostLabel.text = value.entry.minCrew.ToString ();
				categoryLabel.text = value.entry.category.name;
			}
		}
	}

	public void TransferToMission ()
	{
		// Passes this view itself, so the mission builder can identify the row.
		Player.ui.missionBuilder.OnClick (this);
	}

	public void Salvage ()
	{
		Player.stationEncounter.SalvageShip (storedShip);
		Game.library.confirm.Play ();
	}

	public void WarpIn ()
	{
		Player.stationEncounter.WarpShipToPlayer (storedShip);
		Game.library.confirm.Play ();

	}
}
