/*
 * Tags its whole hierarchy "Recruit" on Awake. Setting a non-null hub copies the hub's crew count
 * into the recruitment UI's maximum.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class Recruitment : MonoBehaviour 
{
    NeutralHubEncounter _hub;

    public NeutralHubEncounter hub{
        set{
            _hub = value;
            if ( _hub )
            {
                Player.ui.recruitment.maxCrew = _hub.crew;
            }
        }
        get { return _hub; }
    }
	void Awake () 
    {
        Utility.SetTagRecursively( this.gameObject, "Recruit" );
	}
}
