/*
 * Fills a panel of optional Text fields with stats, either from a live ship or from a ship library
 * entry. Every field is checked before it is written, so a panel can assign only the labels it
 * needs. The live-ship setter also shows or hides the root object. Update keeps crew, HP and
 * distance current each frame.
 */
using UnityEngine;

using UnityEngine.UI;

[DisallowMultipleComponent]
public class ShipInfoPanel : MonoBehaviour
{
	public GameObject root;

	Ship _target;
	ShipLibraryEntry _libraryTarget;

	//Display values
	public Text Name;
	public Text Faction;
	public Text Crew;
	public Text MinCrew;
	public Text MaxCrew;
	public Text HP;
	public Text HPMax;
	public Text ShipClass;
	public Text Radius;
	public Text Complexity;
	public Text Mass;
	public Text Cost;
	public Text ThrustText;
	public Text Firepower;
	public Text Turrets;
	public Text TurretsOffense;
	public Text TurretsDefense;
	public Text TurretGroups;
	public Text WeaponSlots;
	public Text WeaponSlotsUsed;

	public Text Behaviour;

	public Text MinRange;
	public Text MaxRange;
	public Text Distance;

	public Ship target {
		get {
			return _target;
		}

		// Setting null keeps the old label text and only hides root, if one is assigned.
		set {
			_target = value;

			if (value) {
				if (Name) {
					Name.text = value.name;
				}

				// The faction label is written only when the ship's controller has a faction;
				// otherwise it keeps its earlier text.
				if (Faction && value.controller.faction) {
					Faction.text = value.controller.faction.name;
				}

				if (Crew) {
					Crew.text = value.GetCrew ().ToString ();
				}

				if (MinCrew) {
					MinCrew.text = value.minCrew.ToString ();
				}

				if (MaxCrew) {
					MaxCrew.text = value.maxCrew.ToString ();
				}

				if (HPMax) {
					HPMax.text = ((int)value.hull.HPMax).ToString ();
				}

				if (ShipClass) {
					ShipClass.text = value.category.name;
				}

				if (Radius) {
					Radius.text = ((int)value.radius).ToString ();
				}

				if (Complexity) {
					Complexity.text = value.complexity.ToString ();
				}

				if (Mass) {
					Mass.text = ((int)value.mass).ToString ();
				}

				if (Cost) {
					Cost.text = value.cost.ToString ();
				}

				if (ThrustText) {
					ThrustText.text = ((int)value.maxSpeedAtFullHealth).ToString ();
				}

				if (Firepower) {
					// Firepower is shown as at least 1, so a ship with 0.4 firepower shows "1".
					Firepower.text = Mathf.Max ((int)value.firepower, 1).ToString ();
				}

				if (Turrets) {
					Turrets.text = value.turrets.Count.ToString ();
				}

				if (TurretsOffense) {
					TurretsOffense.text = value.turretsOffense.ToString ();
				}

				if (TurretsDefense) {
					TurretsDefense.text = value.turretsDefense.ToString ();
				}

				if (TurretGroups) {
					TurretGroups.text = value.turretGroupCount.ToString ();
				}

				if (WeaponSlots) {
					WeaponSlots.text = value.category.baseWeaponSlots.ToString ();
				}

				if (WeaponSlotsUsed) {
					// Weapon slots used beyond the category's base count are drawn in bold red
					// through rich text: 5 used out of 4 shows a red "5".
					if (value.weaponSlotsUsed > value.category.baseWeaponSlots) {
						WeaponSlotsUsed.text = "<b><color=#FF3333>" + value.weaponSlotsUsed.ToString () + "</color></b>";
					}
					else {
						WeaponSlotsUsed.text = value.weaponSlotsUsed.ToString ();
					}
				}

				// The player's own ship gets no distance here, because the distance to itself is
				// meaningless.
				if (value != Player.playerShip && Distance) {
					Distance.text = Mathf.RoundToInt (Vector3.Distance (value.body.position, Player.instance.body.position)).ToString () + " m";
				}
			}

			if (root) {
				// Uses the Unity null check: the root is active only while a live ship is
				// assigned.
				root.SetActive (value);
			}
		}
	}
		
	public ShipLibraryEntry libraryTarget {
		get {
			return _libraryTarget;
		}

		// Fills the same labels from a stored library entry. Crew, HP, faction, complexity and
		// distance are not written, and root is not toggled, so the caller controls whether the
		// panel is visible.
		set {
			_libraryTarget = value;

			if (value) {
				if (Name) {
					Name.text = value.name;
				}

				if (MinCrew) {
					MinCrew.text = value.minCrew.ToString ();
				}

				if (MaxCrew) {
					MaxCrew.text = value.maxCrew.ToString ();
				}

				if (HPMax) {
					// HP max comes from the entry's prefab hull, not from a live ship.
					HPMax.text = ((int)value.prefab.hull.HPMax).ToString ();
				}

				if (ShipClass) {
					ShipClass.text = value.category.name;
				}

				if (Radius) {
					Radius.text = ((int)value.radius).ToString ();
				}

				if (Mass) {
					Mass.text = ((int)value.mass).ToString ();
				}

				if (Cost) {
					Cost.text = value.cost.ToString ();
				}

				if (ThrustText) {
					ThrustText.text = ((int)value.maxSpeedAtFullHealth).ToString ();
				}
					
				if (Firepower) {
					Firepower.text = Mathf.Max ((int)value.firepower, 1).ToString ();
				}

				if (Turrets) {
					// An entry has no turret list, so the total is offense plus defense: 3 and 2
					// show "5".
					Turrets.text = (value.turretsDefense+value.turretsOffense).ToString ();
				}
					
				if (TurretsOffense) {
					TurretsOffense.text = value.turretsOffense.ToString ();
				}

				if (TurretsDefense) {
					TurretsDefense.text = value.turretsDefense.ToString ();
				}

				if (TurretGroups) {
					TurretGroups.text = value.turretGroupCount.ToString ();
				}

				if (WeaponSlots) {
					WeaponSlots.text = value.category.baseWeaponSlots.ToString ();
				}

				if (WeaponSlotsUsed) {
					if (value.weaponSlotsUsed > value.category.baseWeaponSlots) {
						WeaponSlotsUsed.text = "<b><color=#FF3333>" + value.weaponSlotsUsed.ToString () + "</color></b>";
					}
					else {
						WeaponSlotsUsed.text = value.weaponSlotsUsed.ToString ();
					}
				}


			}


		}
	}

	public void Refresh ()
	{
		// Runs the target setter again with the same ship, rebuilding every label from current
		// values.
		target = target;
	}

	void Update ()
	{
		if (target) {
			if (Crew) {
				Crew.text = target.GetCrew ().ToString ();
			}

			if (HP) {
				HP.text = Mathf.RoundToInt (target.hull.HP).ToString ();
			}

			// The distance is rounded and shown with " m"; for the player's own ship the label is
			// cleared.
			if (target != Player.playerShip && Distance) {
				int d = Mathf.RoundToInt (Vector3.Distance (target.body.position, Player.instance.body.position));
				Distance.text = d+" m";
			}
			else if (Distance) {
				Distance.text = string.Empty;
			}
		}

	}

}
