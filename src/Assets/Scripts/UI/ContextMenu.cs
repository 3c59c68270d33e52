/*
 * Shows a context panel for whatever the player clicks in the world and routes the panel's buttons
 * to game actions. LateUpdate raycasts left clicks that miss every blacklisted UI rect and assigns
 * the hit object to the static target property. That property's setter resets all labels, maps the
 * object's tag to a TargetType, fills the panel for that kind and drives both animators. The
 * static instance comes from the player UI, so the static members rely on Player.ui existing. Most
 * button handlers read the stored target and then clear it, which hides the panel again.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class ContextMenu : MonoBehaviour {
    /// <summary>
    /// Member names must equal GameObject tags exactly, since GetTgtType matches tags to them by
    /// name; COUNT bounds that search and is never returned by it.
    /// </summary>
    public enum TargetType {
		None,
		Ship,
		Ally,
		Shipyard,
		Shop,
		Recruit,
		Warpgate,
		Module,
        Station,
        Asteroid,
        ShipWreck,
		COUNT
	}

    /// <summary>
    /// Destination system of the selected warp gate. It is set by the target setter, read by
    /// LateUpdate to build the warp label, and cleared on every new assignment.
    /// </summary>
    public static SolarSystem wgSS = null;

	public Animator animator, targetAnimator;
	/// <summary>
	/// Screen areas where a left click must not pick a world target.
	/// </summary>
	public RectTransform[] rectBlackList;
	public LayerMask layerMask;

	public AttachRect attachRect;

	public Text DistanceLabel;
	public Text NameLabel, FactionLabel, DescriptionLabel, HeaderLabel;

	[Header("Ship")]
    public RectTransform ssRoot;
    public SubsystemUI ssTargeterPrefab;
	public Image targetCrewFill;
	public Text targetCrewValue;

	[Header("Ally Ship")]
	public Text AllyBehaviourLabel;
	public Button SendHomeButton;

	[Header("Shipyard")]
	public Button EditShipButton;
	public Button BuildShipButton;

	[Header("Shop")]
	public Button OpenShopButton;

	[Header("Recruit")]
	public Button OpenRecruitButton;

	[Header("Warpgate")]
	public Button SystemWarpButton;
	public Text SystemWarpLabel;

    [Header("Module")]
	public Button AttackModuleButton;
	public Button FocusFireModuleButton;
	


	/// <summary>
	/// Holds the accepted owning object (ship, gate, shop and so on), not necessarily the collider
	/// that was hit; it stays null when the clicked object fails its case's checks.
	/// </summary>
	GameObject _target;
	Ship _targetShip;
	
	TargetType _targetType;

	public static ContextMenu instance {
		get { return Player.ui ? Player.ui.contextMenu : null; }
	}

	public static GameObject target {
		get { return instance ? instance._target : null; }
		// Every assignment first wipes the labels, target fields, attach point, warp destination
		// and subsystem icons, so a rejected or null value leaves an empty panel.
		set {
			instance.HeaderLabel.text = string.Empty;
			instance.NameLabel.text = string.Empty;
			instance.FactionLabel.text = string.Empty;
			instance.DescriptionLabel.text = string.Empty;
			instance._target = null;
			instance._targetShip = null;
			instance.attachRect.target = null;
            wgSS = null;

			instance.ClearSubsystems();
            if (value) {
				Game.library.confirm.Play();
				instance.ClearSubsystems();
				// The hit object's tag picks the case. Each case searches the object's parents for
				// its component, so a click on any child collider selects the owning object; an
				// unknown tag falls through to None.
				switch(GetTgtType(value.tag)) {
				case TargetType.Ship:
					var s = value.GetComponentInParent<Ship>();
					// The player's own ship and ships not flagged selectable are rejected.
					if(s && s != Player.playerShip && s.selectable) {
						instance._target = s.gameObject;
						instance.BuildSubsystems(s);
						instance.attachRect.target = s.transform;
						instance.HeaderLabel.text = s.name;
						instance.NameLabel.text = s.name;
						// A description of "?" hides the faction as "?". Otherwise, a ship with no
						// faction is labelled "Pirate " followed by its category name.
						if(s.description != "?") { 
						    instance.FactionLabel.text = s.controller.faction ? 
						                                s.controller.faction.name: ("Pirate " + s.category.name);

						}
						else {
                            instance.FactionLabel.text = "?";
						}

						// An empty description falls back to the category name.
						if(s.description == string.Empty) {
							instance.DescriptionLabel.text = s.category.name;
						}
						else {
							instance.DescriptionLabel.text = s.description;
						}
						instance._targetShip = s;
						instance.targetType = TargetType.Ship;
						instance.animator.SetInteger("Tgt", (int)TargetType.Ship);
					}
					break;
				case TargetType.Ally:
					NPC a = value.GetComponentInParent<NPC>();
					if(a && a.ship.selectable) {
						instance._target = a.gameObject;
						instance._targetShip = a.ship;
						instance.attachRect.target = a.transform;
						instance.HeaderLabel.text = a.name;
                        instance.NameLabel.text = a.name;
                        instance.FactionLabel.text = a.faction ? a.faction.name : ("Pirate " + a.ship.category.name);
						instance.DescriptionLabel.text = a.ship.category.name;
						instance.targetType = TargetType.Ally;
						instance.animator.SetInteger("Tgt", (int)TargetType.Ally);
						// Sending an ally home is possible only during a station encounter.
						instance.SendHomeButton.interactable = Player.stationEncounter;
					}
					break;
				case TargetType.Shipyard:
					Shipyard sy = value.GetComponentInParent<Shipyard>();
					if(!sy)
						break;
					instance._target = sy.gameObject;
					instance.attachRect.target = sy.transform;
                    instance.NameLabel.text = sy.name;
                    instance.HeaderLabel.text = sy.name;
					instance.targetType = TargetType.Shipyard;
					instance.animator.SetInteger("Tgt", (int)TargetType.Shipyard);
					break;
				case TargetType.Shop:
					Trader shop = value.GetComponentInParent<Trader>();
					if(!shop)
						break;
					instance._target = shop.gameObject;
					instance.attachRect.target = shop.transform;
					instance.NameLabel.text = shop.name;
                    instance.HeaderLabel.text = shop.name;
					instance.FactionLabel.text = "Shop";
					instance.targetType = TargetType.Shop;
					instance.animator.SetInteger("Tgt", (int)TargetType.Shop);
					break;
				case TargetType.Recruit:
					Recruitment r = value.GetComponentInParent<Recruitment>();
					if(!r)
						break;
					instance._target = r.gameObject;
					instance.attachRect.target = r.transform;
                    instance.NameLabel.text = r.name;
                    instance.HeaderLabel.text = r.name;
					instance.FactionLabel.text = "Recruitment";
					instance.targetType = TargetType.Recruit;
					instance.animator.SetInteger("Tgt", (int)TargetType.Recruit);
					break;
				case TargetType.Warpgate:
					WarpGate gate = value.GetComponentInParent<WarpGate>();
					if(!gate)
						break;
                    // The gate's route joins two systems. The destination is end A unless A is the
                    // current system, in which case it is end B.
                    var tgt = ContextMenu.wgSS = gate.route.A.system;
				    if(tgt == StarMap.system){
					    tgt = ContextMenu.wgSS = gate.route.B.system;
				    }
				    instance.SystemWarpLabel.text = "Warp to " + tgt.name;

					instance._target = gate.gameObject;
					instance.attachRect.target = gate.transform;
                    instance.NameLabel.text = tgt.name + " Gate";
                    instance.HeaderLabel.text = tgt.name + " Gate";
					instance.targetType = TargetType.Warpgate;
					instance.animator.SetInteger("Tgt", (int)TargetType.Warpgate);
					break;
				case TargetType.Module:
					Module mod = value.GetComponentInParent<Module>();
					if(!mod)
						break;
					instance._target = mod.gameObject;
					instance.attachRect.target = mod.transform;
					instance.NameLabel.text = mod.name;
					// Modules show their ship's faction, or "Pirates" when it has none.
					instance.FactionLabel.text = mod.ship.controller.faction ? mod.ship.controller.faction.name : "Pirates";
					instance.targetType = TargetType.Module;
					instance.animator.SetInteger("Tgt", (int)TargetType.Module);
					break;
                case TargetType.Station:
                    var sh = value.GetComponentInParent<Ship>();
                    // Only stations belonging to the player's faction can be selected.
                    if(sh && sh.controller.faction == Player.playerFaction) {
                        instance._target = sh.gameObject;
						instance.attachRect.target = sh.transform;
                        instance.HeaderLabel.text = sh.name;
                        instance.NameLabel.text = sh.name;
                        instance.FactionLabel.text = sh.controller.faction.name + " Station";
					    instance.targetType = TargetType.Station;
                        instance.animator.SetInteger("Tgt", (int)TargetType.Station);
                    }
                    break;
                case TargetType.Asteroid:
                    var ast = value.GetComponentInParent<Asteroid>();
                    // Asteroids are selectable only during a station encounter, and wrecks only
                    // until they are salvaged.
                    if(ast && Player.stationEncounter) {
                        instance._target = ast.gameObject;
						instance.attachRect.target = ast.transform;
                        instance.NameLabel.text = "Asteroid";
                        instance.HeaderLabel.text = "Asteroid";
					    instance.targetType = TargetType.Asteroid;
                        instance.animator.SetInteger("Tgt", (int)TargetType.Asteroid);
                    }
                    break;
                case TargetType.ShipWreck:
                    var wreck = value.GetComponentInParent<ShipWreck>();
                    if(wreck && !wreck.salvaged) {
                        instance._target = wreck.gameObject;
						instance.attachRect.target = wreck.transform;
                        instance.NameLabel.text = "Ship Wreck";
                        instance.HeaderLabel.text = "Ship Wreck";
					    instance.targetType = TargetType.ShipWreck;
                        instance.animator.SetInteger("Tgt", (int)TargetType.ShipWreck);
                    }
                    break;
				case TargetType.None:
				case TargetType.COUNT:
				default:
					instance.targetType = TargetType.None;
					instance.animator.SetInteger("Tgt", (int)instance.targetType);
					break;
				}
				// Both triggers are reset before Show is set, so a pending Hide cannot override
				// it. Show fires for any non-null value, even one that no case accepted.
				instance.targetAnimator.ResetTrigger("Show");
				instance.targetAnimator.ResetTrigger("Hide");
				instance.targetAnimator.SetTrigger("Show");
			}
			else {
				instance.targetType = TargetType.None;
				instance.animator.SetInteger("Tgt", (int)instance.targetType);
				instance.targetAnimator.ResetTrigger("Show");
				instance.targetAnimator.ResetTrigger("Hide");
				instance.targetAnimator.SetTrigger("Hide");
			}
			// Any assignment, including clearing, hides the ship library.
			if (Game.shipLibrary) {
				Game.shipLibrary.visible = false;
			}
		}
	}

	public static Ship targetShip {
		get { return instance._targetShip; }
	}

	/// <summary>
	/// Visibility lives in the animator's Visible bool rather than in a field.
	/// </summary>
	public bool visible {
		get { return animator.GetBool("Visible"); }
		set { animator.SetBool("Visible", value); }
	}

	/// <summary>
	/// Matching is exact and case-sensitive: the tag "Warpgate" gives Warpgate, while "WarpGate" or
	/// "COUNT" gives None.
	/// </summary>
	public static TargetType GetTgtType(string tag) {
		for (int i = 0; i < (int)TargetType.COUNT; i++) {
			string s = ((TargetType)i).ToString();
			if (s == tag) {
				return (TargetType)i;
			}
		}
		return TargetType.None;
	}

	public TargetType targetType {
		get { return _targetType; }
		set { _targetType = value; }
	}

	// ========== OnClick functions ===============
	/// <summary>
	/// Handler for the header click event
	/// Acts as a "primary action" depending on context
	/// </summary>
	public void OnHeaderClick() {
		// Only Shipyard, Shop, Recruit, Warpgate and Station have a primary action; other kinds
		// ignore the header click.
		switch (targetType) {
		case TargetType.None:
			break;
		case TargetType.Ship:
			break;
		case TargetType.Ally:
			break;
		case TargetType.Shipyard:
			EditShip();
			break;
		case TargetType.Shop:
			OpenShop();
			break;
		case TargetType.Recruit:
			OpenRecruitment();
			break;
		case TargetType.Warpgate:
			SystemWarp();
			break;
		case TargetType.Module:
			break;
        case TargetType.Station:
            EditStation();
            break;
        case TargetType.Asteroid:
        case TargetType.ShipWreck:
		case TargetType.COUNT:
		default:
			break;
		}
	}


	/// <summary>
	/// The player's current target is blacklisted, then every ally is ordered to attack the ship
	/// this menu has selected.
	/// </summary>
	public void FocusFire() {
		if (Player.instance.targetShip) {
			Player.instance.BlackList(Player.instance.targetShip);
			foreach (Ship s in Player.instance.allies) {
				s.controller.Attack(_targetShip);
			}
		}
	}

	public void ToggleIgnore() {
		if (Player.instance.targetShip) {
			Player.instance.ToggleIgnore(Player.instance.targetShip);
		}
	}

	public void Orbit() {
	}

	public void GoTo() {
	}

	public void SendAllyHome() {
		if (targetShip) {
			Player.instance.SendHome(targetShip.controller);
			// Assigning null runs the full reset and hides the panel.
			target = null;
		}
	}

	public void Stop() {
		Player.instance.StopAttack();
	}

	public void StopAlly() {
		targetShip.controller.StopAttack();
	}

	public void StopAll() {
		Stop();
		foreach (Ship s in Player.instance.allies) {
			s.controller.StopAttack();
		}
	}

	public void ChangeBehaviour(bool increment) {

	}

	public void Salvage() {
		Ship salvaged = Player.instance.targetShip;	// the first hit may kill it and clear the target
		if (salvaged) {
			// The player's ship gains the salvaged ship's minimum crew before the warp core takes
			// kinetic damage of 100000 times its maximum HP.
			Player.playerShip.AddCrew(salvaged.minCrew);
			CombatManager.Damage(
				Player.instance,
				salvaged.warpCore,
				salvaged.warpCore.HPMax * 100000,
				EDmgType.Kinetic,
				Vector3.one);
			CombatManager.Damage(
				Player.instance,
				salvaged.warpCore,
				salvaged.warpCore.HPMax * 100000,
				EDmgType.Kinetic,
				Vector3.one);
			target = null;
		}
	}

	public void EditShip() {
			ShipEditor.instance.Begin(Player.playerShip);
	}

	public void BuildShip() {
		Game.shipLibrary.visible = true;
		Game.shipLibrary.op = ShipLibrary.ShipLibraryOp.Build;
	}

	public void OpenShop() {
		// The shop uses animState 1 and recruitment uses 2, both with info tab 3. Disabling this
		// component stops LateUpdate, so world clicks no longer change the target while the panel
		// is open.
		Player.ui.animState = 1;
		Player.ui.infoTab = 3;
		Player.ui.shop.Init();
		target = null;
		enabled = false;
	}

	public void OpenRecruitment() {
		Player.ui.animState = 2;
		Player.ui.infoTab = 3;
		Player.ui.recruitment.Init();
		target = null;
		enabled = false;
	}

	public void SystemWarp() {
		// The target is the gate's own GameObject, as stored by the Warpgate case, so its WarpGate
		// component carries the route to follow. The selection is cleared once the warp starts.
		StarMap.instance.warpRoute = target.GetComponent<WarpGate>().route;
		StarMap.instance.SystemWarp();
		target = null;
	}

	public void AttackModule() {

	}

	public void FocusFireModule() {

	}

    public void EditStation() {
        // For a station, the stored target is the Ship's GameObject, so that ship opens in the
        // editor.
        ShipEditor.instance.Begin(target.GetComponent<Ship>());
    }

    public void StartMiningMission() {
        // Takes the first mission whose type is exactly MiningMission (not a subclass), clones it
        // and hands the copy to the mission builder.
        var mm = Instantiate(WorldBuilder.instance.missions.Find(x => x.GetType() == typeof(MiningMission))) as MiningMission;
        Player.ui.missionBuilder.Init(mm);
    }

    public void SalvageShipWreck() {
        target.GetComponent<ShipWreck>().Salvage();
        target = null;
    }

	public void ClearSubsystems() {
		ssRoot.DestroyChildren();
	}

	/// <summary>
	/// Lays out one targeter per non-null subsystem in a row along x, 36 units apart in ssRoot's
	/// local space: three subsystems sit at 0, 36 and 72. Null entries are skipped without leaving
	/// a gap.
	/// </summary>
	public void BuildSubsystems(Ship tgt) {
		if(!tgt) {
			Debug.LogError("Cannot build subsystems in context menu - null tgt", this);
			return;
		}
		ClearSubsystems();
		float x = 0;
		List<Subsystem> all = tgt.GetAllSubsystems();
		foreach(Subsystem s in all) {
			if(s) {
				SubsystemUI ssUI = Instantiate(ssTargeterPrefab);
				ssUI.subsystem = s;
				ssUI.transform.SetParent(ssRoot);
				ssUI.transform.localPosition = new Vector3(x, 0, 0);
				x+= 36;
			}
		}
	}

	void LateUpdate() {
        // clearing
        if(!target && target != null) {
            target = null;
        }

		// Picking runs only on the frame the left button is pressed, and not while the star map or
		// ship library is open.
		if (Input.GetMouseButtonDown(0)) {
			// don't bother with raycast if we're busy
			if(!StarMap.open && !Game.shipLibrary.visible) {
				bool rectClick = true;
				// check if we are clicking on ANY rect that blocks it
				foreach(RectTransform rect in rectBlackList) {
					if(rect.ContainsScreenPoint(Input.mousePosition)) {
						rectClick = false;
						break;
					}
				}

				// Only a click outside every blacklisted rect is raycast, against layerMask, up to
				// 9999999 units; a miss leaves the current target unchanged.
				if(rectClick) {
					// raycast
					Ray ray = Cameras.main.ScreenPointToRay(Input.mousePosition);
					ray.direction = ray.direction.normalized * 9999999f;
					RaycastHit hit;
					if(Physics.Raycast(ray, out hit, 9999999f, layerMask)) {
						target = hit.collider.gameObject;
					}
				}
			}
		}

		// While a target exists, the panel refreshes each frame: crew fill and count for ships,
		// and a distance rounded to whole units and clamped at zero.
		if (target) {
			if (_targetShip) {
				targetCrewFill.fillAmount = _targetShip.crewPercent;
				targetCrewValue.text = _targetShip.GetCrew().ToString();
				DistanceLabel.text = Mathf.Max(0, Mathf.RoundToInt( Utility.Distance( Player.playerShip, _targetShip )) ).ToString();
			}
			else {
				// Non-ship targets use the plain distance between the two transform positions.
				DistanceLabel.text = Mathf.Max(0, Mathf.RoundToInt( Vector3.Distance( target.transform.position, Player.playerShip.transform.position )) ).ToString();
			}
			switch (targetType) {
			case TargetType.None:
				break;
			case TargetType.Ship:
				break;
			case TargetType.Ally:
				break;
			case TargetType.Shipyard:
				break;
			case TargetType.Shop:
				break;
			case TargetType.Recruit:
				break;
			case TargetType.Warpgate:
				// The warp button works only within 300 units of the gate; farther away it is
				// disabled and the label says so.
				if(Utility.Distance(Player.playerShip, target.transform.position) < 300) {
					SystemWarpButton.interactable = true;
					if(wgSS) {
					    SystemWarpLabel.text = "Warp to " + wgSS.name;
					}
				}
				else {
					SystemWarpButton.interactable = false;
                    if(wgSS) {
					    SystemWarpLabel.text = "Warp to " + wgSS.name + " - you are too far to activate";
                    }
				}
				break;
			case TargetType.Module:
				break;
            case TargetType.Station:
                break;
            case TargetType.Asteroid:
            case TargetType.ShipWreck:
			case TargetType.COUNT:
			default:
				break;
			}
		}
	}

}
