/*
 * Drives the mission setup screen. Init pauses time, disables the context menu and shows the
 * mission; clicks on ship rows then move ships between station storage and the mission. Every move
 * rebuilds both lists, the description and the start button state. StartMission hands the mission
 * to the station and takes its crew, while Cancel returns all ships and destroys the unstarted
 * mission. Both restore the time scale, UI state and context menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public class MissionBuilder : MonoBehaviour 
{
    public RectTransform availableShipsRoot;
    public RectTransform sentShipsRoot;
    public Text missionHeader;
    public Text missionDescription;

    public StoredShipView listPrefab;

    public Button startMissionButton;

    [SerializeField]
    Mission mission;

	// Use this for initialization
	public void Init (Mission m) 
    {
        // Time stays stopped while the screen is open; StartMission and Cancel set it back to 1.
        Time.timeScale = 0.0f;
        Player.ui.animState = 8;
        ContextMenu.instance.enabled = false;

        mission = m;
        missionHeader.text = mission.name;
        missionDescription.text = mission.description;

        RefreshLists();
	}

    void RefreshLists()
    {
        // Both lists are rebuilt from scratch, sorted by minimum crew and then by name, with rows
        // 48 units apart. The height leaves room for one spare row; for example, 3 ships give 192.
        Utility.DestroyChildren( availableShipsRoot );
        int i = 0;
        var availableShips = Player.stationEncounter.GetStoredShips().OrderBy( x => x.entry.minCrew ).ThenBy( x=> x.entry.name );
        foreach ( StoredShip ss in availableShips )
        {
            StoredShipView ssv = Instantiate( listPrefab );
            ssv.transform.SetParent( availableShipsRoot );
            ssv.transform.localPosition = new Vector3(0, i*-48);
            ssv.storedShip = ss;

            ++i;
        }
        availableShipsRoot.sizeDelta = new Vector2(availableShipsRoot.sizeDelta.x, (i+1)*48);


        Utility.DestroyChildren( sentShipsRoot );
        i = 0;
        var missionShips = mission.GetShips();
        // Base missions return null, which leaves the sent list empty.
        if ( missionShips!=null )
        {
            var sentShips = missionShips.OrderBy( x => x.entry.minCrew ).ThenBy( x => x.entry.name );
            foreach (StoredShip ss in sentShips)
            {
                StoredShipView ssv = Instantiate(listPrefab);
                ssv.transform.SetParent(sentShipsRoot);
                ssv.transform.localPosition = new Vector3(0, i * -48);
                ssv.storedShip = ss;

                ++i;
            }
            sentShipsRoot.sizeDelta = new Vector2(sentShipsRoot.sizeDelta.x, (i + 1) * 48);
        }

        // Refreshed because the crew required and the crew available change as ships move.
        missionDescription.text = mission.description;

        startMissionButton.interactable = mission.CanStart();
    }

    public void OnClick(StoredShipView ssv)
    {
        if ( mission == null )
        {
            Debug.LogError( "OnClick StoredShipView - no mission selected", ssv );
            Game.library.error.Play();
            return;
        }

        var availableShips = Player.stationEncounter.GetStoredShips();
        var missionShips = mission.GetShips();

        // A ship in storage is added to the mission; otherwise a ship in the mission is returned.
        // A ship in neither list is ignored.
        if ( availableShips.Contains( ssv.storedShip ) )
        {
            if ( AddShipToCurrentMission( ssv.storedShip ) )
            {
                Game.library.confirm.Play();
            }
            else
            {
                Debug.LogWarning( "Mission " + mission.name + " refused adding ship " + ssv.storedShip.entry.name, ssv );
                Game.library.error.Play();
            }
        }
        else if ( missionShips!=null && missionShips.Contains( ssv.storedShip ) )
        {
            ReturnShipToStorage( ssv.storedShip );
            Game.library.confirm.Play();
        }
    }

    bool AddShipToCurrentMission(StoredShip ship, bool refreshlists = true)
    {
        if ( mission.AddShip(ship) )
        {
            // The ship leaves storage only after the mission accepts it, so a refused ship stays
            // stored.
            Player.stationEncounter.RemoveShip( ship );
            if ( refreshlists)
            {
                RefreshLists();
            }
            return true;
        }
        return false;
    }

    void ReturnShipToStorage(StoredShip ship, bool refreshlists = true)
    {
        Player.stationEncounter.AddShip( ship );
        mission.RemoveShip( ship );
        if ( refreshlists )
        {
            RefreshLists();
        }
    }

    public void StartMission()
    {
        if ( mission.CanStart() )
        {
            Player.stationEncounter.AddMission( mission );

            // crewCost is read before mission is cleared. Clearing it stops a later Cancel from
            // destroying the started mission.
            Player.stationEncounter.station.RemoveCrew( mission.crewCost );

            mission = null;
            Player.ui.animState = 0;
            Time.timeScale = 1;
            ContextMenu.instance.enabled = true;
        }
        else
        {
            Game.library.error.Play();
        }
    }

    public void Cancel()
    {
        if ( mission != null && mission.GetShips() != null )
        {
            // Always takes element 0, because each return removes that ship from the mission's
            // list.
            while ( mission.GetShips() != null && mission.GetShips().Count>0 )
            {
                ReturnShipToStorage( mission.GetShips()[0] );
            }
        }
        if ( mission != null )
        {
            Destroy( mission.gameObject );
        }
        mission = null;
        Player.ui.animState = 0;
        Time.timeScale = 1;
        ContextMenu.instance.enabled = true;
    }
}
