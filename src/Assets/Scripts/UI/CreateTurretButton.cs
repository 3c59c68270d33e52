/*
 * A shop button for one turret part: assigning a prefab fills the icon, name and cost, a click
 * adds that part in the ship editor, and hovering shows the turret in the shared tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateTurretButton : MonoBehaviour
{
	[SerializeField]
	TurretPart _prefab;
	public Image Icon;
	public Text CostText;
	public Text NameText;

	public TurretPart prefab {
		get {
			return _prefab;
		}
		set {
			_prefab = value;
			// Assigning null only clears the field and leaves the old icon and labels on screen.
			if (value) {
				Icon.sprite = prefab.item.icon;
				NameText.text = prefab.name;
				// The cost is rounded to a whole number, so 12.5 shows as "12".
				CostText.text = Mathf.RoundToInt (prefab.cost).ToString ();
			}
		}
	}

	public void OnClick ()
	{
		ShipEditor.instance.NewPart (prefab);
		Game.library.confirm.Play ();
	}

	public void OnHover ()
	{
		Roots.instance.tooltip.target = prefab.turret;
	}

	public void OnUnHover ()
	{
		Roots.instance.tooltip.target = null;
	}
}
