/*
 * A ship part for cubes. Its edge lights work as in a block: modes are authored transform groups,
 * and setting a mode respawns lights under the ship's hull root. It can also carry a text label on
 * a UI canvas, which is created on the first non-empty text and destroyed when the text is set
 * empty. The canvas is scaled inversely to the cube, so its text is not stretched. Scale reassigns
 * the text, so a resized cube refits its label. GetSnapPosition pushes a raycast hit out of the
 * face before snapping.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class Cube : ShipPart
{
    #region EdgeLights
    [Header("Edge Lights")]
    [SerializeField]
    private Transform[] allEdgeLightPositions;
    /// <summary>
    /// Wraps a list so that a list of lists can be serialized by Unity.
    /// </summary>
    [Serializable]
    private struct TransformCollection
    {
        public List<Transform> transforms;
    }
    /// <summary>
    /// One entry per edge light mode, where the index is the mode number.
    /// </summary>
    [SerializeField]
    private List<TransformCollection> edgeLightPositions = new List<TransformCollection>();
    /// <summary>
    /// Lights spawned by the last edgeLightMode assignment, destroyed on the next one.
    /// </summary>
    [SerializeField]
    private List<GameObject> activeEdgeLights = new List<GameObject>();
    private int _edgeLightMode = 0;
    #endregion

    #region UI
    /// <summary>
    /// Null until non-empty text is set; the text setter creates and destroys the canvas and the
    /// Text reference together.
    /// </summary>
    [SerializeField]
    private Canvas uiCanvas;
    [SerializeField]
    private Text uiText;
    #endregion

    #region Getters
    public override MeshRenderer[] GetStaticMeshes()
    {
        return this.GetComponentsInChildren<MeshRenderer>();
    }

    public override Color color
    {
        get
        {
            return base.color;
        }
        set
        {
            base.color = value;
            // Guarded, so color can be set even when no child renderer exists.
            if (this.GetComponentInChildren<MeshRenderer>())
            {
                this.GetComponentInChildren<MeshRenderer>().material.color = value;
            }
        }
    }

    public override bool selected
    {
        set
        {
            base.selected = value;
            if (value)
            {
                this.GetComponent<MeshRenderer>().material = Game.library.shipSelected;
            }
            else
            {
                this.GetComponent<MeshRenderer>().material = Game.library.ship;
            }
            // Reapplies the tint to the material that was just swapped in.
            this.color = this.color;
        }
    }

    public override bool highlighted
    {
        set
        {
            base.highlighted = value;
            if (value)
            {
                this.GetComponent<MeshRenderer>().material.SetFloat("_Emission", 1f);
            }
            else
            {
                this.GetComponent<MeshRenderer>().material.SetFloat("_Emission", 0f);
            }
        }
    }
    #endregion

    public override Vector3 GetSnapPosition(RaycastHit rayhit)
    {
        // Moves the hit point half a unit along the surface normal, so the point passed to
        // Utility.Snap lies off the hit face. For example, a hit at (0, 0.5, 0) with an upward
        // normal gives (0, 1, 0).
        return Utility.Snap(rayhit.point + rayhit.normal / 2);
    }

    public override void OnEditBegin()
    {
        base.OnEditBegin();
    }

    public override void OnEditEnd()
    {
        base.OnEditEnd();
    }

    #region Lights
    public override void UpdateLightScale(bool isStation)
    {
        base.UpdateLightScale(isStation);
        foreach (GameObject lightObj in this.activeEdgeLights)
        {
            Light light = lightObj.GetComponent<Light>();
            // Stations get range 32, intensity 3 and scale 0.05; other ships get 4, 1 and 0.075.
            light.range = isStation ? 32 : 4;
            light.intensity = isStation ? 3 : 1;
            lightObj.transform.localScale = isStation ? Vector3.one * 0.05f : Vector3.one * 0.075f;
        }
    }
    #endregion

    #region Text
    public override bool supportsText
    {
        get
        {
            return true;
        }
    }

    public override string text
    {
        get
        {
            // A cube without a label reports empty text.
            if (!this.uiText)
            {
                return string.Empty;
            }
            return this.uiText.text;
        }
        set
        {
            // Non-empty text creates or refits the label; empty text removes it.
            if (value.Length > 0)
            {
                if (!this.uiCanvas)
                {
                    this.uiCanvas = Instantiate(Game.library.shipText);
                    this.uiCanvas.transform.SetParent(transform);
                    // Local z of 0.5 is the cube's +z face. The extra 0.01 is divided by the z
                    // scale so that it equals 0.01 world units: with z scale 2, a local 0.505 is
                    // 1.01 in world space against a face at 1.0.
                    this.uiCanvas.transform.localPosition = new Vector3(0, 0, 0.5f + 1f / transform.localScale.z * 0.01f);
                    // Turned 180 degrees about Y, so the canvas front faces out from the +z face.
                    this.uiCanvas.transform.localRotation = Quaternion.Euler(0, 180, 0);
                    this.uiText = uiCanvas.GetComponentInChildren<Text>();
                }
                // The inverse of the cube's scale, divided by 100, cancels the parent scaling. For
                // a cube scale of (3, 2, 1), this gives (1/300, 1/200, 1/100), a world scale of
                // 0.01 on every axis.
                this.uiCanvas.transform.localScale = new Vector3(1f / this.transform.localScale.x, 1f / this.transform.localScale.y, 1f / this.transform.localScale.z) / 100;
                RectTransform rt = uiCanvas.GetComponent<RectTransform>();
                // The canvas uses 100 units per cube unit minus a 12-unit margin. A 3 by 2 face
                // gives 288 by 188, which is 2.88 by 1.88 world units and leaves 0.06 on each
                // side.
                rt.sizeDelta = new Vector2(this.transform.localScale.x * 100 - 12, this.transform.localScale.y * 100 - 12);
                this.uiText.text = value;
            }
            else
            {
                // Clears both references, so the next non-empty text builds a fresh canvas.
                if (this.uiCanvas)
                {
                    Destroy(this.uiCanvas.gameObject);
                }
                this.uiCanvas = null;
                this.uiText = null;
            }
        }
    }
    #endregion

    public override void Scale(int offset, Vector3 axis)
    {
        base.Scale(offset, axis);
        // Running the setter again refits the canvas scale and size to the new cube scale; empty
        // text stays removed.
        this.text = this.text; // Updates text
    }

    public override int edgeLightModeCount
    {
        get
        {
            return edgeLightPositions.Count;
        }
    }

    public override int edgeLightMode
    {
        get
        {
            return this._edgeLightMode;
        }
        set
        {
            this._edgeLightMode = value;
            // Out-of-range or negative modes fall back to 0, so stepping past the last mode wraps.
            // Mode 0 is indexed below, so at least one entry must exist.
            if (this._edgeLightMode < 0 || this._edgeLightMode >= edgeLightPositions.Count)
            {
                this._edgeLightMode = 0;
            }
            // The old lights go before the new ones are made.
            foreach (GameObject light in activeEdgeLights)
            {
                Destroy(light);
            }
            activeEdgeLights.Clear();
            TransformCollection tc = edgeLightPositions[this._edgeLightMode];
            foreach (Transform edgePos in tc.transforms)
            {
                GameObject light = Instantiate(Game.library.shipEdgeLight);
                // Parented to the hull root and placed at the authored transform's world position;
                // the pointLights option is read only at spawn time.
                light.transform.SetParent(this.ship.hullRoot);
                light.transform.position = edgePos.transform.position;
                light.transform.localRotation = Quaternion.identity;
                light.GetComponent<Light>().enabled = Options.instance.pointLights;
                activeEdgeLights.Add(light);
                // All edge lights share the hull's material through sharedMaterial.
                light.GetComponent<MeshRenderer>().sharedMaterial = this.ship.hull.edgeLightMaterial;
            }
        }
    }

    public override void Detach()
    {
        // Respawns mode 0's lights in place of the current ones before the base detach.
        this.edgeLightMode = 0;
        base.Detach();
    }
}
