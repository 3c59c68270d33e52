/*
 * A star-map marker that moves between sectors and draws the trail of recently visited sectors
 * with a LineRenderer. sectorMemory runs oldest first, and its last entry is the current sector.
 * The line has one vertex per remembered sector plus a final vertex that follows the marker every
 * frame. Init fills the memory and places the marker, MoveTo animates a warp and then records the
 * target, and Serialize and LoadFromXml round-trip the memory through sector full names.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class MapSpaceIndicator: MonoBehaviour
{
    public LineRenderer line;
    /// <summary>
    /// Default trail length; Awake pushes it through the setter.
    /// </summary>
    private int _maxSectorMemory = 8;
    public List<Sector> sectorMemory = new List<Sector>();

    public int maxSectorMemory
    {
        get
        {
            return _maxSectorMemory;
        }
        set
        {
            // Clamped to at least 1. The line gets one extra vertex for the marker itself, so 8
            // gives 9 vertices.
            _maxSectorMemory = Mathf.Max(1, value);
            line.SetVertexCount(_maxSectorMemory + 1);
        }
    }

    public Sector currentSector
    {
        get
        {
            // The newest entry is the current sector, so Init must have added at least one sector
            // first.
            return sectorMemory[sectorMemory.Count - 1];
        }
    }

    void Awake()
    {
        this.maxSectorMemory = _maxSectorMemory;
    }

    void Update()
    {
        // The last vertex tracks the marker, nudged slightly along its forward direction.
        line.SetPosition(_maxSectorMemory, transform.position + transform.forward * 0.01f);
    }

    public void MoveTo(Sector tgt)
    {
        StartCoroutine(Move(tgt));
    }

    IEnumerator Move(Sector tgt)
    {
        // Waits one frame before reading positions.
        yield return null;
        Vector3 endOffset = Vector3.zero;
        Vector3 startPos = transform.position;
        if (tgt.planetPositions.Count >= 1)
        {
            // Stops short of the sector's centre, on the side away from its first planet, at
            // scaleMax + 0.05. For example, a planet at (0, 0, 2) with scaleMax 1 gives an offset
            // of (0, 0, -1.05).
            endOffset = -tgt.planetPositions[0].normalized * (tgt.scaleMax + 0.05f);
        }
        Vector3 endPos = tgt.transform.position + endOffset;
        float t = 0;
        float maxT = Game.gameVars.warpDuration;
        while (t < maxT)
        {
            // Moves linearly over warpDuration seconds. The loop ends short of 1, so the position
            // is snapped to the end afterwards.
            this.transform.position = Vector3.Lerp(startPos, endPos, t / maxT);
            t += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        this.transform.position = endPos;
        sectorMemory.Add(tgt);
        // Dropping the oldest entry keeps the memory at maxSectorMemory entries.
        if (sectorMemory.Count > maxSectorMemory)
        {
            sectorMemory.RemoveAt(0);
        }
        // Rewrites the trail vertices oldest to newest; this relies on the memory holding
        // maxSectorMemory entries, as Init's padding sets up.
        for (var i = 0; i < maxSectorMemory; i++)
        {
            this.line.SetPosition(i, sectorMemory[i].transform.position);
        }
    }

    public void Init(ref List<Sector> sectors)
    {
        // With an empty list, an error is logged and the memory and position are left untouched.
        if (sectors.Count == 0)
        {
            Debug.LogError("Init Map Space Indicator with no sectors");
            return;
        }
        int startIndex = 0;
        foreach (Sector s in sectors)
        {
            this.sectorMemory.Add(s);
            startIndex++;
        }
        // Pads with the last sector until the memory is full. With 3 sectors and a maximum of 8,
        // the third sector is added 5 more times.
        for (; startIndex < this.maxSectorMemory; startIndex++)
        {
            this.sectorMemory.Add(sectors[sectors.Count - 1]);
        }
        for (var i = 0; i < this.maxSectorMemory; i++)
        {
            this.line.SetPosition(i, this.sectorMemory[i].transform.position);
        }
        // Places the marker at the current sector with the same planet-side offset that Move uses.
        this.transform.position = this.currentSector.transform.position;
        if (currentSector.planetPrefabs.Count >= 1)
        {
            this.transform.position -= currentSector.planetPositions[0].normalized * (currentSector.scaleMax + 0.05f);
        }
    }

    public XmlElement Serialize(XmlDocument doc)
    {
        XmlElement memoryElem = doc.CreateElement("SectorMemory");
        // Writes one Sector element per entry, oldest first, including padded duplicates.
        foreach (Sector s in sectorMemory)
        {
            XmlElement sectorElem = memoryElem.AppendChild(doc.CreateElement("Sector")) as XmlElement;
            sectorElem.SetAttribute("fullName", s.fullName);
        }
        return memoryElem;
    }

    public void LoadFromXml(XmlElement elem)
    {
        var list = new List<Sector>();
        foreach (XmlElement sectorElem in elem.SelectNodes("Sector"))
        {
            var fullName = sectorElem.GetAttribute("fullName");
            // Names that match no sector are logged and skipped; the resolved list then goes
            // through Init.
            Sector sector = StarMap.world.sectors.Find(x => x.fullName == fullName);
            if (sector)
            {
                list.Add(sector);
            }
            else
            {
                Debug.LogError("Could not find sector with full name " + fullName, this);
            }
        }
        this.Init(ref list);
    }

}
