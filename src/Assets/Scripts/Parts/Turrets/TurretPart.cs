using System.Xml;
using System.Globalization;
using UnityEngine;

//New turret part object used to store turret info for saving and equipping.
//TurretParts get added to TurretGroups which are children of the Ship's turretRoot.
[RequireComponent(typeof(Item))]
[RequireComponent(typeof(Turret))]
[DisallowMultipleComponent]
public class TurretPart : ShipPart {
	[SerializeField]
	private Item _item;
	[SerializeField]
	private Turret _turret;

	public TurretGroup group;   //The TurretGroup that this turret belongs to. Keeps track of all TurretPart components that have been added.
	public Transform middlePoint; //by convention, turret's front is pointed towards the +z/forward, and middle point should be 1 unit further than middle of turret

	[SerializeField]
	private MeshRenderer[] _paintMeshes = new MeshRenderer[0]; //meshes to adjust color on
	[SerializeField]
	private MeshRenderer[] _staticMeshes = new MeshRenderer[0]; //ONLY for static nonrotating meshes (barrels should be rotated in mesh group)
	[SerializeField]
	private MeshRenderer[] _lodMeshes = new MeshRenderer[0]; //meshes to adjust LOD for - NOTE: DO NOT PUT THEIR PARENTS IN HERE!!! There is no flexibility in renaming this functionality.
	public float lodPercent = 0.01f;
	[SerializeField]
	private float turretVolume = 1;

	public Item item {  //the item we descended from
		get {
			// Lazily fetched; RequireComponent ensures an Item exists.
			if (_item == null)
				_item = GetComponent<Item>();
			return _item;
		}
	}

	public Turret turret {
		get {
			return _turret;
		}
	}

	//virtual functions that you can optionally override
	public override MeshRenderer[] GetStaticMeshes() {
		return _staticMeshes;
	}

	public MeshRenderer[] GetLODMeshes() {
		return _lodMeshes;
	}

	public override Color color {
		get {
			return base.color;
		}
		set {
			base.color = value;
			foreach (MeshRenderer mr in _paintMeshes)
				mr.material.color = value;
		}
	}

	public override bool selected {
		set {
			base.selected = value;
			foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>())
				mr.material = value ? Game.library.shipSelected : Game.library.ship;
			// Reapplies paint to the materials just swapped in.
			color = color;
		}
	}

	public override bool highlighted {
		set {
			base.highlighted = value;
			foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>())
				mr.material.SetFloat("_Emission", value ? 1 : 0);
		}
	}

	public override float volume {
		get {
			return turretVolume;
		}
	}

	public override float mass {
		get {
			// Turrets add no mass.
			return 0;
		}
	}

	public override int cost {
		get {
			return item.cost;
		}
	}

	public override void Translate(Vector3 mov) {
		//do nothing because turrets can't move
	}

	public override void Rotate(float angle, Vector3 axis, Vector3 pt) {
		//do nothing because turrets can't rotate
	}

	public override void Scale(int offset, Vector3 axis) {
		//do nothing because turrets can't scale
	}

	public override void OnEditEnd() {
		base.OnEditEnd();
		SetLayer(SHIP_LAYER, false);
	}

	public override void OnWarpExit() {
		base.OnWarpExit();
		SetLayer(SHIP_LAYER, false);
	}

	public override void AttachTo(Ship parentShip, int index = -1) {
		// A valid index joins that group; -1 or any other out-of-range index builds a new group
		// and appends it.
		if (index >= 0 && index < parentShip.turretGroups.Count)
			group = parentShip.turretGroups[index];
		else { //dynamically create new turret group from prefab
			group = new GameObject(name).AddComponent<TurretGroup>();
			group.transform.SetParent(parentShip.turretRoot);
			Utility.ResetCoordinates(group.transform, true, true, true);
			group.ship = parentShip;
			group.turretType = turret.turretType;
			parentShip.turretGroups.Add(group);
			index = parentShip.turretGroups.Count - 1;
		}
		//store index for later - for deleting or new set scripts
		transform.SetParent(group.transform);
		ship = parentShip;
		ship.turrets.Add(this);
		ship.allParts.Add(this);
		// Add removes the turret from any previous group, then refreshes and re-sorts this one.
		group.Add(this);
		SetLayer(SHIP_LAYER, true);
	}

	public override void Detach() {
		// Without a ship nothing happens and the object stays.
		if (ship) {
			ship.turrets.Remove(this);
			ship.allParts.Remove(this);
			//delete old turret gameobject
			if (group)  //just in case group is null
				group.Remove(this);
			ship.UpdateFull();
			Destroy(gameObject);
		}
	}

	public override XmlNode SaveToXml(XmlNode partRoot, XmlDocument doc, string type) {
		XmlNode turretNode = base.SaveToXml(partRoot, doc, type);
		//And these other XML things we add to the turret node
		((XmlElement)turretNode).SetAttribute("group", ship.turretGroups.FindIndex(delegate (TurretGroup obj) { return GetComponentInParent<TurretGroup>() == obj; }).ToString());
		return turretNode;
	}

	public override void LoadFromXml(XmlNode node) {
		//assumes ship/itemID are already loaded in (ie. using(XmlNode... = part.LoadFromXml(node) { part.LoadFromXML(node) })
		transform.localPosition = new Vector3(float.Parse(node.FirstChild.Attributes["x"].Value, CultureInfo.InvariantCulture), float.Parse(node.FirstChild.Attributes["y"].Value, CultureInfo.InvariantCulture), float.Parse(node.FirstChild.Attributes["z"].Value, CultureInfo.InvariantCulture));
		transform.localRotation = new Quaternion(float.Parse(node.ChildNodes[1].Attributes["x"].Value, CultureInfo.InvariantCulture), float.Parse(node.ChildNodes[1].Attributes["y"].Value, CultureInfo.InvariantCulture), float.Parse(node.ChildNodes[1].Attributes["z"].Value, CultureInfo.InvariantCulture), float.Parse(node.ChildNodes[1].Attributes["w"].Value, CultureInfo.InvariantCulture));
		color = new Color(float.Parse(node.ChildNodes[3].Attributes["r"].Value, CultureInfo.InvariantCulture), float.Parse(node.ChildNodes[3].Attributes["g"].Value, CultureInfo.InvariantCulture), float.Parse(node.ChildNodes[3].Attributes["b"].Value, CultureInfo.InvariantCulture), 1);
		// Strips the "(Clone)" suffix Instantiate appends so names match the prefab.
		name = name.Replace("(Clone)", string.Empty);
	}

	public override ESelectionType GetSelectionType() {
		return ESelectionType.TURRETS;
	}
}
