/*
 * Runs a two-step delivery job. Step Accept offers a job to a free sector in another system;
 * accepting moves this encounter under that sector, marks it and aims the warp targeter there.
 * When the player arrives, OnPlayerReady runs again in step Deliver, and OnResponse pays out and
 * removes the encounter. Load spawns a non-selectable station whose state matches whether the
 * player is warping. Pay and step are saved, and the quest marker is rebuilt from the step on
 * load.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class FedexEncounter : Encounter {

	public enum EDeliveryStep {Accept,Deliver}
	private EDeliveryStep step = EDeliveryStep.Accept;
	public int pay = 1000;

	private Sector sect;

	
	public override string description
	{
		get {
			switch(this.step)
			{
			case EDeliveryStep.Accept:
			default:
				return "Delivery Job Available";
			case EDeliveryStep.Deliver:
				return "Delvery Job - You have cargo to deliver to this system.\nPay: " + this.pay + " credits";
			}
		}
	}
	
	public override void OnPlayerReady ()
	{
		switch(step)
		{
		case EDeliveryStep.Accept:
			this.sect = null;
			// Searches from a random neighbouring system for a sector with no encounters at all.
			// Each system without one is left for a random neighbour of that system, and the loop
			// ends only once such a sector is found.
			SolarSystem system = sector.system.neighbours.GetRandom();
			while(sect == null)
			{
				foreach(Sector s in system.sectors)
				{
					if(s.GetComponentsInChildren<Encounter>().Length == 0)
					{
						this.sect = s;
						break;
					}
				}

				if(sect == null)
				system = system.neighbours.GetRandom();
			}
			string title = "Delivery Job";
			string message = "The local station has a delivery job available - goods to be delivered to " + sect.fullName + ". The reward is " + pay + " credits.";
			List<string> responses = new List<string>();
			// The response order matters: OnResponse treats index 0 as accept and index 1 as
			// refuse.
			responses.Add("Accept the job");
			responses.Add("Refuse");
			
			ModalDialog.instance.Init(title,message,ref responses);
			ModalDialog.instance.encounter = this;
			break;

		case EDeliveryStep.Deliver:
			title = "Delivery Job";
			message = "You deliver the cargo. The reward is " + pay + " credits.";
			responses = new List<string>();
			responses.Add("Deliver the package");
			
			ModalDialog.instance.Init(title,message,ref responses);
			ModalDialog.instance.encounter = this;
			break;
		}
	}
	
	public override void Randomize ()
	{
		base.Randomize ();
		// Random.Range(1, 3) gives 1 or 2. For ship category index 2, the pay is 500 + 3 × 100 × 1
		// = 800 or 500 + 3 × 100 × 2 = 1100.
		this.pay = 500 + (Player.playerShip.category.index + 1) * 100 * Random.Range (1, 3);
	}

	public override void Load ()
	{
		base.Load ();
		//spawn station

		Ship station = Object.Instantiate(Game.shipLibrary.GetRandomStationEntry().prefab);
		station.gameObject.SetActive(true);
		station.GetOrAddComponent<NPC>();
		station.ToStation();
		station.selectable= false;
		
		Vector2 rand = Random.insideUnitCircle.normalized;
		station.transform.SetParent(StarMap.sectorRoot);
		// Places the station on the horizontal plane at twice the larger of the two ship radii
		// plus 100. LookRotation of its own position turns its forward direction away from the
		// sector centre.
		station.transform.localPosition = new Vector3(rand.x,0,rand.y) * (Mathf.Max(Player.playerShip.radius,station.radius) * 2 + 100);
		station.transform.localRotation = Quaternion.LookRotation(station.transform.localPosition);

		// The station receives the same warp message the player's ships are in, so it begins
		// either warping or idle.
		if(StarMap.warping)
		{
			station.shipState = EShipState.Warping;
			station.BroadcastMessage("OnPlayerWarpBegin");
		}
		else
		{
			station.shipState=EShipState.Idle;
			station.BroadcastMessage("OnPlayerWarpExit");
		}
	}

	public override void OnResponse (int response, string responseString)
	{
		base.OnResponse (response, responseString);

		switch(step)
		{
		case EDeliveryStep.Accept:
			if(response == 0)
			{
				this.step = EDeliveryStep.Deliver;
				// Moving the encounter under the target sector makes it that sector's encounter,
				// so arriving there runs the Deliver step. ResetCoordinates places it at the new
				// parent's origin.
				this.transform.SetParent(sect.transform);
				this.transform.ResetCoordinates(true,true,true);
				this.showMarker = true;
				this.sect.system.RefreshQuestMarkers();
				ModalDialog.instance.Dismiss();
				StarMap.Open();
				StarMap.instance.warpTargeter.target = sect.transform;
			}
			else if(response == 1)
			{
				ModalDialog.instance.Dismiss();
				Object.Destroy(this.gameObject);
			}
			break;
		case EDeliveryStep.Deliver:
			// Delivering needs no choice; any response pays the stored amount and ends the job.
			Player.instance.credits += this.pay;
			this.showMarker = false;
			sector.system.RefreshQuestMarkers();
			ModalDialog.instance.Dismiss();
			Object.Destroy(this.gameObject);
			break;
		}
	}

	#region save/load

	public override System.Xml.XmlElement Serialize (System.Xml.XmlDocument doc)
	{
		System.Xml.XmlElement elem = base.Serialize (doc);
		elem.SetAttribute("pay",pay.ToString());
		elem.SetAttribute("step",((int)this.step).ToString());
		return elem;
	}
	
	public override void LoadFromXML (System.Xml.XmlElement elem)
	{
		base.LoadFromXML (elem);
		this.pay = int.Parse(elem.GetAttribute("pay"));
		this.step = (EDeliveryStep)int.Parse(elem.GetAttribute("step"));
		// The marker is derived from the step rather than the saved flag, so only a job in
		// progress shows one.
		this.showMarker = this.step == EDeliveryStep.Deliver;
	}

	#endregion
}
