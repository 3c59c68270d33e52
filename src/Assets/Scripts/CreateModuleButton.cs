/*
 * A shop button for one module part: assigning prefab fills its icon and rounded cost, clicking
 * asks the ship editor to add that part and plays a confirm sound, and hovering points the shared
 * tooltip at the module.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateModuleButton : MonoBehaviour {

    [SerializeField]
    ModulePart _prefab;
    public ModulePart prefab {
        get { return _prefab; }
        set { _prefab = value;
            if (value) {
                Icon.sprite = prefab.item.icon;
                CostText.text = Mathf.RoundToInt(prefab.cost).ToString();
            }
        }
    }

    public Image Icon;
    public Text CostText;

    public void OnClick () {
        ShipEditor.instance.NewPart(prefab);
        Game.library.confirm.Play();
    }

    public void OnHover () {
        Roots.instance.tooltip.target = prefab.module;
    }

    public void OnUnHover() {
        Roots.instance.tooltip.target = null;
    }
}
