/*
 * Drives the locally controlled ship from button and axis input, and passes its orders on to the
 * ships in the allies list. Awake registers the component as Game.player, which the static
 * instance, ui, playerShip and playerFaction accessors read back. Update handles hotkeys for
 * saving, photo mode, pausing, screenshots, targeting and the map. FixedUpdate turns axis input
 * into torque or steers toward a warp target. Setting warpTarget starts the ChargeWarp coroutine,
 * which waits, plays the charge effect and then calls StarMap.Warp. Capture, Abandon and SendHome
 * move ships into and out of the allies list and rebuild the fleet panel.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using System.IO;

public class Player : ShipController {

    /// <summary>
    /// Shared home-station encounter; null means no station exists, which makes MoveStation and
    /// SendHome do nothing.
    /// </summary>
    public static StationEncounter stationEncounter;
    
    public List<TurretGroup> selectedGroups = new List<TurretGroup>();
    [Header("Fleet")]
    public List<Ship> allies = new List<Ship>();

    public FX warpChargeFX;

    public bool lockControls = false;

    /// <summary>
    /// Seconds of warp charge accumulated by ChargeWarp; reset to zero at the start of each charge.
    /// </summary>
    float warpChargeT = 0f;

    /// <summary>
    /// Handle of the running ChargeWarp coroutine, kept so the warpTarget setter can stop a charge
    /// before starting another.
    /// </summary>
    Coroutine warpChargeRoutine;

    public static Player instance
    {
        get
        {
            return Game.player;
        }
    }

    public static PlayerUI ui {
        get {
            return Game.playerUI;
        }
    }

    /// <summary>
    /// The player's target is whatever the context menu has selected, so clicking in the UI is what
    /// aims the ship.
    /// </summary>
    public override GameObject target
    {
        get
        {
            return ContextMenu.target;
        }
    }

    public override Ship targetShip
    {
        get
        {
            return ContextMenu.targetShip;
        }
    }

    /// <summary>
    /// The player never attacks through these overloads; attacks are issued per turret group from
    /// the Attack hotkey in Update.
    /// </summary>
    public override void Attack(IDamageable dmgable)
    {
        Debug.LogWarning("Player.Attack() does nothing!");
    }
    public override void Attack(Ship tgtShip)
    {
        Debug.LogWarning("Player.Attack() does nothing!");
    }

    /// <summary>
    /// Stops the base attack state, every own turret group and then each ally's controller, so one
    /// Stop order halts the whole fleet.
    /// </summary>
    public override void StopAttack()
    {
        base.StopAttack();

        foreach (var group in ship.turretGroups)
        {
            group.Stop();
        }

        foreach (var ally in allies)
        {
            ally.controller.StopAttack();
        }
    }

    /// <summary>
    /// Runs three checks in order and stops at the first that fails, so only that reason is logged:
    /// too few credits, any encounter in the current sector, or the station already being in this
    /// sector.
    /// </summary>
    public bool CanCreateOrMoveStation(bool logError)
    {
        if (this.credits < Game.gameVars.starterStationCost)
        {
            if (logError)
            {
                CombatLogEntry.Log("Cannot place station - not enough credits");
            }

            return false;
        }

        if (StarMap.sector.encounters.Length > 0)
        {
            if (logError)
            {
                CombatLogEntry.Log("Cannot place station - too many encounters in this sector. Look for a clear sector.");
            }

            return false;
        }

        if(stationEncounter != null && StarMap.sector == stationEncounter.sector)
        {
            if (logError)
            {
                CombatLogEntry.Log("Cannot place station - station is already here");
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false even when the checks pass if no station exists yet, because there is nothing
    /// to move.
    /// </summary>
    public bool MoveStation()
    {
        if (!CanCreateOrMoveStation(true)) return false; 

        if (stationEncounter != null)
        {
            stationEncounter.MoveStation();
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Each pass draws one locked item and unlocks it; the item is removed from the candidate list
    /// so the same item cannot be drawn twice.
    /// </summary>
    public static void UnlockRandomItem(int count = 1, bool dialog = true)
    {
        var possibleRewards = Player.playerFaction.GetLockedItems();

        var rewards = new List<Item>();

        int goldReward = 0;

        //Grant rewards
        for(int i = 0; i < count; i++)
        {
            var reward = Utility.GetRandom(possibleRewards);

            // When no item comes back, the pass pays credits instead, scaled by ship cost and
            // category.
            if(reward != null)
            {
                possibleRewards.Remove(reward);
                rewards.Add(reward);
                Player.playerFaction.Unlock(reward);
            }
            else
            {
                Debug.Log("No available reward item was found - giving money reward instead");
                // Example: a ship costing 2000 with a roll of 0.05 gives 100 base, plus 100 ×
                // (category index 1 + 1) = 200, so 300 credits for that pass.
                int baseGold = Mathf.RoundToInt(Player.playerShip.cost * Random.Range(0.025f,0.1f));

                goldReward += baseGold + 100 * (Player.playerShip.category.index+1);
            }
        }

        if (goldReward > 0)
        {
            instance.credits += goldReward;
        }
        
        if (dialog)
        {
            // Only item rewards reach the dialog; credit payouts are added to credits without
            // being listed.
            ui.lootDialog.Init(ref rewards);
        }
        
    }

    public static Ship playerShip
    {
        get
        {
            // Gives null when no player component has been registered in Game.player.
            return instance ? instance.ship : null;
        }
    }

    public static Faction playerFaction
    {
        get
        {
            return instance ? instance.faction : null;
        }
    }

    /// <summary>
    /// Null and already-selected groups are ignored, so OnTargeterSelect is sent only on a real
    /// change.
    /// </summary>
    public void Select(TurretGroup group)
    {
        if (group != null && !selectedGroups.Contains(group))
        {

            this.selectedGroups.Add(group);
            group.BroadcastMessage("OnTargeterSelect");
        }
    }

    /// <summary>
    /// Deselecting a group that is not selected does nothing and sends no message.
    /// </summary>
    public void Deselect(TurretGroup group)
    {
        if (this.selectedGroups.Contains(group))
        {
            this.selectedGroups.Remove(group);
            group.BroadcastMessage("OnTargeterDeselect");
        }
    }

    

    /// <summary>
    /// Refreshes the fleet data before rebuilding the panel so the panel shows the current allies
    /// list.
    /// </summary>
    public void RefreshFleet()
    {
        this.fleet.Refresh();
        ui.BuildFleetPanel();

    }
    /// <summary>
    /// Ignore, whitelist and blacklist choices are repeated on each ally's controller so the fleet
    /// treats the ship the same way.
    /// </summary>
    public override void ToggleIgnore(Ship otherShip)
    {
        base.ToggleIgnore(otherShip);

        foreach (var ally in allies)
        {
            ally.controller.ToggleIgnore(otherShip);
        }
    }
    public override void WhiteList(Ship otherShip)
    {
        base.WhiteList(otherShip);

        foreach (var ally in allies)
        {
            ally.controller.WhiteList(otherShip);
        }
    }
    public override void BlackList(Ship otherShip)
    {
        base.BlackList(otherShip);

        foreach (var ally in allies)
        {
            ally.controller.BlackList(otherShip);
        }
    }



    public override int credits
    {
        get
        {
            return base.credits;
        }

        // Negative values are clamped, so setting -50 stores 0.
        set
        {
            var previous = credits;
            base.credits = Mathf.Max(0, value);

            // The log line compares the value before the change with the faction's credits after
            // it and logs only when they differ.
            if (Options.instance.logResourceGain)
            {
                if (previous > faction.credits)
                {
                    CombatLogEntry.Log("Removed <b>" + Mathf.Abs(previous - faction.credits) + "</b> credits");
                }
                else if (previous < faction.credits)
                {
                    CombatLogEntry.Log("Gained <b>" + Mathf.Abs(previous - faction.credits) + "</b> credits");
                }
            }
        }
    }

    public override Sector warpTarget
    {
        get
        {
            return base.warpTarget;
        }

        set
        {
            // Allies get the same destination, so the fleet warps together.
            base.warpTarget = value;

            foreach (var ally in allies)
            {
                ally.controller.warpTarget = value;
            }

            // Any effect and charge in progress are cancelled first, so picking a new target
            // restarts the full charge instead of running two coroutines.
            warpChargeFX.Stop();
            if (warpChargeRoutine != null)
            {
                StopCoroutine(warpChargeRoutine);
                warpChargeRoutine = null;
            }

            if (value != null)
            {
                ui.WarpingToLabel.text = "Warping to " + value.fullName;
                ui.animState = 11;

                // Charge time is five seconds of fixed-update time, counted once WarpReady returns
                // true.
                warpChargeRoutine = StartCoroutine(ChargeWarp(5f));
            }
            else
            {
                // Clearing the target resets the animation only if it is still the warping state
                // 11, leaving any other panel state in place.
                if(ui.animState == 11)
                {
                    ui.animState = 0; 
                }
            }
        }
    }


    /// <summary>
    /// Must run before other code reads Player.instance or Player.ui, since both resolve through
    /// Game.player.
    /// </summary>
    void Awake()
    {

        Game.player = this;

        // The charge effect is parented to the ship with its local coordinates reset so it follows
        // the ship.
        warpChargeFX = Instantiate(Game.library.playerWarpChargeFX);
        warpChargeFX.transform.SetParent(transform);
        Utility.ResetCoordinates(warpChargeFX.transform, true, true);
        Destroy(ship.widget.gameObject);
        
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetButtonDown("Quick Save"))
        {
            Game.Save();
        }

        // Photo mode hides the UI and detaches the orbit camera. Smoothing is multiplied by 5 and
        // divided by 5 when leaving, so repeated toggles return it to its starting value.
        if (Input.GetButtonDown("Photo Mode"))
        {
            if (lockControls)
            {
                lockControls = false;
                ui.visible = true;
                Cameras.mouseOrbit.target = transform;
                Cameras.mouseOrbit.smoothing /= 5f;
            }
            else
            {
                lockControls = true;
                ui.visible = false;
                Cameras.mouseOrbit.target = null;
                Cameras.mouseOrbit.smoothing *= 5f;
            }
        }

        if (Input.GetButtonDown("Screenshot"))
        {
            var path = Game.instance.savePath + playerFaction.name + "/Screenshots";

            if (!Directory.Exists(path))
            {
                Debug.LogError(path + " could not be found");
                Directory.CreateDirectory(path);
            }

            var filePath = path + "/Warfleet " + System.DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss") + ".png";



            CombatLogEntry.Log("Saved screenshot " + filePath);
            Application.CaptureScreenshot(filePath);
        }

        if (Input.GetButtonDown("Pause"))
        {
            // Any positive time scale counts as running, so a scale of 0.5 pauses to 0 and then
            // resumes at 1.
            if(Time.timeScale > 0)
            {
                Time.timeScale = 0;
            }
            else
            {
                Time.timeScale = 1;
            }

        }

        if (Input.GetButtonDown("Hide UI"))
        {
            ui.visible = !ui.visible;
        }

        // Ship controls and combat hotkeys are read only while the star map is closed; the Map key
        // below works either way.
        if (!StarMap.open)
        {
            // The engine axis nudges the speed factor by axis × deltaTime each frame, so holding
            // full axis for one second changes it by 1.
            ship.maxSpeedFactor += Input.GetAxis("Engine Force") * Time.deltaTime;

            if (Input.GetButtonDown("Stop"))
            {
                StopAttack();
            }

            // Cancel deselects every turret control and clears the target.
            if (Input.GetButtonDown("Cancel"))
            {
                foreach(var group in ui.turretControls)
                {
                    group.selected = false;
                }
                ContextMenu.target = null;
            }
            if (Input.GetButtonDown("Toggle Engines"))
            {
                ship.enginesActive = !ship.enginesActive;
            }
            if (Input.GetButtonDown("Next Target"))
            {
                NextEnemyTarget();
            }


            if (Input.GetButtonDown("Attack"))
            {

                // Attacking needs a selected ship of another faction; otherwise the error sound
                // plays and nothing fires.
                if (ContextMenu.target && ContextMenu.targetShip && ContextMenu.targetShip.controller.faction != playerFaction)
                {
                    foreach (var group in this.ship.turretGroups)
                    {
                        // Every turret group aims at the target's warp core, and all turret
                        // controls switch to auto-fire.
                        group.Attack(ContextMenu.targetShip.warpCore);
                    }
                    foreach(var group in ui.turretControls)
                    {
                        group.autoFire = true;
                    }
                }
                else
                {
                    Game.library.error.Play();
                }

            }
            TurretControllerShortcuts();
            AbilityControlShortcuts();
            ItemPanelShortcuts();
        }



        if (Input.GetButtonDown("Map") && Game.level == Level.Game)
        {
            if (!StarMap.open)
            {
                StarMap.Open();
            }
            else
            {
                StarMap.Close();
            }
        }
    }

    void FixedUpdate()
    {
        // Any pitch, roll or yaw input above 0.01 cancels a pending warp, handing steering back to
        // the player.
        if (Mathf.Abs(Input.GetAxis("Pitch")) > 0.01f || Mathf.Abs(Input.GetAxis("Roll")) > 0.01f || Mathf.Abs(Input.GetAxis("Yaw")) > 0.01f)
        {
            warpTarget = null;
        }

        if (warpTarget)
        {
            var dir = warpTargetDirection;
            var up = transform.up;

            // While a warp target is set, the ship turns toward it by PID and keeps its current up
            // vector.
            PIDUpdate(dir, up);
        }
        else if(ship.shipState == EShipState.Idle && !StarMap.open && !lockControls)
        {
            // The normalized bounding-box extents weight rotation speed per axis. A box of (2,1,4)
            // normalizes to about (0.44,0.22,0.87), so with rotationSpeed 10 pitch uses 4.4 unless
            // the minimum rotation speed is larger.
            var shipShape = (ship.boxMax - ship.boxMin).normalized;

            // Simple controls, or holding Align ship, steer a desired forward vector by PID with
            // world up kept as up instead of applying raw torque.
            if (Options.instance.simpleControls || Input.GetButton("Align ship"))
            {
                var dForward = (transform.forward + Input.GetAxis("Yaw") * transform.right - Input.GetAxis("Pitch")*Vector3.up).normalized;

                

                PIDUpdate(dForward, Vector3.up);
            }
            else
            {
                body.AddTorque(ship.transform.right * ship.dragControl * Mathf.Max(Game.gameVars.shipMinRotationSpeed, ship.rotationSpeed * shipShape.x) * Input.GetAxis("Pitch"), ForceMode.Acceleration);
                body.AddTorque(Vector3.up * ship.dragControl * Mathf.Max(Game.gameVars.shipMinRotationSpeed, ship.rotationSpeed * shipShape.y) * Input.GetAxis("Yaw"), ForceMode.Acceleration);
                body.AddTorque(ship.transform.forward * ship.dragControl * Mathf.Max(Game.gameVars.shipMinRotationSpeed, ship.rotationSpeed * shipShape.z) * Input.GetAxis("Roll"), ForceMode.Acceleration);
            }
        }

        // Checked every fixed step, so a ship in the Empty state keeps the UI in animation state
        // 5.
        if (ship.shipState == EShipState.Empty)
        {
            ui.animState = 5;
        }
    }



    void OnEnable()
    {
        // Ship and UI are checked because OnEnable can run before they exist.
        if (ship)
        {
            foreach (var group in ship.turretGroups)
            {
                group.enabled = true;
            }
        }

        if (ui)
        {
            ui.visible = true;
        }
    }

    void OnDisable()
    {

        foreach (var group in ship.turretGroups)
        {
            group.enabled = false;
        }
        if (ui)
        {
            ui.visible = false;
        }
    }

    public override void OnDeath()
    {
        base.OnDeath();
        
        // The camera stays at twice the ship radius and cannot be zoomed, because the zoom speed
        // is set to zero.
        Cameras.mouseOrbit.distance = ship.radius * 2f;
        Cameras.mouseOrbit.distanceSpeed = 0f;
        

        // Disabling this component stops input handling and runs OnDisable, which hides the UI;
        // the UI is then shown again for the death screen.
        this.enabled = false;
        ui.visible = true;
        ui.animState = 5;
    }

    /// <summary>
    /// Destroys every hull, engine and turret child and empties the part list, then clears any
    /// target.
    /// </summary>
    public override void OnRemove()
    {
        base.OnRemove();
        Utility.DestroyChildren(ship.hullRoot);
        Utility.DestroyChildren(ship.engineRoot);
        Utility.DestroyChildren(ship.turretRoot);
        ship.allParts.Clear();

        ContextMenu.target = null;
    }

    /// <summary>
    /// After editing, the UI is rebuilt, engine trails take the faction colour's hue, and the warp
    /// effect is scaled to the ship radius.
    /// </summary>
    public override void OnEditEnd()
    {
        base.OnEditEnd();

        Cameras.mouseOrbit.target = transform;

        ui.BuildUI();
        
        if(faction)
            ship.engineCore.SetTrailColor(new HSBColor(faction.color).h);

        if (fleet != null && fleet.faction)
        {
            foreach (var ally in allies)
            {
                ally.engineCore.SetTrailColor(new HSBColor(faction.color).h);
            }
        }

        warpChargeFX.transform.localScale = ship.radius * Vector3.one;
    }



    public override void OnPlayerWarpBegin()
    {
        base.OnPlayerWarpBegin();
        // The player is unparented first, so allies given transform.parent on the next line are
        // also moved to the scene root.
        transform.SetParent(null);

        foreach (var ally in allies)
        {
            ally.transform.SetParent(transform.parent);

            ally.BroadcastMessage("OnWarpBegin");
        }
        ui.visible = false;

        // Attacks stop before the warp, cascading to allies as in StopAttack.
        StopAttack();

        gameObject.BroadcastMessage("OnWarpBegin");
    }

    public override void OnPlayerWarpExit()
    {
        // On arrival the player joins the new sector root, and each ally is parented to the same
        // root.
        transform.SetParent(StarMap.sectorRoot);

        foreach (var ally in allies)
        {
            ally.transform.SetParent(transform.parent);

            ally.BroadcastMessage("OnWarpExit");
        }

        

        // Clearing warpTarget runs its setter, stopping the charge effect and resetting the
        // warping animation.
        warpTarget = null;

        if (!StarMap.open)
        {
            ui.visible = true;
        }

        // Sleeping the rigidbody drops any leftover velocity from the jump.
        body.Sleep();

        gameObject.BroadcastMessage("OnWarpExit");
    }

    IEnumerator ChargeWarp(float delay)
    {
        warpChargeT = 0f;

        // The charge waits, one fixed step at a time, until WarpReady returns true before it
        // starts counting.
        while(!WarpReady()){
            yield return new WaitForFixedUpdate();
        }

        warpChargeFX.color = ship.engineColor;
        warpChargeFX.Play(false);

        // Counting fixedDeltaTime means the five-second charge is 250 steps at a 0.02 s fixed
        // step.
        while (warpChargeT < delay)
        {
            warpChargeT += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        // Ships are snapped to face the warp direction just before the jump, so the PID alignment
        // need not be exact.
        transform.rotation = Quaternion.LookRotation(warpTargetDirection, transform.up);




        foreach (var ally in this.allies)
        {
            ally.transform.rotation = Quaternion.LookRotation(warpTargetDirection, transform.up);
        }

        StarMap.Warp(warpTarget);

        yield return null;
    }



    public override void OnKill(DamageEvent dmgEvent)
    {
        base.OnKill(dmgEvent);
    }

    public override void Capture(ShipController captive)
    {
        // Stations are captured without joining the allies list, but their store entry becomes
        // buildable.
        if(captive.ship.isStation)
        {
            base.Capture(captive);

            var storeEntry = Game.shipLibrary.GetStationEntry(captive.name);

            //Allow it to be re-made (it should otherwise only be unlocked through captures)
            if (storeEntry && !faction.availableStations.Contains(storeEntry))
            {
                faction.availableStations.Add(storeEntry);
            }

            if(ContextMenu.target == captive.gameObject)
            {
                ContextMenu.target = captive.gameObject;
            }
        }
        else
        {
            // A ship already in the allies list is not captured again, so it is never added twice.
            if (this.allies.Contains(captive.ship))
            {
                return;
            }

            base.Capture(captive);

            var storeEntry = Game.shipLibrary.GetShipEntry(captive.name);

            //Allow it to be re-made (it should otherwise only be unlocked through captures)
            if (storeEntry && !faction.availableShips.Contains(storeEntry))
            {
                faction.availableShips.Add(storeEntry);
            }

            Utility.SetTagRecursively(captive.gameObject, "Ally");
            // New allies are crewed at their minimum and marked not emptyable; the same minimum
            // crew returns to the player in Abandon.
            captive.ship.SetCrew(captive.ship.minCrew);
            captive.ship.emptyable = false;
            captive.ship.disableWarpSound = true;

            // If the player was targeting the captured ship, all attacks stop so the fleet does
            // not fire on its new ally.
            if(target == captive.gameObject)
            {
                StopAttack();
            }

            if (ContextMenu.target == captive.gameObject)
            {
                ContextMenu.target = captive.gameObject;
            }
            allies.Add(captive.ship);
            RefreshFleet();
        }

    }

    public override void Abandon(ShipController ally)
    {
        base.Abandon(ally);

        // The abandoned ship's minimum crew is returned to the player's ship before it leaves the
        // allies list.
        this.ship.AddCrew(ally.ship.minCrew);

        allies.Remove(ally.ship);

        RefreshFleet();
    }



    /// <summary>
    /// Does nothing without a home station. Otherwise the ally leaves the fleet, becomes
    /// unselectable, unkillable and untargetable, gives its minimum crew to the station, is stored
    /// there and warps out over three seconds.
    /// </summary>
    public void SendHome(ShipController ally)
    {
        if(stationEncounter != null)
        {
            ally.fleet = null;
            ally.ship.selectable = false;
            ally.ship.killable = false;
            ally.ship.targetable = false;

            allies.Remove(ally.ship);
            stationEncounter.station.AddCrew(ally.ship.minCrew);

            stationEncounter.StoreShip(ally.ship);

            ui.BuildStationPanel();
            ally.ship.PlayWarpOut(3f);

            ui.BuildFleetPanel();
        }
        

    }

    public void ClearTurretGroupSelection()
    {
        foreach(TurretGroupUI group in ui.turretControls)
        {
            group.selected = false;
        }
    }

    public void OnMapOpen()
    {
        ClearTurretGroupSelection();
        ContextMenu.target = null;

        ui.visible = false;
    }

    public void OnMapClose()
    {
        ui.visible = true;
    }


    /// <summary>
    /// Number keys 1–9 toggle the controls in order. Ctrl+A selects all of them, and Ctrl plus a
    /// digit toggles the control ten places on, so with 12 controls Ctrl+2 toggles index 11.
    /// </summary>
    void TurretControllerShortcuts()
    {
        for (int i = 0; i < ui.turretControls.Count; i++)
        {

            if (Input.GetKey(KeyCode.LeftControl))
            {

                if (Input.GetKeyDown(KeyCode.A))
                {
                    ui.turretControls[i].selected = true;
                    Game.library.confirm.Play();
                }

                else if (i + 10 < ui.turretControls.Count && Input.GetKeyDown((i + 1).ToString()))
                {
                    ui.turretControls[i + 10].selected = !ui.turretControls[i + 10].selected;
                    Game.library.confirm.Play();
                }
                
            }
            else if (Input.GetKeyDown((i + 1).ToString()))
            {
                ui.turretControls[i].selected = !ui.turretControls[i].selected;
                Game.library.confirm.Play();
            }

        }


    }

    void AbilityControlShortcuts()
    {
    }

    /// <summary>
    /// Each hotkey opens the panel state 3 and switches on the toggle for its tab.
    /// </summary>
    void ItemPanelShortcuts()
    {
        if (Input.GetButtonDown("My Ship"))
        {
            ui.animState = 3;
            ui.MyShipToggle.isOn = true;
        }
        if (Input.GetButtonDown("My Fleet"))
        {
            ui.animState = 3;
            ui.MyFleetToggle.isOn = true;
        }
        if (Input.GetButtonDown("My Faction"))
        {
            ui.animState = 3;
            ui.MyFactionToggle.isOn = true;
        }
        if (Input.GetButtonDown("Items"))
        {
            ui.animState = 3;
            ui.ExpertiseToggle.isOn = true;
        }
        if (Input.GetButtonDown("Home Station"))
        {
            ui.animState = 3;
            ui.MyStationToggle.isOn = true;
        }
    }

    /// <summary>
    /// Candidates are selectable ships that are neither allies nor the player's ship, sorted
    /// nearest first.
    /// </summary>
    void NextEnemyTarget()
    {
        var enemies = Ship.allShips.FindAll(x => x.selectable && !allies.Contains(x) && x != playerShip);

        //Sort by distance from closest to the player
        var orderedEnemies = enemies.OrderBy(x => Vector3.Distance(x.transform.position, playerShip.transform.position));

        if (orderedEnemies.Count() > 0)
        {
            //Target the closest if not targeting a ship or targeting a ship that isn't an enemy
            if (ContextMenu.targetShip && !allies.Contains(ContextMenu.targetShip))
            {
                //Pick the next ship after the current target
                List<Ship> enemyList = new List<Ship>(orderedEnemies);
                // FindIndex gives -1 when the current target is not a candidate, so the +1 makes
                // it 0 and the nearest enemy is chosen. With three enemies and the farthest
                // targeted, the index reaches 3 and wraps to 0.
                int index = enemyList.FindIndex(x => x == ContextMenu.targetShip) + 1;

                if (index >= enemyList.Count) index = 0;

                ContextMenu.target = enemyList[index].gameObject;
            }
            else
                ContextMenu.target = orderedEnemies.First().gameObject;
        }
    }
}
