using UnityEngine;
using System.Xml;
using Random = UnityEngine.Random;

public enum EEncounterType {Primary,Secondary}



/// <summary>
/// Base component for all sector encounters; it must sit under a Sector in the hierarchy, because
/// sector resolves the parent on every access. Subclasses override its virtual hooks in order:
/// Randomize for a new encounter, or LoadFromXML for a saved one, then Load to spawn objects,
/// Simulate as time passes, OnPlayerWarpExit and OnPlayerReady on arrival, OnDeath or OnCapture per
/// ship, and OnResponse for dialog answers. Serialize writes the "Encounter" element that those
/// subclasses extend.
/// </summary>
[DisallowMultipleComponent]
public class Encounter : MonoBehaviour,IWeighted {

	public bool solo;
	public bool unique;

	//whether to show a marker in the sector if this encounter is quest relevant
	private bool _showMarker = false;
	public bool showMarker
	{
		get { return this._showMarker; }
		// Each assignment refreshes the owning system's quest markers, including the one
		// LoadFromXML makes, so the encounter must already be parented to a sector.
		set { this._showMarker = value; sector.system.RefreshQuestMarkers();}
	}
	public EEncounterType type;
	public bool serialize = true;
	
	public Sector sector {
		get {
			return this.GetComponentInParent<Sector> ();
		}
	}

	/// <summary>
	/// Selection weight exposed through IWeighted, limited to 0–100 in the inspector.
	/// </summary>
	[SerializeField]
	[Range(0,100f)]
	private int _weight = 50;

	public int weight
	{
		get { return this._weight; }
		set { this._weight = value;}
	}

	#region overridable methods

	public virtual string description
	{
		get { return string.Empty;}
	}

	public virtual void LoadFromXML(XmlElement elem)
	{
		this.showMarker = bool.Parse(elem.GetAttribute("showMarker"));
	}
	
	public virtual XmlElement Serialize(XmlDocument doc)
	{
		XmlElement elem = doc.CreateElement("Encounter");
		// The object's name is saved as the prefab to recreate, which is why Awake strips the
		// "(Clone)" suffix.
		elem.SetAttribute("prefabName",this.name);
		elem.SetAttribute("showMarker",this.showMarker.ToString());
		return elem;
	}
	
	
	public virtual void Load()
	{
		Debug.Log("Loading Encounter " + this.name,this);
	}
	
	public virtual void Unload()
	{
		
	}

	//as encounters tend to load after ships, this is needed to get the correct name for the system saving
	private void Awake ()
	{
		this.name = name.Replace("(Clone)",string.Empty);
	}

	public virtual void Simulate()
	{
		
	}
	
	public virtual void Randomize()
	{
		
	}

	public virtual void OnPlayerWarpExit ()
	{
		MusicManager.instance.PlayAmbient();
		// Only primary encounters autosave on arrival; secondary ones just switch to ambient
		// music.
		if(type == EEncounterType.Primary)
		Game.Autosave();
	}

	public virtual void OnPlayerReady ()
	{
		
	}

	public virtual void OnDeath(ShipController controller)
	{

	}

	public virtual void OnCapture(ShipController controller)
	{

	}

	public virtual void OnResponse (int response, string responseString)
	{

	}
	
	#endregion
}
