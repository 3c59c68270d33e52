/*
 * Presents a locked cache as a chain of modal dialogs. OnPlayerReady offers salvage, scan or
 * leave, and OnResponse dispatches on the chosen button text, so the string constants double as
 * the states of the dialog flow. Salvaging pays the rolled credits but gives no items. Scanning
 * succeeds when a random roll exceeds scanChance; otherwise it springs the trap picked in
 * Randomize. Load places the lootable object that DeployTrap uses as its spawn parent and then
 * destroys. scanChance, faction, credits and trap type are saved and restored as attributes.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class CacheEncounter : Encounter
{
	/// <summary>
	/// Each label is also the key that OnResponse switches on, so two constants with the same text
	/// would send both buttons to one branch.
	/// </summary>
	const string forceCache = "Salvage cache";
	const string forceConfirm = "Leave";
	const string scanCache = "Scan and open cache";
	const string scanSuccess = "Loot the cache";
	const string scanFail = "Brace for impact";
	const string leave = "Leave it alone";
	const string dismiss = "Ok";

	public Faction faction;
	public GameObject lootablePrefab;
	public Explosion explosionPrefab;
	public Mine minePrefab;

	/// <summary>
	/// A scan fails when Random.value is at most this value, so the default 0.5 fails about half
	/// the time. OnPlayerReady also picks its flavour line from it. Only LoadFromXML changes it.
	/// </summary>
	float scanChance = 0.5f;
	GameObject lootable;
	Fleet fleet;

	public int credits;
	
	/// <summary>
	/// COUNT is the exclusive upper bound Randomize uses to pick a trap; it is not a real trap.
	/// </summary>
	public enum TrapType
	{
		Mines = 0,
		Fleet = 1,
		Explosion = 2,
		COUNT = 3
	}
	public TrapType trapType;

	/// <summary>
	/// Called after a failed scan. It needs Load to have created the lootable, since every branch
	/// parents to its parent and the lootable is destroyed at the end.
	/// </summary>
	void DeployTrap()
	{
		switch(trapType)
		{
			case TrapType.Mines:
				// The integer Random.Range excludes its maximum, so this spawns 3 to 9 mines.
				int mineCount = Random.Range(3, 10);
				for(int i = 0; i < mineCount; i++)
				{
					Mine mine = Instantiate(minePrefab);
					mine.transform.SetParent(lootable.transform.parent);
					mine.transform.localPosition = this.transform.localPosition;
					// Each mine deals 10% of the player's maximum hull.
					mine.damage = Player.playerShip.hull.HPMax * 0.1f;
					mine.GetComponent<Rigidbody>().AddForce(Random.insideUnitSphere * 5f);
					mine.radius = 50f;
					mine.timerMax = Random.Range(5f, 10f);
				}
				break;
			case TrapType.Fleet:
				// The ambush budget is the player's fleet cost, but never below 750.
				float cost = Mathf.Max(750f, Player.instance.fleet.GetCost());
				Vector3 spawnLocation = Utility.OnDisk(Mathf.Max(150f, Player.playerShip.radius * 2f));
				fleet = new Fleet(cost, spawnLocation, faction);
				fleet.WarpIn();
				MusicManager.instance.PlayCombat();
				break;
			case TrapType.Explosion:
				// Reuses the mine's death effect, scaled up 200 times, as the blast visual.
				FX vfx = Pool.Pop(minePrefab.deathFX.gameObject, this.transform.position, this.transform.rotation).GetComponent<FX>();
				vfx.transform.SetParent(lootable.transform.parent);
				vfx.transform.localScale = Vector3.one * 200f;
				vfx.Play();
				Explosion e = Instantiate(explosionPrefab);
				e.transform.SetParent(lootable.transform.parent);
				e.transform.localPosition = this.transform.position;
				e.radius = 50f;
				e.duration = 2f;
				e.force = Player.playerShip.maxSpeedAtFullHealth * 4f;
				// Crew loss is one eighth of the crew by integer division, with a minimum of 1. 20
				// crew lose 2, and 5 crew lose 1 because 5 / 8 is 0.
				Player.playerShip.DamageCrew(Mathf.Max(1, Player.playerShip.GetCrew() / 8));
				break;
		}

		Destroy(lootable.gameObject);
	}

	public override string description
	{
		get
		{
			return "Cache";
		}
	}

	public override void Randomize()
	{
		base.Randomize();
		// When the sector has a faction, it is adopted half the time; otherwise the serialized
		// faction is kept, which may be null.
		if(sector.faction != null && Random.value > 0.5)
		{
			this.faction = sector.faction;
		}
		this.trapType = (TrapType)Random.Range(0, (int)TrapType.COUNT);
		// Credits range from 0 up to, but not including, 10% of fleet cost plus (category index +
		// 1) * 100. A fleet cost of 2000 at index 1 gives 200 + 200, so 0 to 399.
		this.credits = Random.Range(0, Mathf.RoundToInt(Player.instance.fleet.GetCost() * 0.1f + ((Player.playerShip.category.index+1) * 100)));
	}

	public override void OnPlayerReady()
	{
		base.OnPlayerReady();

		string title = "Cache";
		string content = "You discover a small locked container - someone must have left something worthwhile in there. While you could scan the cache and open it, it might trigger some sort of alarm. Salvaging the cache open is safe - but items inside may be destroyed.";
		// The thresholds map the scan failure chance to one of three hints.
		if(scanChance <= 0.25f)
		{
			content += "\nThe container doesn't look very well protected.";
		}
		else if(scanChance <= 0.5f)
		{
			content += "\nThe container looks relatively well protected.";
		}
		else
		{
			content += "\nThe container looks very well protected.";
		}
		List<string> responses = new List<string>()
		{
			forceCache,
			scanCache,
			leave
		};
		ModalDialog.instance.encounter = this;
		ModalDialog.instance.Init(title, content, ref responses);
	}

	public override void OnResponse(int response, string responseString)
	{
		base.OnResponse(response, responseString);
		// Each follow-up dialog offers one button whose text selects the next branch here.
		switch(responseString)
		{
			case forceCache:
                string titleA = "Cache";
				string contentA = "Prying the container open, it seems whatever items it was containing were destroyed. You manage to salvage " + this.credits.ToString() + " credits worth of scrap metal however.";
				Player.instance.credits += this.credits;
				List<string> responsesA = new List<string>()
				{
					forceConfirm
				};
				ModalDialog.instance.encounter = this;
				ModalDialog.instance.Init(titleA, contentA, ref responsesA);
				break;
			case scanCache:
				float value = Random.value;
				// Success path: the trap is described as disarmed, and "Loot the cache" later
				// grants items.
				if(value > scanChance)
				{
					string titleB = "Cache";
					string contentB = string.Empty;
					switch(trapType)
					{
						case TrapType.Mines:
							contentB = "You discover the cache is filled with mines. After carefully disarming them, you retrieve its contents.";
							break;
						case TrapType.Fleet:
							contentB = "The cache was trapped with a long range beacon, probably made to alert some fleet that it was being looted. Deactivating the beacon, you retrieve the contents of the cache.";
							break;
						case TrapType.Explosion:
							contentB = "It looks like the cache was set to explode on being opened. Disarming the explosive charge, you retrieve the contents of the cache.";
							break;
					}
					contentB += "\nThe cache opens, revealing its contents...";
					List<string> responsesB = new List<string>()
					{
						scanSuccess
					};
					ModalDialog.instance.Init(titleB, contentB, ref responsesB);
				}
				else
				{
					string titleC = "Cache";
					string contentC = string.Empty;
					switch(trapType)
					{
						case TrapType.Mines:
							contentC = "You manage to retrieve the items only to discover the cache is filled with mines. They fly out in every direction.";
							break;
						case TrapType.Fleet:
							contentC = "You manage to retrieve the items, and for a few seconds nothing seems to happen - until you detect a fleet warping in.";
							break;
						case TrapType.Explosion:
							contentC = "The cache explodes, destroying all the items inside.";
							break;
					}
					// The explosion destroys the items, so only the other traps mention the cache
					// opening.
					if(trapType != TrapType.Explosion)
					{
						contentC += "\nThe cache opens, revealing its contents...";
					}
					List<string> responsesC = new List<string>()
					{
						scanFail
					};
					ModalDialog.instance.Init(titleC, contentC, ref responsesC);
				}
				break;
			case forceConfirm:
				ModalDialog.instance.Dismiss();
				Destroy(gameObject);
				break;
			case scanSuccess:
				ModalDialog.instance.Dismiss();
				this.ItemReward();
				Destroy(gameObject);
				break;
			case dismiss:
				ModalDialog.instance.Dismiss();
				Destroy(gameObject);
				break;
			case scanFail:
				ModalDialog.instance.Dismiss();
				// Mines and fleet traps still yield items; the explosion yields none.
				if(trapType == TrapType.Fleet || trapType == TrapType.Mines)
				{
					this.ItemReward();
				}
				// Unity defers Destroy until the end of the frame, so DeployTrap can still use
				// this object's transform after the call.
				Destroy(gameObject);
				this.DeployTrap();
				break;
			case leave:
				ModalDialog.instance.Dismiss();
				// Leaving only closes the dialog; the encounter object is kept.
				break;
		}
	}

	public override void OnDeath(ShipController controller)
	{
		base.OnDeath(controller);
		// Ambient music returns when there is no trap fleet or it has no ships left.
		if(fleet == null || fleet.Count == 0)
		{
			MusicManager.instance.PlayAmbient();
		}
	}
	
	public override void OnCapture(ShipController controller)
	{
		this.OnDeath(controller);
	}

	public override void Load()
	{
		base.Load();
		this.lootable = GameObject.Instantiate(lootablePrefab);
		lootable.transform.SetParent(StarMap.sectorRoot);
		// The lootable sits on a sphere of radius twice the player's radius plus 50.
		lootable.transform.localPosition = Random.onUnitSphere * (Player.playerShip.radius * 2f + 50f);
		List<Light> lights = new List<Light>(lootable.GetComponentsInChildren<Light>());
		foreach(Light light in lights)
		{
			// Cache lights follow the point-lights option.
			light.enabled = Options.instance.pointLights;
		}
	}

	public override void LoadFromXML(XmlElement elem)
	{
		base.LoadFromXML(elem);
		this.scanChance = float.Parse(elem.GetAttribute("scanChance"));
		// The faction is looked up or created by name; an encounter with no faction is saved with
		// an empty name.
		this.faction = sector.world.GetOrAddFaction(elem.GetAttribute("faction"));
		this.credits = int.Parse(elem.GetAttribute("credits"));
		this.trapType = (TrapType)int.Parse(elem.GetAttribute("trapType"));
	}

	public override XmlElement Serialize (XmlDocument doc)
	{
		XmlElement parent = base.Serialize(doc);
		parent.SetAttribute("prefabName", "Cache Encounter");
		parent.SetAttribute("scanChance", scanChance.ToString());
		// Unity's bool conversion treats a null or destroyed faction as false.
		parent.SetAttribute("faction", faction ? faction.name : string.Empty);
		parent.SetAttribute("credits", credits.ToString());
		parent.SetAttribute("trapType", ((int)trapType).ToString());
		return parent;
	}

	void ItemReward()
	{
		// One item with 25% probability, otherwise two.
		int count = UnityEngine.Random.value < 0.25f ? 1 : 2;
		Player.UnlockRandomItem(count, true);
	}
}
