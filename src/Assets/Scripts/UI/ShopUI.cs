/*
 * Keeps a UI button over a shop's screen position each frame.
 */
using UnityEngine;

using UnityEngine.UI;
public class ShopUI : MonoBehaviour
{
	public Shop shop;
	public Button button;
	public RectTransform rect;

	void Awake ()
	{
		rect = GetComponent<RectTransform> ();
		button = GetComponent<Button> ();
	}

	void Update ()
	{
		if (shop) {
			// The button is placed at the shop's screen-space point through the main camera.
			rect.position = Cameras.main.WorldToScreenPoint (shop.transform.position);
		}
	}
}
