/*
 * Shows the ship picked by left-clicking. Each click casts one ray from the mouse on the chosen
 * layers, and the ship above the hit collider, or null on a miss, becomes the target. Setting a
 * target fills its labels and toggles the panel, while Update keeps the hull health bar current.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class TargetInfo : MonoBehaviour {
    [SerializeField]
    Ship _target;
    public GameObject contentRoot;
    public Image HP;
    public Text nameLabel;
    public Text factionLabel;
    public Text classLabel;
    public Text descriptionLabel;
    public LayerMask layer;
    public Ship target {
        get { return _target; }
        set {
            // Selecting the player's own ship is ignored, so the previous target and its labels
            // stay in place.
            if (value != Player.playerShip) {
                _target = value;
                contentRoot.SetActive(value != null);
                if (value) {
                    if (_target.controller.faction != null) {
                        factionLabel.text = _target.controller.faction.name;
                    } else {
                        factionLabel.text = "No faction";
                    }
                    classLabel.text = _target.category.ToString().Replace("_", " ");
                    nameLabel.text = _target.name;
                }
            }
        }
    }

    void Update() {
        if (target) {
            HP.fillAmount = target.hull.HPPercent;
        }

        if (Input.GetMouseButtonDown(0)) {
            RaycastHit info;
            // only do single raycast for speed
            if (Physics.Raycast(Cameras.main.ScreenPointToRay(Input.mousePosition), out info, 9999999f, layer)) {
                var ship = info.collider.GetComponentInParent<Ship>();
                target = ship;
            } else {
                target = null;
            }
        }
    }

    void OnDisable() {
        target = null;
    }
}
