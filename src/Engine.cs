/*
 * Builds an engine part whose visible shape is a nine-piece frame of four corners, four edges and
 * a center, laid out from a start and end point instead of from the transform's scale. Stretch and
 * LoadFromXml both feed Set, which stores start and end, derives whole-number width, height and a
 * frame thickness, then places the frame pieces, glows and trail widths. CalculateCombinedMesh
 * then merges the nine static meshes into the collider, so it has to run after Set has moved the
 * pieces. Edit and warp callbacks switch trails, glows and warp lines on and off, while the base
 * class handles collider layers. Saving extends the base XML element with a padding attribute and
 * start and end children.
 */
using UnityEngine;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;

public class Engine : ShipPart
{
    [Header("Meshes")]
    public Transform meshRoot;
    public MeshRenderer cornerTR;
    public MeshRenderer edgeR;
    public MeshRenderer cornerBR;
    public MeshRenderer edgeB;
    public MeshRenderer cornerBL;
    public MeshRenderer edgeL;
    public MeshRenderer cornerTL;
    public MeshRenderer edgeT;
    public MeshRenderer center;

    [Header("Glows & Trails")]
    public Transform glowRoot;
    /// <summary>
    /// glowsEdge and glowsTiled are shown only while editing, glows are switched on by PlaceFinal,
    /// and warpLines are shown during editing, after placement and while warping.
    /// </summary>
    public MeshRenderer[] glowsEdge;
    public MeshRenderer[] glows;
    public MeshRenderer[] glowsTiled;
    public LineRenderer[] warpLines;
    public MeshRenderer innerGlow;
    public Trail[] trails;

    [Header("Colliders")]
    public MeshCollider realCollider;

    /// <summary>
    /// Corners of the frame in this engine's local space; Stretch fills them through
    /// InverseTransformPoint.
    /// </summary>
    public Vector3 start, end;

    /// <summary>
    /// Stays at 100 in the shown code and is only exposed through the read-only force property.
    /// </summary>
    private float _force = 100f;

    public float force
    {
        get
        {
            return _force;
        }
    }

    /// <summary>
    /// Upper limit for the frame thickness. Set clamps it against the size, and it is saved as the
    /// "padding" attribute.
    /// </summary>
    public int maxPadding = 1;
    /// <summary>
    /// An empty array marks the cache as not yet built, so GetStaticMeshes fills it on first use.
    /// </summary>
    private MeshRenderer[] _staticMeshes = new MeshRenderer[0];

    /// <summary>
    /// width, height and finalPadding are recomputed by every Set call.
    /// </summary>
    public int width = 1;
    public int height = 1;
    public float finalPadding = 1f;

    /// <summary>
    /// Lists the nine frame pieces clockwise from top right, with the center last. The same array
    /// is returned on every call, and the color, selection, highlight and collider code all use it.
    /// </summary>
    public override MeshRenderer[] GetStaticMeshes()
    {
        if (_staticMeshes.Length == 0)
        {
            _staticMeshes = new MeshRenderer[9];
            _staticMeshes[0] = cornerTR;
            _staticMeshes[1] = edgeR;
            _staticMeshes[2] = cornerBR;
            _staticMeshes[3] = edgeB;
            _staticMeshes[4] = cornerBL;
            _staticMeshes[5] = edgeL;
            _staticMeshes[6] = cornerTL;
            _staticMeshes[7] = edgeT;
            _staticMeshes[8] = center;
        }
        return _staticMeshes;
    }

    public Vector3 GetStart()
    {
        return start;
    }

    public Vector3 GetEnd()
    {
        return end;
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

            // Writing r.material gives each renderer its own material instance, so the tint
            // affects only this engine.
            foreach (MeshRenderer r in GetStaticMeshes())
                r.material.color = value;
        }
    }

    public override bool selected
    {
        set
        {
            base.selected = value;

            // Swapping in the library's selected or normal material replaces the previous
            // material, along with its tint.
            foreach (MeshRenderer r in GetStaticMeshes())
                r.material = value ? Game.library.shipSelected : Game.library.ship;
            // Assigning the color to itself runs the setter above, which puts the tint back on the
            // newly assigned materials.
            color = color;
        }
    }

    public override bool highlighted
    {
        set
        {
            base.highlighted = value;

            // The _Emission shader float is set to 1 when highlighted and 0 otherwise.
            foreach (MeshRenderer r in GetStaticMeshes())
                    r.material.SetFloat("_Emission", value ? 1f : 0f);
        }
    }

    void OnDrawGizmosSelected()
    {
        // In the editor, draws the start-to-end diagonal in world space while the object is
        // selected.
        Debug.DrawLine(transform.TransformPoint(start), transform.TransformPoint(end));
    }

    /// <summary>
    /// Glows take col directly. Each warp line fades from col at its start to a fully transparent
    /// fullSat at its end. Trails run from fullSat at their start to col at their end.
    /// </summary>
    public void UpdateColors(Color col, Color fullSat)
    {
        foreach (MeshRenderer r in glows)
            r.material.SetColor("_TintColor", col);

        foreach (LineRenderer l in warpLines)
        {
            Color tempCol = fullSat;
            tempCol.a = 0f;
            l.SetColors(col, tempCol);
        }
        
        foreach (Trail t in trails)
            t.lineRenderer.SetColors(fullSat, col);
    }

    #region Instantiation

    public override void AttachTo(Ship parentShip, int index = -1)
    {
        // Engines hang under engineRoot and are added to engines rather than hullParts, so this
        // method replaces the base version instead of calling it.
        transform.SetParent(parentShip.engineRoot.transform);

        SetLayer(BUILD_LAYER, true);

        ship = parentShip;
        parentShip.engines.Add(this);
        parentShip.allParts.Add(this);

        // Refreshes the engine core's trail color so it uses the ship's engine color.
        ship.engineCore.SetTrailColor(ship.engineColor);
    }

    public override void Detach()
    {
        // Does nothing when the part is not attached. Otherwise it unregisters the part, lets the
        // ship recompute its state, and destroys the object.
        if (ship)
        {
            ship.allParts.Remove(this);
            ship.engines.Remove(this);
            ship.UpdateFull();

            Destroy(gameObject);
        }
    }

    #endregion

    #region Positioning

    public override void Translate(Vector3 mov)
    {
        // The transform and the stored start and end each move by half of mov. For example, mov
        // (2,0,0) moves both by (1,0,0). The base call also refreshes edgeLightMode.
        base.Translate(mov / 2f);
        start += mov / 2f;
        end += mov / 2f;
    }

    /// <summary>
    /// Empty overrides switch off base rotation and scaling for engines, so an engine's shape
    /// changes only through Stretch and Set.
    /// </summary>
    public override void Rotate(float angle, Vector3 axis, Vector3 pt)
    {

    }

    public override void Scale(int offset, Vector3 axis)
    {

    }

    #endregion

    #region Serialisation

    public override XmlNode SaveToXml(XmlNode rootNode, XmlDocument doc, string type)
    {
        // The base call writes the position, rotation, scale and color children as children 0 to
        // 3. The start and end elements added here therefore become children 4 and 5, which
        // LoadFromXml reads by index.
        XmlNode curBlock = base.SaveToXml(rootNode, doc, type);

        XmlElement root = curBlock as XmlElement;

        root.SetAttribute("padding", maxPadding.ToString());

        //POSITIONS
        XmlElement startElem = root.AppendChild(doc.CreateElement("start")) as XmlElement;
        // InvariantCulture always writes a dot as the decimal separator, so files parse the same
        // way under any locale.
        startElem.SetAttribute("x", start.x.ToString(CultureInfo.InvariantCulture));
        startElem.SetAttribute("y", start.y.ToString(CultureInfo.InvariantCulture));
        startElem.SetAttribute("z", start.z.ToString(CultureInfo.InvariantCulture));

        XmlElement endElem = root.AppendChild(doc.CreateElement("end")) as XmlElement;
        endElem.SetAttribute("x", end.x.ToString(CultureInfo.InvariantCulture));
        endElem.SetAttribute("y", end.y.ToString(CultureInfo.InvariantCulture));
        endElem.SetAttribute("z", end.z.ToString(CultureInfo.InvariantCulture));

        return curBlock;
    }

    /// <summary>
    /// The base method is not called. Position (child 0), rotation (child 1), color (child 3),
    /// padding, start (child 4) and end (child 5) are read here. The scale child is not applied,
    /// because the frame size comes from start and end.
    /// </summary>
    public override void LoadFromXml(XmlNode node)
    {
        //POSITIONS
        transform.localPosition = new Vector3(
            float.Parse(node.FirstChild.Attributes["x"].Value, CultureInfo.InvariantCulture),
            float.Parse(node.FirstChild.Attributes["y"].Value, CultureInfo.InvariantCulture),
            float.Parse(node.FirstChild.Attributes["z"].Value, CultureInfo.InvariantCulture));

        transform.localRotation = new Quaternion(
            float.Parse(node.ChildNodes[1].Attributes["x"].Value, CultureInfo.InvariantCulture),
            float.Parse(node.ChildNodes[1].Attributes["y"].Value, CultureInfo.InvariantCulture),
            float.Parse(node.ChildNodes[1].Attributes["z"].Value, CultureInfo.InvariantCulture),
            float.Parse(node.ChildNodes[1].Attributes["w"].Value, CultureInfo.InvariantCulture));

        maxPadding = int.Parse(node.Attributes["padding"].Value);

        start = new Vector3(
            float.Parse(node.ChildNodes[4].Attributes["x"].Value, CultureInfo.InvariantCulture),
            float.Parse(node.ChildNodes[4].Attributes["y"].Value, CultureInfo.InvariantCulture),
            float.Parse(node.ChildNodes[4].Attributes["z"].Value, CultureInfo.InvariantCulture));

        end = new Vector3(
            float.Parse(node.ChildNodes[5].Attributes["x"].Value, CultureInfo.InvariantCulture),
            float.Parse(node.ChildNodes[5].Attributes["y"].Value, CultureInfo.InvariantCulture),
            float.Parse(node.ChildNodes[5].Attributes["z"].Value, CultureInfo.InvariantCulture));

        // Rebuilds the frame from the loaded values, keeping the loaded position. It has to come
        // before CalculateCombinedMesh, which reads the piece transforms that Set places.
        Set(transform.localPosition, start, end, maxPadding);

        // The color setter tints all nine pieces. Alpha is not stored, so Color(r,g,b) gives an
        // alpha of 1.
        color = new Color(float.Parse(node.ChildNodes[3].Attributes["r"].Value, CultureInfo.InvariantCulture),
            float.Parse(node.ChildNodes[3].Attributes["g"].Value, CultureInfo.InvariantCulture),
            float.Parse(node.ChildNodes[3].Attributes["b"].Value, CultureInfo.InvariantCulture));

        CalculateCombinedMesh();

        // Removes Unity's "(Clone)" suffix so the name matches the prefab name written by
        // SaveToXml.
        name = name.Replace("(Clone)", string.Empty);
    }

    #endregion

    #region Callbacks

    public override void OnEditBegin()
    {
        base.OnEditBegin();

        // While editing, moving trails are hidden and the edge glows, tiled glows and warp lines
        // act as a preview of the engine.
        foreach (Trail t in trails)
            t.enabled = false;

        foreach (MeshRenderer r in glowsEdge)
            r.enabled = true;

        foreach (MeshRenderer r in glowsTiled)
            r.enabled = true;

        foreach (LineRenderer l in warpLines)
            l.enabled = true;

        // Disables this component as a MonoBehaviour. The renderers above stay as set.
        enabled = false;
    }

    public override void OnEditEnd()
    {
        base.OnEditEnd();

        // The collider is rebuilt because Stretch may have changed the frame during editing.
        CalculateCombinedMesh();

        foreach (Trail t in trails)
        {
            t.enabled = true;
            // The cast applies before the multiply, so a max speed of 10.7 gives 25 + 10 * 2 = 45
            // trail points.
            t.count = 25 + (int)ship.maxSpeedAtFullHealth * 2;
            t.distanceThreshold = 0.75f;
            // Clearing drops any points recorded before editing, so the trail does not draw a
            // jump.
            t.Clear();
        }

        foreach (MeshRenderer r in glowsEdge)
            r.enabled = false;

        foreach (MeshRenderer r in glowsTiled)
            r.enabled = false;

        foreach (LineRenderer l in warpLines)
            l.enabled = false;
    }

    public override void PlaceOrigin(Vector3 pt, Vector3 normal)
    {
        // The supplied normal is ignored. Engines always face along world -Z, whatever surface
        // they are placed on.
        base.PlaceOrigin(pt, -Vector3.forward);
    }

    /// <summary>
    /// When placement is finished, the collider is built and the normal glows and warp lines are
    /// shown.
    /// </summary>
    public override void PlaceFinal()
    {
        base.PlaceFinal();

        CalculateCombinedMesh();

        foreach (MeshRenderer r in glows)
            r.enabled = true;

        foreach (LineRenderer l in warpLines)
            l.enabled = true;
    }

    public override void Stretch(Vector3 userA, Vector3 userB, Vector3 normal)
    {

        // Copies userA's z onto userB, so the frame lies flat in one plane. For example, userA
        // (0,0,5) and userB (4,2,9) give center (2,1,5) and, with no rotation or parent scale,
        // local start (-2,-1,0) and end (2,1,0).
        userB.z = userA.z;
        var center = userA + (userB - userA) * 0.5f;
        transform.position = center;
        // start and end are converted while the transform sits at the center, so they are
        // symmetric about its origin. Set then pushes the engine half a unit forward without
        // converting them again.
        Set(transform.localPosition+Vector3.forward*0.5f, transform.InverseTransformPoint(userA), transform.InverseTransformPoint(userB), maxPadding);
    }

    /// <summary>
    /// Lays out the whole frame from the start-to-end extent. Each piece is positioned in this
    /// engine's local space, and the left, bottom and corner pieces are derived from the right and
    /// top edges.
    /// </summary>
    private void Set(Vector3 centerPoint, Vector3 startPos, Vector3 endPos, int maxPad)
    {
        transform.localPosition = centerPoint;
        start = startPos;
        end = endPos;
        maxPadding = maxPad;

        Vector3 size = end - start;

        Debug.DrawLine(transform.TransformPoint(start), centerPoint, Color.green);
        Debug.DrawLine(transform.TransformPoint(end), centerPoint, Color.red);

        //full scaled
        width = Mathf.Abs(Mathf.RoundToInt(size.x));
        height = Mathf.Abs(Mathf.RoundToInt(size.y));
        // Thickness is the smallest of half of (size + 1) truncated in each direction and
        // maxPadding. For example, width 7, height 6 and maxPadding 3 give min(4, 3, 3) = 3, while
        // width 5, height 2 and maxPadding 1 give 1.
        finalPadding = Mathf.Min((int)((width + 1) / 2f), (int)((height + 1) / 2f), maxPadding);
        // A zero-width or zero-height frame would otherwise have zero thickness, so it gets half a
        // unit instead.
        if (width == 0f || height == 0f)
            finalPadding = 0.5f;

        // For thicknesses above 1, edges move inward by (p - 1) / 2, for example by 1 when p is 3.
        // Thicknesses of 1 and 0.5 give no shift.
        float shifter = Mathf.Max((finalPadding - 1f) / 2f, 0f);

        //edges
        edgeR.transform.localPosition = new Vector3(-width * 0.5f + shifter, 0f);
        // edgeR sits at x = -width/2 and edgeT at y = +height/2. The x scale of each is its inner
        // length, the size minus both thicknesses and never below 0, and the y scale is the
        // thickness.
        edgeR.transform.localScale = new Vector3(Mathf.Max(0f, height - finalPadding * 2f), finalPadding, 1f);
        edgeT.transform.localPosition = new Vector3(0f, (height * 0.5f - shifter));
        edgeT.transform.localScale = new Vector3(Mathf.Max(0f, width - finalPadding * 2f), finalPadding, 1f);

        // In a flat frame, both edges are nudged a quarter unit outward, and the one edge that has
        // length gains a unit.
        if (height == 0 || width == 0)
        {
            edgeR.transform.localPosition -= Vector3.right * 0.25f;
            edgeT.transform.localPosition += Vector3.up * 0.25f;            
            
            if (height == 0 && width != 0)
                edgeT.transform.localScale += Vector3.right * 1f;
            if (width == 0 && height != 0)
                edgeR.transform.localScale += Vector3.right * 1f;
        }
        else
        {
            // The thickness is truncated here. For example, height 2 with thickness 1 gives 2 - 2
            // = 0, so edgeR ends up one unit long.
            if (height - (int)finalPadding * 2 >= 0)
                edgeR.transform.localScale += Vector3.right * 1f;
            if (width - (int)finalPadding * 2 >= 0)
                edgeT.transform.localScale += Vector3.right * 1f;
        }

        // The left and bottom edges mirror the right and top edges through the origin and share
        // their scales.
        edgeL.transform.localPosition = -edgeR.transform.localPosition;
        edgeL.transform.localScale = edgeR.transform.localScale;
        edgeB.transform.localPosition = -edgeT.transform.localPosition;
        edgeB.transform.localScale = edgeT.transform.localScale;


        //corners
        cornerBL.transform.localPosition = edgeB.transform.localPosition + edgeL.transform.localPosition;
        // Each corner sits at the sum of its two neighbouring edge positions, which puts it where
        // they meet. Every corner is a square with a side of finalPadding.
        cornerBL.transform.localScale = new Vector3(finalPadding, finalPadding, 1f);
        cornerBR.transform.localPosition = edgeB.transform.localPosition + edgeR.transform.localPosition;
        cornerBR.transform.localScale = new Vector3(finalPadding, finalPadding, 1f);
        cornerTL.transform.localPosition = edgeT.transform.localPosition + edgeL.transform.localPosition;
        cornerTL.transform.localScale = new Vector3(finalPadding, finalPadding, 1f);
        cornerTR.transform.localPosition = edgeT.transform.localPosition + edgeR.transform.localPosition;
        cornerTR.transform.localScale = new Vector3(finalPadding, finalPadding, 1f);
        // The depth of the whole frame also follows the thickness.
        meshRoot.transform.localScale = new Vector3(1f, 1f, finalPadding);

        //center
        if (height == 0 || width == 0)
        {
            // A flat frame has no interior, so scaling the center to zero hides it.
            center.transform.localScale = Vector3.zero;
        }
        else
        {
            // The center fills the gap between the edges. Its x comes from the top edge's length,
            // its y from the right edge's length, and its depth is fixed at 0.25.
            center.transform.localScale = new Vector3(edgeT.transform.localScale.x, edgeR.transform.localScale.x, 0.25f);
        }
        innerGlow.transform.localScale = center.transform.localScale;

        //glows
        glowRoot.localScale = Utility.Abs(
            transform.TransformDirection(end - start)) + Vector3.one;
        // Unlike the frame pieces, glowRoot is sized from the world-space direction of end -
        // start, plus one unit on each axis. Its depth is then replaced by the thickness.
        glowRoot.localScale = new Vector3(glowRoot.transform.localScale.x, glowRoot.transform.localScale.y, finalPadding);

        // The smallest inner size, at least 0.5, times 0.75. For example, width 5, height 2 and
        // thickness 1 give min(1, 4) * 0.75 = 0.75.
        float trailThickness = Mathf.Max(0.5f, Mathf.Min(height - finalPadding, width - finalPadding)) * 0.75f;
        foreach (Trail t in trails)
        {
            // Trails widen from 0 to the thickness, while warp lines below narrow from the
            // thickness to 0. Both are multiplied by their own x scale.
            t.lineRenderer.SetWidth(0f, trailThickness * t.transform.localScale.x);
        }

        foreach (LineRenderer l in warpLines)
        {
            l.SetWidth(trailThickness * l.transform.localScale.x, 0f);
        }

        foreach (MeshRenderer r in glowsTiled)
        {
            // The x scale is the geometric mean of glowRoot's x and y. For example, 6 by 3 gives
            // sqrt(18) ≈ 4.24, and the glow is pushed 2.12 forward so it begins at the origin.
            r.transform.localScale = new Vector3(Mathf.Sqrt(glowRoot.localScale.x * glowRoot.localScale.y),
                r.transform.localScale.y,
                r.transform.localScale.z);

            r.transform.localPosition = Vector3.zero + new Vector3(0f, 0f, r.transform.localScale.x / 2f);
        }
    }

    public override void OnWarpBegin()
    {
        // The base call disables ship-layer colliders. Trails are stopped and cleared so no streak
        // spans the warp.
        base.OnWarpBegin();

        foreach (Trail t in trails)
        {
            t.enabled = false;
            t.Clear();
        }


        foreach (LineRenderer l in warpLines)
            l.enabled = true;
    }

    public override void OnPlayerWarpBegin()
    {
        // The base calls the virtual OnWarpBegin, so the override above has already run. Here warp
        // lines stay visible only for the player ship and its allies.
        base.OnPlayerWarpBegin();

        foreach (Trail t in trails)
        {
            t.enabled = false;
            t.Clear();
        }

        if (Player.instance.allies.Contains(ship) || ship == Player.playerShip)
        {
            foreach (LineRenderer l in warpLines)
                l.enabled = true;
        }
        else
        {
            foreach (LineRenderer l in warpLines)
                l.enabled = false;
        }
    }

    public override void OnWarpExit()
    {
        base.OnWarpExit();

        foreach (Trail t in trails)
        {
            // Each trail is given its current position and a point warpDistance ahead along its
            // forward direction, then attached to the sector root and re-enabled.
            t.Set(t.transform.position, t.transform.position + t.transform.forward * Game.gameVars.warpDistance);

            t.root = StarMap.sectorRoot;
            t.enabled = true;
        }

        foreach (LineRenderer l in warpLines)
            l.enabled = false;
    }

    public override void OnPlayerWarpExit()
    {
        // The base calls the virtual OnWarpExit first. Both branches here then re-root, enable and
        // clear the trails, which discards the points given by that call, and both hide the warp
        // lines.
        base.OnPlayerWarpExit();

        if (Player.instance.allies.Contains(ship) || ship == Player.playerShip)
        {
            foreach (Trail t in trails)
            {
                t.root = StarMap.sectorRoot;
                t.enabled = true;
                t.Clear();
            }

            foreach (LineRenderer l in warpLines)
                l.enabled = false;
        }
        else
        {
            foreach (Trail t in trails)
            {
                t.root = StarMap.sectorRoot;
                t.enabled = true;
                t.Clear();
            }

            foreach (LineRenderer l in warpLines)
                l.enabled = false;
        }
    }

    #endregion

    private void CalculateCombinedMesh()
    {
        List<MeshCombineUtility.MeshInstance> list = new List<MeshCombineUtility.MeshInstance>();
        // worldToLocal * localToWorld maps each piece's mesh into this engine's local space, which
        // is the space the collider's mesh is used in.
        Matrix4x4 worldToLocal = transform.worldToLocalMatrix;

        foreach (MeshRenderer rend in GetStaticMeshes())
        {
            MeshCombineUtility.MeshInstance meshInstance;
            meshInstance = new MeshCombineUtility.MeshInstance();
            // Only submesh 0 of each piece's shared mesh is combined.
            meshInstance.mesh = rend.GetComponent<MeshFilter>().sharedMesh;
            meshInstance.transform = worldToLocal * rend.transform.localToWorldMatrix;
            meshInstance.subMeshIndex = 0;
            list.Add(meshInstance);
        }

        realCollider.sharedMesh = MeshCombineUtility.Combine(list.ToArray());
    }

    public override ESelectionType GetSelectionType()
    {
        // Puts engines in the ENGINES selection group rather than BLOCKS.
        return ESelectionType.ENGINES;
    }
}
