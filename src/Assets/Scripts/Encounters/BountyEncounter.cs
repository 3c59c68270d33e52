/*
 * Runs a two-stage bounty quest. In the Accept step, OnPlayerWarpExit picks a sector with no
 * encounter in a nearby system and offers the bounty in a modal dialog. Accepting moves the
 * encounter into that sector and targets it on the star map. In the Kill step, Load spawns a fleet
 * whose budget is the pay, and OnDeath pays out once that fleet has no ships left. Pay and step
 * round-trip through Serialize and LoadFromXML, and a saved Done step destroys the encounter on
 * load.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class BountyEncounter : Encounter
{
	public enum EBountyStep
	{
		Accept,
		Kill,
		Done
	}

	/// <summary>
	/// Drives description, OnPlayerWarpExit and Load, and is saved as its integer value.
	/// </summary>
	public EBountyStep step;
	/// <summary>
	/// Target sector chosen in the Accept step and read by OnResponse; Serialize does not write it.
	/// </summary>
	Sector sect;
	/// <summary>
	/// Built only by Load in the Kill step; OnDeath checks it for null, so deaths before it exists
	/// pay nothing.
	/// </summary>
	Fleet fleet;
	public int pay = 1000;

	public override string description
	{
		get
		{
			switch(step)
			{
				default:
					return "Bounty Notice";
				case EBountyStep.Kill:
					return "Bounty detected " + pay.ToString() + " credits";
			}
		}
	}

	public override void OnPlayerWarpExit()
	{
		switch(this.step)
		{
			case EBountyStep.Accept:
				sect = null;
				// Random walk: try every sector of a random neighbour system, and if all hold an
				// encounter, hop to a random neighbour of that system and repeat until a free
				// sector is found.
				SolarSystem neighbour = Utility.GetRandom(sector.system.neighbours);
				while(sect == null)
				{
					foreach(Sector s in neighbour.sectors)
					{
						// A sector counts as free only when no Encounter component exists anywhere
						// beneath it.
						if(s.GetComponentsInChildren<Encounter>().Length == 0)
						{
							sect = s;
							break;
						}
					}
					if(sect == null)
					{
						neighbour = Utility.GetRandom(neighbour.neighbours);
					}
				}
				string title = "Bounty Notice";
				string content = "The local station has a bounty notice available - a warlord and his fleet have been blocking trade routes in sector " + sect.fullName + ". The promised reward is " + pay.ToString() + " credits.";
				List<string> responses = new List<string>()
				{
					"Accept the bounty",
					"Refuse"
				};
				ModalDialog.instance.Init(title, content, ref responses);
				ModalDialog.instance.encounter = this;
				Game.Autosave();
				break;
			case EBountyStep.Kill:
				MusicManager.instance.PlayCombat();
				break;
		}
	}

	public override void Randomize()
	{
		base.Randomize();
		// Pay is the player's fleet cost times a random factor from 0.5 to 1, then raised to at
		// least 500. A fleet cost of 3000 gives 1500 to 3000, and a fleet cost of 600 gives 300 to
		// 600, lifted to 500.
		this.pay = Mathf.RoundToInt(Player.instance.fleet.GetCost() * Random.Range(0.5f, 1f));
		this.pay = Mathf.Max(pay, 500);
	}

	public override void Load()
	{
		base.Load();
		switch(this.step)
		{
			case EBountyStep.Accept:
				Ship npc = GameObject.Instantiate(Game.shipLibrary.GetRandomStationEntry(999999999).prefab);
				npc.gameObject.SetActive(true);
				npc.gameObject.GetOrAddComponent<NPC>();
				npc.ToStation();
				npc.selectable = false;
				Vector2 circle = Random.insideUnitCircle.normalized;
				npc.transform.SetParent(StarMap.sectorRoot);
				// Distance is twice the larger of the two radii plus 100. Radii 20 and 40 give 40
				// * 2 + 100 = 180 units.
				npc.transform.localPosition = new Vector3(circle.x, 0f, circle.y) * (Mathf.Max(Player.playerShip.radius, npc.radius) * 2f + 100f);
				npc.transform.localRotation = Quaternion.LookRotation(npc.transform.localPosition);
				this.showMarker = true;
				// Matches the station's state to the current warp state and sends it the matching
				// message.
				if(StarMap.warping)
				{
					npc.shipState = EShipState.Warping;
					npc.BroadcastMessage("OnPlayerWarpBegin");
				}
				else
				{
					npc.shipState = EShipState.Idle;
					npc.BroadcastMessage("OnPlayerWarpExit");
				}
			break;
			case EBountyStep.Kill:
				// The spawn disk radius is at least 150, or twice the player's radius if that is
				// larger; the pay doubles as the fleet's budget.
				Vector3 spawnLocation = Utility.OnDisk(Mathf.Max(150f, Player.playerShip.radius * 2f));
				fleet = new Fleet(this.pay, spawnLocation);
				foreach(Ship s in fleet.GetShips())
				{
					s.captureable = false;
				}
			break;
		}
	}

	public override void OnResponse(int response, string responseString)
	{
		base.OnResponse(response, responseString);
		// Indices follow the responses list: 0 is "Accept the bounty" and 1 is "Refuse".
		if(response == 0)
		{
			this.step = EBountyStep.Kill;
			this.showMarker = false;
            this.transform.SetParent(this.sect.transform);
			Utility.ResetCoordinates(this.transform, true, true, true);
			this.showMarker = true;
			ModalDialog.instance.Dismiss();
			StarMap.Open();
			StarMap.instance.warpTargeter.target = sect.transform;
		}
		else if(response == 1)
		{
			ModalDialog.instance.Dismiss();
			this.showMarker = false;
			Destroy(gameObject);
		}
	}

	public override void OnDeath(ShipController controller)
	{
		base.OnDeath(controller);
		// Rewards are paid only when the fleet exists and every ship in it is gone.
		if(fleet != null && fleet.GetShips().Count == 0)
		{
			Player.instance.credits += pay;
			this.showMarker = false;
			this.sector.system.RefreshQuestMarkers();
			Player.UnlockRandomItem(1, true);
			MusicManager.instance.PlayAmbient();
			Destroy(gameObject);
			Game.Autosave();
		}
	}

	public override void OnCapture(ShipController controller)
	{
		// A capture counts the same as a kill toward clearing the fleet.
		this.OnDeath(controller);
	}

	public override XmlElement Serialize (XmlDocument doc)
	{
		XmlElement parent = base.Serialize(doc);
		parent.SetAttribute("pay", pay.ToString());
		parent.SetAttribute("step", ((int)step).ToString());
		return parent;
	}

	public override void LoadFromXML(XmlElement elem)
	{
		base.LoadFromXML(elem);
		pay = int.Parse(elem.GetAttribute("pay"));
		step = (EBountyStep)int.Parse(elem.GetAttribute("step"));
		// Only an accepted, unfinished bounty shows its marker after loading.
		showMarker = (step == EBountyStep.Kill);
		if(step == EBountyStep.Done)
		{
			Destroy(gameObject);
		}
	}
}
