/*
 * Shows looted items one at a time, pausing game time while any are queued. Init appends items and
 * shows the first; NextItem drops the shown head and shows the next, or calls Dismiss to clear the
 * queue and restore the time scale and UI state.
 */
using UnityEngine;

using UnityEngine.UI;
using System.Collections.Generic;

public class LootDialog : MonoBehaviour
{
	#region Properties
	[SerializeField] private Animator animator;

	#region Interface
	[Header("UI")]
	public Button confirmButton;
	public Image image;
	public Text title;
	public Text description;
	#endregion Interface

	#region Data
	[SerializeField][Header("Data")] private Item _item;
	public Item item {
		get { return _item; }
		// Setting null blanks both texts but leaves the last sprite in place.
		set {
			_item = value;
			if (value) {
				title.text =item.name;
				description.text =item.description;
				image.sprite = item.icon;
			}else {
				title.text =string.Empty;
				description.text =string.Empty;
			}
			
		}
	}
	public List<Item> itemQueue = new List<Item>();
	#endregion Data
	#endregion Properties

	public void Init(Item item)
	{
		List<Item> tempItemList = new List<Item>();
		tempItemList.Add (item);
		Init (ref tempItemList);
	}

	/// <summary>
	/// Items are appended, so a call while the dialog is open extends the current queue; an empty
	/// result changes nothing.
	/// </summary>
	public void Init(ref List<Item> items)
	{
		itemQueue.AddRange (items);
		if (itemQueue.Count > 0) {
			Player.ui.animState = 9;
			animator.SetTrigger("Show Item");
			item = itemQueue [0];	
			Time.timeScale = 0;
		}
	}

	public void NextItem()
	{
		itemQueue.RemoveAt (0);
		if (itemQueue.Count > 0) {
			item = itemQueue [0];
			animator.SetTrigger("Show Item");
		}else {
			Dismiss ();
		}
	}

	public void Dismiss()
	{
		item = null;
		itemQueue.Clear ();
		Player.ui.animState = 0;
		Time.timeScale = 1;
	}
}
