/*
 * Ship part that carries a Module and an Item and ties the module's attach and detach hooks to
 * this part joining or leaving a ship. It also paints extra meshes with the part color and swaps
 * materials or emission when the part is selected or highlighted.
 */
using UnityEngine;

[DisallowMultipleComponent, RequireComponent(typeof(Module), typeof(Item))]
public class ModulePart : ShipPart
{
	[SerializeField]
	private Item _item;

	[SerializeField]
	private Module _module;

	[TextArea(5, 10)]
	public string description = string.Empty;

	[SerializeField]
	private MeshRenderer[] _paintMeshes = new MeshRenderer[0];

	[SerializeField]
	private MeshRenderer[] _staticMeshes = new MeshRenderer[0];

	public Item item
	{
		get
		{
			if(_item == null)
			{
				_item = GetComponent<Item>();
			}

			return _item;
		}
	}

	public Module module
	{
		get
		{
			return _module;
		}
	}

	public override MeshRenderer[] GetStaticMeshes ()
	{
		return _staticMeshes;
	}

	public override Color color
	{
		get
		{
			return base.color;
		}
		set
		{
			base.color = value;

			foreach(MeshRenderer mr in _paintMeshes)
			{
				mr.material.color = value;
			}
		}
	}

	public override bool selected
	{
		set
		{
			base.selected = value;

			Material m = value ? Game.library.shipSelected : Game.library.ship;

			foreach(MeshRenderer mr in GetComponentsInChildren<MeshRenderer>())
			{
				mr.material = m;
			}

			// Reassigning the current color puts the tint back onto the newly assigned materials.
			color = color;
		}
	}

	public override bool highlighted
	{
		set
		{
			base.highlighted = value;

			float emission = value ? 1 : 0;

			foreach(MeshRenderer mr in GetComponentsInChildren<MeshRenderer>())
			{
				mr.material.SetFloat("_Emission", emission);
			}
		}
	}

	public override void AttachTo (Ship parentShip, int index = -1)
	{
		ship = parentShip;
		transform.SetParent(parentShip.hullRoot);
		parentShip.allParts.Add(this);
		// The module's OnAttach runs only after the part is parented to the hull and listed in
		// allParts; the index argument is not used here.
		module.OnAttach();
		SetLayer(SHIP_LAYER, true);
	}

	public override void Detach ()
	{
		if(ship) module.OnDetach();
		base.Detach ();
	}

	public override ESelectionType GetSelectionType ()
	{
		return ESelectionType.MODULES;
	}
}
