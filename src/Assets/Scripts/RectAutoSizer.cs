/*
 * After each frame's updates, resizes the rect along one axis to (child count + minChild) ×
 * unitSize and keeps the other axis. With the defaults, three children give (3 + 1) × 20 = 80.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class RectAutoSizer : MonoBehaviour {

    [SerializeField]
    RectTransform rect_;
    public RectTransform rect {
        get {
            if (!rect_) {
                rect_ = GetComponent<RectTransform>();
            }
            return rect_;
        }
    }

    public float unitSize = 20f;
    public bool vertical = true;
    public int minChild = 1;

    void LateUpdate() {
        if (vertical) {
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, (rect.childCount + minChild) * unitSize);
        } else {
            var s = rect.sizeDelta;
            s.Set((rect.childCount + minChild) * unitSize, rect.sizeDelta.y);
            rect.sizeDelta = s;
        }
    }
}
