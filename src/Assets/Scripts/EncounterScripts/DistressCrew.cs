/*
 * Models a distress-beacon encounter whose survivor count shrinks each time Simulate runs and who
 * can join the player's crew. Randomize sets the starting count from the player ship's minimum
 * crew, Serialize and LoadFromXML carry it as a "crew" attribute, and OnPlayerReady opens a dialog
 * worded for zero, one or many survivors. OnResponse then adds the survivors and removes the
 * encounter.
 */
using UnityEngine;
using System.Collections.Generic;

public class DistressCrew : Encounter {
	
	public int crew;

	public override string description
	{
		get {
			return "Distress beacon";
		}
	}
	
	public override System.Xml.XmlElement Serialize (System.Xml.XmlDocument doc)
	{
		System.Xml.XmlElement elem = base.Serialize(doc);
		elem.SetAttribute("crew",crew.ToString());
		return elem;
	}
	
	public override void LoadFromXML (System.Xml.XmlElement elem)
	{
		base.LoadFromXML (elem);
		this.crew = int.Parse(elem.GetAttribute("crew"));
	}
	
	public override void Load ()
	{
		base.Load ();
	}
	
	public override void Simulate ()
	{
		base.Simulate ();
		// Loses a quarter of the survivors per call, but at least one. For example, 12 becomes 9,
		// and 2 becomes 1 because 0.5 rounds to 0 and the floor of 1 applies.
		crew -= Mathf.Max (1,Mathf.RoundToInt(crew * 0.25f));
		
		// At 0 the line above still subtracts 1, so this keeps the count from going negative.
		if(crew < 0) crew = 0;
	}
	
	public override void Randomize ()
	{
		base.Randomize ();
		// The integer Random.Range excludes its upper bound. With minCrew 20 the result is 10 to
		// 29; with minCrew 80 it is 40 to 79.
		crew = Random.Range (Mathf.Max(10,Mathf.RoundToInt(Player.playerShip.minCrew * 0.5f)), Mathf.Max(Player.playerShip.minCrew,30));
	}

	public override void OnPlayerReady ()
	{
		string title = "Distress Call";
		string message;
		List<string> responses=new List<string>();
		
		// "Leave" is offered only in this branch, and OnResponse adds crew for any other response
		// string.
		if(crew <= 0)
		{
			message = "It looks like you got here too late, the escape pods are filled with nothing but corpses";
			responses.Add("Leave");
		}
		else if(crew == 1)
		{
			message = "You approach the derelict vessel to find " + crew + " crewman in a drifting escape pod still breathing.";
			responses.Add("Take him aboard and let him join your crew");
		}
		else
		{
			message = "You approach the derelict vessel to find " + crew + " crewmen in a drifting escape pod. Still alive, they offer to join your crew.";
			responses.Add("Take them aboard and let them join your crew");
		}
		
		ModalDialog.instance.Init(title,message,ref responses);
		ModalDialog.instance.encounter = this;
	}

	public override void OnResponse (int response, string responseString)
	{
		base.OnResponse (response, responseString);
		
		if(responseString != "Leave")
		{
			Player.playerShip.AddCrew(crew);
		}

		ModalDialog.instance.Dismiss();
		// The encounter is removed whatever was chosen, so the dialog appears only once.
		Object.Destroy(this.gameObject);
	}
}
