/*
 * Stages a roaming trader who offers item blueprints in exchange for one of the player's allied
 * ships. Load spawns the trader ship, OnPlayerReady picks an ally and assembles an offer within a
 * budget set by that ship's cost, and OnResponse either makes the swap or lets the trader leave;
 * both paths destroy the encounter. Simulate removes it after a few ticks, and Serialize and
 * LoadFromXML keep the trader's prefab name and tick count.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class ShipTradeEncounter : Encounter {
	public int simsLeft = 3;
	public override string description
	{
		get
		{
			return "Roaming trader";
		}
	}

	public ShipLibraryEntry prefabShip;

	public override void OnPlayerReady()
	{
		// A new ally and offer are rolled each time the dialog opens.
		tradeableShip = Player.instance.allies.GetRandom();

		if( tradeableShip )
		{
			blueprints.Clear();
			// Budget is a tenth of the ship's cost with a floor of 200; e.g. a 5000 cost ship
			// gives 500.
			float budget = Mathf.Max( tradeableShip.cost * 0.1f, 200f );
			int maxItems = 2;

			List<Item> allItems = Game.lootManager.GetAllItems();
			// Every drawn item is removed, so the loop always ends and never repeats an item. E.g.
			// with 500: an item costing 300 is taken (200 left), one costing 250 is dropped, one
			// costing 150 is taken, and the two-item limit stops it.
			while( budget >= 0f && blueprints.Count < maxItems && allItems.Count > 0 )
			{
				Item item = allItems.GetRandom();
				if( item.blueprintCost > budget )
				{
					allItems.Remove(item);
					continue;
				}

				blueprints.Add(item);
				allItems.Remove(item);
				budget -= item.blueprintCost;
			}

			string title = "Roaming trader";
			string msg = "Your fleet approaches a roaming trading ship. They offer to exchange one of your ships - ";
			msg += tradeableShip.name + ", a " + tradeableShip.category.name;
			// The message uses rich text bold tags around each blueprint name.
			msg += ( blueprints.Count > 1 ) ?  " for the following blueprints : " : " for the following blueprint : ";
			for( int i = 0; i < blueprints.Count; i++ )
			{
				msg += "<b>" + blueprints[i].name + "</b>"; 
				msg += "\n" + blueprints[i].description;
				if( i+1 < blueprints.Count )
				{
					msg += "\n\n";
				}
			}

			List<string> list = new List<string>();
			// This option is at index 0, which OnResponse treats as acceptance.
			list.Add( "Accept the offer" );
			list.Add( "Leave the sector" );

			ModalDialog.instance.Init( title, msg, ref list );
			ModalDialog.instance.encounter = this;
		}
		else
		{
			string title = "Roaming trader";
			string msg = "You approach a roaming trading ship. They are not interested in any of your ships, however.";

			List<string> list = new List<string>();
			// Here index 0 is Leave, but with no ally OnResponse still takes the leaving branch.
			list.Add( "Leave the sector" );

			ModalDialog.instance.Init( title, msg, ref list );
			ModalDialog.instance.encounter = this;			
		}
	}

	public override void Simulate()
	{
		base.Simulate();

		simsLeft--;
		if( simsLeft <= 0 )
		{
			GameObject.Destroy(gameObject);
		}
	}

	public override void Randomize()
	{
		base.Randomize();

		prefabShip = Game.shipLibrary.GetRandomShipEntry( 999999999 );
	}

	public override void Load()
	{
		base.Load();

		ship = GameObject.Instantiate( prefabShip.prefab );
		ship.gameObject.SetActive( true );
		ship.captureable = false;
		ship.killable = false;
		ship.salvageable = false;
		ship.GetOrAddComponent<NPC>();

		Vector2 dir = UnityEngine.Random.insideUnitCircle.normalized;
		ship.transform.SetParent( StarMap.sectorRoot );
		// Places it twice the larger of the player's and its own radius plus 100 away, in a random
		// horizontal direction, facing outward.
		ship.transform.localPosition = new Vector3(dir.x,0f,dir.y) * ( Mathf.Max( Player.playerShip.radius,ship.radius) * 2f + 100f);
		ship.transform.localRotation = Quaternion.LookRotation( ship.transform.localPosition );

		// Matches the trader's state to whether the player is mid-warp.
		if( StarMap.warping )
		{
			ship.shipState = EShipState.Warping;
			ship.BroadcastMessage( "OnPlayerWarpBegin" );
		}
		else
		{
			ship.shipState = EShipState.Idle;
			ship.BroadcastMessage( "OnPlayerWarpExit" );
		}
	}

	public Ship ship;
	public Ship tradeableShip;
	public List<Item> blueprints = new List<Item>();

	public override void OnResponse( int response, string responseString )
	{
		base.OnResponse( response, responseString );

		if( response == 0 && tradeableShip )
		{
			// The ally leaves the player's control and is protected so it cannot be retaken or
			// destroyed while it departs.
			Player.instance.Abandon( tradeableShip.controller );
			tradeableShip.captureable = false;
			tradeableShip.killable = false;
			tradeableShip.salvageable = false;

			ModalDialog.instance.Dismiss();

			foreach( Item item in blueprints )
			{
				Player.playerFaction.Unlock( item, true );
			}

			// Shows the unlocked blueprints to the player.
			Player.ui.lootDialog.Init( ref blueprints );

			// Turning the traded ship to the trader's heading makes both warp out the same way;
			// the trader leaves a tenth of a second later.
			tradeableShip.transform.rotation = ship.transform.rotation;
			tradeableShip.PlayWarpOut(2f);
			ship.PlayWarpOut(2.1f);
			GameObject.Destroy( gameObject );
		}
		else
		{
			ModalDialog.instance.Dismiss();
			ship.PlayWarpOut(2f);
			GameObject.Destroy( gameObject );
		}
	}

	public override XmlElement Serialize( XmlDocument doc )
	{
		XmlElement docElem = base.Serialize( doc );
		docElem.SetAttribute( "prefab", prefabShip.name );
		docElem.SetAttribute( "simsLeft", simsLeft.ToString() );
		return docElem;
	}

	public override void LoadFromXML( XmlElement elem )
	{
		base.LoadFromXML( elem );

		prefabShip = Game.shipLibrary.GetShipEntry( elem.GetAttribute( "prefab" ) );
		// An unknown prefab name is replaced by a random ship so Load still has something to
		// spawn.
		if( !prefabShip )
			prefabShip = Game.shipLibrary.GetRandomShipEntry( 999999999 );

		simsLeft = int.Parse( elem.GetAttribute( "simsLeft" ) );
	}
}
