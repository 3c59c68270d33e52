using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class Fleet
{
    /// <summary>
    /// RequestTarget has no case for COUNT, so a fleet set to COUNT always gets null.
    /// </summary>
    public enum AIRoutine
    {
        STATIONARY,
        ROAMING,
        SWARM,
        COUNT
    }

    // AI
    [Header("AI")]
    public AIRoutine routine = AIRoutine.ROAMING;

    // Main Faction association
    public Faction faction;

    // Target Faction implementation.
    public Faction targetFaction;
    [SerializeField]
    private List<Ship> ships = new List<Ship>();
    [SerializeField]
    private List<Vector3> positions = new List<Vector3>();
    public Ship mainShip;

    public Fleet()
    {

    }

    /// <summary>
    /// The third argument is the player fleet's ship count times three, so a 4-ship player fleet
    /// gives 12. Player.instance.fleet must already exist. LookRotation(-offset) faces the ships
    /// back toward the sector origin, so offset should be non-zero.
    /// </summary>
    public Fleet(float budget, Vector3 offset, Faction faction = null, bool bestFit = true)
    {
        List<ShipLibraryEntry> prefabs = bestFit ? ShipLibrary.GetShips(budget, faction, Player.instance.fleet.GetShips().Count * 3) : ShipLibrary.GetRandomShips(budget, faction, Player.instance.fleet.GetShips().Count * 3);
        Load(ref prefabs, offset, Quaternion.LookRotation(-offset), faction);
    }

    public Fleet(float budget, Vector3 offset, Quaternion orientation, Faction faction, bool bestFit = true)
    {
        List<ShipLibraryEntry> prefabs = bestFit ? ShipLibrary.GetShips(budget, faction, Player.instance.fleet.GetShips().Count * 3) : ShipLibrary.GetRandomShips(budget, faction, Player.instance.fleet.GetShips().Count * 3);
        Load(ref prefabs, offset, orientation, faction);
    }

    public Fleet(ref List<ShipLibraryEntry> prefabs, Vector3 offset, Faction fact = null)
    {
        Load(ref prefabs, offset, Quaternion.LookRotation(-offset), fact);
    }

    public Fleet(ref List<ShipLibraryEntry> prefabs, Vector3 offset, Quaternion orientation, Faction fact = null)
    {
        Load(ref prefabs, offset, orientation, fact);
    }

	/// <summary>
	/// Returns a copy, so callers can loop over it while Add or Remove change the fleet.
	/// </summary>
	public List<Ship> GetShips()
    {
        return new List<Ship>(ships);
    }

    public int Count { get { return ships.Count; } }

    public float GetCost()
    {
        float cost = 0.0f;
        foreach (Ship s in ships)
        {
            cost += s.cost;
        }

        return cost;
    }

    /// <summary>
    /// Rebuilds positions index-aligned with ships. It must run after every membership change,
    /// because radius and Load read positions[i] for ships[i].
    /// </summary>
    public void Refresh()
    {
        // Get all position data
        positions = new List<Vector3>(Utility.GetFleetPositions(ref ships));

        for (int i = 0; i < ships.Count; i++)
        {
            var npc = ships[i].controller;
            if (npc)
            {
                // Each NPC gets its slot index, so reordering ships reassigns formation slots.
                npc.OnFleetRefresh(positions[i], i);
            }
        }

        // Assign main ship
        if (ships.Count > 0)
        {
            // The player fleet's main ship is always the player ship. Other fleets use the most
            // expensive ship; OrderByDescending is stable, so ties go to the earliest in the list.
            if (this != Player.instance.fleet)
                mainShip = (from x in ships orderby x.cost descending select x).First();
            else
                mainShip = Player.playerShip;
        }
    }

    /// <summary>
    /// Furthest extent from the fleet centre: a ship placed 30 out with radius 10 gives 40. It is 0
    /// for an empty fleet.
    /// </summary>
    public float radius
    {
        get
        {
            float r = 0.0f;
            for (int i = 0; i < ships.Count; i++)
            {
                var pos = positions[i];
                r = Mathf.Max(r, pos.magnitude + ships[i].radius);
            }
            return r;
        }
    }

    public float maxRadius
    {
        get
        {
            // Never below 200, even for an empty fleet or one of small ships.
            float r = 200.0f;
            foreach (Ship s in ships)
            {
                r = Mathf.Max(r, s.radius);
            }
            return r;
        }
    }

    // FLEET MODIFIATION
    public void Add(Ship ship)
    {
        // A duplicate add is ignored, but the trail colour and Refresh still run.
        if (!ships.Contains(ship))
            ships.Add(ship);

        if(ship.engineCore)
        {
            // Ships with no faction get red trails, matching Load.
            ship.engineCore.SetTrailColor(faction?faction.color:Color.red);
        }

        Refresh();
    }

    public void Remove(Ship ship)
    {
        ships.Remove(ship);
        Refresh();
    }



    // MISC
    private void Load(ref List<ShipLibraryEntry> prefabs, Vector3 offset, Quaternion orientation, Faction fact)
    {
        // Faction is set before spawning so the trail colour in Add sees it.
        faction = fact;

        // Parent Ships
        foreach (ShipLibraryEntry entry in prefabs)
        {
            var ship = entry.Spawn();
            // Parented under sectorRoot so the localPosition set below is relative to the sector.
            ship.transform.SetParent(StarMap.sectorRoot);

            var npc = Utility.GetOrAddComponent<NPC>(ship);
            // The back-reference is set before Add, so OnFleetRefresh reaches this fleet's NPC.
            npc.fleet = this;

            if (ship.engineCore)
            {
                if (faction)
                {
                    ship.engineCore.SetTrailColor(faction.color);
                }
                else
                {
                    ship.engineCore.SetTrailColor(Color.red);
                }
            }

            // Add refreshes once per spawned ship; the relocation below uses positions from the
            // last refresh.
            Add(ship);
        }

        // Relocate ships
        for (int i = 0; i < ships.Count; i++)
        {
            var ship = ships[i];
            var pos = positions[i];

            // Positions are formation slots around the fleet centre; adding offset moves the whole
            // group.
            ship.transform.localPosition = pos + offset;
            ship.transform.localRotation = orientation;
        }
    }

    public void WarpIn()
    {
        foreach(Ship ship in GetShips())
        {
            // AI is switched on only at warp-in, and only for ships that have an NPC.
            if (ship.GetComponent<NPC>())
                ship.GetComponent<NPC>().aiActive = true;

            ship.PlayWarpIn();
        }
    }

    public void WarpOut(float delay = 0.0f)
    {
        foreach (Ship ship in GetShips())
        {
            ship.PlayWarpOut(delay);
        }
    }

    /// <summary>
    /// Computes formation positions itself, so it works on ships that are not in any fleet.
    /// </summary>
    public static float GetRadius(ref List<Ship> shipList)
    {
        List<Vector3> pos_cache = new List<Vector3>(Utility.GetFleetPositions(ref shipList));
        float r = 0.0f;
        for (int i = 0; i < shipList.Count; i++)
        {
            var pos = pos_cache[i];
            r = Mathf.Max(r, pos.magnitude + shipList[i].radius);
        }

        return r;
    }

    /// <summary>
    /// Same measure for library entries that have not been spawned yet.
    /// </summary>
    public static float GetRadius(ref List<ShipLibraryEntry> shipList)
    {
        List<Vector3> pos_cache = new List<Vector3>(Utility.GetFleetPositions(ref shipList));
        float r = 0.0f;
        for (int i = 0; i < shipList.Count; i++)
        {
            var pos = pos_cache[i];
            r = Mathf.Max(r, pos.magnitude + shipList[i].radius);
        }

        return r;
    }

    public Ship RequestTarget(Ship requestingShip)
    {
        switch (routine)
        {
            case AIRoutine.STATIONARY:
            case AIRoutine.ROAMING:
                // Needs mainShip to be set, which happens only after Refresh on a non-empty fleet.
                return FindClosestTarget(mainShip, targetFaction);
            case AIRoutine.SWARM:
                return FindTarget(requestingShip, targetFaction);
        }
        return null;
    }

    /// <summary>
    /// Returns the first match in Ship.allShips order, not the nearest. It prefers targetFaction,
    /// then falls back to any other faction.
    /// </summary>
    private Ship FindTarget(Ship ship, Faction targetFaction = null)
    {
        Ship t = null;

        if (targetFaction != null)
        {
            foreach (Ship target in Ship.allShips)
            {
                if (target.killable && target.targetable && target.shipState != EShipState.Empty && !ship.controller.whitelist.Contains(target) && target.controller.faction != faction && target.controller.faction == targetFaction)
                {
                    // Player-faction fleets skip ships whose life support the player is already
                    // attacking.
                    if (faction != Player.playerFaction || !Player.instance.IsAttacking(target.lifeSupport))
                    {
                        t = target;
                        return t;
                    }
                }
            }
        }
        
        if(t == null)
        {
            foreach (Ship target in Ship.allShips)
            {
                if (target.killable && target.targetable && target.shipState != EShipState.Empty && !ship.controller.whitelist.Contains(target) && target.controller.faction != faction)
                {
                    if (faction != Player.playerFaction || !Player.instance.IsAttacking(target.lifeSupport))
                    {
                        t = target;
                        return t;
                    }
                }
            }
        }
        return t;
    }

    /// <summary>
    /// Nearest to the given ship; the strict &gt; keeps the earlier ship on a tie.
    /// </summary>
    private Ship FindClosestTarget(Ship ship, Faction targetFaction = null)
    {
        Ship t = null;

        if (targetFaction != null)
        {
            foreach (Ship target in Ship.allShips)
            {
                if (target.killable && target.targetable && target.shipState != EShipState.Empty && !ship.controller.whitelist.Contains(target) && target.controller.faction != faction && target.controller.faction == targetFaction)
                {
                    if (faction != Player.playerFaction || !Player.instance.IsAttacking(target.lifeSupport))
                    {
                        if (!t)
                        {
                            t = target;
                        }
                        else if (Utility.Distance(t, ship) > Utility.Distance(target, ship))
                        {
                            t = target;
                        }
                    }
                }
            }
        }

        // Fallback used when no target faction is given or none of its ships qualify.
        if (t == null)
        {
            foreach (Ship target in Ship.allShips)
            {
                if (target.killable && target.targetable && target.shipState != EShipState.Empty && !ship.controller.whitelist.Contains(target) && target.controller.faction != faction)
                {
                    if (faction != Player.playerFaction || !Player.instance.IsAttacking(target.lifeSupport))
                    {
                        if (!t)
                        {
                            t = target;
                        }
                        else if (Utility.Distance(t, ship) > Utility.Distance(target, ship))
                        {
                            t = target;
                        }
                    }
                }
            }
        }

        return t;
    }
}
