/*
 * Drives the star-map selection panel. Setting target selects a sector of StarMap.system, which
 * switches to local view, or else a whole solar system. It then loads that system into the map,
 * moves the camera orbit and fills in the name, faction and description texts. While the map is
 * open, LateUpdate eases the info box size, keeps the panel over the selection, enables the warp
 * button and handles shortcuts. Warp hands the selected sector to the player as the warp target.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class WarpTargeter : MonoBehaviour
{
    public RectTransform rect;
    public RectTransform[] rectBlackList;
    public float smoothTime = 0.5f;
    [SerializeField]
    private Sector _sector;
    [SerializeField]
    private SolarSystem _system;
    /// <summary>
    /// Velocity state for SmoothDamp, kept between frames so the box size eases over smoothTime.
    /// </summary>
    public Vector2 heightVelocity;

    public Transform target
    {
        get
        {
            if (sector)
            {
                return sector.transform;
            }
            else if (system)
            {
                return system.transform;
            }
            return null;
        }
        set
        {
            GetComponent<Animator>().SetBool("Show", value);
            // Unloads the previously shown system unless it is StarMap.system, which stays loaded.
            if (_system && _system != StarMap.system)
            {
                _system.UnloadFromMap();
            }
            if (value)
            {
                rect.position = Cameras.starMap.WorldToScreenPoint(value.position);
                Sector newSector = value.GetComponent<Sector>();
                // Only sectors of StarMap.system are shown locally; any other value with a
                // SolarSystem on itself or a parent selects that system instead.
                if (newSector && newSector.system == StarMap.system)
                {
                    StarMap.localView = true;
                    _sector = newSector;
                    _sector.system.LoadInMap();
                    Cameras.mouseOrbitStarMap.offset = newSector.transform.position;
                    Name.text = newSector.system.name + " " + newSector.name;
                    if (newSector.faction != null)
                    {
                        Faction.text = newSector.faction.name + " controlled";
                    }
                    else
                    {
                        Faction.text = string.Empty;
                    }

                    Description.text = string.Empty;
                    // The description lists one line per warp gate and a blank line after them if
                    // there are any, then the description of each Encounter under the sector.
                    foreach (Sector s in _sector.warpGateTargets)
                    {
                        Description.text += "Warpgate to " + s.system.name + "\n";
                    }
                    if (_sector.warpGateTargets.Count > 0)
                    {
                        Description.text += "\n";
                    }

                    foreach (Encounter e in value.GetComponentsInChildren<Encounter>())
                    {
                        Description.text += e.description + "\n";
                    }
                }
                else if (value.GetComponentInParent<SolarSystem>())
                {
                    /* this is a system */
                    StarMap.localView = false;
                    _sector = null;
                    _system = value.GetComponentInParent<SolarSystem>();
                    _system.LoadInMap();
                    Cameras.mouseOrbitStarMap.offset = _system.transform.position;
                    Name.text = _system.name;
                    if (_system.faction != null)
                    {
                        Faction.text = _system.faction.name + " controlled";
                    }
                    else {
                        Faction.text = string.Empty;
                    }

                    Description.text = _system.sectors.Count.ToString() + " sectors";

                    // Counts orbits that have any asteroid type; the line is added only when there
                    // is at least one.
                    int asteroidCount = _system.orbits.FindAll(delegate(Orbit o) { return o.asteroidType != EAsteroidType.None;}).Count;
                    if (asteroidCount > 0)
                    {
                        Description.text += "\n" + asteroidCount.ToString() + " asteroid fields";
                    }

                    foreach (Sector sec in _system.sectors)
                    {
                        foreach (Encounter encounter in sec.encounters)
                        {
                            if (encounter.showMarker)
                            {
                                Description.text += "\n" + encounter.description;
                            }
                        }
                    }
                }
            }
            else if (_system && _system != StarMap.system)
            {
                _system.UnloadFromMap();
            }
            // scaledRoot sits 0.3 below the target. Its scale is the sector's scaleMin times 12,
            // or a fixed 60 for a system, and the confirm sound plays only in those two cases.
            scaledRoot.position = (target) ? target.position : Vector3.one;
            scaledRoot.position -= Vector3.up * 0.3f;
            if (_sector)
            {
                scaledRoot.localScale = (_sector.scaleMin * 12) * Vector3.one;
                Game.library.confirm.Play();
            }
            else if (_system)
            {
                scaledRoot.localScale = 60 * Vector3.one;
                Game.library.confirm.Play();
            }
        }
    }
    public Sector sector
    {
        get { return _sector; }
    }
    public SolarSystem system
    {
        get { return _system; }
    }
    public Text Name;
    public Text Faction;
    public Text Description;
    public Button warpButton;
    public RectTransform infoRect;
    public Transform scaledRoot;
    [SerializeField]
    private Image localViewLabel;
    [SerializeField]
    private Sprite localViewIcon;
    [SerializeField]
    private Sprite galaxyViewIcon;
    /// <summary>
    /// The setter only swaps the label icon, because the view mode itself lives in
    /// StarMap.localView.
    /// </summary>
    public bool localView
    {
        get { return StarMap.localView; }
        set
        {
            localViewLabel.sprite = value ? localViewIcon : galaxyViewIcon;
        }
    }

    void LateUpdate()
    {
        if (StarMap.open)
        {
            bool isInBlacklist = false;
            // While the mouse is over any blacklisted rect, the panel is not resized, moved or
            // updated, but the shortcuts still run.
            foreach (RectTransform r in rectBlackList)
            {
                if (Utility.ContainsScreenPoint(r, Input.mousePosition))
                {
                    isInBlacklist = true;
                    break;
                }
            }
            if (!isInBlacklist)
            {
                // The target size is the text size plus padding, with a floor: text of 50 by 40
                // gives 116 by 90, and 300 by 200 gives 316 by 216.
                Vector2 transformTo = new Vector2(Mathf.Max(100, Description.preferredWidth) + 16, Mathf.Max(70 + 20, Description.preferredHeight + 16));
                infoRect.sizeDelta = Vector2.SmoothDamp(infoRect.sizeDelta, transformTo, ref heightVelocity, smoothTime);
                Vector3 pos = Vector3.zero;
                if (sector)
                {
                    pos = Cameras.starMap.WorldToScreenPoint(sector.transform.position);
                }
                else if (system)
                {
                    pos = Cameras.starMap.WorldToScreenPoint(system.transform.position);
                }
                // A point behind the camera has z at or below zero, and in that case the panel is
                // moved far off screen.
                if (pos.z > 0)
                {
                        rect.position = pos;
                }
                else
                {
                    rect.position = Vector3.one * 1e8f;
                }

                // Warping is offered only for a sector in the same system as StarMap.sector.
                warpButton.interactable = sector != null && sector.system == StarMap.sector.system;
            }

            Shortcuts();
        }
    }
    public void Shortcuts()
    {

        // Number keys select the first ten sectors: index 0 maps to key 1, index 8 to key 9, and
        // index 9 wraps to key 0.
        for (int i = 0; i < StarMap.system.sectors.Count && i < 10; i++)
        {
            if (Input.GetKeyDown(KeyCode.Alpha0 + (i + 1) % 10))
            {
                target = StarMap.system.sectors[i].transform;
            }
        }

        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // Tab steps from the selected sector, or from StarMap.sector if none is selected, to
            // the next sector of StarMap.system, wrapping from last to first. A sector outside
            // that system gives no index, so nothing happens.
            Sector srch_sect = _sector ? _sector : StarMap.sector;
            int index = StarMap.system.sectors.FindIndex(delegate (Sector x) { return x == srch_sect; });
            if (index > -1)
            {
                if (index >= StarMap.system.sectors.Count - 1)
                {
                    target = StarMap.system.sectors[0].transform;
                }
                else
                {
                    target = StarMap.system.sectors[index + 1].transform;
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.Return))
        {
            // The confirm sound plays even when Warp returns without warping.
            Warp(); Game.library.confirm.Play();
        }
    }

    public void Warp()
    {
        if (!StarMap.instance.canWarp)
        {
            return;
        }

        // Only a selected sector of StarMap.system can become the warp target.
        if (sector && sector.system == StarMap.system)
        {
            Player.instance.warpTarget = sector;
            if (StarMap.open)
            {
                StarMap.Close();
            }
        }
    }
    public void Center()
    {
        target = StarMap.sector.transform;
    }
    public void ToggleLocalView()
    {
        StarMap.localView = !StarMap.localView;
    }

    public void SelectHome()
    {
        // Selects the station's sector when it is in StarMap.system and otherwise its whole
        // system; with no station, an error sound plays.
        if (Player.stationEncounter)
        {
            if (Player.stationEncounter.sector.system == StarMap.system)
            {
                target = Player.stationEncounter.sector.transform;
            }
            else
            {
                target = Player.stationEncounter.sector.system.transform;
            }

        }
        else
        {
            Game.library.error.Play();
        }
    }
}
