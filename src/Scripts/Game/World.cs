/*
 * Unity component that holds the generated galaxy: regions, systems, sectors, routes and factions,
 * a seeded generator, and parent transforms made in Awake. Factions are pulled from the game
 * library the first time their name is asked for, then kept in the list. Save writes the region
 * tree and those factions to XML. RefreshColors rebuilds the per-region dust at each system.
 */
using UnityEngine;
using System.Xml;
using System;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class World : MonoBehaviour {
	/// <summary>
	/// Only a stored value: _random is built in the seed setter, so seed must be assigned before
	/// any GetNextRandom call, which otherwise uses a null generator.
	/// </summary>
	[SerializeField] private int _seed = 42;
	private System.Random _random;
	
	public List<Region> regions = new List<Region>();
	public List<SolarSystem> systems = new List<SolarSystem>();
	public List<Sector> sectors = new List<Sector>();
	public List<Route> routes = new List<Route>();
	public List<Faction> factions = new List<Faction>();
	
	public Transform regionRoot;
	public Transform routeRoot;

	//====================================================
	public int seed {
		get {
			return _seed;
		}
		set {
			_seed = value;
			// A new generator on each assignment means the same seed replays the same sequence
			// from its start.
			_random = new System.Random(_seed);
		}
	}

	public float GetNextRandom() {
		return (float)_random.NextDouble();
	}

	public Vector3 GetNextRandomVector3() {
		return new Vector3(GetNextRandom(), GetNextRandom(), GetNextRandom());
	}

	public Vector3 GetNextRandomSphere() {
		// Each component is mapped from [0, 1) to [-1, 1) and the result normalized; e.g. (0.75,
		// 0.5, 0.5) becomes (0.5, 0, 0), then (1, 0, 0).
		return (new Vector3(GetNextRandom(), GetNextRandom(), GetNextRandom()) * 2f - Vector3.one).normalized;
	}

	public Vector3 GetNextRandomCircle() {
		// The angle lies in [0, 2π); a draw of 0.25 gives π/2 and the point (0, 0, 1) on the unit
		// circle in the XZ plane.
		float angle = GetNextRandom() * Mathf.PI * 2;
		return new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle));
	}

	public float GetRandom() {
		// Unity's shared generator, not the seeded one, so these values don't replay with the
		// seed.
		return UnityEngine.Random.value;
	}

	public System.Random random {
		get {
			return _random;
		}
	}

	//====================================================

	public Faction GetOrAddFaction(string factionName) {
		Faction fac = null;

		// "None" returns null without a lookup, matching what Save writes for a system with no
		// faction. A name found in neither the list nor the library also returns null.
		if (factionName != "None") {
			fac = factions.Find(x => x.name == factionName);
			if (!fac && Game.library.factions.ContainsKey(factionName)) {
				fac = Game.library.factions[factionName];
				factions.Add(fac);
			}
		}
		return fac;
	}

	//====================================================
	private List<MeshRenderer> regionDust = new List<MeshRenderer>();	

	void Awake() {
		regionRoot = Utility.AddChild(transform, "Regions");
		routeRoot = Utility.AddChild(transform, "Routes");
	}

	//==================================================
	public void Simulate(SolarSystem origin) {		

		//Simulate origin system and adjacent systems
		origin.Simulate();
		// Only direct neighbours are simulated, not systems further away.
		foreach(SolarSystem ss in origin.neighbours) {
			ss.Simulate();
		}		
	}

	public void RefreshColors() {
		foreach(MeshRenderer mr in regionDust) {
			// Dust from the previous call is destroyed first, so repeated calls don't stack
			// copies.
			Destroy(mr.gameObject);
		}
		regionDust.Clear();

		foreach(Region region in regions) {
			//Create a new material for the region's dust
			var mat = GameObject.Instantiate(WorldBuilder.materials.galaxyDust);
			
			//Get the HSB representation of the nebulaColor back
			var hsb = new HSBColor(region.nebulaColor.back);
			// Hue and brightness come from the region's back nebula colour. Saturation is
			// randomized per region, and alpha is fixed at 0.05.
			hsb.s = UnityEngine.Random.Range(0.5f, 1.0f);
			hsb.a = 0.05f;
			
			//Assign to the material
			mat.SetColor("_TintColor", hsb.ToColor());

			//Now tint all the meshrenderers of the current system
			foreach(var system in region.systems) {
				var mr = GameObject.Instantiate(WorldBuilder.mapPrefabs.galaxyDust);
				mr.transform.position = system.transform.position;
				mr.transform.rotation = Quaternion.LookRotation(Vector3.up, UnityEngine.Random.onUnitSphere);
				// Scale falls from 1000 at the origin to 300 at half of chunkCount × chunkSize,
				// and Lerp clamps, so anything further out stays 300. It is then multiplied by
				// 0.5–1: halfway to that distance gives 650, so 325 to 650.
				mr.transform.localScale = Mathf.Lerp(1000, 300, mr.transform.position.magnitude / (WorldBuilder.constants.chunkCount * WorldBuilder.constants.chunkSize * 0.5f)) * UnityEngine.Random.Range(0.5f, 1f) * Vector3.one;
				mr.transform.parent = system.transform;				
				regionDust.Add(mr);

				//Set all to the current region's nebula color
				foreach(MeshRenderer smr in mr.GetComponentsInChildren<MeshRenderer>()) {
					// All child renderers and the root share the region's one material instance.
					smr.sharedMaterial = mat;
				}
				mr.GetComponent<Renderer>().sharedMaterial = mat;

				system.RefreshQuestMarkers();
			}
		}		
	}

	public void Save(XmlDocument doc) {
		XmlElement worldXML = doc.AppendChild(doc.CreateElement("World")) as XmlElement;
		worldXML.SetAttribute("seed", seed.ToString());

		foreach(Region r in regions) {
			XmlElement rgn = worldXML.AppendChild(doc.CreateElement("Region")) as XmlElement;
			rgn.SetAttribute("name", r.name);
			rgn.SetAttribute("minRange", r.minRange.ToString());
			rgn.SetAttribute("maxRange", r.maxRange.ToString());
			rgn.SetAttribute("minAngle", r.minAngle.ToString());
			rgn.SetAttribute("maxAngle", r.maxAngle.ToString());
			rgn.SetAttribute("nebulaFrequency", r.nebulaFrequency.ToString());


			rgn.AppendChild(Utility.SaveToXml(r.nebulaColor.back, "Back", doc));
			rgn.AppendChild(Utility.SaveToXml(r.nebulaColor.front, "Front", doc));

			foreach(SolarSystem ss in r.systems) {
				XmlElement sys = rgn.AppendChild(doc.CreateElement("System")) as XmlElement;
				sys.SetAttribute("name", ss.name);
				// The sun prefab is stored by name only, so a loader has to resolve it by that
				// name.
				sys.SetAttribute("sunPrefab", ss.sunPrefab.name);
				sys.SetAttribute("faction", ss.faction ? ss.faction.name : "None");

				sys.AppendChild(Utility.SaveToXml(ss.transform.position, "Position", doc));

				//======================
				//Save Each Orbit
				//======================
				foreach(Orbit orbit in ss.orbits) {
					XmlElement o = sys.AppendChild(doc.CreateElement("Orbit")) as XmlElement;
					o.SetAttribute("asteroidType", orbit.asteroidType.ToString());
					o.SetAttribute("age", orbit.age.ToString());
					o.SetAttribute("range", orbit.range.ToString());

					//Save all Sectors in the Orbit
					foreach(Sector s in orbit.GetComponentsInChildren<Sector>()) {
						XmlElement sec = o.AppendChild(doc.CreateElement("Sector")) as XmlElement;
						sec.SetAttribute("name", s.name);
						sec.AppendChild(Utility.SaveToXml(s.transform.position, "Position", doc));

						// planetPrefabs, planetScales and planetPositions are read at the same
						// index, so the other two need at least as many entries as planetPrefabs.
						for(int i = 0; i < s.planetPrefabs.Count; i++) {
							XmlElement pl = sec.AppendChild(doc.CreateElement("Planet")) as XmlElement;
							pl.SetAttribute("prefab", s.planetPrefabs[i].name);
							pl.SetAttribute("scale", s.planetScales[i].ToString());
							pl.AppendChild(Utility.SaveToXml(s.planetPositions[i], "position", pl.OwnerDocument));
						}

						foreach(Encounter enc in s.GetComponentsInChildren<Encounter>()) {
							// Non-serializable encounters are skipped with a log, and a null
							// result from Serialize adds nothing.
							if(enc.serialize) {
								XmlElement encNode = enc.Serialize(doc);
								if(encNode != null) {
									sec.AppendChild(encNode);
								}
							}
							else {
								Debug.Log("Did not save " + enc.name + " because it was marked for non-serialization", enc);
							}
						}
					}				
				}
			}
		}
		
		foreach(Faction faction in factions) {
			// Factions are written after all regions, with only name and credits.
			XmlElement fac = worldXML.AppendChild(doc.CreateElement("Faction")) as XmlElement;			
			fac.SetAttribute("name", faction.name);
			fac.SetAttribute("credits", faction.credits.ToString());			
		}
	}
}
