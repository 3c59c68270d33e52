/*
 * Sets up a neutral station hub with a shipyard, a shop station and a recruitment station.
 * Randomize picks the shop's items, the crew pool and the station prefabs, and Serialize and
 * LoadFromXML save and restore those choices by name. Load spawns the shipyard and stations around
 * the sector root and wires the first station to the shop and the second to recruitment.
 * OnPlayerReady opens a menu whose responses point the context menu at the matching station, and
 * Simulate refills the crew pool a little each tick.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml;

public class NeutralHubEncounter : Encounter {
	/// <summary>
	/// Items this hub sells; built into the shop UI when the shop station spawns.
	/// </summary>
	public List<Item> items = new List<Item>();
	/// <summary>
	/// Crew the hub can still provide; refilled toward maxCrew by Simulate.
	/// </summary>
	public int crew;
	public int maxCrew;
	private bool hostile;
	public override string description
    {
        get
        {
            return "Neutral Hub";
        }
    }

	[TextArea(5,10)]
	public string introDialogue = string.Empty;

	private const string recruitString = "Recruit Crew";
	private const string shopString = "Shop for upgrades";
	private const string editShip = "Access Shipyard";
	private const string leave = "Leave";

	public override XmlElement Serialize( XmlDocument doc )
	{
		XmlElement docElem = base.Serialize( doc );

		// Each station prefab is written as a Station child holding only its name, so loading
		// depends on the ship library still knowing that name.
		foreach( ShipLibraryEntry prefab in prefabs )
		{
			XmlElement statElem = docElem.AppendChild( docElem.OwnerDocument.CreateElement( "Station" ) ) as XmlElement;
			statElem.SetAttribute( "prefabName", prefab.name );
		}

		docElem.SetAttribute( "hostile", hostile.ToString() );
		docElem.SetAttribute( "crew", crew.ToString() );
		docElem.SetAttribute( "maxCrew", maxCrew.ToString() );

		XmlElement itemElem = docElem.AppendChild( docElem.OwnerDocument.CreateElement( "Items" ) ) as XmlElement;
		foreach( Item item in items )
		{
			XmlElement elem = itemElem.AppendChild( docElem.OwnerDocument.CreateElement( "Item" ) ) as XmlElement;
			elem.SetAttribute( "name", item.name );
		}		

		return docElem;
	}

	public override void LoadFromXML( XmlElement elem )
	{
		base.LoadFromXML( elem );

		// Cleared first so loading into an existing instance does not append to old stations.
		prefabs.Clear();
		hostile = false;

		foreach( XmlNode node in elem.SelectNodes( "Station" ) )
		{
			XmlElement statElem = node as XmlElement;
			ShipLibraryEntry entry = Game.shipLibrary.GetStationEntry( statElem.GetAttribute( "prefabName" ) );
			// Names the library no longer knows are logged and skipped, so a loaded hub can have
			// fewer stations than it was saved with.
			if( entry )
			{
				prefabs.Add(entry);
			}
			else
			{
				Debug.LogWarning( "Could not find station " + statElem.GetAttribute( "prefabName" ), this );
			}
		}

		hostile = bool.Parse( elem.GetAttribute( "hostile" ) );
		crew = int.Parse( elem.GetAttribute( "crew" ) );
		maxCrew = int.Parse( elem.GetAttribute( "maxCrew" ) );

		items.Clear();
		XmlNode itemNode = elem.SelectSingleNode( "Items" );
		// Throws if the Items element is absent, since itemNode would be null.
		foreach( XmlNode node in itemNode.ChildNodes )
		{
			XmlElement itemElem = node as XmlElement;
			Item item = Game.lootManager.GetItem( itemElem.GetAttribute( "name" ) );
			if( item )
				items.Add(item);
			else
				Debug.LogWarning( itemElem.GetAttribute("name") + " could not be found in item library" );
		}		
	}

	/// <summary>
	/// Station prefabs chosen by Randomize or restored from XML; Load spawns one ship per entry.
	/// </summary>
	private List<ShipLibraryEntry> prefabs = new List<ShipLibraryEntry>();

	public override void Load()
	{
		base.Load();

		// A random starting angle; the shipyard and each station then step a quarter turn further
		// so they spread around the centre.
		float currAngleRads = UnityEngine.Random.Range( 0f, Mathf.PI * 2f );

		bool hasShopStation = false;
		bool hasRecruitStation = false;

		shipyard = GameObject.Instantiate(Game.library.shipyard);
		shipyard.transform.SetParent(StarMap.sectorRoot);

		// The shipyard sits 300 units from the origin in the direction of the current angle.
		Vector2 v = 300f * new Vector2( Mathf.Cos(currAngleRads), Mathf.Sin(currAngleRads) );
		currAngleRads += Mathf.PI * 0.5f;
		shipyard.transform.localPosition = Utility.Snap(new Vector3( v.x, v.y, UnityEngine.Random.Range(-100f,100f) ));
		shipyard.transform.localPosition = Utility.Snap(shipyard.transform.localPosition);
		shipyard.transform.rotation = Quaternion.identity;

		// Tells the new shipyard which warp phase the player is in, so it enters the same state as
		// the rest of the sector.
		if( StarMap.warping )
		{
			shipyard.BroadcastMessage( "OnPlayerWarpBegin" );
		}
		else
		{
			shipyard.BroadcastMessage( "OnPlayerWarpExit" );
		}


		// The ship editor reaches the shipyard through this reference until Unload clears it.
		ShipEditor.instance.shipyard = shipyard;

		foreach( ShipLibraryEntry prefab in prefabs )
		{
			Ship s = Instantiate( prefab.prefab );
			s.gameObject.AddComponent<NPC>();
			s.gameObject.SetActive(true);
			s.transform.SetParent( StarMap.sectorRoot.transform );
			s.ToStation();

			v = s.radius * 1.25f * new Vector2( Mathf.Cos(currAngleRads), Mathf.Sin(currAngleRads) );
			currAngleRads += Mathf.PI * 0.5f;

			// Keeps each station at least 700 units plus its radius from the centre along x; e.g.
			// a station of radius 100 placed at x = -125 is pushed to x = -800.
			if( v.x < 0f )
				v.x = Mathf.Min( v.x, -700f - s.radius );
			else
				v.x = Mathf.Max( v.x, 700f + s.radius );

			s.transform.localPosition = new Vector3( v.x, UnityEngine.Random.Range(-100f,100f), v.y );

			// The first spawned station becomes the shop and the second the recruiter; any further
			// stations get neither role.
			if( !hasShopStation )
			{
				Trader trader = s.GetOrAddComponent<Trader>();
				shopStation = s;
				trader.hub = this;
				ContextMenu.instance.OpenShopButton.interactable = true;

				Player.ui.shop.Build( ref items );

				hasShopStation = true;
			}
			else if( !hasRecruitStation )
			{
				Recruitment recruit = s.GetOrAddComponent<Recruitment>();
				recruitStation = s;
				recruit.hub = this;
				ContextMenu.instance.OpenRecruitButton.interactable = true;
				hasRecruitStation = true;
			}

			// Stations start as warping and switch to idle only when the player is not mid-warp.
			s.shipState = EShipState.Warping;

			if( !StarMap.warping )
				s.shipState = EShipState.Idle;
		}
	}

	Ship shopStation;
	Ship recruitStation;

	public override void Unload()
	{
		base.Unload();

		ShipEditor.instance.shipyard = null;
	}

	public override void OnPlayerReady()
	{
		base.OnPlayerReady();

		string title = "Neutral Hub";
		string msg = introDialogue;

		List<string> list = new List<string>
		{
			recruitString,
			shopString,
			editShip,
			leave
		};

		ModalDialog.instance.encounter = this;
		ModalDialog.instance.Init( title,msg, ref list );
	}

	Shipyard shipyard;
	public override void OnResponse( int response, string responseString )
	{
		base.OnResponse( response, responseString );

		// The dialog closes for every choice; the chosen station becomes the context menu target
		// so its own menu takes over.
		ModalDialog.instance.Dismiss();
		switch( responseString )
		{
		case recruitString:
			// If no station holds that role, nothing is targeted.
			if( recruitStation )
				ContextMenu.target = recruitStation.gameObject;
			break;
		case shopString:

			if( shopStation )
				ContextMenu.target = shopStation.gameObject;
			break;
		case editShip:
			ContextMenu.target = shipyard.gameObject;
			break;
		default:
			break;
		}
	}

	public override void Randomize()
	{
		base.Randomize();

		int stationCount = 0;
		// Random.Range with ints excludes the upper bound, so up to 3–10 items are drawn, fewer if
		// the faction has fewer locked items.
		int i = UnityEngine.Random.Range(3,11);

		List<Item> allItems = Player.playerFaction.GetLockedItems();
		while( i > 0 && allItems.Count > 0 )
		{
			Item item = allItems.GetRandom();
			// Removing each picked item keeps the hub's list free of duplicates.
			allItems.Remove(item);
			items.Add(item);

			i--;
		}
		// The two increments leave stationCount at 2, one for the shop and one for recruitment.
		stationCount++;

		// The upper bound is exclusive; e.g. a ship with minCrew 10 and maxCrew 40 gives a maximum
		// between 5 and 49.
		maxCrew = UnityEngine.Random.Range(Mathf.RoundToInt(Player.playerShip.minCrew*0.5f), Mathf.Max(50,Player.playerShip.maxCrew));
		crew = maxCrew;

		stationCount++;

		prefabs.Clear();
		for( int n = 0; n < stationCount; n++ )
		{
			ShipLibraryEntry prefab = Game.shipLibrary.GetRandomStationEntry( 999999999 );
			// A missing prefab is skipped, so the hub can end up with fewer than two stations.
			if( prefab )
				prefabs.Add( prefab );
		}
	}

	public override void Simulate()
	{
		base.Simulate();

		if( crew < maxCrew )
		{
			// Refills a tenth of maxCrew per call, at least 1, capped at maxCrew; e.g. with
			// maxCrew 25 the step is 2 by integer division, so 20 becomes 22, then 24, then 25.
			crew = Mathf.Min( maxCrew, crew + Mathf.Max( 1, maxCrew / 10 ) );
		}
	}
}		
