/*
 * Stages a salesman ship escorting a ship for sale, offering the player either the ship itself or
 * its blueprint. Randomize picks the two library entries, Load spawns both as untouchable ships
 * side by side, and OnPlayerReady prices the offer as fractions of the sold ship's library cost.
 * OnResponse carries out the choice, warps the ships out and removes the encounter, while Simulate
 * removes it on its own after a few ticks. Serialize and LoadFromXML store the two entries by name
 * along with the remaining tick count.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class ShipSalesmanEncounter : Encounter {
	private const string buyShip = "Buy ship";
	private const string buyShipBlueprint = "Buy ship's blueprints";
	private const string leave = "Leave";

	/// <summary>
	/// Simulate calls left before the encounter removes itself.
	/// </summary>
	public int simsLeft = 3;
	/// <summary>
	/// Fraction of the sold ship's library cost charged for the ship.
	/// </summary>
	public float shipBuyCost = 0.5f;
	/// <summary>
	/// Fraction of the sold ship's library cost charged for its blueprint.
	/// </summary>
	public float shipBluePrintCost = 0.1f;

	[TextArea(5,10)]
	public string offerDialogue = string.Empty;
	[TextArea(5,10)]
	public string noOfferDialogue = string.Empty;

	public ShipLibraryEntry sellingShipPrefab;
	public ShipLibraryEntry soldShipPrefab;

	public Ship sellingShip;
	public Ship soldShip;

	public override string description
    {
        get
        {
            return "Ship salesman";
        }
    }

	public override void OnPlayerReady()
	{
		string title = "Ship Salesman";
		List<string> responses = new List<string>();
		string message = string.Empty;

		// E.g. a ship costing 1000 sells for 500 with the blueprint at 100.
		int cost = Mathf.RoundToInt( soldShipPrefab.cost * shipBuyCost );
		int bpcost = Mathf.RoundToInt( soldShipPrefab.cost * shipBluePrintCost );
		// Buying the ship needs both the credits and a free fleet slot; when this holds, the
		// blueprint is offered as well.
		if( Player.instance.credits >= cost && Player.instance.fleet.Count < Game.gameVars.maxShips )
		{
			message = offerDialogue.Replace( "BUY_COST", cost.ToString() ).Replace("SHIP_NAME",soldShip.name).Replace("BP_COST",bpcost.ToString());
			responses.Add( buyShip );
			responses.Add( buyShipBlueprint );
		}
		else if( Player.instance.credits >= bpcost && !Player.playerFaction.availableShips.Contains( soldShipPrefab ) )
		{
			message = offerDialogue.Replace( "BUY_COST", cost.ToString() ).Replace("SHIP_NAME",soldShip.name).Replace("BP_COST",bpcost.ToString());
			responses.Add( buyShipBlueprint );
		}

		// No purchase option was added, so the text switches to the no-offer dialogue.
		if( responses.Count == 0 )
		{
			message = noOfferDialogue;
		}

		responses.Add( leave );

		ModalDialog.instance.Init( title, message, ref responses );
		ModalDialog.instance.encounter = this;
	}

	public override void Simulate()
	{
		base.Simulate();

		simsLeft--;
		// With the default of 3, the encounter is destroyed on the third call.
		if( simsLeft <= 0 )
		{
			GameObject.Destroy(gameObject);
		}
	}

	public override void Randomize()
	{
		base.Randomize();

		// get a selling ship
		sellingShipPrefab = Game.shipLibrary.GetRandomShipEntry( 999999999 );

		// get a sale ship
		List<ShipLibraryEntry> entries = Game.shipLibrary.GetAllShips(true).FindAll( x => { return x.cost <= Player.playerShip.cost && !Player.playerFaction.availableShips.Contains(x); } );
		soldShipPrefab = entries.GetRandom();
		// If no entry is picked, the encounter removes itself.
		if( !soldShipPrefab )
			GameObject.Destroy(gameObject);
	}

	public override void Load()
	{
		base.Load();

		// Both ships start uncapturable, unkillable and unsalvageable so they cannot be taken or
		// harmed before a deal.
		sellingShip = sellingShipPrefab.Spawn();
		sellingShip.captureable = false;
		sellingShip.killable = false;
		sellingShip.salvageable = false;

		soldShip = soldShipPrefab.Spawn();
		soldShip.captureable = false;
		soldShip.killable = false;
		soldShip.salvageable = false;

		Vector2 dir = UnityEngine.Random.insideUnitCircle.normalized;
		sellingShip.transform.SetParent( StarMap.sectorRoot );
		// Distance is twice the largest radius of the three ships plus 100; e.g. radii 40, 60 and
		// 80 put the seller 260 units out in a random horizontal direction.
		sellingShip.transform.localPosition = new Vector3(dir.x,0f,dir.y) * ( Mathf.Max( new float[3]{Player.playerShip.radius,sellingShip.radius,soldShip.radius}) * 2f + 100f);
		// Faces the seller away from the sector centre.
		sellingShip.transform.localRotation = Quaternion.LookRotation( sellingShip.transform.localPosition );

		soldShip.transform.SetParent( StarMap.sectorRoot );
		// The ship for sale sits the same distance to the seller's right, so neither ship overlaps
		// the other or the player.
		soldShip.transform.localPosition = sellingShip.transform.localPosition + sellingShip.transform.right * ( Mathf.Max( new float[3]{Player.playerShip.radius,sellingShip.radius,soldShip.radius}) * 2f + 100f);
		soldShip.transform.localRotation = Quaternion.LookRotation( sellingShip.transform.localPosition );
	}

	public override void OnResponse( int response, string responseString )
	{
		base.OnResponse( response, responseString );
		switch( responseString )
		{
		case buyShip:
			// Restores the flags cleared in Load before the player takes control of the ship.
			soldShip.killable = true;
			soldShip.captureable = true;
			soldShip.salvageable = true;
			// Recomputes the price with the same formula the dialog showed.
			Player.instance.credits -= Mathf.RoundToInt( soldShipPrefab.cost * shipBuyCost );
			Player.instance.Capture(soldShip.controller);
			break;
		case buyShipBlueprint:
			Player.instance.credits -= Mathf.RoundToInt( soldShipPrefab.cost * shipBluePrintCost );
			Player.playerFaction.availableShips.Add( soldShipPrefab );
			// The unsold ship leaves with the salesman.
			soldShip.PlayWarpOut(3f);
			break;
		case leave:
		default:
			soldShip.PlayWarpOut(3f);
			break;
		}

		// Every choice ends the encounter: the seller warps out, the dialog closes and this object
		// is destroyed.
		sellingShip.PlayWarpOut(3f);
		ModalDialog.instance.Dismiss();
		GameObject.Destroy(gameObject);
	}

	public override XmlElement Serialize( XmlDocument doc )
	{
		XmlElement docElem = base.Serialize( doc );

		docElem.SetAttribute( "soldShipPrefab", soldShipPrefab.name );
		docElem.SetAttribute( "sellingShipPrefab", sellingShipPrefab.name );
		docElem.SetAttribute( "simsLeft", simsLeft.ToString() );

		return docElem;
	}

	public override void LoadFromXML( XmlElement elem )
	{
		base.LoadFromXML( elem );

		string soldEntry = elem.GetAttribute( "soldShipPrefab" );
		string sellingEntry = elem.GetAttribute( "sellingShipPrefab" );
		if( !int.TryParse( elem.GetAttribute("simsLeft"), out simsLeft ) )
		{
			Debug.LogError( "Could not get simsLeft attribute", this );
			// Falls back to one remaining tick so the encounter still expires.
			simsLeft = 1;
		}

		soldShipPrefab = Game.shipLibrary.GetShipEntry( soldEntry );
		sellingShipPrefab = Game.shipLibrary.GetShipEntry( sellingEntry );

		// If either entry is unknown, fresh ones are rolled instead of keeping a half-built
		// encounter.
		if( !soldShipPrefab || !sellingShipPrefab )
		{
			Debug.LogError("Could not find ship entries", this);
			Randomize();
		}
	}
}
