 
/*
 * Shows an assigned ability's item icon on a button, enabling the button only while an ability is
 * set.
 */
using UnityEngine;
 
using UnityEngine.UI;
 
 

public class AbilityEquipUI : MonoBehaviour {
	
	[SerializeField] Ability _ability;
	public Ability ability
	{
		get { return _ability; }
		set
		{
			_ability = value;
			if (value != null)
			{
				icon.sprite = _ability.item.icon;
				button.interactable = true;
			}
			else
			{
				button.interactable = false;
			}
		}
	}
	public Image icon;

	
	void Awake () {
		// Reassigning runs the setter so a serialized ability refreshes the icon on load.
		if (ability) {
			ability = ability;
		}
	}
	
	public Button button;

	public void Equip()
	{	
	}
	
	public void SetAbilityPanel()
	{
	}
	
	public void ClearAbilityPanel()
	{
	}
}
