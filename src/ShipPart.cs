/*
 * Provides the base behaviour for every part attached to a Ship: attaching and detaching,
 * placement, editing and warp callbacks, XML saving and loading, and an explosion effect. SetLayer
 * switches on or off the colliders that sit on the build or ship layer, and the lifecycle
 * callbacks call it at each stage. Size comes from the transform scale, and volume, mass and cost
 * are derived from it. SaveToXml writes position, rotation, scale and color children in a fixed
 * order that both loaders read by index. Many virtual members are empty hooks that subclasses
 * override.
 */
using UnityEngine;
using System.Xml;
using System.Globalization;

public class ShipPart : MonoBehaviour, IStretchable, ITransform, System.IComparable
{
    public static int SHIP_LAYER = 11;
    public static int BUILD_LAYER = 12;

    public Ship ship;

    /// <summary>
    /// Multiplying white by 0.5 also halves alpha, giving (0.5, 0.5, 0.5, 0.5).
    /// </summary>
    [SerializeField]
    internal Color _color = Color.white * 0.5f;

    /// <summary>
    /// Object layers are never changed here. The method enables or disables the child colliders,
    /// including this object's own, that already sit on the given layer.
    /// </summary>
    public virtual void SetLayer(int layer, bool active)
    {
        Collider[] colliders = GetComponentsInChildren<Collider>();
        foreach (Collider c in colliders)
        {
            if (c.gameObject.layer == layer)
                c.enabled = active;
        }
    }

    public virtual MeshRenderer[] GetStaticMeshes()
    {
        return new MeshRenderer[0];
    }

    public virtual Color color
    {
        get
        {
            return _color;
        }
        set
        {
            _color = value;
        }
    }

    public virtual bool supportsText
    {
        get
        {
            return false;
        }
    }

    public virtual string text
    {
        get
        {
            return string.Empty;
        }
        set
        {
            
        }
    }

    public virtual int edgeLightModeCount
    {
        get
        {
            return 0;
        }
    }

    public virtual int edgeLightMode
    {
        get
        {
            return -1;
        }
        set
        {

        }
    }

    public virtual float volume
    {
        get
        {
            // Uses lossyScale, so parent scaling counts. For example, 2 × 1 × 3 gives a volume of
            // 6.
            return transform.lossyScale.x * transform.lossyScale.y * transform.lossyScale.z;
        }
    }

    public virtual float mass
    {
        get
        {
            return volume * Game.gameVars.blockDensity;
        }
    }

    public virtual int cost
    {
        get
        {
            // Mathf.RoundToInt sends halves to the even integer, so a volume of 2.5 costs 2.
            return Mathf.RoundToInt(volume);
        }
    }

    public virtual bool selected
    {
        set
        {
            
        }
    }

    public virtual bool highlighted
    {
        set
        {

        }
    }

    public int CompareTo(object obj)
    {
        // Compares the other part's mass with this one, so sorting orders parts from heaviest to
        // lightest. obj must be a ShipPart.
        return (obj as ShipPart).mass.CompareTo(mass);
    }
    
    private void Awake()
    {
        // Keeps the name equal to the prefab name that SaveToXml writes as "prefab".
        name = name.Replace("(Clone)", string.Empty);
    }

    #region Instantiation

    public virtual void OnEditBegin()
    {
        // During editing, colliders on both layers are active so parts can be picked.
        SetLayer(BUILD_LAYER, true);
        SetLayer(SHIP_LAYER, true);

        UpdateLightScale(false);
    }

    public virtual void OnEditEnd()
    {
        SetLayer(BUILD_LAYER, false);

        // ship must be set by this point.
        UpdateLightScale(ship.isStation);
    }

    public virtual void OnWarpBegin()
    {
        SetLayer(SHIP_LAYER, false);
    }

    public virtual void OnWarpExit()
    {
        SetLayer(SHIP_LAYER, true);
    }

    public virtual void OnPlayerWarpBegin()
    {
        // Calls the virtual OnWarpBegin, so subclass overrides run for the player's warp too.
        // OnPlayerWarpExit does the same with OnWarpExit.
        OnWarpBegin();
    }

    public virtual void OnPlayerWarpExit()
    {
        OnWarpExit();
    }

    public virtual void UpdateLightScale(bool isStation)
    {

    }

    public virtual void OnCenterHull(Vector3 offset)
    {
        // Assigning the property to itself re-runs a subclass setter after a geometry change.
        // Scale, Rotate and Translate do the same.
        edgeLightMode = edgeLightMode;
    }

    public virtual void AttachTo(Ship parentShip, int index = -1)
    {
        // The index parameter is not used here.
        transform.SetParent(parentShip.hullRoot.transform);

        ship = parentShip;
        ship.hullParts.Add(this);
        ship.allParts.Add(this);
    }

    public virtual void Detach()
    {
        if (ship)
        {
            ship.hullParts.Remove(this);
            ship.allParts.Remove(this);
            ship.UpdateFull();

            Destroy(gameObject);
        }
    }

    public virtual void Scale(int offset, Vector3 axis)
    {
        Vector3 oldScale = transform.localScale;
        // Grows or shrinks along the part's local axis matching axis. For example, local x scale 1
        // with offset 1 becomes 2.
        Vector3 newScale = oldScale + Utility.Abs(transform.InverseTransformDirection(axis)) * offset;

        // Any component below 0.9 rejects the change and leaves the transform untouched, so a size
        // never drops below one unit.
        if (newScale.x < 0.9f || newScale.y < 0.9f || newScale.z < 0.9f)
            return;

        transform.localScale = newScale;

        // Half-unit shift chosen by parity. With no rotation, growing x from 1 to 2 gives intPos 2
        // and an odd sum of 3, so the part moves +0.5 along axis. Shrinking from 2 to 1 gives 1 -
        // 1 = 0 and moves it -0.5.
        int intPos = (int)Vector3.Project(transform.TransformDirection(transform.localScale), axis).magnitude;
        if ((intPos + offset) % 2 == 0)
        {
            transform.localPosition -= axis * 0.5f;
        }
        else
        {
            transform.localPosition += axis * 0.5f;
        }

        edgeLightMode = edgeLightMode;
    }

    public virtual void Rotate(float angle, Vector3 axis, Vector3 pt)
    {
        transform.RotateAround(pt, axis, angle);
        edgeLightMode = edgeLightMode;
    }

    public virtual void Translate(Vector3 mov)
    {
        transform.Translate(mov, Space.World);
        edgeLightMode = edgeLightMode;
    }

    public virtual void PlaceOrigin(Vector3 pt, Vector3 normal)
    {
        // The part's forward axis points along the surface normal.
        transform.rotation = Quaternion.LookRotation(normal);
        transform.position = pt;
    }

    public virtual void PlaceFinal()
    {
        // Finishing placement turns colliders on both layers back on.
        SetLayer(BUILD_LAYER, true);
        SetLayer(SHIP_LAYER, true);
    }

    public virtual void Stretch(Vector3 ptA, Vector3 ptB, Vector3 normal)
    {
        transform.position = (ptA + ptB) / 2f;
        // The midpoint sets the position, and the size is the absolute extent in local axes plus
        // one. For example, points (0,0,0) and (3,0,0) with no rotation give position (1.5,0,0)
        // and x scale 4.
        transform.localScale = Utility.Abs(transform.TransformDirection(ptB - ptA)) + Vector3.one;
    }

    #endregion

    #region Serialisation

    public virtual XmlNode SaveToXml(XmlNode partRoot, XmlDocument doc, string type)
    {
        // The element is named by type and carries prefab, text and edgeLightMode attributes. Its
        // four children always follow in the order position, rotation, scale, color.
        XmlNode curBlock = partRoot.AppendChild(doc.CreateElement(type));

        ((XmlElement)curBlock).SetAttribute("prefab", name);
        ((XmlElement)curBlock).SetAttribute("text", text);
        ((XmlElement)curBlock).SetAttribute("edgeLightMode", edgeLightMode.ToString());

        XmlElement elem;

        elem = (XmlElement)curBlock.AppendChild(doc.CreateElement("position"));
        elem.SetAttribute("x", transform.localPosition.x.ToString(CultureInfo.InvariantCulture));
        elem.SetAttribute("y", transform.localPosition.y.ToString(CultureInfo.InvariantCulture));
        elem.SetAttribute("z", transform.localPosition.z.ToString(CultureInfo.InvariantCulture));

        elem = (XmlElement)curBlock.AppendChild(doc.CreateElement("rotation"));
        elem.SetAttribute("x", transform.localRotation.x.ToString(CultureInfo.InvariantCulture));
        elem.SetAttribute("y", transform.localRotation.y.ToString(CultureInfo.InvariantCulture));
        elem.SetAttribute("z", transform.localRotation.z.ToString(CultureInfo.InvariantCulture));
        elem.SetAttribute("w", transform.localRotation.w.ToString(CultureInfo.InvariantCulture));

        elem = (XmlElement)curBlock.AppendChild(doc.CreateElement("scale"));
        elem.SetAttribute("x", transform.localScale.x.ToString(CultureInfo.InvariantCulture));
        elem.SetAttribute("y", transform.localScale.y.ToString(CultureInfo.InvariantCulture));
        elem.SetAttribute("z", transform.localScale.z.ToString(CultureInfo.InvariantCulture));

        elem = (XmlElement)curBlock.AppendChild(doc.CreateElement("color"));
        elem.SetAttribute("r", color.r.ToString(CultureInfo.InvariantCulture));
        elem.SetAttribute("g", color.g.ToString(CultureInfo.InvariantCulture));
        // Only r, g and b are written, so alpha is not kept across save and load.
        elem.SetAttribute("b", color.b.ToString(CultureInfo.InvariantCulture));

        return curBlock;
    }

    /// <summary>
    /// Reads children by index, so it depends on SaveToXml's child order.
    /// </summary>
    public virtual void LoadFromXml(XmlNode node)
    {
        transform.localPosition =
            new Vector3(
                float.Parse(node.FirstChild.Attributes["x"].Value, CultureInfo.InvariantCulture),
                float.Parse(node.FirstChild.Attributes["y"].Value, CultureInfo.InvariantCulture),
                float.Parse(node.FirstChild.Attributes["z"].Value, CultureInfo.InvariantCulture));

        transform.localRotation =
            new Quaternion(
                float.Parse(node.ChildNodes[1].Attributes["x"].Value, CultureInfo.InvariantCulture),
                float.Parse(node.ChildNodes[1].Attributes["y"].Value, CultureInfo.InvariantCulture),
                float.Parse(node.ChildNodes[1].Attributes["z"].Value, CultureInfo.InvariantCulture),
                float.Parse(node.ChildNodes[1].Attributes["w"].Value, CultureInfo.InvariantCulture));

        transform.localScale =
            new Vector3(
                float.Parse(node.ChildNodes[2].Attributes["x"].Value, CultureInfo.InvariantCulture),
                float.Parse(node.ChildNodes[2].Attributes["y"].Value, CultureInfo.InvariantCulture),
                float.Parse(node.ChildNodes[2].Attributes["z"].Value, CultureInfo.InvariantCulture));

        color = new Color(float.Parse(node.ChildNodes[3].Attributes["r"].Value, CultureInfo.InvariantCulture),
            float.Parse(node.ChildNodes[3].Attributes["g"].Value, CultureInfo.InvariantCulture),
            float.Parse(node.ChildNodes[3].Attributes["b"].Value, CultureInfo.InvariantCulture));

        text = (node as XmlElement).GetAttribute("text");
        name = name.Replace("(Clone)", string.Empty);

        int parsedMode = 0;
        // A missing or non-numeric attribute leaves the mode at 0.
        int.TryParse((node as XmlElement).GetAttribute("edgeLightMode"), out parsedMode);
        edgeLightMode = parsedMode;
    }

    #endregion

    public virtual ESelectionType GetSelectionType()
    {
        return ESelectionType.BLOCKS;
    }

    public virtual Vector3 GetSnapPosition(RaycastHit rayhit)
    {
        // Returns the point half a unit out along the surface normal, which is the center of a
        // unit block resting on that face.
        return rayhit.point + rayhit.normal / 2f;
    }

    public void Explode()
    {
        // One random factor between 0.75 and 1.25 scales both the size and the lifetime of the
        // smoke, fire and flash bursts. The size is based on the largest local scale axis.
        float randomSize = Random.Range(0.75f, 1.25f);
        var effectParams = new ParticleSystem.EmitParams();
        effectParams.position = transform.position;
        effectParams.startSize = Utility.Max(transform.localScale) * randomSize;
        effectParams.startLifetime = randomSize;
        StaticFX.instance.smoke.Emit(effectParams, 1);
        StaticFX.instance.fire.Emit(effectParams, 1);
        StaticFX.instance.flash.Emit(effectParams, 1);

        float volume = this.volume;

        // Debris keeps spawning until each piece's size has used up the volume. A volume of 6
        // yields 3 or 4 pieces, and zero volume yields none.
        while (volume > 0)
        {
            float randomSize2 = Random.Range(1.5f, 2.5f);
            Vector3 spawn = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
            // Spawn points fall inside the part's own box, because ±0.5 in local space is mapped
            // through the transform.
            spawn = transform.TransformPoint(spawn * 0.5f);
            effectParams.position = spawn;
            effectParams.velocity = Random.insideUnitSphere * 3f;
            effectParams.startSize = randomSize2;
            // Debris reuses the burst's emit parameters, so it keeps the burst's start lifetime
            // and takes the part's color.
            effectParams.startColor = color;
            StaticFX.instance.bits.Emit(effectParams, 1);

            volume -= randomSize2;
        }
    }
}
