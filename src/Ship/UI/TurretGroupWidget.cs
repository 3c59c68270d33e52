/*
 * Draws an on-screen marker pinned to a turret group's middle point, with a line from it to each
 * turret and one to the group's target. Assigning group builds the turret lines from t2cPrefab.
 * LateUpdate then runs OnUpdate each frame, which recolours the marker and reshapes and refills
 * the lines. OnUpdate destroys the widget once the group is gone or has no turrets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[DisallowMultipleComponent]
public class TurretGroupWidget : MonoBehaviour
{
    public AttachRect attachRect;
    public List<RectTransform> t2cTr = new List<RectTransform>();
    public List<Image> t2cImg = new List<Image>();
    [SerializeField]
    private Animator animator;
    public RectTransform t2cPrefab;
    [SerializeField]
    private TurretGroup _group;
    public TurretGroup group
    {
        get { return _group; }
        set
        {
            _group = value;
            // A group with no turrets is stored but nothing is built, and the next OnUpdate
            // destroys the widget.
            if (value && value.turrets.Count > 0)
            {
                attachRect.target = value.middlePoint;
                attachRect.offset = Vector3.zero;
                groupNumber.text = value.index.ToString();
                // Both lists are cleared and refilled in turret order, so index j in t2cTr and
                // t2cImg matches turret j.
                t2cTr.Clear();
                t2cImg.Clear();
                for (int i = 0; i < group.turrets.Count; i++)
                {
                    RectTransform t2cEntry = Instantiate<RectTransform>(t2cPrefab);
                    Image img = t2cEntry.GetComponentsInChildren<Image>()[0];
                    t2cEntry.SetParent(t2cRoot);
                    Utility.ResetCoordinates(t2cEntry);
                    t2cTr.Add(t2cEntry);
                    t2cImg.Add(img);
                }
                OnUpdate();
            }
        }
    }
    public GameObject contentRoot;
    public bool selected
    {
        get { return animator.GetBool("Visible"); }
        set { animator.SetBool("Visible", value);}
    }
    public void OnReloadGroup()
    {
        animator.SetTrigger("Reload");
        Game.library.reload.Play();
    }
    public Text groupNumber;
    public int index
    {
        set {
            if (value >= 0) {
                groupNumber.text = value.ToString();
            }
            else
            {
                groupNumber.text = "A";
            }
        }
    }
    public Image centerImage;
    public RawImage centerToTarget;
    public RectTransform t2cRoot;
    private void Awake()
    {
        attachRect.cam = Cameras.main;
    }

    private void OnUpdate()
    {
        if (group && group.turrets.Count > 0)
        {
            // The marker is white when every turret is loaded or when the group belongs to the
            // ship open in the editor, and red otherwise.
            if (group.loadedTurrets == group.turrets.Count || ShipEditor.instance.ship == group.ship)
            {
                centerImage.color = Color.white;
            }
            else
            {
                centerImage.color = new Color(1, 0, 0, 1);
            }

            for (int j = 0; j < t2cTr.Count; j++)
            {
                Image img = t2cImg[j];
                // The fill runs opposite to reload progress; for example, a timer at 0.25 shows
                // 0.75.
                img.fillAmount = 1 - group.turrets[j].turret.reloadTimer.percent;
                
                Vector3 screenPos = attachRect.screenPos;
                Vector3 lineEndPos = attachRect.screenPos;
                // For an off-screen turret the end point equals the start, so vec is zero and the
                // line keeps its last visible angle and length.
                if (Utility.WorldPosIsOnScreen(group.turrets[j].transform.position, Cameras.main))
                {
                    lineEndPos = Cameras.main.WorldToScreenPoint(group.turrets[j].middlePoint.position);
                }

                Vector2 vec = lineEndPos - screenPos;
                if (vec.magnitude > 0)
                {
                    // Atan2(x, y) is vec's angle from screen up, and rotating about -forward by it
                    // turns the line's up axis onto vec; height becomes the pixel length. For vec
                    // (100, 0), the line points right and is 100 pixels long.
                    t2cTr[j].rotation = Quaternion.AngleAxis(Mathf.Atan2(vec.x, vec.y) * Mathf.Rad2Deg, -Vector3.forward);
                    t2cTr[j].sizeDelta = new Vector2(t2cTr[j].sizeDelta.x, vec.magnitude);
                }
            }

            if (group.turrets.Count > 0 && group.turrets[0].turret.IsInRange())
            {
                centerToTarget.color = Color.white;
            }
            else if (group.turrets.Count == 0)
            {
                centerToTarget.color = Color.white;
            }
            else
            {
                centerToTarget.color = new Color(1, 0, 0, 1);
            }


            // The cast makes the comparison use Unity's equality, so a destroyed target counts as
            // absent.
            if (group.target as MonoBehaviour != null) {
                Vector3 screenPos = attachRect.screenPos;
                // The body's local centre of mass is rotated into world space and added to the
                // object's position.
                Vector3 lineEndPos = group.target.gameObject.transform.TransformDirection(group.target.body.centerOfMass) + group.target.gameObject.transform.position;
                if (Utility.WorldPosIsOnScreen(lineEndPos, Cameras.main))
                {
                    lineEndPos = Cameras.main.WorldToScreenPoint(lineEndPos);
                    Vector2 vec = lineEndPos - screenPos;
                    if (vec.magnitude > 0)
                    {
                        centerToTarget.rectTransform.rotation = Quaternion.AngleAxis(Mathf.Atan2(vec.x, vec.y) * Mathf.Rad2Deg, -Vector3.forward);
                        centerToTarget.rectTransform.sizeDelta = new Vector2(0.5f, vec.magnitude);
                    }
                }
                else
                {
                    // A zero size hides the target line.
                    centerToTarget.rectTransform.sizeDelta = Vector2.zero;
                }
            }
            else
            {
                centerToTarget.rectTransform.sizeDelta = Vector2.zero;
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// LateUpdate runs after every Update of the frame, so the lines use this frame's positions.
    /// </summary>
    void LateUpdate()
    {
        OnUpdate();
    }
}
