/*
 * Displays one mission's name, crew cost, ship count and remaining jumps, and eases a fill bar
 * toward the mission's percent each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionView : MonoBehaviour {
	[SerializeField] Mission _mission;
	public Mission mission {
		get { return _mission; }
		set {
			_mission = value;
			if (value) {
				NameLabel.text = value.name;
				CrewLabel.text = value.crewCost.ToString () + " crew";
				ShipLabel.text = value.GetShips ().Count.ToString () + " ships";
				// Reset near zero so the bar animates up from empty.
				Fill.fillAmount = 0.0001f;
				DaysLabel.text = value.stepsLeft.ToString() + " jumps left";
				
				
			}
		}
	}
	
	public Text NameLabel;
	public Text CrewLabel;
	public Text ShipLabel;
	public Image Fill;
	public Text DaysLabel;

	void Update () {
		// Speed grows with the gap: percent 0.5 and fill 0 give 2.1 per second; unscaled time
		// keeps it moving while paused.
		float rate = ((mission.percent - Fill.fillAmount)*4 + 0.1f) * Time.unscaledDeltaTime;
		Fill.fillAmount = Mathf.MoveTowards (Fill.fillAmount, mission.percent, rate);
	}

	public void CancelMission()
	{
		mission.Cancel ();
		Destroy (gameObject);
		Player.ui.BuildMissions ();
	}
}
