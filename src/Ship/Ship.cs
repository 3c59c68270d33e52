/*
 * Runs one assembled ship or station as a Unity component. It tracks the ship's parts, turrets,
 * engines and subsystems, derives size, mass, category, speed and crew limits from them, and
 * steers its own rigidbody in every physics step. UpdateFull recomputes the derived figures after
 * editing, loading and station conversion, so getters that read cost, volume, category or turret
 * counts see values from the last such call. State changes go through the shipState setter, which
 * toggles collisions or engines, or starts the death sequence that ends in OnExplode. Ships are
 * saved to and rebuilt from XML, and each enabled ship is added to the shared allShips list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

/// <summary>
/// Only one per GameObject is allowed; the lazily fetched controller is looked up on this same
/// object.
/// </summary>
[DisallowMultipleComponent]
public class Ship : MonoBehaviour {

    /// <summary>
    /// Shared registry of ships: OnEnable adds this ship once and OnDisable removes it, so disabled
    /// ships are not listed.
    /// </summary>
    public static List<Ship> allShips = new List<Ship>();

    public string description = string.Empty;

    //use properties to protect components in case of lazy getting
    private ShipController _controller;
    /// <summary>
    /// Fetched on first use and cached; Unity's bool test is false for a destroyed component, which
    /// makes the getter look the component up again.
    /// </summary>
    public ShipController controller {
        get {
            if (!_controller) _controller = GetComponent<ShipController>();
            return _controller;
        }
    }

    private StatBonus _statBonus;
    public StatBonus statBonus {
        get {
            // Adds a StatBonus if the object has none, so multipliers such as engineForce, ramDmg
            // and rotationSpeed can be read straight away.
            if (!_statBonus) _statBonus = Utility.GetOrAddComponent<StatBonus>(this);
            return _statBonus;
        }
    }

    private Rigidbody _body;
    /// <summary>
    /// Stations have no rigidbody, so this returns null for them and callers that test body skip
    /// their physics work; for ships a missing Rigidbody is added on first access.
    /// </summary>
    public Rigidbody body {
        get {
            if (isStation) return null;
            if (!_body) _body = Utility.GetOrAddComponent<Rigidbody>(this);
            return _body;
        }
    }

    private Widget _widget;   //the top rt widget shown when targeted only
    public Widget widget {
        get {
            return _widget;
        }
    }

    [Header("Parts")]
    public List<ShipPart> allParts = new List<ShipPart>();
    public List<ShipPart> hullParts = new List<ShipPart>();
    public List<Engine> engines = new List<Engine>();
		public List<Upgrade> upgrades = new List<Upgrade>();
		public List<TurretPart> turrets = new List<TurretPart>();
    public List<TurretGroup> turretGroups = new List<TurretGroup>();
    public List<Subsystem> subsystems = new List<Subsystem>();
    /// <summary>
    /// Five fixed slots for extra subsystems; an empty slot holds null, and Equip fills only empty
    /// slots.
    /// </summary>
    public Subsystem[] optionalSubsystems = new Subsystem[5];
    public HashSet<Subsystem> subsystemRepairList = new HashSet<Subsystem>();

    /// <summary>
    /// Creates an empty group under turretRoot, points it back at this ship and appends it, so its
    /// index in turretGroups is the index that LoadFromXml passes to TurretPart.AttachTo.
    /// </summary>
    public TurretGroup AddTurretGroup() {
        TurretGroup tg = new GameObject("Turret Group").AddComponent<TurretGroup>();
        tg.transform.SetParent(turretRoot);
        Utility.ResetCoordinates(tg.transform);
        tg.ship = this;
        turretGroups.Add(tg);
        return tg;
    }

    /// <summary>
    /// Returns a new list with the fixed subsystems first, then the filled optional slots in slot
    /// order; empty slots are skipped.
    /// </summary>
    public List<Subsystem> GetAllSubsystems() {
        List<Subsystem> ss = new List<Subsystem>();
        foreach (Subsystem s in subsystems) {
            ss.Add(s);
        }
        for (int i = 0; i < optionalSubsystems.Length; i++) {
            if (optionalSubsystems[i]) {
                ss.Add(optionalSubsystems[i]);
            }
        }
        return ss;
    }

    /// <summary>
    /// Upgrades are matched by name, so each prefab is applied once. The instance takes the
    /// prefab's name instead of the "(Clone)" name Instantiate gives it, so RemoveUpgrade and
    /// HasUpgrade can find it by name later.
    /// </summary>
    public void AddUpgrade(Upgrade prefab) {
        if (HasUpgrade(prefab)) {
            Debug.LogWarning(prefab);
            return;
        }
        Upgrade upgrade = Instantiate(prefab);
        upgrade.name = prefab.name;
        upgrade.transform.SetParent(subsystemRoot);
        Utility.ResetCoordinates(upgrade.transform);
        upgrade.Apply(this);
        upgrades.Add(upgrade);
    }

    /// <summary>
    /// Finds the applied copy by the prefab's name and reverts its effect on the ship before
    /// destroying it; when nothing matches it only logs.
    /// </summary>
    public void RemoveUpgrade(Upgrade prefab) {
        Upgrade upgrade = upgrades.Find(x => x.name == prefab.name);
        if (upgrade) {
            upgrade.Revert(this);
            upgrades.Remove(upgrade);
            Destroy(upgrade.gameObject);
        }
        else {
            Debug.Log(prefab);
        }
    }

    public bool HasUpgrade(Upgrade prefab) {
        Upgrade upgradeInList = upgrades.Find(x => x.name == prefab.name);
        return upgradeInList != null;
    }

    #region Crew
    /// <summary>
    /// crew is the active count and recoverableCrew is the ceiling HealCrew can restore to; if
    /// recoverableCrew is at least crew before any method below runs, it still is afterwards.
    /// </summary>
    [Header("Crew")]
    [SerializeField]
    private int crew = 1;

    [SerializeField]
    private int recoverableCrew = 1;

    public int GetCrew() {
        return crew;
    }

    public int GetRecoverableCrew() {
        return recoverableCrew;
    }

    /// <summary>
    /// Position of crew between minCrew and maxCrew as a fraction: with minCrew 5 and maxCrew 35,
    /// 11 crew gives (11 - 5) / 30 = 0.2. The value goes negative below minCrew.
    /// </summary>
    public float crewPercent {
        get { return (float)(crew - minCrew) / (maxCrew - minCrew); }
    }

    public float recoverableCrewPercent {
        get { return (float)(recoverableCrew - minCrew) / (maxCrew - minCrew); }
    }

    /// <summary>
    /// Adds c crew, capped at maxCrew, and returns the number that did not fit: with maxCrew 35,
    /// crew 30 and c 10, crew becomes 35 and 5 is returned. It also raises recoverableCrew to at
    /// least crew, returns an Empty ship to Idle once crew exceeds minCrew, and writes a combat log
    /// line for the player ship.
    /// </summary>
    public int AddCrew(int c) {
        int prev = GetCrew();
        int overflow = Mathf.Max(0, crew + c - maxCrew);

        crew = Mathf.Min(maxCrew, crew + c);
        recoverableCrew = Mathf.Max(crew, GetRecoverableCrew());

        if (crew > minCrew && shipState == EShipState.Empty) {
            shipState = EShipState.Idle; //recover from Empty to Idle state.
        }

        if (Roots.instance.logEntries && this == Player.playerShip) {
            CombatLogEntry entry = Instantiate(Game.library.combatLogEntry);
            entry.transform.SetParent(Roots.instance.logEntries);
            entry.transform.SetAsFirstSibling();
            entry.Init("Gained <b>" + Mathf.Abs(crew - prev) + "</b> crew");
        }
        return overflow;
    }

    /// <summary>
    /// Lowers crew and recoverableCrew by the same amount, each floored at 0, so these losses
    /// cannot be healed back; returns the crew left.
    /// </summary>
    public int RemoveCrew(int dmg) {
        int prev = crew;
        recoverableCrew = Mathf.Max(0, recoverableCrew - dmg);
        crew = Mathf.Max(0, crew - dmg);
        if (Roots.instance.logEntries && this == Player.playerShip) {
            CombatLogEntry entry = Instantiate(Game.library.combatLogEntry);
            entry.transform.SetParent(Roots.instance.logEntries);
            entry.transform.SetAsFirstSibling();
            entry.Init("Removed <b>" + Mathf.Abs(prev - crew) + "</b> crew");
        }
        return crew;
    }

    /// <summary>
    /// Does nothing on ships that are not emptyable. With crewCanIncapacitate, recoverableCrew
    /// drops by only a third of dmg (at least 1) and never below crew: crew 20, recoverable 20 and
    /// dmg 9 give crew 11 and recoverable max(11, 20 - 3) = 17, so 6 can be healed later. Without
    /// it every loss is permanent. Returns the crew left.
    /// </summary>
    public int DamageCrew(int dmg) {
        if (emptyable) {
            int prev = crew;

            crew = Mathf.Max(0, crew - dmg);

            if (crewCanIncapacitate) {
                recoverableCrew = Mathf.Max(crew, recoverableCrew - Mathf.Max(1, Mathf.RoundToInt(dmg * 0.33f)));
            }
            else {
                recoverableCrew = crew;
            }

            if (dmg > 0 && Roots.instance.logEntries && this == Player.playerShip) {
                CombatLogEntry entry = Instantiate(Game.library.combatLogEntry);
                entry.transform.SetParent(Roots.instance.logEntries);
                entry.transform.SetAsFirstSibling();
                entry.Init("<b>" + Mathf.Abs(prev - crew) + "</b> crew incapacitated");
            }
        }
        return crew;
    }

    /// <summary>
    /// Sets crew directly, capped at maxCrew, and raises recoverableCrew if needed; it writes no
    /// log entry and does not leave the Empty state.
    /// </summary>
    public void SetCrew(int cr) {
        crew = Mathf.Min(maxCrew, cr);
        recoverableCrew = Mathf.Max(recoverableCrew, crew);
    }

    public void SetRecoverableCrew(int cr) {
        recoverableCrew = Mathf.Max(crew, cr);
    }

    /// <summary>
    /// Crew heals only up to recoverableCrew; the log line is written only when the count actually
    /// changed.
    /// </summary>
    public void HealCrew(int heal) {
        int prev = GetCrew();
        crew = Mathf.Min(recoverableCrew, crew + heal);
        if (Roots.instance.logEntries && this == Player.playerShip) {
            if (prev - crew != 0) {
                CombatLogEntry entry = Instantiate(Game.library.combatLogEntry);
                entry.transform.SetParent(Roots.instance.logEntries);
                entry.transform.SetAsFirstSibling();
                entry.Init("Healed <b>" + Mathf.Abs(prev - crew) + "</b> crew");
            }
        }
    }
    #endregion

    /// <summary>
    /// Read by DamageCrew to choose between temporary and permanent crew loss.
    /// </summary>
    public bool crewCanIncapacitate = true;

    /// <summary>
    /// _thrustFactor is the throttle, exposed as maxSpeedFactor and clamped there to -0.1 through
    /// 1; it scales maxSpeedRequested.
    /// </summary>
    [Header("Items")]
    [Range(-0.1f, 1.0f)]
    [SerializeField]
    private float _thrustFactor = 1.0f;

    /// <summary>
    /// Engine look and on/off state live on engineCore; without one these fall back to white, hue 1
    /// and inactive, and setting enginesActive has no effect.
    /// </summary>
    public Color engineColor {
        get { return engineCore ? engineCore.engineColor : Color.white;  }
    }

    public float engineHue {
        get { return engineCore ? engineCore.engineHue : 1.0f; }
    }

    public bool enginesActive {
        get { return engineCore ? engineCore.enginesActive : false; }
        set { if (engineCore) engineCore.enginesActive = value; }
    }

    #region  State
    [Header("State Variables")]
    [SerializeField]
    private EShipState _state;

    /// <summary>
    /// Every state change passes through here. Once the state is Dying the setter returns early, so
    /// no later state applies and DeathAnim starts only on the first switch to Dying. Idle turns
    /// collisions on, Editing and Warping turn them off, and Empty stops the engines; the new value
    /// is stored after these side effects.
    /// </summary>
    public EShipState shipState {
        get { return _state; }
        set {
            if (_state == EShipState.Dying) {
                return; //do NOT send ship out of death state
            }
            switch (value) {
                case EShipState.Idle:
                    collision = true;
                    break;
                case EShipState.Editing:
                    collision = false; // turn off collisions when parking
                    break;
                case EShipState.Dying:
                    StartCoroutine(DeathAnim());
                    break;
                case EShipState.Empty:
                    enginesActive = false;
                    break;
                case EShipState.Warping:
                    collision = false;
                    break;
            }

            _state = value;
        }
    }

    public bool isStation = false;
    #endregion

    public bool salvageable = true;
    public bool killable = true;
    public bool captureable = true;
    public bool selectable = true;
    public bool emptyable = true;
    public bool targetable = true;
    public float explodeDelay = 1.0f;
    /// <summary>
    /// Write-only switch. For ships, false makes the rigidbody kinematic and turns interpolation
    /// off with it; hull parts are moved between layers through SetLayer in every case, stations
    /// included.
    /// </summary>
    public bool collision {
        set {
            if (body) {
                body.isKinematic = !value;
                body.interpolation = value ? RigidbodyInterpolation.Interpolate : RigidbodyInterpolation.None;
            }

            foreach (ShipPart p in hullParts) {
                p.SetLayer(ShipPart.SHIP_LAYER, value);
            }
        }
    }
    /// <summary>
    /// Cost, volume, firepower, turret counts, category and weapon slot use are set by UpdateHull
    /// and UpdateTurrets and keep their old values until UpdateFull runs again.
    /// </summary>
    [Header("Metadata")]
    public float volume;
    public int complexity;
    public int cost = 0;
    public float firepower = 0.0f;
    public int turretsOffense = 0;
    public int turretsDefense = 0;

    public int turretGroupCount = 0;
    public Vector3 attackVector;
    public Vector3 mobilityVector;

    public ShipCategory category;
    public ShipPart aimPart;
    public int weaponSlotsUsed;

    #region Propulsion

    /// <summary>
    /// Fractions of local velocity removed in each physics step, scaled by dragControl, across the
    /// heading (lateral) and along it (forward); see FixedUpdate.
    /// </summary>
    [Header("Movement")]
    [Range(0, 1)]
    [SerializeField]
    private float lateralDampening = 0.1f;

    [SerializeField]
    [Range(0, 1)]
    private float forwardDampening = 0.5f;

    /// <summary>
    /// Serialized, so the last value computed by FixedUpdate can be seen in the inspector.
    /// </summary>
    [SerializeField]
    private Vector3 localVelocity = Vector3.zero;
    #endregion

    #region Impact
    /// <summary>
    /// Runs from 0 to 1 and scales all dampening in FixedUpdate. ImpactDamage lowers it and Update
    /// raises it by impactRecoveryRate per second, so at the default 0.5 a ship at 0 regains full
    /// control in 2 seconds.
    /// </summary>
    [Header("Impact")]
    [Range(0, 1)]
    [SerializeField]
    public float dragControl = 1.0f;

    [SerializeField]
    private float impactRecoveryRate = 0.5f;
    #endregion

    #region Game Origin Setters
    /// <summary>
    /// Throttle setter: values outside -0.1 to 1 are clamped, so 1.5 becomes 1.
    /// </summary>
    public float maxSpeedFactor {
        get { return _thrustFactor; }
        set { _thrustFactor = Mathf.Clamp(value, -0.1f, 1.0f); }//-10% ~ 100%
    }
    #endregion

    #region Roots
    [Header("Roots")]
    [SerializeField]
    private Transform _center;
    /// <summary>
    /// Root transforms are created as named children the first time they are requested, then
    /// cached.
    /// </summary>
    public Transform center {
        get {
            if (!_center) _center = Utility.AddChild(transform, "Center");
            return _center;
        }
    }

    [SerializeField]
    private Transform _subsystemRoot;
    public Transform subsystemRoot {
        get {
            if (!_subsystemRoot) _subsystemRoot = Utility.AddChild(transform, "Subsystems");
            return _subsystemRoot;
        }
    }

    /// <summary>
    /// hullRoot and engineRoot come from the hull and engine core subsystems instead of being
    /// created here.
    /// </summary>
    public Transform hullRoot {
        get { return hull.blockRoot; }
    }

    [SerializeField]
    private Transform _turretRoot;
    public Transform turretRoot {
        get {
            if (!_turretRoot) _turretRoot = Utility.AddChild(transform, "Turrets");
            return _turretRoot;
        }
    }

    public Transform engineRoot {
        get { return engineCore.engineRoot; }
    }

    /// <summary>
    /// Core subsystems: hull supplies HP, the combined mesh and the scale, and engineCore supplies
    /// the engine visuals, sound and thrust limit.
    /// </summary>
    public HullSS hull;
    public LifeSupportSS lifeSupport;
    public EngineCoreSS engineCore;
    public WarpCoreSS warpCore;
    public TargetingSS targeting;


    #endregion

    #region Master Getters
    /// <summary>
    /// Salvage range is 10% to 20% of cost, rounded: a cost of 1234 gives 123 to 247.
    /// </summary>
    public int salvageValueMin {
        get { return Mathf.RoundToInt(cost * 0.1f); }
    }

    public int salvageValueMax {
        get { return Mathf.RoundToInt(cost * 0.2f); }
    }

    /// <summary>
    /// Upper corner of the ship's box in local units: the combined hull mesh bounds scaled by
    /// hullScale when a mesh exists, otherwise a per-axis maximum over hull parts of position plus
    /// world-oriented scale. The fallback starts at zero, so that box always contains the ship's
    /// origin.
    /// </summary>
    public Vector3 boxMax {
        get {
            if (hull.mesh) {
                return hull.mesh.bounds.max * hullScale;
            }
            else {
                Vector3 max = Vector3.zero;
                foreach (ShipPart part in hullParts) {
                    max.x = Mathf.Max(max.x, part.transform.localPosition.x + part.transform.TransformDirection(part.transform.lossyScale).x);
                    max.y = Mathf.Max(max.y, part.transform.localPosition.y + part.transform.TransformDirection(part.transform.lossyScale).y);
                    max.z = Mathf.Max(max.z, part.transform.localPosition.z + part.transform.TransformDirection(part.transform.lossyScale).z);
                }
                return max;
            }
        }
    }

    /// <summary>
    /// Lower corner, built like boxMax with minimums; in the fallback case the zero start again
    /// keeps the origin inside the box.
    /// </summary>
    public Vector3 boxMin {
        get {
            if (hull.mesh) {
                return hull.mesh.bounds.min * hullScale;
            }
            else {
                Vector3 min = Vector3.zero;
                foreach (ShipPart part in hullParts) {
                    min.x = Mathf.Min(min.x, part.transform.localPosition.x + part.transform.TransformDirection(part.transform.lossyScale).x);
                    min.y = Mathf.Min(min.y, part.transform.localPosition.y + part.transform.TransformDirection(part.transform.lossyScale).y);
                    min.z = Mathf.Min(min.z, part.transform.localPosition.z + part.transform.TransformDirection(part.transform.lossyScale).z);
                }
                return min;
            }
        }
    }

    /// <summary>
    /// Current top speed: category speed times the engine core's thrust percent times the
    /// engineForce bonus, or 0 with no engines. FixedUpdate uses the smaller of this and
    /// maxSpeedRequested.
    /// </summary>
    public float maxSpeed {
        get { return (engines.Count < 1) ? 0 : category.maxSpeed * engineCore.maxThrustPercent * statBonus.engineForce; }
    }

    /// <summary>
    /// Speed the throttle asks for: full-health top speed times maxSpeedFactor, or 0 while the
    /// engines are off or missing.
    /// </summary>
    public float maxSpeedRequested {
        get { return (engines.Count < 1) ? 0 : (enginesActive ? maxSpeedAtFullHealth * maxSpeedFactor : 0.0f); }
    }

    public float maxSpeedAtFullHealth {
        get { return (engines.Count < 1) ? 0 : category.maxSpeed * statBonus.engineForce; }
    }

    public float maxAccel {
        get { return (engines.Count < 1) ? 0 : category.maxAccel; }
    }

    /// <summary>
    /// Returns factor of reload time accounting for how many slots are used compared to ShipCategory slot count
    /// </summary>
    public float wpnSlotRldFactor {
        get {
            // For overloaded ships, with 4 base slots and 6 used, the 2 extra slots add 2 ×
            // weaponSlotReloadDebuff to the factor, up to weaponSlotReloadDebuffMax.
            int slotsUsed = weaponSlotsUsed - category.baseWeaponSlots;
            if (slotsUsed > 0) {
                return 1.0f + Mathf.Min((slotsUsed) * Game.gameVars.weaponSlotReloadDebuff, Game.gameVars.weaponSlotReloadDebuffMax);
            }
            if (slotsUsed < 0) {
                return 1.0f + Mathf.Max(Mathf.Abs(slotsUsed) * Game.gameVars.weaponSlotReloadBuff, Game.gameVars.weaponSlotReloadBuffMax);
            }
            return 1.0f;
        }
    }

    /// <summary>
    /// Ships without a body, stations included, report 1e9, which makes rotationSpeed, divided by
    /// the square root of mass, very small.
    /// </summary>
    public float mass {
        get { return body ? body.mass : 1e9f; }
    }

    /// <summary>
    /// Heavier ships turn more slowly: four times the mass halves the rotation speed.
    /// </summary>
    public float rotationSpeed {
        get { return Game.gameVars.shipRotationBase * statBonus.rotationSpeed / Mathf.Sqrt(mass); }
    }

    public float width {
        get { return boxMax.x - boxMin.x; }
    }

    public float height {
        get { return boxMax.y - boxMin.y; }
    }

    public float length {
        get { return boxMax.z - boxMin.z; }
    }

    /// <summary>
    /// Half the box diagonal; it sizes explosions, engine sound range, weapon range and the push in
    /// collisions.
    /// </summary>
    public float radius {
        get { return (boxMax - boxMin).magnitude * 0.5f; }
    }

    public Vector3 boxMiddle {
        get { return new Vector3(boxMax.x + boxMin.x, boxMax.y + boxMin.y, boxMax.z + boxMin.z) * 0.5f; }
    }

    /// <summary>
    /// Shortest range among turrets that are not anti-missile, plus the radius, so the distance
    /// counts from the ship's center. With no offensive turrets, the 999999 start value plus the
    /// radius is returned.
    /// </summary>
    public float minRange {
        get {
            float minRange = 999999;
            foreach (TurretPart tp in turrets) {
                if (tp && tp.turret && tp.turret.turretType != ETurretType.Anti_Missile) minRange = Mathf.Min(tp.turret.range, minRange); //disregard defensive weapons
            }
            return minRange + radius;
        }
    }

    /// <summary>
    /// Always 1.25 times minRange: 800 becomes 1000.
    /// </summary>
    public float maxRange {
        get {
            return minRange * 1.25f;
        }
    }
    #endregion

    #region Crew Stats
    /// <summary>
    /// Stations need no crew. For ships the floor is the category minimum plus one per offensive
    /// turret, so UpdateTurrets changes it: a category minimum of 3 with 2 offensive turrets gives
    /// 5.
    /// </summary>
    public int minCrew {
        get { return isStation ? 0 : category.minCrew + turretsOffense; }
    }

    /// <summary>
    /// Ships hold the larger of minCrew plus ten times the category minimum, or 30: minCrew 5 and
    /// category minimum 3 give max(35, 30) = 35. Stations get 1 crew per 10 units of volume,
    /// rounded.
    /// </summary>
    public int maxCrew {
        get { return isStation ? Mathf.RoundToInt(volume * 0.1f) : Mathf.Max(minCrew + category.minCrew * 10, 30); }
    }
    #endregion

    /// <summary>
    /// Recomputes every derived figure; UpdateHull also refills hull HP to the category base value.
    /// </summary>
    public void UpdateFull() {
        UpdateHull();
        UpdateTurrets();
    }

    private void UpdateHull() {
        // Engine sound carries up to radius squared, so a ship of radius 10 is heard up to 100
        // units away; it is muted outside a level.
        engineCore.engineSound.maxDistance = radius * radius;

        if (Game.level == Level.None) {
            engineCore.engineSound.mute = true;
        }
        else {
            engineCore.engineSound.mute = false;
        }
        // Mass starts at 1 and each part adds its own, so a ship with no parts still has positive
        // mass; stations have no body and skip this, but still sum volume and cost.
        if (body) {
            body.mass = 1.0f;
        }
        cost = 0;
        volume = 0;
        complexity = 0;
        foreach (ShipPart p in allParts) {
            if (body) {
                body.mass += p.mass;
            }
            volume += p.volume;
            cost += p.cost;
        }

        // Station cost is divided by stationScaleFactor cubed, rounded, using integer division: a
        // factor of 2 divides cost by 8.
        if (isStation)
            cost /= Mathf.RoundToInt(Mathf.Pow(Game.gameVars.stationScaleFactor, 3));


        //define aimPart
        var shipCubes = from x in allParts
                        orderby x.mass descending
                        where x.GetType() == typeof(Cube)
                        select x;

        // The aim part is the heaviest Cube. Without cubes it is the heaviest part of any kind,
        // and with no parts there is none, so GetAimPoint falls back to the ship's position.
        if (shipCubes.Count() > 0) {
            aimPart = shipCubes.First();
        }
        else if (allParts.Count > 0) {
            aimPart = allParts.OrderByDescending(x => x.mass).First();
        }
        else {
            aimPart = null;
        }
        //define category
        if (isStation) {
            category = Game.gameVars.stationCategory;
        }
        else {
            // Categories are taken as sorted by rising minWeight, and the last one whose minWeight
            // the mass reaches wins: with minimum weights 0, 100 and 500, a mass of 250 picks the
            // second.
            for (int i = 0; i < Game.gameVars.shipCategories.Count; i++) {
                if (mass >= Game.gameVars.shipCategories[i].minWeight)
                    category = Game.gameVars.shipCategories[i];
                else
                    break;	//cats are sorted so we can abort when we reach the end of what we can fit into
            }
        }

        // Each rebuild resets hull HP to the category's base value, so damage the hull has taken
        // is cleared when UpdateFull runs.
        hull.HPMax = category.baseHP;
        hull.HP = hull.HPMax;
    }

    private void UpdateTurrets() {
        // attackVector starts at the ship's up axis and gains each offensive turret's forward
        // direction weighted by its projectile damage, then is normalized; with no offensive
        // turrets it stays at up.
        attackVector = transform.up;
        firepower = 0;
        turretsDefense = 0;
        turretsOffense = 0;
        turretGroupCount = 0;
        weaponSlotsUsed = 0;

        foreach (TurretGroup group in turretGroups) {
            group.Refresh();
            foreach (TurretPart tp in group.turrets) {
                // Anti-missile turrets count only as defense, while every turret, defensive or
                // not, uses its weapon slots.
                if (tp.turret.GetType() == typeof(TurretAntiMissile)) {
                    turretsDefense += 1;
                }
                else {
                    attackVector += tp.transform.forward * tp.turret.projectilePrefab.damage;
                    firepower += tp.turret.GetFirepower() * 100;
                    turretsOffense += 1;
                }
                weaponSlotsUsed += tp.turret.weaponSlotsRequired;
            }
            // Only groups that are not anti-missile count toward turretGroupCount.
            if (group.turretType != ETurretType.Anti_Missile) {
                turretGroupCount++;
            }
        }
        attackVector.Normalize();
    }

    public Vector3 GetAimPoint() {
        return aimPart ? aimPart.transform.position : transform.position;
    }

    /// <summary>
    /// Picks a random Cube part to target, then falls back to the aim part, then to the ship root.
    /// </summary>
    public Transform GetRandomAimTransform() {
        List<ShipPart> aimableParts = new List<ShipPart>(from x in allParts
                                                         orderby x.mass descending
                                                         where x.GetType() == typeof(Cube)
                                                         select x);
        ShipPart p = Utility.GetRandom(aimableParts);
        if (p) {
            return p.transform;
        }
        else if (aimPart) {
            return aimPart.transform;
        }
        return transform;
    }

    /// <summary>
    /// Speed above the ship's category index, capped at 10, becomes a 0 to 1 factor that both cuts
    /// dragControl and pushes the ship. A direction of length 7 on a ship with category index 2
    /// gives 5, so the factor is 0.5; dragControl 1 drops to 0.5 and the push is the unit direction
    /// times 0.5 × maxSpeedAtFullHealth × 2 × 0.5.
    /// </summary>
    public void ImpactDamage(Vector3 direction) {//no over-speeding on Ram
        float kineticImpact = Mathf.Clamp(direction.magnitude - category.index, 0, 10);
        float speedFactor = kineticImpact / 10.0f;
        dragControl = Mathf.Clamp(dragControl - speedFactor, 0, 1);
        if (body && direction != Vector3.zero)
            body.velocity += direction.normalized * speedFactor * maxSpeedAtFullHealth * 2 * dragControl;
    }

    #region Physics, Updates, and Events
    void Awake() {
        // Instantiated copies carry a "(Clone)" suffix; removing it keeps name lookups and saved
        // names equal to the prefab's.
        name = name.Replace("(Clone)", string.Empty);
        // Repair is switched on for each fixed subsystem and each filled optional slot, but only
        // when Game.library is set.
        if (Game.library != null) {
            for (int i = 0; i < optionalSubsystems.Length; i++) {
                if (optionalSubsystems[i]) {
                    optionalSubsystems[i].repair = true;
                }
            }
            foreach (Subsystem s in subsystems) {
                s.repair = true;
            }
        }
    }

    void Update() {
        // A ship that falls below minCrew is emptied; ships already Empty or Editing, and ships
        // that are not killable, are exempt.
        if (GetCrew() < minCrew && shipState != EShipState.Empty && shipState != EShipState.Editing && killable) {
            Empty();
        }

        // Control recovers by impactRecoveryRate per second, clamped to 1.
        dragControl = Mathf.Clamp(dragControl + impactRecoveryRate * Time.deltaTime, 0f, 1f);
    }
    void FixedUpdate() {
        if (body) {
            // Works in local axes so sideways drift and forward speed can be handled separately,
            // then converts back at the end.
            localVelocity = transform.InverseTransformDirection(body.velocity);//local velocity!
            // Sideways and vertical drift lose lateralDampening × dragControl of their value in
            // each step: 0.1 at full control removes 10% per physics step.
            localVelocity.x -= localVelocity.x * lateralDampening * dragControl;
            localVelocity.y -= localVelocity.y * lateralDampening * dragControl;
            float forwardVelocity = localVelocity.z - (localVelocity.z * forwardDampening * dragControl);

            float requestedMaxSpeed = Mathf.Min(maxSpeed, maxSpeedRequested);

            // Outside Idle, or with the engines off, forward speed decays by forwardDampening like
            // friction.
            if (shipState != EShipState.Idle || !enginesActive) { //not engaged, apply space friction
                localVelocity.z = forwardVelocity;
            }
            else { //engaged, accelerate toward requested max speed
                // If something pushed the ship past its full-health top speed, friction slows it
                // but not below that speed. Otherwise speed moves toward the lower of maxSpeed and
                // maxSpeedRequested by at most maxAccel per second.
                if (localVelocity.z > maxSpeedAtFullHealth) { //overspeed
                    localVelocity.z = Mathf.Max(forwardVelocity, maxSpeedAtFullHealth);
                }
                else { //accel to max requested max speed
                    localVelocity.z = Mathf.MoveTowards(localVelocity.z, requestedMaxSpeed, maxAccel * Time.fixedDeltaTime);
                }
            }
            body.velocity = transform.TransformDirection(localVelocity);
        }
    }

    /// <summary>
    /// Editor view of the bounding radius, plus the size of the hull mesh box centered on the ship
    /// position.
    /// </summary>
    void OnDrawGizmosSelected() {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, radius);
        if (hull.mesh) {
            Gizmos.DrawWireCube(transform.position, hull.mesh.bounds.max - hull.mesh.bounds.min);
        }
    }

    /// <summary>
    /// Started by the Dying state. Until explodeDelay has passed it strikes random hull parts: a
    /// ray from 1000 units out, aimed back at the part, finds a point on its collider where
    /// particles and a pitched explosion sound play. Waits are random between 0.025 and 0.3
    /// seconds, so the number of bursts varies; OnExplode runs afterwards.
    /// </summary>
    public IEnumerator DeathAnim() {
        controller.OnDeath();

        // A context menu aimed at this ship has its target cleared.
        if (Game.level != Level.None && ContextMenu.instance && ContextMenu.targetShip == this) {
            ContextMenu.target = null;
        }

        float time = 0f;
        while (time < explodeDelay) {
            ShipPart sp = Utility.GetRandom(hullParts);
            if (sp != null) {
                Vector3 randDir = UnityEngine.Random.insideUnitSphere.normalized * 1000;
                Vector3 pos = sp.transform.position;
                Ray ray = new Ray(pos + randDir, -randDir);
                RaycastHit rayhit;
                if (sp.GetComponent<Collider>().Raycast(ray, out rayhit, 2000.0f)) {
                    hull.EmitParticles(rayhit.point);
                    if (Game.level != Level.None && Game.library.shipExplosionSoundA) {
                        AudioSource sound = Pool.Pop(Game.library.shipExplosionSoundA.gameObject, rayhit.point, Quaternion.identity).GetComponent<AudioSource>();
                        sound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
                        sound.Play();
                    }
                }
            }
            float delay = UnityEngine.Random.Range(0.025f, 0.3f);
            yield return new WaitForSeconds(delay);
            time += delay;
        }
        OnExplode();
    }

    /// <summary>
    /// The first contact deals a single ram hit; staying in contact deals grinding damage in every
    /// physics step.
    /// </summary>
    void OnCollisionEnter(Collision col) {
        CollisionDamage(col);
    }

    void OnCollisionStay(Collision col) {
        DragDamage(col);
    }

    void CollisionDamage(Collision col) {
        // Passes for any object not tagged Ally, and then only another non-station ship of a
        // different faction is damaged.
        if (col.gameObject.CompareTag("Ship") || (col.gameObject.CompareTag("Ally") == false)) {
            ShipPart sp = col.collider.GetComponent<ShipPart>();
            if (sp && !sp.ship.isStation && sp.ship.controller.faction != controller.faction) {
                int mySize = category.index;
                int otherSize = sp.ship.category.index;
                float relVelocity = col.relativeVelocity.magnitude;

                // Only a ship of equal or larger category moving faster than half its full-health
                // top speed rams. Damage is 225 per category index, times this ship's ramDmg and
                // times 1 minus the target's ramDef: index 3 with ramDmg 1 and ramDef 0 deals 675
                // true damage.
                if (mySize >= otherSize && relVelocity > maxSpeedAtFullHealth * 0.5f) {
                    float dmg = mySize * 225;
                    dmg *= statBonus.ramDmg;
                    dmg *= 1 - sp.ship.statBonus.ramDef;
                    // This ship's ramDamagesWarpCore flag decides whether the hit lands on the
                    // target's warp core or on its hull.
                    IDamageable ramDmgRcvr = (ramDamagesWarpCore) ? (IDamageable)sp.ship.warpCore : sp.ship.hull;
                    CombatManager.Damage(controller, ramDmgRcvr, dmg, EDmgType.True, col.relativeVelocity);
                    if (controller == Player.instance || (sp && sp.ship.controller == Player.instance)) {
                        Cameras.mouseOrbit.Shake(2.5f);
                    }
                    sp.ship.hull.OnHullImpact();
                    // A strictly larger ship also shoves the smaller one away, adding the smaller
                    // ship's radius along the line between them and capping the result at that
                    // ship's full-health top speed.
                    if (mySize > otherSize) {
                        Vector3 dir = sp.ship.transform.position - transform.position;
                        sp.ship.body.velocity = Vector3.ClampMagnitude(sp.ship.body.velocity + dir.normalized * sp.ship.radius, sp.ship.maxSpeedAtFullHealth);
                    }
                }
            }
        }
    }

    void DragDamage(Collision col) {
        if (col.gameObject.CompareTag("Ship") || (col.gameObject.CompareTag("Ally") == false)) {
            ShipPart sp = col.collider.GetComponent<ShipPart>();
            if (sp && !sp.ship.isStation && sp.ship.controller.faction != controller.faction) {
                int mySize = category.index;
                int otherSize = sp.ship.category.index;
                float relVelocity = col.relativeVelocity.magnitude;

                if (mySize >= otherSize) {
                    // Grinding damage grows with relative speed and size gap: relative speed 4
                    // with sizes 3 and 1 gives 4 × 3 = 12 per step before bonuses.
                    float dmg = relVelocity * (mySize - otherSize + 1);
                    dmg *= statBonus.ramDmg;
                    dmg *= 1 - sp.ship.statBonus.ramDef;
                    // Here the target's own ramDamagesWarpCore flag chooses between warp core and
                    // hull.
                    IDamageable ramDmgRcvr = (sp.ship.ramDamagesWarpCore) ? (IDamageable)sp.ship.warpCore : sp.ship.hull;
                    CombatManager.Damage(controller, ramDmgRcvr, dmg, EDmgType.True, col.relativeVelocity);

                    // Sparks appear on about one step in four, colored like the part that was hit.
                    if (UnityEngine.Random.value > 0.75) {
                        float maxLifetime = UnityEngine.Random.Range(1f, 10f);
                        StaticFX.instance.collisionSparks.Emit(new ParticleSystem.EmitParams {
                            position = Utility.GetRandom(col.contacts).point,
                            velocity = (Utility.GetRandom(col.contacts).normal + UnityEngine.Random.insideUnitSphere) * StaticFX.instance.collisionSparks.startSpeed,
                            startLifetime = maxLifetime,
                            startColor = sp.color
                        }, 1);
                    }
                    sp.ship.hull.StartGrind();
                    if (mySize > otherSize) {
                        Vector3 dir = sp.ship.transform.position - transform.position;
                        // The smaller ship is pushed apart gradually, its velocity changing by at
                        // most maxAccel per second toward the capped push.
                        sp.ship.body.velocity = Vector3.MoveTowards(sp.ship.body.velocity, Vector3.ClampMagnitude(sp.ship.body.velocity + dir.normalized * sp.ship.radius, sp.ship.maxSpeedAtFullHealth), sp.ship.maxAccel * Time.fixedDeltaTime);
                    }
                }
            }

            // A ship of the player's faction rubbing against the player's ship is sent backward
            // along the line between them at its full-health top speed.
            if (sp && sp.ship == Player.playerShip && controller.faction == Player.playerFaction) {
                Vector3 dir = sp.ship.transform.position - transform.position;
                body.velocity = dir.normalized * maxSpeedAtFullHealth * -1f;
            }


            if (controller == Player.instance || (sp && sp.ship.controller == Player.instance)) {
                Cameras.mouseOrbit.Shake(UnityEngine.Random.Range(0.05f, 0.2f));
            }

            // A contact flash is emitted in every step of contact with an object not tagged Ally.
            StaticFX.instance.collisionFlash.Emit(new ParticleSystem.EmitParams {
                position = Utility.GetRandom(col.contacts).point,
                velocity = Utility.GetRandom(col.contacts).normal
            }, 1);
        }
    }

    /// <summary>
    /// Non-player ships inside a level get a target widget bound to this object; OnDisable destroys
    /// it.
    /// </summary>
    void OnEnable() {
        if (!allShips.Contains(this))
            allShips.Add(this);
        if (this != Player.playerShip && Game.level!=Level.None) {
            _widget = Instantiate(Game.library.widget);
            _widget.target = gameObject;
        }
    }

    /// <summary>
    /// On disable the ship is removed from the registry, its widget is destroyed and its engines
    /// are switched off.
    /// </summary>
    void OnDisable() {
        allShips.Remove(this);
        if (_widget) {
            Destroy(_widget.gameObject);
        }
        enginesActive = false;
    }
    #endregion

    #region Game Events
    /// <summary>
    /// Final destruction: collisions off, then shockwave, flash and distortion sized by the radius,
    /// and an Explosion whose duration grows by half a second per category index. The hull is
    /// hidden and debris spawned, then OnExplode is called on hull, engine core and controller,
    /// with controller.OnRemove last.
    /// </summary>
    public void OnExplode() { //physics and particle game effects - when ship radius circle is destroyed

        if (body) {
            body.detectCollisions = false;
        }

        StaticFX.instance.shockwave.Emit(new ParticleSystem.EmitParams {
            position = transform.position,
            startSize = radius
        }, 1);

        StaticFX.instance.largeFlash.Emit(new ParticleSystem.EmitParams {
            position = transform.position,
            startSize = radius,
            startLifetime = category.index + 1
        }, 1);

        StaticFX.instance.distort.Emit(new ParticleSystem.EmitParams {
            position = transform.position,
            startSize = radius,
            startLifetime = 1
        }, 1);

        Explosion exp = Instantiate(Game.library.shipExplosion);
        exp.duration = category.index * 0.5f + 0.5f;
        exp.radius = radius * 5;
        exp.maxShakeDistance = 9999999;
        // Explosion force is the mass capped at 2000; bodyless ships report 1e9 and so get 2000.
        exp.force = Mathf.Min(mass, 2000);
        exp.transform.position = transform.position;
        exp.transform.SetParent(transform.parent);

        //hide mesh
        hull.maxDmgFX = 0;
        hull.renderer.enabled = false;

        if (Cameras.mouseOrbit) {
            Cameras.mouseOrbit.ShakeWithBlur(1000, exp.transform.position);
        }

        // At most 50 debris pieces, one per hull part in list order; after OnEditEnd hullParts is
        // sorted by volume, largest first, so the largest parts get debris.
        int debrisCount = Mathf.Min(50, hullParts.Count);
        float maxHealth = 0;

        foreach (ShipPart sp in hullParts) {
            if (debrisCount > 0) {
                ShipDebris sd = Instantiate(Utility.GetRandom(Game.library.debris), sp.transform.position, sp.transform.rotation);
                sd.transform.SetParent(transform.parent);
                // Debris HP grows with the natural log of the part's largest scale: scale 3 gives
                // ln 4 × 10 ≈ 13.9, plus up to 2 at random.
                sd.HPMax = Mathf.Log(Utility.Max(sp.transform.localScale) + 1) * 10 + UnityEngine.Random.value * 2;
                sd.HP = sd.HPMax;
                maxHealth = Mathf.Max(maxHealth, sd.HPMax);

                if (Game.level == Level.Game) {
                    sd.transform.SetParent(StarMap.sectorRoot);
                }

                sd.color = sp.color;

                MeshRenderer debrisMesh = sd.GetComponent<MeshRenderer>();
                debrisMesh.transform.localScale = sp.transform.localScale;

                Rigidbody rb = debrisMesh.gameObject.GetComponent<Rigidbody>();
                // Huge mass, small starting velocity and capped spin make debris drift slowly and
                // barely move when struck.
                rb.mass = 9999999f;
                rb.velocity = UnityEngine.Random.insideUnitSphere * 0.5f;
                rb.angularVelocity = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(0.5f, 1.0f);
                rb.maxAngularVelocity = 1.0f;

                debrisCount--;
            }
        }
        hull.OnExplode();
        engineCore.OnExplode();

        if (Game.level != Level.None && Game.library.shipExplosionSoundB) {
            AudioSource destroySound = Pool.Pop(Game.library.shipExplosionSoundB.gameObject).GetComponent<AudioSource>();
            destroySound.transform.position = transform.position;
            destroySound.Play();
        }

        controller.OnExplode();
        controller.OnRemove();
    }

    public bool disableWarpSound = false;
    public bool ramDamagesWarpCore = false;

    /// <summary>
    /// The Warping state turns collisions off through the setter, and the body is also made
    /// kinematic and stops detecting collisions. The player's ship plays the star map effect and
    /// other ships emit warp particles. HealCrew(recoverableCrew) at the end fills crew up to
    /// recoverableCrew.
    /// </summary>
    public void OnWarpBegin() {
        shipState = EShipState.Warping;
        body.isKinematic = true;
        body.detectCollisions = false;

        if (engineCore) {
            if (this == Player.playerShip) {
                StarMap.instance.warpStartFX.Play(false);
            }
            else {
                engineCore.EmitParticlesWarp();
            }
        }

        if (Game.level != Level.None && Game.library.warpExit && !disableWarpSound) {
            AudioSource sound = Pool.Pop(Game.library.warpExit.gameObject).GetComponent<AudioSource>();
            sound.transform.position = transform.position;
            sound.Play();
        }

        HealCrew(recoverableCrew);
    }

    /// <summary>
    /// Restores Idle and physics; the camera flash scales with category index, so index 5 gives
    /// Lerp(0.5, 1.25, 0.5) = 0.875.
    /// </summary>
    public void OnWarpExit() {
        shipState = EShipState.Idle;
        body.isKinematic = false;
        body.detectCollisions = true;

        if (engineCore) {
            engineCore.EmitParticlesWarp();
        }

        if (Game.level != Level.None && Game.library.warpExit && !disableWarpSound) {
            AudioSource sound = Pool.Pop(Game.library.warpExit.gameObject).GetComponent<AudioSource>();
            sound.transform.position = transform.position;
            sound.Play();

            Cameras.instance.Flash(Mathf.Lerp(0.5f, 1.25f, category.index / 10f));
        }
        if (widget) {
            widget.Ping();
		}
    }

    /// <summary>
    /// Only the state changes here; the body and the effects are left as they are.
    /// </summary>
    public void OnPlayerWarpBegin() {
        shipState = EShipState.Warping;
    }

    public void OnPlayerWarpExit() {
        shipState = EShipState.Idle;
    }

    //shipyard event to enable editing as a whole;
    public void OnEditBegin() {
        // Ships are halted and made kinematic, while stations go back to an unscaled hull for
        // editing. The combined mesh is split back into per-part renderers before the stats are
        // refreshed.
        if (!isStation) {
            enginesActive = false;
            body.velocity = Vector3.zero;
            body.isKinematic = true;
        }
        else {
            hullScale = 1;
        }
        shipState = EShipState.Editing;
        UnOptimiseMesh();
        UpdateFull();
    }

	/// <summary>
	/// Parts, groups and engines finish editing before the mesh is combined. Hull parts are then
	/// sorted by volume, largest first, which sets debris order; stats are refreshed, LODs built
	/// and tags set, and physics or station scale is restored before the ship returns to Idle.
	/// </summary>
	public void OnEditEnd() {
		foreach (TurretPart tp in turrets) {
			tp.OnEditEnd();
		}

		foreach (TurretGroup tg in turretGroups) {
			tg.OnEditEnd();
		}

		if (engineCore) {
			foreach (Engine e in engines) {
				e.OnEditEnd();
			}
			engineCore.OnEditEnd();
		}

		OptimiseMesh();

		hullParts = new List<ShipPart>(from part in hullParts
									   orderby part.volume descending
									   select part);

		foreach (ShipPart sp in hullParts) {
			sp.OnEditEnd();
		}
		hull.OnEditEnd();
		if (controller) {
			controller.OnEditEnd();
		}

		UpdateFull();

		RefreshLODGroup();

		engineCore.SetTrailColor(engineColor);

		// Every hull object is tagged, so ships and stations can be told apart by tag.
		Utility.SetTagRecursively(hullRoot.gameObject, isStation ? "Station" : "Ship");

		if (!isStation) {
			body.isKinematic = false;
		}
		else {
			hullScale = Game.gameVars.stationScaleFactor;
		}

		shipState = EShipState.Idle;
	}
		#endregion

		/// <summary>
		/// Destroys the part objects under each root and empties the part lists; subsystems and
		/// upgrades stay.
		/// </summary>
		public void UnLoad() {
    Utility.DestroyChildren(center); //center is root - assuring no null reference on Destroy
    Utility.ResetCoordinates(center);
    Utility.DestroyChildren(hullRoot);
    Utility.DestroyChildren(turretRoot);
    Utility.DestroyChildren(engineRoot);
    allParts.Clear();
    hullParts.Clear();
    engines.Clear();
    turrets.Clear();
    turretGroups.Clear();
  }


  public Transform GetRandomTransform() {
    return Utility.GetRandomChild(hullRoot);
  }

  #region Animation
  public void PlayWarpIn() {
    StartCoroutine(WarpInAnimation());
  }

  public void PlayWarpOut(float delay = 0) {
    StartCoroutine(WarpOutAnimation(delay));
  }

  /// <summary>
  /// Places the ship 25000 units behind its final spot along its forward axis and eases it in over
  /// 2.5 to 3.5 seconds. The sine curve moves it fastest at the start: at half the time it has
  /// covered sin(π/4) ≈ 71% of the distance.
  /// </summary>
  private IEnumerator WarpInAnimation() {
    Vector3 dir = transform.forward;
    Vector3 start = transform.localPosition - dir.normalized * 25000.0f;
    Vector3 end = transform.localPosition;

    transform.localPosition = start;

    // BroadcastMessage calls OnWarpBegin on this object and every child, including this ship's own
    // handler.
    BroadcastMessage("OnWarpBegin");

    float t = 0.0f;
    float maxT = 3.0f + UnityEngine.Random.Range(-0.5f, 0.5f);
    t += Time.deltaTime;
    while (t <= maxT) {
      float sinT = Mathf.Sin(0.5f * Mathf.PI * t / maxT);
      transform.localPosition = Vector3.Lerp(start, end, sinT);
      yield return null;
      t += Time.deltaTime;
    }
    yield return null;

    // disableWarpSound is cleared only for the exit broadcast so the arrival sound plays, then set
    // back.
    bool warpSoundDisabled = disableWarpSound; //sound is played on spawn animation/overworld
    disableWarpSound = false;
    BroadcastMessage("OnWarpExit");
    disableWarpSound = warpSoundDisabled;
  }

  /// <summary>
  /// After the delay the ship speeds forward, its velocity growing 20% per frame from 500 toward a
  /// cap of 5000 units per second: 500 × 1.2^13 ≈ 5350 passes the cap, so from the 13th frame it
  /// stays at 5000. The object is destroyed after 2.5 to 3.5 seconds.
  /// </summary>
  private IEnumerator WarpOutAnimation(float delay = 0) {
    yield return new WaitForSeconds(delay);

    Vector3 dir = transform.forward;
    Vector3 velocity = dir.normalized * 500.0f;
    float maxVelocity = 5000.0f;

    bool warpSoundDisabled = disableWarpSound; //sound is played on spawn animation/overworld
    disableWarpSound = false;
    BroadcastMessage("OnWarpBegin");
    disableWarpSound = warpSoundDisabled;

    float t = 0.0f;
    float maxT = 3.0f + UnityEngine.Random.Range(-0.5f, 0.5f);
    t += Time.deltaTime;
    while (t < maxT) {
      transform.position += velocity * Time.deltaTime;
      velocity *= 1.2f;
      if (velocity.magnitude > maxVelocity) {
        velocity = velocity.normalized * maxVelocity;
      }
      yield return new WaitForEndOfFrame();
      t += Time.deltaTime;
    }

    Destroy(gameObject);
  }

  #endregion

  /// <summary>
  /// Puts a copy of the prefab into an empty slot in range unless a subsystem with the same name is
  /// already fitted; otherwise nothing happens. The copy goes under the controller's subsystem
  /// root.
  /// </summary>
  public void Equip(Subsystem prefab, int slot) {
    if (!isEquipped(prefab) && slot >= 0 && slot < optionalSubsystems.Length && optionalSubsystems[slot] == null) {
      Subsystem newSS = Instantiate(prefab);
      newSS.transform.SetParent(controller.subsystemRoot);
      Utility.ResetCoordinates(newSS.transform);
      optionalSubsystems[slot] = newSS;
    }

  }

  public bool isEquipped(Subsystem ss) {//Returns true if a subsystem with the same name is already equipped
    foreach (Subsystem s in subsystems) {
      if (s.name == ss.name)
        return true;
    }

    for (int i = 0; i < optionalSubsystems.Length; i++) {
      if (optionalSubsystems[i] && optionalSubsystems[i].name == ss.name) {
        return true;
      }
    }

    return false;
  }

  #region Station Methods
  /// <summary>
  /// isStation is set first, so the body getter returns null from then on. The rigidbody is
  /// destroyed, engines detached, turret groups removed and the hull scaled by stationScaleFactor;
  /// the engine loop ends only if each Detach removes its engine from engines.
  /// </summary>
  public void ToStation() {
    isStation = true; 

    if (GetComponent<Rigidbody>()) {
      Destroy(GetComponent<Rigidbody>());
    }

    while (engines.Count > 0) {
      engines[0].Detach();
    }

    hullScale = Game.gameVars.stationScaleFactor; //sets localscale on hull

    // A station's targeting radius stays fixed at its minimum factor.
    targeting.maxRadiusFactor = targeting.minRadiusFactor;
    foreach (TurretGroup tg in turretGroups) {
      Destroy(tg.gameObject);
    }
    turretGroups.Clear();
    turrets.Clear();

    foreach (ShipPart sp in hullParts) {
      sp.UpdateLightScale(isStation);
    }

    // isStation is already true here, so UpdateHull picks the station category and divides the
    // cost, and HP is filled again.
    UpdateFull();
    hull.HP = hull.HPMax;

    // Stations cannot be killed, salvaged or captured.
    killable = false;
    salvageable = false;
    captureable = false;
    statBonus.ramDef = 100.0f;
    Utility.SetTagRecursively(hullRoot.gameObject, "Station");
  }

  /// <summary>
  /// Reads the x scale only; the setter keeps the scale uniform.
  /// </summary>
  public float hullScale {
    get { return hull.transform.localScale.x; }
    set { hull.transform.localScale = Vector3.one * value; }
  }
  #endregion

  /// <summary>
  /// Clears all crew, recoverable crew included, so healing cannot bring it back; AddCrew above
  /// minCrew returns the ship to Idle.
  /// </summary>
  public void Empty() {
    if (emptyable) {
      shipState = EShipState.Empty;
      enginesActive = false;
      crew = 0;
      recoverableCrew = 0;
      controller.OnEmpty();
    }
  }

  /// <summary>
  /// Ends repair cooldowns and refills HP for the fixed subsystems and the filled optional slots.
  /// </summary>
  public void FullRepair() {
    foreach (Subsystem s in GetAllSubsystems()) {
      s.repairCooldownTimer.TimerEnd();
      s.HP = s.HPMax;
    }
  }

    #region Save and Load
    /// <summary>
    /// Centers the hull on its center of mass first, so saved part positions are relative to it.
    /// Parts holds ShipPart elements, TurretGroups holds one named Turrets element per group with
    /// its TurretPart elements, and Engines holds Engine elements. Misc/EngineColor holds r, g and
    /// b written with invariant culture so the numbers read back the same in any locale.
    /// </summary>
    public XmlNode SaveToXml(XmlNode root) {
        XmlDocument doc = root.OwnerDocument;

        ((XmlElement)root).SetAttribute("name", name);

        CenterHull();

        XmlNode partsNode = root.AppendChild(doc.CreateElement("Parts"));
        XmlNode turretsNode = root.AppendChild(doc.CreateElement("TurretGroups"));
        XmlNode enginesNode = root.AppendChild(doc.CreateElement("Engines"));
        XmlNode miscNode = root.AppendChild(doc.CreateElement("Misc"));

        foreach (ShipPart sp in hullParts) {
            sp.SaveToXml(partsNode, doc, "ShipPart");
        }

        foreach (TurretGroup tg in turretGroups) {
            XmlNode turretNode = turretsNode.AppendChild(doc.CreateElement("Turrets"));
            ((XmlElement)turretNode).SetAttribute("name", tg.name);
            foreach (TurretPart tp in tg.turrets) {
                tp.SaveToXml(turretNode, doc, "TurretPart");
            }
        }

        foreach (Engine e in engines) {
            e.SaveToXml(enginesNode, doc, "Engine");
        }

        //Engine color is stored in Misc node
        XmlElement color = (XmlElement)miscNode.AppendChild(doc.CreateElement("EngineColor"));
        color.SetAttribute("r", engineColor.r.ToString(CultureInfo.InvariantCulture));
        color.SetAttribute("g", engineColor.g.ToString(CultureInfo.InvariantCulture));
        color.SetAttribute("b", engineColor.b.ToString(CultureInfo.InvariantCulture));

        return root;
    }

    /// <summary>
    /// Rebuilds the ship in place from a node in the SaveToXml layout: existing parts are destroyed
    /// and the lists cleared, then hull parts, turret groups, engine color and engines are created
    /// and the stats refreshed. It returns true whenever it finishes; parts with an unknown prefab
    /// are logged and skipped.
    /// </summary>
    public bool LoadFromXml(XmlNode rootNode) {
        Utility.ResetCoordinates(center);
        Utility.DestroyChildren(hullRoot);
        Utility.DestroyChildren(turretRoot);
        Utility.DestroyChildren(engineRoot);
        allParts.Clear();
        hullParts.Clear();
        engines.Clear();
        turrets.Clear();
        turretGroups.Clear();

        // Each hull gets its own copy of the edge-light material, so changes to it do not reach
        // other ships that share the original.
        hull.edgeLightMaterial = new Material(hull.edgeLightMaterial); //instance for hull

        name = ((XmlElement)rootNode).GetAttribute("name");
        XmlNodeList hullPartNodes = rootNode.SelectSingleNode("Parts").SelectNodes("ShipPart");

        foreach (XmlNode node in hullPartNodes) {
            ShipPart spPrefab = Game.library.GetBlock(node.Attributes["prefab"].Value);
            if (spPrefab) {
                spPrefab = Instantiate(spPrefab);
                spPrefab.AttachTo(this);
                spPrefab.LoadFromXml(node);
            }
            else {
                Debug.LogError("Loading of " + node.Attributes["prefab"].Value + " failed!");
            }
        }
        // Counts only the groups actually added, so it matches each new group's index in
        // turretGroups.
        int turretGroupIndex = 0;
        foreach (XmlNode node in rootNode.SelectSingleNode("TurretGroups").SelectNodes("Turrets")) {
            bool validGroup = true;

            // In a game level, a player ship's turret group is dropped when the prefab of its
            // first TurretPart is not unlocked for the player's faction.
            if (Game.level == Level.Game && this == Player.playerShip) {
                XmlElement xe = (node.SelectSingleNode("TurretPart") as XmlElement);
                if (xe != null) {
                    string prefab = xe.GetAttribute("prefab");
                    if (!Player.playerFaction.IsUnlocked(prefab)) {
                        validGroup = false;
                        Debug.LogWarning("Ignored turret group with turret " + prefab + " because Player has not unlocked it");
                    }
                }
            }

            //used when loading player ship in game level. intended to prevent naughty player from saving and cfg modding invalid states
            if (validGroup) {
                AddTurretGroup();
                foreach (XmlNode node2 in node.SelectNodes("TurretPart")) {
                    TurretPart tpPrefab = Game.lootManager.GetItem(node2.Attributes["prefab"].Value).turretPart;
                    if (tpPrefab) {
                        tpPrefab = Instantiate(tpPrefab);
                        tpPrefab.AttachTo(this, turretGroupIndex);
                        tpPrefab.LoadFromXml(node2);
                    }
                    else {
                        Debug.LogError("Loading of " + node2.Attributes["prefab"].Value + " failed!");
                    }
                }
                turretGroupIndex++;
            }
        }
        //read the engine color from the Misc node
        XmlNode miscNode = rootNode.SelectSingleNode("Misc/EngineColor");
        // Color is parsed with invariant culture to match SaveToXml, with alpha 1; a missing
        // Misc/EngineColor node is logged and the trail color is left as it was.
        if (miscNode != null) {
            engineCore.SetTrailColor(new Color(float.Parse(miscNode.Attributes["r"].Value, CultureInfo.InvariantCulture), float.Parse(miscNode.Attributes["g"].Value, CultureInfo.InvariantCulture), float.Parse(miscNode.Attributes["b"].Value, CultureInfo.InvariantCulture), 1));
        }
        else {
            Debug.LogError("Misc Node was not found.");
        }

        XmlNodeList engineNodes = rootNode.SelectSingleNode("Engines").SelectNodes("Engine");
        foreach (XmlNode node in engineNodes) {
            // Engines are always built from the library's "Engine" block; the node supplies only
            // their settings.
            Engine engPrefab = Instantiate(Game.library.GetBlock("Engine") as Engine);
            engPrefab.AttachTo(this);
            engPrefab.LoadFromXml(node);
        }

        tag = "Ship";
        UpdateFull();
        hull.HP = hull.HPMax;

        return true;
    }

    public bool LoadFromXml(string path) {
        Debug.Log("Loading " + path, this);
        XmlDocument doc = new XmlDocument();
        // With no resolver, external entities and DTDs referenced by the file are not fetched.
        doc.XmlResolver = null;
        doc.Load(path);

        return LoadFromXml(doc.DocumentElement);
    }

    /// <summary>
    /// Spawns a new ship from the library prefab and fills it from the document.
    /// </summary>
    public static Ship Create(XmlDocument doc) {
        Ship ship = Instantiate(Game.library.shipPrefab);
        ship.LoadFromXml(doc.DocumentElement);
        return ship;
    }

    /// <summary>
    /// Returns null and plays the error sound when the file does not exist.
    /// </summary>
    public static Ship Create(string path) {
        if (!File.Exists(path)) {
            Debug.LogError(path + " does not exist!");
            Game.library.error.Play();
            return null;
        }
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.Load(path);
        return Create(doc);
    }
    #endregion

    /// <summary>
    /// Builds a one-level LOD group per turret group from its turrets' LOD meshes; the threshold is
    /// the largest lodPercent among the turrets, at least 0.01, and below that screen size Unity
    /// culls the meshes. A group is skipped when its first turret has no LOD meshes.
    /// </summary>
    public void RefreshLODGroup() {
        foreach (TurretGroup tg in turretGroups) {
            if (tg.turrets[0].GetLODMeshes().Length == 0) {
                continue;
            }

            LODGroup lodGroup = Utility.GetOrAddComponent<LODGroup>(tg.gameObject);
            float lodPercent = 0.01f;

            List<MeshRenderer> meshes = new List<MeshRenderer>();
            foreach (TurretPart tp in tg.turrets) {
                meshes.AddRange(tp.GetLODMeshes());
                lodPercent = Mathf.Max(tp.lodPercent, lodPercent);
            }

            LOD[] lods = new LOD[1];
            LOD lod1 = new LOD(lodPercent, meshes.ToArray());
            lods[0] = lod1;

            lodGroup.SetLODs(lods);
            lodGroup.RecalculateBounds();
        }
    }

    #region GFX
    /// <summary>
    /// Shows each part's own static meshes again and removes the combined hull mesh; OptimiseMesh
    /// calls this first, so combining always starts from individual renderers.
    /// </summary>
    public void UnOptimiseMesh() {
        foreach (ShipPart sp in allParts) {
            MeshRenderer[] mrs = sp.GetStaticMeshes();
            foreach (MeshRenderer mr in mrs) {
                mr.enabled = true;
            }
        }
        hull.renderer.enabled = false;
        hull.SetMesh(null);
    }

    public void OptimiseMesh() { //combines all child block meshes into one mesh for view performance 
        UnOptimiseMesh();
        List<MeshCombineUtility.MeshInstance> instances = new List<MeshCombineUtility.MeshInstance>();

        foreach (ShipPart part in allParts) {
            MeshRenderer[] meshes = part.GetStaticMeshes();
            foreach (MeshRenderer mr in meshes) {
                // Each mesh is copied so its vertex colors can be set to the part's color without
                // changing the shared asset; the combined mesh then keeps per-part colors under
                // one material.
                Mesh mesh = Instantiate(mr.GetComponent<MeshFilter>().sharedMesh);
                Color[] colors = new Color[mesh.vertexCount];
                for (int i = 0; i < colors.Length; i++) {
                    colors[i] = part.color;
                }
                mesh.colors = colors;
                MeshCombineUtility.MeshInstance instance = new MeshCombineUtility.MeshInstance();
                instance.mesh = mesh;
                // Maps each mesh into the ship root's local space, so the combined mesh lines up
                // with the parts it replaces.
                instance.transform = transform.worldToLocalMatrix * mr.transform.localToWorldMatrix;
                instances.Add(instance);
                // Each part renderer is hidden once its mesh is included, leaving only the
                // combined mesh drawn.
                mr.enabled = false;
            }
        }

        MeshFilter hmf = Utility.GetOrAddComponent<MeshFilter>(hull); //we clear, combine, and apply combined to clean garbage memory
        hmf.mesh = MeshCombineUtility.Combine(instances.ToArray());
        hmf.mesh.RecalculateBounds();
        hmf.mesh.name = name;
        hull.renderer.material = Instantiate(Game.library.ship);
        hull.SetMesh(hmf.mesh);
        hull.renderer.enabled = true;

        //Workaround for lightproj shadow cast; since they do not cast shadow on objects in the light layer
        hullRoot.gameObject.layer = 0;

    }
    #endregion

    #region Misc Helpers
    /// <summary>
    /// Moves the parts so the rigidbody's center of mass lands on the ship origin; stations have no
    /// body and are skipped, and engines shift their start and end points by the same offset.
    /// </summary>
    public void CenterHull() {
        if (!isStation) {
            body.isKinematic = !body.isKinematic; //toggle to reset main ship component based on hull
            body.isKinematic = !body.isKinematic; //toggle back to reset
            Vector3 delta = body.centerOfMass; //get offset of body for centering of position in world. int cast fixes some floating point error
            // The offset is truncated toward zero on each axis: a center of mass at (2.7, -1.4,
            // 0.3) shifts the parts by (2, -1, 0).
            delta.x = (int)delta.x;
            delta.y = (int)delta.y;
            delta.z = (int)delta.z;
            Debug.LogWarning("Offset detected = " + delta.ToString(), this);

            foreach (ShipPart p in allParts) { //subtract offset of body from all blocks to recenter
                p.transform.localPosition -= delta; //this does not actually move this transform! only children 
                p.OnCenterHull(delta);
                if (p.GetType() == typeof(Engine)) {
                    ((Engine)p).start -= delta;
                    ((Engine)p).end -= delta;
                }
            }
        }
    }
    #endregion
}
