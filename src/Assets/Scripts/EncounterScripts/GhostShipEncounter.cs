/*
 * Places a cluster of abandoned ships: each one is emptied and has every subsystem set to 1 HP.
 * Randomize picks faction-less ships sized against the player's fleet cost. Load chains their
 * positions into a loose trail away from the sector centre. The ship names are saved as "Ship"
 * child elements. Each death or capture removes the ship and its entry, and the encounter is
 * destroyed when no entries remain.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

using System.Linq;

public class GhostShipEncounter : Encounter {
	
	public List<ShipLibraryEntry> prefabs = new List<ShipLibraryEntry>();

	public List<Ship> ships = new List<Ship>();

	public override string description
	{
		get {
			return "Ships detected - no lifeforms";
		}
	}

	public override void Randomize ()
	{
		base.Randomize ();
		
		float cost = Mathf.Max(500,Player.instance.fleet.GetCost() * Random.Range(0.5f, 2f));
		this.prefabs = ShipLibrary.GetRandomShips (cost, null,Player.instance.fleet.GetShips().Count * 3);
	}

	public override void Load ()
	{
		base.Load ();

		// The trail starts 150 units out on the horizontal plane, with an integer height offset
		// from -25 to 24.
		Vector2 rand = Random.insideUnitCircle.normalized * 150;
		Vector3 loc = new Vector3(rand.x,UnityEngine.Random.Range(-25,25),rand.y);

		this.ships.Clear();

		foreach(ShipLibraryEntry sle in prefabs)
		{
			Ship ship = sle.Spawn();
			ships.Add(ship);
			ship.description = "Empty Wreck";
			ship.Empty();

			List<Subsystem> subs = ship.GetAllSubsystems();
			foreach(Subsystem s in subs)
			{
				s.HP = 1;

			}
			ship.transform.SetParent(StarMap.sectorRoot);
			// Each ship is placed 2–3 of its own radii from the previous ship's position, which
			// then becomes the next anchor.
			ship.transform.localPosition = loc + Random.onUnitSphere * ship.radius * Random.Range(2f,3f);
			loc = ship.transform.localPosition;
			ship.transform.localRotation = Quaternion.LookRotation(Random.onUnitSphere,Random.onUnitSphere);
		}
	}

	public override void OnDeath (ShipController controller)
	{
		base.OnDeath (controller);
		ships.Remove(controller.ship);

		ShipLibraryEntry entry = prefabs.Find(x=>x.name == controller.name);
		if(entry)
		prefabs.Remove(entry);

		if(prefabs.Count == 0)
		Destroy(this.gameObject);
	}

	public override void OnCapture (ShipController controller)
	{
		OnDeath(controller);
	}

	#region save/load

	public override System.Xml.XmlElement Serialize (System.Xml.XmlDocument doc)
	{
		XmlElement elem = base.Serialize (doc);
		// Overrides the base prefab name with a fixed string, so saves name this encounter by that
		// string rather than by the object's name.
		elem.SetAttribute("prefabName","Ghost Ship Encounter");
		foreach(ShipLibraryEntry sle in this.prefabs)
		{
			XmlElement el = elem.AppendChild(elem.OwnerDocument.CreateElement("Ship")) as XmlElement;
			el.SetAttribute("prefabName",sle.name);
		}
		return elem;
	}
	
	
	public override void LoadFromXML (System.Xml.XmlElement elem)
	{
		base.LoadFromXML (elem);
		prefabs.Clear ();
		
		foreach(XmlNode n in elem.SelectNodes("Ship"))
		{
			XmlElement el = n as XmlElement;
			// Each Ship element's prefabName is looked up in the ship library to rebuild the list.
			prefabs.Add(Game.shipLibrary.GetShipEntry(el.GetAttribute("prefabName")));
		}

		if(prefabs.Count == 0)
			Destroy(this.gameObject);
	}
	#endregion
}
