/*
 * Runs the star map and the warp between sectors as a single component that other code reaches
 * through static accessors backed by Game.starMap, which Awake assigns. Open and Close move
 * cameras, orbit input, cursor mask and route billboards between the world view and the map view,
 * and broadcast OnMapOpen or OnMapClose. Warp starts the WarpTo coroutine. It splits
 * Game.gameVars.warpDuration into three equal phases that ease the sun, lights, skybox, ships and
 * sector roots from the old sector to the new one, unloading the old sector after the first phase.
 * A world must be stored through SetWorld before Init loads the starting system and sector.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

/// <summary>
/// Awake writes itself into Game.starMap, so if several StarMap objects exist, the static accessors
/// use whichever one woke last.
/// </summary>
[DisallowMultipleComponent]
public class StarMap : MonoBehaviour
{
    // Map space's background
    [SerializeField, Header("Background")]
    private Sun _sun;
    /// <summary>
    /// FixedUpdate aims this light away from the sun's local offset every physics step.
    /// </summary>
    [SerializeField]
    private Light _worldLight;
    // Map space's UI
    [Header("UI")]
    public StarMapCursor cursor;
    /// <summary>
    /// warpTargeter gets the current localView and the warp destination. sectorIndicator is placed
    /// by LateUpdate when idle and by WarpTo while warping.
    /// </summary>
    public WarpTargeter warpTargeter;
    public RectTransform sectorIndicator;
    public MapSpaceIndicator mapSpaceIndicator;
    public AudioSource warpSound;
    // Warp effect instances that go with the sector we just left
    [Header("Warp FX")]
    public FX warpFX;
    public FX warpStartFX;
    public MeshRenderer warpDistortSphere;
    public FX warpFXAsteroid;
    public FX warpFXIcesteroid;
    /// <summary>
    /// Read through the static warping accessor. WarpTo refuses to start while this is true and
    /// clears it only after every arrival step has run.
    /// </summary>
    private bool _warping = false;
    /// <summary>
    /// Seconds since the current warp began. WarpTo resets it to zero and advances it by
    /// Time.deltaTime each frame, so phase ends are measured against it.
    /// </summary>
    private float _warpTime = 0.0f;
    /// <summary>
    /// warpTime divided by the total warp duration. It is not reset after a warp, so it keeps its
    /// last value, usually at or just above 1.
    /// </summary>
    private float _warpFrac = 0.0f;
    /// <summary>
    /// Eased form of warpFrac, computed as sin(pi/2 * warpFrac) squared: a fraction of 0.25 gives
    /// about 0.146, and 0.5 gives 0.5.
    /// </summary>
    private float _warpFracSin = 0.0f;
    // The world as a whole
    [Header("World")]
    [SerializeField]
    private World _world;
    /// <summary>
    /// WarpTo rotates these two roots each warp: the older previous root is destroyed, the current
    /// one becomes the previous one, and a new current root is created.
    /// </summary>
    private Transform sectorRoot_;
    private Transform prevSectorRoot_;
    /// <summary>
    /// _sector and _prevSector are swapped by WarpTo before its interpolation loops, so during a
    /// warp they hold the origin and the destination.
    /// </summary>
    [SerializeField]
    private Sector _sector;
    [SerializeField]
    private Sector _prevSector;
    [SerializeField]
    private SolarSystem _system;
    /// <summary>
    /// Set from outside. SystemWarp reads it, and WarpTo clears it when it finishes.
    /// </summary>
    [SerializeField]
    private Route _warpRoute;
    private bool _open = false;
    /// <summary>
    /// Horizontal plane whose distance the localView setter changes when the view scale switches.
    /// </summary>
    public Plane mapPlane = new Plane(Vector3.up, 0.0f);
    private bool _localView = true; // Scale of "world" vs. the galaxy of systems
    /// <summary>
    /// Peak value written to the distortion material's _Strength. It ramps up in the first warp
    /// phase, holds in the second and ramps down in the third.
    /// </summary>
    [SerializeField]
    private float maxDistortStrength = 0.04f;
    /// <summary>
    /// Peak rate, per second, at which the _NoiseTex offset scrolls upward during a warp.
    /// </summary>
    [SerializeField]
    private float maxSpeed = 2.0f;
    public bool canWarp = true;
    // Instance accessor
    public static StarMap instance
    {
        // Accessors below that use instance without a null check need Awake to have run. warping,
        // open, sector and sectorRoot return a default instead.
        get { return Game.starMap; }
    }
    // Background member accessors
    public static Sun sun
    {
        get { return instance._sun; }
        set { instance._sun = value; }
    }
    public static Light worldLight
    {
        get { return instance._worldLight; }
        set { instance._worldLight = value; }
    }
    // Transition from short-range world map to the whole galaxy!
    public static bool localView
    {
        get { return instance._localView; }
        set
        {
            // The value is also pushed to the warp targeter so its display follows the same scale.
            instance._localView = value;

            instance.warpTargeter.localView = value;

            if (!value)
            {
                // Galaxy view: zoom range runs from half to twice the world chunk size and starts
                // fully zoomed in. The plane passes through the origin, and the orbit offset is
                // left where it was.
                Cameras.mouseOrbitStarMap.distanceMin = WorldBuilder.constants.chunkSize * 0.5f;
                Cameras.mouseOrbitStarMap.distanceMax = WorldBuilder.constants.chunkSize * 2.0f;
                Cameras.mouseOrbitStarMap.distance = Cameras.mouseOrbitStarMap.distanceMin;
                Cameras.mouseOrbitStarMap.fovTarget = 45.0f;
                instance.mapPlane.distance = 0.0f;
                instance.mapPlane.normal = Vector3.up;
            }
            else
            {
                // Chained assignment: distanceMax and the current distance both become 20, so
                // local view opens fully zoomed out and centered on the current sector.
                Cameras.mouseOrbitStarMap.distance = Cameras.mouseOrbitStarMap.distanceMax = 20.0f;
                Cameras.mouseOrbitStarMap.distanceMin = 8.0f;
                Cameras.mouseOrbitStarMap.offset = sector.transform.position;
                Cameras.mouseOrbitStarMap.fovTarget = 20.0f;
                // The plane's distance is derived from the current system's height minus 0.5, and
                // the normal is reset to up in both branches.
                instance.mapPlane.distance = system.transform.position.y - 0.5f;
                instance.mapPlane.normal = Vector3.up;
            }
        }
    }

    // Warp state accessors. See Game.warping, Game.warpFrac
    public static bool warping
    {
        // Null-safe, so callers can query warp state before the map exists.
        get { if (instance == null) return false; return instance._warping; }
    }
    public static float warpTime
    {
        get { return instance._warpTime; }
    }
    public static float warpFrac
    {
        get { return instance._warpFrac; }
    }
    public static float warpFracSin
    {
        get { return instance._warpFracSin; }
    }
    // World info accessors
    public static World world
    {
        get { return instance._world; }
    }
    public static List<Sector> sectors
    {
        get { return world.sectors; }
    }
    public static List<Region> regions
    {
        get { return world.regions; }
    }
    public static List<SolarSystem> systems
    {
        get { return world.systems; }
    }
    public static List<Route> routes
    {
        get { return world.routes; }
    }
    // Sector info accessors
    public static Transform sectorRoot
    {
        // Unity's object truthiness makes this return null when the map is missing or destroyed,
        // not throw.
        get { return instance ? instance.sectorRoot_ : null; }
        set { instance.sectorRoot_ = value; }
    }
    public static Transform prevSectorRoot
    {
        get { return instance.prevSectorRoot_; }
        set { instance.prevSectorRoot_ = value; }
    }
    public static Sector sector
    {
        get { return instance ? instance._sector : null; }
    }
    public static Sector prevSector
    {
        get { return instance._prevSector; }
    }
    public static SolarSystem system
    {
        get { return instance._system; }
    }
    /// <summary>
    /// Instance property, unlike the other accessors. It is cleared at the end of WarpTo.
    /// </summary>
    public Route warpRoute
    {
        get { return _warpRoute; }
        set { _warpRoute = value; }
    }

    public static bool open { get {
            // Reports closed when no map instance exists, and setting the value is then ignored.
            if (instance == null) return false;
            return instance._open;
        }
        set {
            if (instance != null)
            {
                instance._open = value;
                // Disabling every system and sector component stops Unity from calling their
                // per-frame callbacks while the map is closed. Opening turns them all back on.
                instance.GetComponent<Canvas>().enabled = value;
                foreach (SolarSystem system in StarMap.world.systems)
                {
                    system.enabled = value;
                    foreach (Sector sector in system.sectors)
                    {
                        sector.enabled = value;
                    }
                }
            }
        }
    }

    void FixedUpdate()
    {
        // LookRotation of the negated local sun offset points the light's forward axis from the
        // sun toward its parent's origin.
        worldLight.transform.rotation = Quaternion.LookRotation(-sun.transform.localPosition,
                                                                Vector3.up);
        // Sync backdrop
        Game.library.shipLights.rotation = worldLight.transform.rotation;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // WarpTo positions the indicator itself while warping, so this only runs when idle.
        if (!warping && sectorIndicator && sector)
        {
            // A screen point with z at or below zero is behind the camera. The indicator is then
            // moved far off screen instead of being disabled.
            Vector3 pos = Cameras.starMap.WorldToScreenPoint(sector.transform.position);
            // Behind screen?
            if (pos.z > 0.0)
            {
                sectorIndicator.transform.position = pos;
            }
            else
            {
                sectorIndicator.transform.position = Vector3.one * 9999999.0f;
            }
        }
    }

    void Awake()
    {
        Game.starMap = this;
    }

    void Update()
    {
        // Move cursor.
        if (open)
        {
            // Close star map
            if (Input.GetKey(KeyCode.Escape))
                Close();
            
            // Position cursor.
            float speed = (localView ? 5.0f : 25.0f);
            if (Input.GetKey(KeyCode.LeftShift))
                speed *= 5.0f;
            // Camera forward and right are projected onto the horizontal plane, so panning keeps
            // the offset level whatever the camera pitch.
            Cameras.mouseOrbitStarMap.offset += Input.GetAxis("Pitch") * Vector3.ProjectOnPlane(Cameras.mouseOrbitStarMap.transform.forward, Vector3.up) * Time.deltaTime * speed;
            Cameras.mouseOrbitStarMap.offset += Input.GetAxis("Yaw") * Vector3.ProjectOnPlane(Cameras.mouseOrbitStarMap.transform.right, Vector3.up) * Time.deltaTime * speed;
        }

        // Abort warping
        if (Input.GetButtonDown("Cancel"))
        {
            // Clearing the player's warp target is how a pending warp is cancelled here. This
            // check runs even when the map is closed.
            Player.instance.warpTarget = null;
        }

        // Local vs. Galaxy Map
        if (Input.GetButtonDown("Toggle Local Map"))
        {
            // Goes through the localView setter, which reconfigures the map camera and plane.
            localView = !localView;
        }
    }

    /// <summary>
    /// Non-static wrappers around the static Open and Close, for callers that need an instance
    /// method on this component.
    /// </summary>
    public void OpenHelper()
    {
        Open();
    }

    public void CloseHelper()
    {
        Close();
    }

    public static void Open()
    {
        // Setting open below also enables the canvas and every system and sector component.
        instance.GetComponent<Canvas>().enabled = true;

        // Hide world, show galaxy cams.
        open = true;
        // Only one camera set is enabled at a time: Close reverses each of these steps.
        foreach (Camera cam in Cameras.instance.worldCams)
            cam.enabled = false;
        foreach (Camera cam in Cameras.instance.mapCams)
            cam.enabled = true;

        // Shift control of EventSystem to map.
        Cameras.mouseOrbit.receiveInput = false;
        // Orbit input is handed from the world camera to the map camera.
        Cameras.mouseOrbitStarMap.receiveInput = true;

        // Show map cursor, change mask so that everything goes to world GUIs.
        instance.cursor.enabled = true;
        // The shared cursor switches to the star map mask. Close restores defaultMask.
        Roots.instance.cursor.mask = Roots.instance.cursor.starMapMask;

        // Force fleet position re-assignment (temporary)
        if (instance.warpTargeter.target)
            instance.warpTargeter.target = instance.warpTargeter.target;

        // Call map open message
        Player.instance.BroadcastMessage("OnMapOpen");
        world.regionRoot.BroadcastMessage("OnMapOpen");

        // Enable route Billboards
        foreach (Billboard b in world.regionRoot.GetComponentsInChildren<Billboard>())
        {
            b.enabled = true;
        }

        // Stores a quarter of the minimum map distance: with local view's minimum of 8, this is 2.
        Cameras.mouseOrbitStarMap.lastDist = Cameras.mouseOrbitStarMap.distanceMin * 1.0f / 4.0f;
    }

    /// <summary>
    /// Mirror of Open. It undoes each step and sets the world orbit's lastDist to four times its
    /// maximum distance.
    /// </summary>
    public static void Close()
    {
        instance.GetComponent<Canvas>().enabled = false;
        
        // Show world, hide galaxy cams.
        open = false;
        foreach (Camera cam in Cameras.instance.worldCams)
            cam.enabled = true;
        foreach (Camera cam in Cameras.instance.mapCams)
            cam.enabled = false;
        // Shift control of EventSystem to world.
        Cameras.mouseOrbit.receiveInput = true;
        Cameras.mouseOrbitStarMap.receiveInput = false;

        // Hide map cursor, switch main cursor to be re-enabled.
        instance.cursor.enabled = false;
        Roots.instance.cursor.mask = Roots.instance.cursor.defaultMask;

        // Call map close message
        Player.instance.BroadcastMessage("OnMapClose");
        world.regionRoot.BroadcastMessage("OnMapClose");

        // Disable route Billboards
        foreach (Billboard b in world.regionRoot.GetComponentsInChildren<Billboard>())
        {
            b.enabled = false;
        }

        Cameras.mouseOrbit.lastDist = Cameras.mouseOrbit.distanceMax * 4.0f;
    }

    /// <summary>
    /// Picks the end of the route that is not the current sector: B when A is current, otherwise A.
    /// It only sets the player's warp target and does not start WarpTo itself.
    /// </summary>
    public void SystemWarp()
    {
        if (warpRoute)
        {
            Sector sector = warpRoute.A;
            if (sector == StarMap.sector)
                sector = warpRoute.B;
            Player.instance.warpTarget = sector;
        }
    }

    /// <summary>
    /// Started by name, so the coroutine runs on the map instance and can also be stopped by the
    /// name "WarpTo".
    /// </summary>
    public static void Warp(Sector nextSector)
    {
        instance.StartCoroutine("WarpTo", nextSector);
    }

    public IEnumerator WarpTo(Sector nextSector)
    {
        // Re-entrant calls during a warp and warps to the current sector end at once. nextSector
        // must be non-null, since its system is read next.
        if (StarMap.warping || StarMap.sector == nextSector)
            yield break;
        // Begin Warp ==================================================================================
        if (nextSector.system == StarMap.sector.system)
            Debug.Log("Beginning warp.");
        else
            Debug.Log("Beginning SYSTEM warp.");
            
        // The targeter, context menu and map-space indicator are switched to the destination
        // before any motion starts.
        warpTargeter.target = nextSector.transform;
        ContextMenu.target = null;
        mapSpaceIndicator.MoveTo(nextSector);

        // Resetting warpTime here is what the three phase loops measure against.
        StarMap.instance._warping = true;
        StarMap.instance._warpTime = 0.0f;

        float warpDuration = Game.gameVars.warpDuration;
        // Each phase lasts a third of the total: a 3-second warp ends its phases at warpTime 1, 2
        // and 3.
        float phaseDuration = warpDuration / 3.0f;

        // World moves toward player (world -> player)
        Vector3 playerToNextSector = Vector3.zero;
        // Within one system the travel vector runs between sector positions. Across systems it
        // runs from the current sector to the destination system's position. Both are converted to
        // world units by starMapToWorldScale.
        if (nextSector.system == system)
            playerToNextSector = (nextSector.transform.position - sector.transform.position) * Game.gameVars.starMapToWorldScale;
        else
            playerToNextSector = (nextSector.system.transform.position - sector.transform.position) * Game.gameVars.starMapToWorldScale;
        // The new sector root starts far along the travel direction, at warpDistance times 10
        // times the travel vector, and the third phase pulls it back to the origin.
        Vector3 newSectorPosn              = playerToNextSector * Game.gameVars.warpDistance * 10.0f;

        // Both dictionaries get the same keys, so endPosn[key] lookups in the loops always
        // succeed. The player ends at local zero and each ally at its fleetPos turned into the
        // player's orientation.
        Dictionary<Ship, Vec3> startPosn = new Dictionary<Ship, Vec3>(),
                                 endPosn = new Dictionary<Ship, Vec3>();
        startPosn[Player.playerShip] = new Vec3(Player.instance.transform.localPosition);
        endPosn[Player.playerShip] = new Vec3(Vector3.zero);
        foreach (Ship ship in Player.instance.allies)
        {
            startPosn[ship] = new Vec3(ship.transform.localPosition);
            endPosn[ship] = new Vec3(Player.instance.transform.TransformDirection(ship.controller.fleetPos) + endPosn[Player.playerShip].ToVector3());
        }

        // Create and init new root.
        if (prevSectorRoot)
        {
            Destroy(prevSectorRoot.gameObject);
        }
        prevSectorRoot = sectorRoot;
        prevSectorRoot.name = "Previous Sector";
        sectorRoot = new GameObject("Current Sector").transform;
        sectorRoot.position = newSectorPosn;

        // Sectors
        _prevSector = sector;
        _sector = nextSector;

        // Systems
        SolarSystem prevSystem = prevSector.system;
        _system = nextSector.system;

        // Suns (star + light)
        Sun startSun = sun;
        Vector3 startSunPos = startSun.transform.localPosition;
        // The departing sun is pushed back against the travel direction by 100 times the travel
        // vector.
        Vector3 endSunPos = startSun.transform.localPosition - playerToNextSector * 100.0f;
        Light startWorldLight = worldLight;
        float startWorldLightIntensity = worldLight.intensity;

        if (system != prevSystem)
        {
            // Only a warp into another system adds encounters to it and loads it.
            WorldBuilder.AddEncounters(nextSector.system); // lame but ok
            nextSector.system.Load();
        }

        // The arriving sun starts ahead along the travel direction, scaled by warpDistance, and in
        // a cross-system warp it eases to the negated local position of the destination sector.
        Vector3 sunEndPos = sun.transform.localPosition + playerToNextSector * Game.gameVars.warpDistance;
        Vector3 sectorEndPos = -nextSector.transform.localPosition;
        float endWorldLightIntensity = worldLight.intensity;

        // Warp departure FX
        prevSectorRoot.BroadcastMessage("OnPlayerWarpBegin", SendMessageOptions.DontRequireReceiver);
        Roots.instance.backgroundSystem.BroadcastMessage("OnPlayerWarpBegin", SendMessageOptions.DontRequireReceiver);
        StaticFX.instance.OnPlayerWarpBegin();
        // Trailing background effects are cleared now and rebuilt for the new sector by
        // InitBackgroundFX at arrival.
        Utility.DestroyChildren(Roots.instance.backgroundFX);
        warpFX.Play(false);
        warpFXAsteroid.Play(false);
        warpFXIcesteroid.Play(false);
        // Warp particles are turned to face against the direction of travel.
        warpFX.transform.rotation = Quaternion.LookRotation(-playerToNextSector);
        warpFXAsteroid.transform.rotation = Quaternion.LookRotation(-playerToNextSector);
        warpFXIcesteroid.transform.rotation = Quaternion.LookRotation(-playerToNextSector);
        Vector2 textureOffset = new Vector2(0.5f, 0.0f);
        warpDistortSphere.enabled = true;
        warpDistortSphere.material.SetTextureOffset("_NoiseTex", textureOffset);
        Cameras.mouseOrbit.Shake(1.0f);
        warpSound.Play();

        // Old: move towards player, new: move towards new sector
        Vector3 prevSectorVelocity = -playerToNextSector.normalized * 500.0f;

        // First half of warp. On the departing sector:
        for (float t = 0.0f; StarMap.warpTime < phaseDuration;)
        {
            // t measures time within this phase and drives the effect ramps, while warpTime
            // measures the whole warp and ends the loop.
            t += Time.deltaTime;
            StarMap.instance._warpTime += Time.deltaTime;
            StarMap.instance._warpFrac = StarMap.warpTime / warpDuration;
            StarMap.instance._warpFracSin = Mathf.Pow(Mathf.Sin(Mathf.PI / 2.0f * StarMap.warpFrac), 2.0f);

            // The indicator follows an eased point between the old and new sector positions on the
            // map.
            Vector3 curPosn = Vector3.Lerp(prevSector.transform.position, sector.transform.position, StarMap.warpFracSin);
            sectorIndicator.transform.position = Cameras.starMap.WorldToScreenPoint(curPosn);

            // Distortion strength, scroll speed and intensity ramp up from 0 over the phase.
            // Mathf.Lerp clamps its fraction, so t slightly overshooting the phase causes no
            // overshoot.
            warpDistortSphere.material.SetFloat("_Strength", Mathf.Lerp(0.0f, maxDistortStrength, t / phaseDuration));
            textureOffset += Vector2.up * Mathf.Lerp(0.0f, maxSpeed, t / phaseDuration) * Time.deltaTime;
            warpDistortSphere.material.SetTextureOffset("_NoiseTex", textureOffset);
            warpDistortSphere.material.SetFloat("_Intensity", Mathf.Lerp(0.0f, 16.0f, t / phaseDuration));

            SkyboxManager.Lerp(prevSector, sector, StarMap.warpFracSin);

            // System has changed.
            if (prevSystem != system)
            {
                // Cross-system: the old sun slides away and its light fades to 0, while the new
                // sun eases in from sunEndPos and its light rises to the intensity read after
                // loading.
                startSun.transform.localPosition = Vector3.Lerp(startSunPos, endSunPos, StarMap.warpFracSin);
                startWorldLight.intensity = Mathf.Lerp(startWorldLightIntensity, 0.0f, StarMap.warpFracSin);
                sun.transform.localPosition = Vector3.Lerp(sunEndPos, sectorEndPos, StarMap.warpFracSin);
                worldLight.intensity = Mathf.Lerp(0.0f, endWorldLightIntensity, StarMap.warpFracSin);

                warpFXAsteroid.enableEmission = false;
                warpFXIcesteroid.enableEmission = false;
                SkyboxManager.instance.targetDust = 0.0f;
                SkyboxManager.instance.targetIce = 0.0f;
            }
            // Same process, just lerping differently
            else
            {
                // Show FX if ring or star
                Orbit curOrbit = null;
                // Picks the first orbit whose range lies within 0.5 of the point's distance from
                // the star. At a distance of 3.3, an orbit of range 3.0 matches because 3.3 lies
                // within 2.5 to 3.5.
                Vector3 starToPosn = curPosn - system.transform.position;
                foreach (Orbit orbit in system.orbits)
                {
                    if (Utility.Between(starToPosn.magnitude, orbit.range - 0.5f, orbit.range + 0.5f))
                    {
                        curOrbit = orbit;
                        break;
                    }
                }
                if (curOrbit)
                {
                    // A Rock orbit shows asteroid particles and dust, an Ice orbit shows ice
                    // particles and ice, and any other type turns both off.
                    warpFXAsteroid.enableEmission = curOrbit.asteroidType == EAsteroidType.Rock;
                    warpFXIcesteroid.enableEmission = curOrbit.asteroidType == EAsteroidType.Ice;
                    SkyboxManager.instance.targetDust = (curOrbit.asteroidType == EAsteroidType.Rock) ? 1.0f : 0.0f;
                    SkyboxManager.instance.targetIce = (curOrbit.asteroidType == EAsteroidType.Ice) ? 1.0f : 0.0f;
                }
                else
                {
                    // With no matching orbit, emission stops but the skybox dust and ice targets
                    // keep their previous values.
                    warpFXAsteroid.enableEmission = false;
                    warpFXIcesteroid.enableEmission = false;
                }
                // The sun sits at the star's offset from the interpolated map point: when that
                // point is 2 units east of the star, the sun is 2 units west of the origin.
                sun.transform.localPosition = -(Vector3.Lerp(prevSector.transform.position, sector.transform.position, StarMap.warpFracSin) - system.transform.position);
            }

            foreach (KeyValuePair<Ship, Vec3> kvp in startPosn)
            {
                // Ships use the linear warpFrac, not the eased one, so they are only about a third
                // of the way to their end positions when this phase ends.
                kvp.Key.transform.localPosition = Vector3.Lerp(kvp.Value.ToVector3(), endPosn[kvp.Key].ToVector3(), StarMap.warpFrac);
            }

            // Only the departing root moves in this phase. It is destroyed right after the loop.
            prevSectorRoot.position += prevSectorVelocity * Time.deltaTime;
            prevSectorVelocity *= 1.2f;

            Cameras.mouseOrbit.Shake(0.1f);
            
            // Each iteration waits for the end of the frame, so one step runs per rendered frame.
            yield return new WaitForEndOfFrame();
        } // end first half of warp

        // "Arrived": hide previous sector
        prevSectorRoot.BroadcastMessage("OnPlayerWarpExit", SendMessageOptions.DontRequireReceiver);
        prevSector.Unload();
        Destroy(prevSectorRoot.gameObject);

        sector.StartCoroutine("Load");

        // Second half of warp. On the current sector:
        for (float t = 0.0f; StarMap.warpTime < 2.0f * phaseDuration;)
        {
            t += Time.deltaTime;
            StarMap.instance._warpTime += Time.deltaTime;
            StarMap.instance._warpFrac = StarMap.warpTime / warpDuration;
            StarMap.instance._warpFracSin = Mathf.Pow(Mathf.Sin(Mathf.PI / 2.0f * StarMap.warpFrac), 2.0f);

            Vector3 curPosn = Vector3.Lerp(prevSector.transform.position, sector.transform.position, StarMap.warpFracSin);
            sectorIndicator.transform.position = Cameras.starMap.WorldToScreenPoint(curPosn);

            // The middle phase holds every distortion value at its peak. The sun, skybox, orbit
            // effects and ship interpolation match the first phase.
            warpDistortSphere.material.SetFloat("_Strength", maxDistortStrength);
            textureOffset += Vector2.up * maxSpeed * Time.deltaTime;
            warpDistortSphere.material.SetTextureOffset("_NoiseTex", textureOffset);
            warpDistortSphere.material.SetFloat("_Intensity", 16.0f);

            SkyboxManager.Lerp(prevSector, sector, StarMap.warpFracSin);

            // System has changed.
            if (prevSystem != system)
            {
                startSun.transform.localPosition = Vector3.Lerp(startSunPos, endSunPos, StarMap.warpFracSin);
                startWorldLight.intensity = Mathf.Lerp(startWorldLightIntensity, 0.0f, StarMap.warpFracSin);
                sun.transform.localPosition = Vector3.Lerp(sunEndPos, sectorEndPos, StarMap.warpFracSin);
                worldLight.intensity = Mathf.Lerp(0.0f, endWorldLightIntensity, StarMap.warpFracSin);

                warpFXAsteroid.enableEmission = false;
                warpFXIcesteroid.enableEmission = false;
                SkyboxManager.instance.targetDust = 0.0f;
                SkyboxManager.instance.targetIce = 0.0f;
            }
            // Same process, just lerping differently
            else
            {
                // Show FX if ring or star
                Orbit curOrbit = null;
                Vector3 starToPosn = curPosn - system.transform.position;
                foreach (Orbit orbit in system.orbits)
                {
                    if (Utility.Between(starToPosn.magnitude, orbit.range - 0.5f, orbit.range + 0.5f))
                    {
                        curOrbit = orbit;
                        break;
                    }
                }
                if (curOrbit)
                {
                    warpFXAsteroid.enableEmission = curOrbit.asteroidType == EAsteroidType.Rock;
                    warpFXIcesteroid.enableEmission = curOrbit.asteroidType == EAsteroidType.Ice;
                    SkyboxManager.instance.targetDust = (curOrbit.asteroidType == EAsteroidType.Rock) ? 1.0f : 0.0f;
                    SkyboxManager.instance.targetIce = (curOrbit.asteroidType == EAsteroidType.Ice) ? 1.0f : 0.0f;
                }
                else
                {
                    warpFXAsteroid.enableEmission = false;
                    warpFXIcesteroid.enableEmission = false;
                }
                sun.transform.localPosition = -(Vector3.Lerp(prevSector.transform.position, sector.transform.position, StarMap.warpFracSin) - system.transform.position);
            }

            foreach (KeyValuePair<Ship, Vec3> kvp in startPosn)
            {
                kvp.Key.transform.localPosition = Vector3.Lerp(kvp.Value.ToVector3(), endPosn[kvp.Key].ToVector3(), StarMap.warpFrac);
            }

            Cameras.mouseOrbit.Shake(0.1f);
            
            yield return new WaitForEndOfFrame();
        } // end second half of warp

        // Arrival exit third half of warp. On the current sector:
        for (float t = 0.0f; StarMap.warpTime < 3.0f * phaseDuration;)
        {
            t += Time.deltaTime;
            StarMap.instance._warpTime += Time.deltaTime;
            StarMap.instance._warpFrac = StarMap.warpTime / warpDuration;
            StarMap.instance._warpFracSin = Mathf.Pow(Mathf.Sin(Mathf.PI / 2.0f * StarMap.warpFrac), 2.0f);

            Vector3 curPosn = Vector3.Lerp(prevSector.transform.position, sector.transform.position, StarMap.warpFracSin);
            sectorIndicator.transform.position = Cameras.starMap.WorldToScreenPoint(curPosn);

            // Final phase: strength, scroll speed and intensity ramp from their peaks down to 0 as
            // t goes from 0 to the phase length.
            warpDistortSphere.material.SetFloat("_Strength", Mathf.Lerp(0.0f, maxDistortStrength, 1.0f - t / phaseDuration));
            textureOffset += Vector2.up * Mathf.Lerp(maxSpeed, 0.0f, t / phaseDuration) * Time.deltaTime;
            warpDistortSphere.material.SetTextureOffset("_NoiseTex", textureOffset);
            warpDistortSphere.material.SetFloat("_Intensity", Mathf.Lerp(16.0f, 0.0f, t / phaseDuration));

            SkyboxManager.Lerp(prevSector, sector, StarMap.warpFracSin);

            // System has changed.
            if (prevSystem != system)
            {
                startSun.transform.localPosition = Vector3.Lerp(startSunPos, endSunPos, StarMap.warpFracSin);
                startWorldLight.intensity = Mathf.Lerp(startWorldLightIntensity, 0.0f, StarMap.warpFracSin);
                sun.transform.localPosition = Vector3.Lerp(sunEndPos, sectorEndPos, StarMap.warpFracSin);
                worldLight.intensity = Mathf.Lerp(0.0f, endWorldLightIntensity, StarMap.warpFracSin);

                warpFXAsteroid.enableEmission = false;
                warpFXIcesteroid.enableEmission = false;
                SkyboxManager.instance.targetDust = 0.0f;
                SkyboxManager.instance.targetIce = 0.0f;
            }
            // Same process, just lerping differently
            else
            {
                // Show FX if ring or star
                Orbit curOrbit = null;
                Vector3 starToPosn = curPosn - system.transform.position;
                foreach (Orbit orbit in system.orbits)
                {
                    if (Utility.Between(starToPosn.magnitude, orbit.range - 0.5f, orbit.range + 0.5f))
                    {
                        curOrbit = orbit;
                        break;
                    }
                }
                if (curOrbit)
                {
                    warpFXAsteroid.enableEmission = curOrbit.asteroidType == EAsteroidType.Rock;
                    warpFXIcesteroid.enableEmission = curOrbit.asteroidType == EAsteroidType.Ice;
                    SkyboxManager.instance.targetDust = (curOrbit.asteroidType == EAsteroidType.Rock) ? 1.0f : 0.0f;
                    SkyboxManager.instance.targetIce = (curOrbit.asteroidType == EAsteroidType.Ice) ? 1.0f : 0.0f;
                }
                else
                {
                    warpFXAsteroid.enableEmission = false;
                    warpFXIcesteroid.enableEmission = false;
                }
                sun.transform.localPosition = -(Vector3.Lerp(prevSector.transform.position, sector.transform.position, StarMap.warpFracSin) - system.transform.position);

            }

            // Position ships.
            foreach (KeyValuePair<Ship, Vec3> kvp in startPosn)
            {
                kvp.Key.transform.localPosition = Vector3.Lerp(kvp.Value.ToVector3(), endPosn[kvp.Key].ToVector3(), StarMap.warpFrac);
            }

            // Dampen sector-centering spin.
            float sinWithDamping = Mathf.Pow(Mathf.Sin(Mathf.PI / 2.0f * t / phaseDuration), 0.05f);
            sectorRoot.position = Vector3.Lerp(newSectorPosn, Vector3.zero, sinWithDamping);
            
            Cameras.mouseOrbit.Shake(0.1f);
            
            yield return new WaitForEndOfFrame();
        }

        // Snap sun, sector and ships to their final positions.
        sun.transform.localPosition = -sector.transform.localPosition * Game.gameVars.starMapToWorldScale;
        sectorRoot.position = Vector3.zero;
        foreach (KeyValuePair<Ship, Vec3> kvp in startPosn)
        {
            // Ships are snapped to their targets, so the final pose does not depend on the
            // fraction reached on the last frame.
            kvp.Key.transform.localPosition = endPosn[kvp.Key].ToVector3();
        }

        // Send Exit messages after final move.
        if (prevSector.system != nextSector.system)
        {
            // Cross-system only: the old sun is destroyed and its system unloaded. It stays on the
            // map only while the warp targeter still points at that system.
            Destroy(startSun.gameObject);
            prevSector.system.Unload();
            if (warpTargeter.system != prevSector.system)
            {
                prevSector.system.UnloadFromMap();
            }
        }
        // Arrival messages are sent after the final snap, so handlers see final positions. Player
        // and allies use the default option, which expects a receiver.
        sectorRoot.BroadcastMessage("OnPlayerWarpExit", SendMessageOptions.DontRequireReceiver);
        sector.BroadcastMessage("OnPlayerWarpExit", SendMessageOptions.DontRequireReceiver);
        Roots.instance.backgroundSystem.BroadcastMessage("OnPlayerWarpExit", SendMessageOptions.DontRequireReceiver);
        Player.instance.BroadcastMessage("OnPlayerWarpExit");
        foreach (Ship ally in Player.instance.allies)
            ally.BroadcastMessage("OnPlayerWarpExit");

        // Every warp counts as a jump, and only warps into another system count as system jumps.
        Player.playerFaction.nbJumps++;
        if (system != prevSystem)
            Player.playerFaction.nbSystemJumps++;
        
        // The new system is simulated on arrival, and a station encounter the player has, if any,
        // simulates its missions.
        world.Simulate(system);
        if (Player.stationEncounter)
            Player.stationEncounter.SimulateMissions();

        // Warp arrival FX
        InitBackgroundFX();
        warpDistortSphere.enabled = false;
        Player.ui.sectorIntroPanel.Play(); // display new system on arrival
        Cameras.mouseOrbit.Shake(1.0f); // mostly to make sure the sector fades away quickly.
        // warping becomes false only after all arrival work, so code that checks warping never
        // sees a half-finished arrival.
        StarMap.instance._warping = false;
        warpRoute = null;
    }

    /// <summary>
    /// Rebuilds trailing particles from the current sector's orbit type, so sector and system must
    /// already point at the destination.
    /// </summary>
    public void InitBackgroundFX()
    {
        // Removal
        Utility.DestroyChildren(Roots.instance.backgroundFX);
        // Mock new ones.
        if (sector.orbit.asteroidType == EAsteroidType.None)
        {
            // With no asteroid type, the effect comes from the system's sun prefab, and nothing is
            // spawned when that prefab has none.
            if (system.sunPrefab.backgroundFX)
            {
                ClampedParticleSystem cps = Object.Instantiate(system.sunPrefab.backgroundFX);
                cps.transform.SetParent(Roots.instance.backgroundFX);
                // Each spawned effect is parented, reset to local identity, then shifted by its
                // own offset. Asteroid types other than None, Rock and Ice spawn nothing.
                Utility.ResetCoordinates(cps.transform);
                cps.transform.localPosition = cps.offset;
            }
        }
        else if (sector.orbit.asteroidType == EAsteroidType.Rock)
        {
            ClampedParticleSystem cps = Object.Instantiate(WorldBuilder.prefabs.rockFX);
            cps.transform.SetParent(Roots.instance.backgroundFX);
            Utility.ResetCoordinates(cps.transform);
            cps.transform.localPosition = cps.offset;
        }
        else if (sector.orbit.asteroidType == EAsteroidType.Ice)
        {
            // Ice orbits get two effects: ice dust and ice.
            ClampedParticleSystem cps = Object.Instantiate(WorldBuilder.prefabs.iceDustFX);
            cps.transform.SetParent(Roots.instance.backgroundFX);
            Utility.ResetCoordinates(cps.transform);
            cps.transform.localPosition = cps.offset;

            cps = Object.Instantiate(WorldBuilder.prefabs.iceFX);
            cps.transform.SetParent(Roots.instance.backgroundFX);
            Utility.ResetCoordinates(cps.transform);
            cps.transform.localPosition = cps.offset;
        }
    }

    // Called by new game process, after creating the world.
    // Sets initial world pos and initial sector index.
    public void SetWorld(World w)
    {
        // Stores the reference only. Positioning and sector setup happen in Init.
        _world = w;
    }
    // Called by load game process: the world comes from a .world file.
    public void SetWorld(World w, string path)
    {
        _world = w;
        // When no world is passed, it is built from the XML file at path, and the stored world
        // stays null until SetLoadedWorld finishes. When a world is passed, path is ignored.
        if (!w)
        {
            XmlDocument doc = new XmlDocument();
            // XmlDocument.Load throws if the file is missing or is not well-formed XML.
            doc.Load(path);
            WorldBuilder.Load(doc);
            StartCoroutine("SetLoadedWorld");
        }
    }
    IEnumerator SetLoadedWorld()
    {
        // Polls once per frame until the builder reports done, then stores the world it created.
        while (!WorldBuilder.instance.done)
            yield return null;
        SetWorld(WorldBuilder.GetCreatedWorld());
    }
    public static Sector GetSector(string fullName)
    {
        // Linear search that returns the first sector with a matching full name, or null if none
        // matches.
        return sectors.Find(x => x.fullName == fullName);
    }
    public void Init(Sector startSector, bool newGame = false)
    {
        // Re-enables the component in case it was disabled before the world existed.
        enabled = true;

        // New Game = start at Sol. Otherwise, load game.
        _sector = startSector;
        // _sector and _system must be set before the localView setter at the end, which reads
        // both.
        _system = sector.system;

        // Create sector root and sun.
        sectorRoot = new GameObject("Current Sector").transform;

        if (newGame)
        {
            // Player doesn't start with pirate hell at their doorstep.
            sector.stayClear = true;

            // Special case: does the system have a neutral hub?
            bool foundHub = false;
            // Places one neutral hub encounter on the first sector of the start system other than
            // the start sector. A system with only the start sector gets none.
            for (int idx = 0; idx < system.sectors.Count; idx++)
            {
                Sector other = system.sectors[idx];
                if (other == sector)
                    continue;
                if (!foundHub)
                {
                    NeutralHubEncounter hub = Object.Instantiate(WorldBuilder.mapPrefabs.hubEncounter);
                    hub.Randomize();
                    hub.transform.SetParent(other.transform);
                    Utility.ResetCoordinates(hub.transform);
                    foundHub = true;
                }
            }

            // New games add encounters to the starting system and simulate it once. Loaded games
            // skip both.
            WorldBuilder.AddEncounters(system);

            world.Simulate(system);
        }

        // Starry background
        SkyboxManager.instance.nebulaOffset = startSector.transform.position;
        // The skybox targets come from the region's nebula settings, with the ambient color taken
        // from the nebula's front color.
        SkyboxManager.instance.targetNebulaFrequency = startSector.system.region.nebulaFrequency;
        SkyboxManager.instance.targetNebulaBack = startSector.system.region.nebulaColor.back;
        SkyboxManager.instance.targetNebulaFront = startSector.system.region.nebulaColor.front;
        SkyboxManager.instance.targetAmbientColor = startSector.system.region.nebulaColor.front;
        // Rock orbits target full dust and Ice orbits full ice. Other types set both to 0.
        SkyboxManager.instance.targetDust = (startSector.orbit.asteroidType == EAsteroidType.Rock) ? 1.0f : 0.0f;
        SkyboxManager.instance.targetIce = (startSector.orbit.asteroidType == EAsteroidType.Ice) ? 1.0f : 0.0f;

        // FX that trail
        InitBackgroundFX();

        // Loads the system in both world and map, then starts the sector's Load coroutine on the
        // sector itself.
        system.Load();
        system.LoadInMap();
        sector.StartCoroutine("Load");

        // Moving everything around.
        Cameras.mouseOrbitStarMap.target = startSector.world.transform;
        warpTargeter.target = startSector.transform;

        // Gravity everywhere
        Physics.gravity = (sector.transform.position - sun.transform.position).normalized * system.sunPrefab.gravityModifier;

        // Starting system
        Player.ui.sectorIntroPanel.Play(); // Display only when arrived at the sector from warp/start.

        // Goes through the setter, which sets the local camera range, centers the orbit on the
        // current sector and sets the map plane.
        localView = true;
    }
}
