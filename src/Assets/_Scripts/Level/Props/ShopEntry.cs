/*
 * One shop row: setting item fills the icon, name and blueprint cost, or clears them for null.
 * BuyThis hands the row to the player's shop, and hovering points the shared tooltip at the item.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// This represents an entry for a ship or armory source of a ship available
/// to trade for
/// </summary>
public class ShopEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public Text NameLabel;
	public Text CostLabel;
    public Image Icon;
	private Item _item;

    public Item item
    {
        get
        {
            return _item;
        }
        set
        {
            _item = value;
            // Unity's bool test also treats a destroyed item as empty, so its fields are cleared.
            if (value)
            {
                Icon.sprite = value.icon;
                NameLabel.text = value.name;
                CostLabel.text = value.blueprintCost.ToString();
            }
            else
            {
                Icon.sprite = null;
                NameLabel.text = string.Empty;
                CostLabel.text = string.Empty;
            }
        }
    }

	public void BuyThis()
	{
		Player.ui.shop.Buy( this);
	}

    public void OnPointerEnter(PointerEventData eventData)
    {
        Roots.instance.tooltip.target = item;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Roots.instance.tooltip.target = null;
    }

}
