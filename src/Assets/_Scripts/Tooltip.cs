/*
 * Shows a tooltip that follows the mouse. Assigning target fills the name and description from the
 * target's Item or Description component. LateUpdate keeps the panel at the cursor, flips its
 * pivot to stay on screen, and eases its size toward tgtSize. The panel stays at zero size until
 * delay passes maxDelay, so items open on the next frame and other targets open after maxDelay
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class Tooltip : MonoBehaviour
{
	public RectTransform contentRoot;

	[SerializeField]
	private MonoBehaviour _target;
	public MonoBehaviour target {
		get { return _target; }
		set {
			nameLabel.text = string.Empty;
			description.text = string.Empty;
			_target = value;
			if(value) {
				if(value.GetComponent<Item>()) {
					nameLabel.text = value.name;
					Item item = value.GetComponent<Item>();
					description.text = item.description;
					if(item.turretPart && item.turretPart.ship == Player.playerShip) {
						description.text += "\n\n <i><size=10><color=#808080>Right-click to toggle automatic fire</color></size></i>";
					}
					// Starting at maxDelay means the next LateUpdate increment pushes delay past
					// it.
					delay = maxDelay;
				} else if(value.GetComponent<Description>()) {
					nameLabel.text = value.GetComponent<Description>().text;
					expertise.fillAmount = 0;
					delay = 0;
				} else {
					expertise.fillAmount = 0;
					delay = 0;
				}
				transform.position = Input.mousePosition;
				// If the box would run past the top or right edge, the pivot moves to that side so
				// the box grows below or left of the cursor.
				if(contentRoot.position.y + tgtSize.y > Screen.height) {
					contentRoot.pivot = new Vector2(contentRoot.pivot.x, 1);
				} else {
					contentRoot.pivot = new Vector2(contentRoot.pivot.x, 0);
				}
				if(contentRoot.position.x + tgtSize.x > Screen.width) {
					contentRoot.pivot = new Vector2(1, contentRoot.pivot.y);
				} else {
					contentRoot.pivot = new Vector2(0, contentRoot.pivot.y);
				}
			} else {
				delay = 0;
			}
		}
	}

	public Text nameLabel;
	public Image expertise;
	public Text description;
	public float delay;
	public Vector2 tgtSize {
		get {
			if(target) {
				if(delay > maxDelay) {
					Vector2 size = new Vector2(0, 0);
					// For example, a name 100 wide and a description 150 wide and 60 high give 174
					// by 114. With no description the height stays 38.
					size.x = Mathf.Max(nameLabel.preferredWidth, description.preferredWidth) + 24;
					size.y = 38;
					if(description.text.Length > 0) {
						size.y += description.preferredHeight + 16;
					}
					return size;
				} else {
					return Vector2.zero;
				}
			} else {
				return Vector2.zero;
			}
		}
	}
	public Vector2 dSize = Vector2.zero;
	public float smooth = 0.05f;
	public float maxDelay = 3.0f;
	
	void LateUpdate()
	{
		transform.position = Input.mousePosition;
		if(contentRoot.position.y + tgtSize.y > Screen.height) {
			contentRoot.pivot = new Vector2(contentRoot.pivot.x, 1);
		} else {
			contentRoot.pivot = new Vector2(contentRoot.pivot.x, 0);
		}
		if(contentRoot.position.x + tgtSize.x > Screen.width) {
			contentRoot.pivot = new Vector2(1, contentRoot.pivot.y);
		} else {
			contentRoot.pivot = new Vector2(0, contentRoot.pivot.y);
		}
		// dSize is the SmoothDamp velocity kept between frames. Unscaled time keeps the tooltip
		// animating while the time scale is zero.
		contentRoot.sizeDelta = Vector2.SmoothDamp(contentRoot.sizeDelta, tgtSize, ref dSize, smooth, Mathf.Infinity, Time.unscaledDeltaTime);
		delay += Time.unscaledDeltaTime;
	}
}
