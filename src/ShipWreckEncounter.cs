/*
 * Fills a sector with wrecks of random library ships. Randomize chooses the ship entries, Load
 * spawns one wreck per entry in a loose chain and then destroys the encounter, leaving only the
 * wrecks behind. Simulate removes an unvisited encounter after a set number of ticks, and
 * Serialize and LoadFromXML keep the entry list and tick count.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class ShipWreckEncounter : Encounter {
	[SerializeField]
	private ShipWreck wreckPrefab;
	public List<ShipLibraryEntry> prefabs = new List<ShipLibraryEntry>();
	public int simsLeft = 6;
	public override string description
	{
		get
		{
			return "Ship Graveyard";
		}
	}

	public override void Randomize()
	{
		base.Randomize();

		// Random.Range excludes the upper bound, so between 3 and maxShips - 1 wrecks, with ship
		// cost capped at twice the player's ship.
		int wreckCount = UnityEngine.Random.Range(3,Game.gameVars.maxShips);
		for( int i = 0; i < wreckCount; i++ )
		{
			prefabs.Add( Game.shipLibrary.GetRandomShipEntry( Player.playerShip.cost * 2 ) );
		}
	}

	public override void Simulate()
	{
		base.Simulate();

		// The check uses the value before decrementing, so the default of 6 removes the encounter
		// on the seventh call.
		if( simsLeft-- <= 0 )
		{
			GameObject.Destroy(gameObject);
		}
	}

	public override void Load()
	{
		base.Load();

		// The first wreck sits at least 100 units out in a random direction.
		Vector3 vPos = Mathf.Max( Player.playerShip.radius, 100f ) * Utility.GetRandomDisk().normalized;

		foreach( ShipLibraryEntry prefab in prefabs )
		{
			ShipWreck s = GameObject.Instantiate( wreckPrefab );
			s.transform.SetParent( StarMap.sectorRoot );
			s.transform.localPosition = vPos;
			s.transform.rotation = Quaternion.LookRotation( Random.onUnitSphere );
			s.ship = prefab.prefab;

			// Each next wreck is offset from the previous one by this prefab's radius times 1 to
			// 1.5 in a random direction, forming a loose cluster.
			vPos += Random.onUnitSphere * prefab.radius * Random.Range( 1f, 1.5f );

			if( StarMap.warping )
			{
				s.OnPlayerWarpBegin();
			}
			else
			{
				s.OnPlayerWarpExit();
			}
		}

		// The wrecks stay in the sector as their own objects; the encounter is no longer needed
		// once they are spawned.
		GameObject.Destroy(gameObject);
	}

	/// <summary>
	/// Left empty to replace the base class's warp-exit behaviour for this encounter.
	/// </summary>
	public override void OnPlayerWarpExit()
	{
	}

	public override XmlElement Serialize( XmlDocument doc )
	{
		XmlElement docElem = base.Serialize( doc );
		docElem.AppendChild( Utility.Serialize( prefabs, "Prefabs", doc ) );
		docElem.SetAttribute( "simsLeft", simsLeft.ToString() );
		return docElem;
	}

	public override void LoadFromXML( XmlElement elem )
	{
		base.LoadFromXML( elem );

		simsLeft = int.Parse( elem.GetAttribute( "simsLeft" ) );
		prefabs.Clear();
		Utility.LoadFromXml( prefabs, elem.SelectSingleNode("Prefabs") as XmlElement );

		// A saved graveyard with no restorable entries is removed rather than loaded empty.
		if( prefabs.Count == 0 )
			GameObject.Destroy(gameObject);
	}
}
