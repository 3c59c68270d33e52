/*
 * Shows one item in an expertise list and lets the player switch the item's upgrade on or off for
 * the player ship by clicking it. The icon's brightness shows whether the upgrade is active, and
 * hovering points the shared tooltip at the item.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class ExpertiseEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {
	Item _item;
	public Text NameLabel;
	public Button button;
	public Image Icon;

	public Item item {
		get { return _item; }
		set {
			_item = value;
			if (value) {
				name = value.name;
				NameLabel.text = value.name;
				Icon.sprite = value.icon;
				// Only items with an upgrade get a clickable button. A null item clears just the
				// label, leaving the object name and icon as they were.
				if (value.upgrade) {
					button.interactable = true;
					RefreshUpgradeColor();
				}
				else {
					button.interactable = false;
				}
			}
			else {
				NameLabel.text = string.Empty;
			}
		}
	}

	public bool upgradeActive {
		get { return Player.playerShip.HasUpgrade(item.upgrade); }
	}

	public void RefreshUpgradeColor() {
		// Multiplying white scales alpha too, so an inactive upgrade is drawn at (0.5, 0.5, 0.5,
		// 0.5).
		Icon.color = Color.white * (upgradeActive ? 1 : 0.5f);
	}

	public void OnPointerEnter(PointerEventData eventData) {
		Roots.instance.tooltip.target = item;
	}

	public void OnPointerExit(PointerEventData eventData) {
		Roots.instance.tooltip.target = null;
	}

	public void OnPointerClick(PointerEventData eventData) {
		// Clicking toggles the upgrade on the player ship, then redraws the icon to match.
		if (item && item.upgrade) {
			if (upgradeActive) {
				Player.playerShip.RemoveUpgrade(item.upgrade);
			}
			else {
				Player.playerShip.AddUpgrade(item.upgrade);
			}
			RefreshUpgradeColor();
		}
	}
}
