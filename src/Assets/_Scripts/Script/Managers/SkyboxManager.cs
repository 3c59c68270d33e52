/*
 * Eases the scene's ambient light, the background nebula's colours and frequency, and three camera
 * overlay alphas toward target values each frame, so sector changes fade instead of jumping.
 * Callers set targets through the properties or SetTarget; Lerp blends two sectors' region
 * settings by a factor and passes them to SetTarget. Targets are clamped or reshaped on
 * assignment, and Update moves each current value by at most its speed times the frame time.
 */
using UnityEngine;

/// <summary>
/// Globally accessed singleton (see Game.cs) to manage the skybox properties and overlays.
/// Allows you to manage the properties independently of changing Sectors.
/// Contains transition rates for creating smooth transitions between nebula colors, clouds colors etc, to prevent instant jumps
/// </summary>
public class SkyboxManager : MonoBehaviour
{
    /// <summary>
    /// Resolves to the manager Game holds, not to a copy stored in this class.
    /// </summary>
    public static SkyboxManager instance
    {
        get
        {
            return Game.skyboxManager;
        }
    }

    [SerializeField]
    private Color _tgtAmbCol;
    [SerializeField]
    private float _tgtDust = 0;
    [SerializeField]
    private float _tgtIce = 0;
    [SerializeField]
    private float _tgtBlack = 0;
    /// <summary>
    /// Created on first use by the nebula property.
    /// </summary>
    private Nebula _nebula;

    public Color targetNebulaFront;
    public Color targetNebulaBack;
    public float targetNebulaFrequency;

    public float transitionSpeed = 0.1f;
    public float dustTransitionSpeed = 0.1f;

    public Color targetAmbientColor
    {
        get
        {
            return _tgtAmbCol;
        }
        set
        {
            // Only the hue survives: saturation is fixed at 0.5 and brightness at 0.25, so pure
            // red becomes a dark, muted red.
            HSBColor col = new HSBColor(value);
            col.s = 0.5f;
            col.b = 0.25f;
            _tgtAmbCol = col.ToColor();
        }
    }

    public float targetDust
    {
        get
        {
            return _tgtDust;
        }
        set
        {
            // Overlay alpha target kept within 0 to 0.15, e.g. 0.4 is stored as 0.15.
            _tgtDust = Mathf.Clamp(value, 0f, 0.15f);
        }
    }

    public float targetIce
    {
        get
        {
            return _tgtIce;
        }
        set
        {
            _tgtIce = Mathf.Clamp(value, 0f, 0.15f);
        }
    }

    public float targetBlack
    {
        get
        {
            return _tgtBlack;
        }
        set
        {
            _tgtBlack = Mathf.Clamp(value, 0f, 1f);
        }
    }

    // unless  in a region, global nebula object
    public Nebula nebula
    {
        get
        {
            // Created on first access under the background system at its origin, starting from the
            // current target colours.
            if (!_nebula)
            {
                _nebula = Instantiate(WorldBuilder.prefabs.nebula);
                _nebula.transform.SetParent(Roots.instance.backgroundSystem);
                _nebula.transform.localPosition = Vector3.zero;
                _nebula.frontColor = targetNebulaFront;
                _nebula.backColor = targetNebulaBack;
            }
            return _nebula;
        }
    }

    public Vector3 nebulaOffset
    {
        get
        {
            return nebula.offset;
        }
        set
        {
            nebula.offset = value;
        }
    }

    private void Update()
    {
        // MoveTowards steps at most transitionSpeed * deltaTime per frame; at 0.1 and 60 fps a
        // step is about 0.0017, so a full change of 1 takes about ten seconds.
        RenderSettings.ambientLight = Vector4.MoveTowards(RenderSettings.ambientLight, targetAmbientColor, transitionSpeed * Time.deltaTime);
        nebula.backColor = Vector4.MoveTowards(nebula.backColor, targetNebulaBack, transitionSpeed * Time.deltaTime);
        nebula.frontColor = Vector4.MoveTowards(nebula.frontColor, targetNebulaFront, transitionSpeed * Time.deltaTime);
        nebula.frequency = Mathf.MoveTowards(nebula.frequency, targetNebulaFrequency, transitionSpeed * Time.deltaTime);

        // Each overlay is optional, and only the alpha of its _TintColor changes, at
        // dustTransitionSpeed.
        if (Cameras.instance.dustoverlay)
        {
            Color col = Cameras.instance.dustoverlay.material.GetColor("_TintColor");
            col.a = Mathf.MoveTowards(col.a, targetDust, dustTransitionSpeed * Time.deltaTime);
            Cameras.instance.dustoverlay.material.SetColor("_TintColor", col);
        }
        if (Cameras.instance.iceoverlay)
        {
            Color col = Cameras.instance.iceoverlay.material.GetColor("_TintColor");
            col.a = Mathf.MoveTowards(col.a, targetIce, dustTransitionSpeed * Time.deltaTime);
            Cameras.instance.iceoverlay.material.SetColor("_TintColor", col);
        }
        if (Cameras.instance.blackoverlay)
        {
            Color col = Cameras.instance.blackoverlay.material.GetColor("_TintColor");
            col.a = Mathf.MoveTowards(col.a, targetBlack, dustTransitionSpeed * Time.deltaTime);
            Cameras.instance.blackoverlay.material.SetColor("_TintColor", col);
        }
    }

    public static void SetTarget(Color back, Color front, Color ambient, float freq, Vector3 pos)
    {
        instance.targetNebulaBack = back;
        instance.targetNebulaFront = front;
        instance.targetAmbientColor = ambient;
        instance.targetNebulaFrequency = freq;
        // The offset is applied at once, not eased, scaled by 0.01, e.g. a sector at (200,0,-100)
        // gives (2,0,-1).
        instance.nebulaOffset = pos * 0.01f;
    }

    /// <summary>
    /// Blend between region asset settings
    /// </summary>
    /// <param name="src"></param>
    /// <param name="tgt"></param>
    /// <param name="t"></param>
    public static void Lerp(Sector src, Sector tgt, float t)
    {
        // t = 0 gives the source sector's settings and t = 1 the target's; the ambient target is
        // blended from the regions' front nebula colours and then reduced to its hue by
        // targetAmbientColor.
        SetTarget(Color.Lerp(src.system.region.nebulaColor.back, tgt.system.region.nebulaColor.back, t)
            , Color.Lerp(src.system.region.nebulaColor.front, tgt.system.region.nebulaColor.front, t)
            , Color.Lerp(src.system.region.nebulaColor.front, tgt.system.region.nebulaColor.front, t)
            , Mathf.Lerp(src.system.region.nebulaFrequency, tgt.system.region.nebulaFrequency, t)
            , Vector3.Lerp(src.transform.position, tgt.transform.position, t));
    }
}
