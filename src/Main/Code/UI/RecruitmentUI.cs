/*
 * Drives the crew hiring panel: a slider picks a crew count, clamped to the hub's available crew,
 * and Hire pays for that crew and moves it onto the player ship.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class RecruitmentUI : MonoBehaviour 
{
    int _crew;
    int _maxCrew;

    [Header("UI")]
    public Text YourCrewLabel;
    public Text YourCreditsLabel;

    public Text CountLabel;
    public Text CostLabel;

    public Slider Slider;

    public AudioSource recruitSound;

    public int costPerCrew = 25;

    public int crew
    {
        set
        {
            // Clamps to [0, maxCrew] and shows the cost; for example, 4 crew at 25 each shows
            // 100$.
            _crew = Mathf.Clamp( value, 0, _maxCrew );
            CountLabel.text = _crew.ToString();
            CostLabel.text = GetCost(_crew).ToString() + "$";
        }
        get { return _crew; }
    }
    public float crewf
    {
        set {
            crew = Mathf.RoundToInt( value );
        }
    }

    public int GetCost(int crewCount)
    {
        return crewCount * costPerCrew;
    }

    public int maxCrew
    {
        set
        {
            _maxCrew = value;
            Slider.maxValue = value;
            // Assigning crew to itself re-clamps it to the new maximum and refreshes the labels.
            crew = crew;
        }
        get
        {
            return Mathf.RoundToInt( Slider.maxValue );
        }
    }

    public void Hire()
    {
        if ( GetCost( crew ) <= Player.instance.credits )
        {
            // Affordability is checked for the full request, but only free berths are filled and
            // paid for. For example, 5 requested with 2 free berths adds 2 crew for 50.
            int crewAdded = Mathf.Min( Player.playerShip.maxCrew - Player.playerShip.GetCrew(), crew );
            Player.playerShip.AddCrew( crewAdded );
            Player.instance.credits -= GetCost( crewAdded );
            var hub = StarMap.sector.GetComponentInChildren<NeutralHubEncounter>();
            if ( hub )
            {
                hub.crew -= crewAdded;
            }
            maxCrew = maxCrew-crewAdded;

            Init();

            recruitSound.Play();
        }
    }

    public void Init()
    {
        YourCrewLabel.text = Player.playerShip.GetCrew().ToString();
        YourCreditsLabel.text = Player.instance.credits.ToString();
    }

    public void Close()
    {
        Player.ui.animState = 0;
    }
}
