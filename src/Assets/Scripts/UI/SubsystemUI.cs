/*
 * One subsystem slot, showing icon, HP fill, cooldown fill and repair flag. A left click uses,
 * equips or attacks depending on operation; a right click toggles repair. Assigning a subsystem
 * links it back to this slot through its ui field and renames the GameObject. Hovering sets the
 * shared tooltip.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SubsystemUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
	[SerializeField]
	Subsystem _subsystem;
	[SerializeField]
	Animator anim;
	public Image HPFill,CooldownFill;
	public Image Icon,RepairIcon;
	public Op operation;
	public bool DisableOnNull = true;

	public enum Op
	{
		Use,
		Equip,
		Attack,
		None
	}

	public Subsystem subsystem {
		get {
			return _subsystem;
		}

		set {
			_subsystem = value;

			if (value) {

				if (Icon) {
					Icon.enabled = true;

					Icon.sprite = value.icon;
					Icon.color = Color.white;
				}
				// The GameObject takes the subsystem's name; an empty slot is named "NONE".
				name = value.name;

				if (RepairIcon) {
					RepairIcon.enabled = value.repair;
				}

				// The subsystem keeps a reference back to this slot.
				value.ui = this;
			} else {
				if (Icon) {
					Icon.enabled = false;
					Icon.color = new Color (0, 0, 0, 0);
				}

				if (RepairIcon) {
					RepairIcon.enabled = false;
				}

				name = "NONE";
			}

			if (DisableOnNull) {
				// With DisableOnNull, an empty slot hides itself completely.
				gameObject.SetActive (value);
			}
		}
	}

	void Update ()
	{
		if (subsystem) {
			if (HPFill) {
				HPFill.fillAmount = subsystem.HPPercent;
			}

			if (CooldownFill) {
				// The cooldown fill shows the remaining part, so fillPercent 0.25 draws 0.75. At
				// 0.999 or above it is treated as ready and drawn empty.
				CooldownFill.fillAmount = subsystem.fillPercent < 0.999f ? 1f - subsystem.fillPercent : 0;
			}
		}
		else {
			if (HPFill) {
				HPFill.fillAmount = 0;
			}

			if (CooldownFill) {
				// An empty slot draws no HP and a full cooldown overlay.
				CooldownFill.fillAmount = 1;
			}
		}
	}

	public void AttackThis ()
	{
		foreach (TurretGroup tg in Player.instance.selectedGroups) {
			// Every selected turret group of the player is ordered to attack this subsystem.
			tg.Attack (subsystem);
		}
	}

	public void OnPointerClick (PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left) {
			switch (operation) {
			case Op.Use:
				if (subsystem && subsystem.ability) {
					// Use returning false plays the error sound. The confirm sound below still
					// plays after it.
					if (!subsystem.ability.Use ()) {
						Game.library.error.Play ();
					}
				}
				break;
			case Op.Equip:
				EquipThis ();
				break;
			case Op.Attack:
				AttackThis ();
				break;
			default:
				break;
			}
		} else if (eventData.button == PointerEventData.InputButton.Right) {
			// Repair can be toggled only on slots that have a repair icon assigned.
			if (RepairIcon && subsystem) {
				subsystem.repair = !subsystem.repair;
				RepairIcon.enabled = subsystem.repair;
			}
		}
		// Plays on every click, from either button, whatever operation ran.
		Game.library.confirm.Play ();
	}

	public void OnPointerEnter (PointerEventData eventData)
	{
		Roots.instance.tooltip.target = subsystem;
		Game.library.hover.Play ();
	}

	public void OnPointerExit (PointerEventData eventData)
	{
		Roots.instance.tooltip.target = null;
	}

	public void EquipThis ()
	{
		ShipEditor.instance.Equip (subsystem);
		// Clears the tooltip after equipping, since the hovered slot's content may have changed.
		Roots.instance.tooltip.target = null;
	}

	public void PlayDamage ()
	{
		if (anim) {
			// Clears any pending Damage trigger before setting it again; nothing happens without
			// an Animator assigned.
			anim.ResetTrigger ("Damage");
			anim.SetTrigger ("Damage");
		}
	}

	public void SetDestroyed (bool value)
	{
		if (anim) {
		}
	}
}
