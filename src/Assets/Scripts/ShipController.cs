/*
 * The per-ship controller component. It tracks the attack target, the warp target, a whitelist of
 * ignored ships, fleet membership and the ship's slot in its fleet. HP is summed from the ship's
 * subsystems. Steering runs three PID controllers whose outputs are applied as torque. Lifecycle
 * events (damage, kill, death, capture, edit) update fleets, factions and encounters and are
 * forwarded to the ship's upgrades. Many methods are empty virtual hooks for subclasses. The Ship
 * is resolved lazily from the same GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[DisallowMultipleComponent]
public class ShipController : MonoBehaviour, IDamageable, IDamageSource
{
    #region Targeting
    [Header("Targeting")]
    internal GameObject _target = null;
    internal Ship _targetShip = null;
    internal Sector _warpTarget = null;
    /// <summary>
    /// Ships this controller ignores. ToggleIgnore flips membership, BlackList removes an entry,
    /// and OnDeath removes the dead ship from every controller's list.
    /// </summary>
    internal HashSet<Ship> whitelist = new HashSet<Ship>();
    private Ship _ship = null;
    #endregion

    #region Metadata
    [Header("Metadata")]
    public Fleet _fleet = null;
    /// <summary>
    /// Upgrades reverted by OnEditBegin, held so that OnEditEnd can reapply them.
    /// </summary>
    private List<Upgrade> upgradesToReactivateOnEditEnd = new List<Upgrade>();
    #endregion

    #region Physics
    [Header("PID")]
    public Vector3PID angularVelocityController = new Vector3PID(0, 0, 0);
    public Vector3PID headingController = new Vector3PID(1, 0, 0);
    public Vector3PID upController = new Vector3PID(1, 0, 0);
    #endregion

    #region Fleet Positioning
    [SerializeField]
    [Header("Fleet Positioning")]
    private Vector3 _fleetPos = Vector3.zero;
    [SerializeField]
    private int _fleetIndex = -1;
    #endregion

    #region Min/Max Values
    /// <summary>
    /// Sums the HP of all required subsystems plus any non-null optional ones, e.g. 100 + 50 with
    /// one empty optional slot gives 150. Assignments are ignored.
    /// </summary>
    public float HP
    {
        get
        {
            float value = 0;
            foreach (Subsystem ss in ship.subsystems)
            {
                value += ss.HP;
            }
            foreach (Subsystem ss in ship.optionalSubsystems)
            {
                if (ss)
                {
                    value += ss.HP;
                }
            }
            return value;
        }
        set { }
    }

    public float HPMax
    {
        get
        {
            float value = 0;
            foreach (Subsystem ss in ship.subsystems)
            {
                value += ss.HPMax;
            }
            foreach (Subsystem ss in ship.optionalSubsystems)
            {
                if (ss)
                {
                    value += ss.HPMax;
                }
            }
            return value;

        }
        set { }
    }
    #endregion

    #region Exposed Variables
    public float HPPercent
    {
        get
        {
            // Clamped to the range 0 to 1, e.g. 150 of 200 gives 0.75.
            return Mathf.Clamp(this.HP / this.HPMax, 0, 1);
        }
    }

    public Vector3 position
    {
        get
        {
            // body.centerOfMass is local; TransformDirection rotates it into world space before it
            // is added to the ship's position.
            return ship.transform.position + ship.transform.TransformDirection(body.centerOfMass);
        }
    }

    public virtual GameObject target
    {
        get
        {
            return _target;
        }
    }

    public virtual Ship targetShip
    {
        get
        {
            return _targetShip;
        }
    }

    public virtual void Attack(Ship tgtShip)
    {
        if (tgtShip)
        {
            _target = tgtShip.gameObject;
            _targetShip = tgtShip;
        }
    }

    public virtual void Attack(IDamageable dmgable)
    {
        // Casting to MonoBehaviour makes the comparison use Unity's null check, so destroyed
        // objects are rejected as well as null.
        if (dmgable as MonoBehaviour != null)
        {
            _target = dmgable.gameObject;
            _targetShip = dmgable.ship;
            Debug.Log("Attacking ", dmgable.gameObject);
        }
    }

    public virtual void StopAttack()
    {
        _target = null;
        _targetShip = null;
        // Also stops every turret group, not just the stored target.
        foreach (TurretGroup tg in ship.turretGroups)
        {
            tg.Stop();
        }
    }

    public bool IsAttacking(IDamageable dmgable)
    {
        // Answers from the turret groups' targets, not from _target.
        foreach (TurretGroup tg in this.ship.turretGroups)
        {
            if (tg.target == dmgable)
            {
                return true;
            }
        }
        return false;
    }

    public virtual Sector warpTarget
    {
        get
        {
            return _warpTarget;
        }
        set
        {
            _warpTarget = value;
            // A non-null warp target switches engines off; clearing the target does not switch
            // them back on.
            if (value)
            {
                ship.enginesActive = false;
            }
        }
    }


    public Vector3 warpTargetDirection
    {
        get
        {
            if (warpTarget)
            {
                // Within the same star system the direction is toward the target sector; otherwise
                // it is toward the target's system. Both are measured from the current StarMap
                // sector.
                if (warpTarget.system == StarMap.sector.system)
                {
                    return Vector3.Normalize(warpTarget.transform.position - StarMap.sector.transform.position);
                }
                else
                {
                    return Vector3.Normalize(warpTarget.system.transform.position - StarMap.sector.transform.position);
                }
            }
            else
            {
                Debug.LogError("NO WARP TARGET = NO WARP DIRECTION");
                return Vector3.zero;
            }
        }
    }

    public virtual void ToggleIgnore(Ship otherShip)
    {
        if (this.whitelist.Contains(otherShip))
        {
            this.whitelist.Remove(otherShip);
        }
        else
        {
            whitelist.Add(otherShip);
        }
    }

    public virtual void WhiteList(Ship otherShip)
    {
        this.whitelist.Add(otherShip);
    }

    public virtual void BlackList(Ship otherShip)
    {
        if (this.whitelist.Contains(otherShip))
        {
            this.whitelist.Remove(otherShip);
        }
    }

    public Ship ship
    {
        get
        {
            if (!this._ship)
            {
                this._ship = this.GetComponent<Ship>();
            }
            return this._ship;
        }
    }

    public StatBonus statBonus
    {
        get
        {
            return this.ship.statBonus;
        }
    }

    public Rigidbody body
    {
        get
        {
            return this.ship.body;
        }
    }

    public Fleet fleet
    {
        get
        {
            return this._fleet;
        }
        set
        {
            // Leaving the old fleet before joining the new one moves the ship instead of adding it
            // to both; assigning null only removes it.
            if (this._fleet != null)
            {
                this._fleet.Remove(this.ship);
            }

            this._fleet = value;

            if (this._fleet != null)
            {
                this._fleet.Add(this.ship);
            }
        }
    }

    public Faction faction
    {
        get
        {
            if (this.fleet != null && this.fleet.faction != null)
            {
                return this.fleet.faction;
            }
            else
            {
                return null;
            }
        }
    }

    public virtual int credits
    {
        get
        {
            // Reads the faction's credits, or 0 without a faction. Writes without a faction are
            // ignored, and writes are clamped at 0, so 10 - 25 stores 0.
            if (this.faction)
            {
                return this.faction.credits;
            }
            return 0;
        }
        set
        {
            if (this.faction)
            {
                this.faction.credits = Mathf.Max(0, value);
            }
        }
    }

    public Vector3 fleetPos
    {
        get
        {
            return this._fleetPos;
        }
    }

    public int fleetindex
    {
        get
        {
            return this._fleetIndex;
        }
    }

    public void OnFleetRefresh(Vector3 fPos, int fIndex)
    {
        this._fleetPos = fPos;
        this._fleetIndex = fIndex;
    }

    public Transform subsystemRoot
    {
        get
        {
            return this.ship.subsystemRoot;
        }
    }
    #endregion

    #region PID Functions
    internal virtual void PIDUpdate(Vector3 tgtF, Vector3 tgtU)
    {
        if (!this.body)
        {
            return;
        }

        // The negated angular velocity is the error, so this controller works against any spin.
        Vector3 curAnglVel = this.body.angularVelocity * -1;
        Vector3 angularVelocityOutput = this.angularVelocityController.Update(curAnglVel, Time.fixedDeltaTime);
        // Keeps the output's direction but clamps its length between shipMinRotationSpeed and the
        // ship's rotationSpeed. A zero output normalizes to zero and so stays zero.
        angularVelocityOutput = angularVelocityOutput.normalized * Mathf.Clamp(angularVelocityOutput.magnitude, Game.gameVars.shipMinRotationSpeed, this.ship.rotationSpeed);
        // The cross product gives the turn axis, with a length equal to the sine of the angle,
        // which is zero both when aligned and when facing exactly away. The extra cross with right
        // when the dot product is negative gives a non-zero error for a target behind the ship.
        Vector3 headingError = Vector3.Cross(this.transform.forward, tgtF);
        if (Vector3.Dot(this.transform.forward, tgtF) < 0)
        {
            headingError += Vector3.Cross(this.transform.right, tgtF);
        }
        Vector3 headingOutput = this.headingController.Update(headingError, Time.fixedDeltaTime);
        headingOutput = headingOutput.normalized * Mathf.Clamp(headingOutput.magnitude, Game.gameVars.shipMinRotationSpeed, this.ship.rotationSpeed);
        Vector3 upError = Vector3.Cross(this.transform.up, tgtU);
        Vector3 upOutput = this.upController.Update(upError, Time.fixedDeltaTime);
        upOutput = upOutput.normalized * Mathf.Clamp(upOutput.magnitude, Game.gameVars.shipMinRotationSpeed, this.ship.rotationSpeed);
        // Torques are applied as accelerations, so mass does not change turn rate; each torque is
        // scaled by dragControl.
        this.body.AddTorque(angularVelocityOutput * this.ship.dragControl, ForceMode.Acceleration);
        this.body.AddTorque(headingOutput * this.ship.dragControl, ForceMode.Acceleration);
        this.body.AddTorque(upOutput * this.ship.dragControl, ForceMode.Acceleration);

    }
    #endregion
    public virtual void OnEmpty()
    {
    }

    public virtual void OnDeath()
    {
        // Unselectable, cleared from the context menu, removed from its fleet, counted as a
        // faction loss and removed from every controller's whitelist. Encounters and the player's
        // allies are only updated in the Game level.
        ship.selectable = false;
        if (ContextMenu.instance && ContextMenu.targetShip == ship)
        {
            ContextMenu.target = null;
        }
        if (this.fleet != null)
        {
            this.fleet.Remove(ship);
        }
        if (this.faction)
        {
            this.faction.AddLoss(ship);
        }
        foreach(Ship s in Ship.allShips)
        {
            s.controller.BlackList(ship);
        }
        if (Game.level == Level.Game)
        {
            Encounter[] encs = StarMap.sector.GetComponentsInChildren<Encounter>();
            foreach (Encounter e in encs)
            {
                e.OnDeath(this);
            }

            Player.instance.allies.Remove(ship);
        }
        
    }

    public virtual void OnExplode()
    {
    }

    public virtual void OnRemove()
    {
    }

    public virtual void OnDamageDealt(DamageEvent dmgEvent)
    {
        foreach (Upgrade u in ship.upgrades)
        {
            u.OnDamageDealt(dmgEvent);
        }
    }

    public virtual void OnKill(DamageEvent dmgEvent)
    {
        // Credits are paid only when the killed object has a WarpCoreSS among its parents and this
        // ship has a faction. The salvage roll is scaled by salvageRate and rounded: a roll of 150
        // at rate 1.2 pays 180.
        WarpCoreSS ss = dmgEvent.target.gameObject.GetComponentInParent<WarpCoreSS>();
        if (ss && this.faction)
        {
            int creditsGained = Mathf.RoundToInt(UnityEngine.Random.Range(ss.ship.salvageValueMin, ss.ship.salvageValueMax) * ship.statBonus.salvageRate);
            this.credits += creditsGained;
            this.faction.creditsGained += creditsGained;
            this.faction.AddKill(ss.ship);
        }
        // Upgrades are notified for every kill, credited or not.
        foreach (Upgrade u in ship.upgrades)
        {
            u.OnKill(dmgEvent);
        }
    }

    public virtual void OnDamageReceived(DamageEvent dmgEvent)
    {
        foreach (Upgrade u in ship.upgrades)
        {
            u.OnDamageReceived(dmgEvent);
        }
    }

    public virtual void OnKilledBy(DamageEvent dmgEvent)
    {
    }

    public virtual bool WarpReady()
    {
        if (!warpTarget)
        {
            return false;
        }
        // A dot product above 0.99999 means the ship faces within about 0.26 degrees of the warp
        // direction.
        return Vector3.Dot(transform.forward, warpTargetDirection) > 0.99999f;
    }

    public virtual void OnWarpBegin()
    {
    }

    public virtual void OnWarpExit()
    {
    }

    public virtual void OnPlayerWarpBegin()
    {
    }

    public virtual void OnPlayerWarpExit()
    {
    }

    public virtual void OnEditBegin()
    {
        // First reapplies upgrades left over from an earlier begin with no matching end. Then it
        // reverts every active upgrade and remembers it, so editing sees the ship without upgrade
        // effects.
        foreach (Upgrade u in upgradesToReactivateOnEditEnd)
        {
            if (!u.activated)
            {
                u.Apply(ship);
            }
        }
        upgradesToReactivateOnEditEnd.Clear();

        foreach (Upgrade u in ship.upgrades)
        {
            if (u.activated)
            {
                u.Revert(ship);
                upgradesToReactivateOnEditEnd.Add(u);
            }
        }
    }

    public virtual void OnEditEnd()
    {
        foreach (Upgrade u in upgradesToReactivateOnEditEnd)
        {
            // Only upgrades that are not active are applied, so none is applied twice.
            if (!u.activated)
            {
                u.Apply(ship);
            }
        }

        upgradesToReactivateOnEditEnd.Clear();
    }

    public virtual void OnTargetedBy(ShipController attacker)
    {
    }
    public virtual void OnTarget(ShipController target)
    {
    }

    public virtual void Capture(ShipController captive)
    {
        // A captured station stays in its own fleet and that fleet's faction changes; this
        // requires the station to have a fleet.
        if (captive.ship.isStation)
        {
            captive.StopAttack();
            captive.fleet.faction = this.faction;
            captive.OnCaptured();
        }
        else
        {
            captive.StopAttack();
            // Other ships join the captor's fleet, take its engine trail colour and are recorded
            // as a capture.
            captive.fleet = this.fleet;
            captive.ship.engineCore.SetTrailColor(this.ship.engineColor);
            captive.OnCaptured();
            if (faction)
            {
                faction.AddCapture(captive.ship);
            }
        }
    }

    public virtual void Abandon(ShipController ally)
    {
        ally.fleet = null;
    }

    public virtual void OnCaptured()
    {
        this.StopAttack();
        if (StarMap.sector)
        {
            Encounter[] encs = StarMap.sector.GetComponentsInChildren<Encounter>();
            foreach (Encounter e in encs)
            {
                e.OnCapture(this);
            }
        }
        List<Subsystem> subsystems = ship.GetAllSubsystems();
        foreach (Subsystem ss in subsystems)
        {
            // Repair cooldowns end and every subsystem returns to full HP.
            ss.repairCooldownTimer.TimerEnd();
            ss.HP = ss.HPMax;
        }
        if (!ship.isStation)
        {
            // Non-station ships get a full crew, cannot be incapacitated by crew loss and go idle.
            ship.SetRecoverableCrew(ship.maxCrew);
            ship.SetCrew(ship.maxCrew);
            ship.crewCanIncapacitate = false;
            ship.shipState = EShipState.Idle;
        }
    }

    /// <summary>
    /// Both interfaces resolve to this component's own GameObject.
    /// </summary>
    GameObject IDamageable.gameObject
    {
        get
        {
            return this.gameObject;
        }
    }

    GameObject IDamageSource.gameObject
    {
        get
        {
            return this.gameObject;
        }
    }
}
