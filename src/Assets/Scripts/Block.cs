/*
 * A ship part that behaves as a hull block. Its volume is scaled by a per-block factor. Its
 * renderer swaps materials and emission when it is selected or highlighted. It also owns edge
 * light objects: each edge light mode is an authored group of transforms. Setting edgeLightMode
 * destroys the current lights and spawns one light per transform in the chosen group, parented
 * under the ship's hull root. UpdateLightScale then restyles whichever lights that last mode
 * change created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Block : ShipPart
{
    #region EdgeLights
    [Header("Edge Lights")]
    [SerializeField]
    private Transform[] allEdgeLightPositions;
    /// <summary>
    /// Wraps a list so that a list of lists can be serialized by Unity, which does not serialize
    /// nested lists directly.
    /// </summary>
    [Serializable]
    private struct TransformCollection
    {
        public List<Transform> transforms;
    }
    /// <summary>
    /// One entry per edge light mode, where the list index is the mode number. The entry count is
    /// what edgeLightModeCount reports.
    /// </summary>
    [SerializeField]
    private List<TransformCollection> edgeLightPositions = new List<TransformCollection>();
    /// <summary>
    /// Lights spawned by the most recent edgeLightMode assignment; they are destroyed and replaced
    /// on the next assignment.
    /// </summary>
    [SerializeField]
    private List<GameObject> activeEdgeLights = new List<GameObject>();
    private int _edgeLightMode = 0;
    #endregion

    public float volumeFactor = 0.3f; // How much mass does it have per unit of volume compared to the base cube.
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
            // Only the first MeshRenderer found on this object or its children receives the tint.
            this.GetComponentInChildren<MeshRenderer>().material.color = value;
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
            // The material swap above replaced the material that carried the tint, so assigning
            // color to itself puts the tint back on the new material.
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

    public override float volume
    {
        get
        {
            // Mass-relevant volume is the base volume times volumeFactor, e.g. base 8 with factor
            // 0.3 gives 2.4.
            return base.volume * this.volumeFactor;
        }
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
            // Negative or too-large modes fall back to 0, so stepping past the last mode wraps:
            // with 3 modes, setting 3 gives 0. Mode 0 is indexed below, so at least one entry must
            // exist.
            if (this._edgeLightMode < 0 || this._edgeLightMode >= edgeLightPositions.Count)
            {
                this._edgeLightMode = 0;
            }
            // Old lights are destroyed before new ones are made, so only one mode's lights exist
            // at a time.
            foreach (GameObject light in activeEdgeLights)
            {
                Destroy(light);
            }
            activeEdgeLights.Clear();
            TransformCollection tc = edgeLightPositions[this._edgeLightMode];
            foreach (Transform edgePos in tc.transforms)
            {
                GameObject light = Instantiate(Game.library.shipEdgeLight);
                // The light is parented to the hull root rather than this block, and takes the
                // authored transform's world position.
                light.transform.SetParent(this.ship.hullRoot);
                light.transform.position = edgePos.transform.position;
                light.transform.localRotation = Quaternion.identity;
                // The pointLights option is read only at spawn time.
                light.GetComponent<Light>().enabled = Options.instance.pointLights;
                activeEdgeLights.Add(light);
                // Assigning sharedMaterial lets every edge light use the hull's one material
                // instance.
                light.GetComponent<MeshRenderer>().sharedMaterial = this.ship.hull.edgeLightMaterial;
            }
        }
    }

    public override void Detach()
    {
        // Reassigning mode 0 destroys the current lights and spawns mode 0's set before the base
        // detach runs.
        this.edgeLightMode = 0;
        base.Detach();
    }

    public override void UpdateLightScale(bool isStation)
    {
        base.UpdateLightScale(isStation);
        foreach (GameObject lightObj in this.activeEdgeLights)
        {
            Light light = lightObj.GetComponent<Light>();
            // Stations get range 32, intensity 3 and scale 0.05; other ships get range 4,
            // intensity 1 and scale 0.075.
            light.range = isStation ? 32 : 4;
            light.intensity = isStation ? 3 : 1;
            lightObj.transform.localScale = isStation ? Vector3.one * 0.05f : Vector3.one * 0.075f;
        }
    }
}
