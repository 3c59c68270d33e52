/*
 * Shows one turret group as a clickable slot. The group setter fills in the icon and the auto-fire
 * marker, and Update draws the reload fill every frame. Clicks toggle auto-fire or selection, and
 * selection is passed to the linked widget and to the player's selection. Hovering points the
 * shared tooltip at the group's first turret.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TurretGroupUI : MonoBehaviour, IPointerClickHandler
{
    private TurretGroup _group;
    private bool _selected = false;
    public TurretGroup group
    {
        get
        {
            return _group;
        }
        set
        {
            _group = value;
            // Assigning null hides the content through Unity's object-to-bool conversion and
            // leaves the icons as they were.
            contentRoot.SetActive(value);
            if (value) {
                icon.sprite = value.mainIcon;
                autoFireIcon.enabled = value.autoFire;
            }
        }
    }
    public bool selected
    {
        get { return _selected; }
        set {
            _selected = value;
            selectedImage.enabled = value;
            if (widget)
            {
                widget.selected = value;
            }

            // Every assignment calls Select or Deselect on the player, even when the value has not
            // changed.
            if (value)
            {
                    Player.instance.Select(group);
            }
            else
            {
                Player.instance.Deselect(group);
            }
        }
    }
    
    public bool autoFire
    {
        get { return group.autoFire; }
        set {
            group.autoFire = value;
            autoFireIcon.enabled = value;
        }
    }
    public Image icon;
    public Image selectedImage;
    public Image autoFireIcon;
    public Image fill;
    public GameObject contentRoot;
    public TurretGroupWidget widget;
    private void Update()
    {
        if (group)
        {
            fill.fillAmount = group.GetReloadPercent();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Right click toggles auto-fire and left click toggles selection; any other button only
        // plays the sound below.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            autoFire = !autoFire;            
        }
        else if (eventData.button == PointerEventData.InputButton.Left)
        {
            selected = !selected;
        }
        Game.library.confirm.Play();
    }
    
    public void OnHover()
    {
        Roots.instance.tooltip.target = group.turrets[0];
        Game.library.hover.Play();
    }
    public void OnUnHover()
    {
        Roots.instance.tooltip.target = null;
    }
}
