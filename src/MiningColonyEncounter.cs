/*
 * Runs a mining colony the player pays into in tiers: level -1 means no colony yet, and each
 * bought tier moves level to the next entry of upgrades. OnPlayerReady builds the offer dialog
 * from the next tier's cost and income, OnResponse applies the purchase through ApplyUpgrade and
 * reopens the dialog with the following offer, and Simulate pays the current tier's income each
 * tick. Serialize and LoadFromXML persist only level, so the upgrades list itself must match
 * between saving and loading.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml;

public class MiningColonyEncounter : Encounter {
	[Serializable]
	public class Upgrade {
		public int cost = 200;
		public int crewCost = 4;
		public int income = 50;
	}

	public List<Upgrade> upgrades = new List<Upgrade>();
	[TextArea(5, 10)]
	public string firstContent = string.Empty;
	[TextArea(5, 10)]
	public string upgradeContent = string.Empty;
	[TextArea(5, 10)]
	public string endContent = string.Empty;

	private const string ESTABLISH = "Establish colony";
	private const string UPGRADE = "Upgrade colony";
	private const string LEAVE = "Leave";

	/// <summary>
	/// Index into upgrades of the tier the player owns; -1 until the colony is established.
	/// </summary>
	public int level = -1;

	/// <summary>
	/// Moves to the next tier and charges its cost, so going from -1 to 0 charges upgrades[0];
	/// callers check affordability before calling.
	/// </summary>
	void ApplyUpgrade()
	{
		level++;

		if( level < upgrades.Count )
		{
			Upgrade next = upgrades[ level ];
			Player.instance.credits -= next.cost;
			Player.playerShip.RemoveCrew( next.crewCost );
		}
		else
		{
			Debug.LogWarning( "MAXED OUT LEVEL ON MINING COLONY", this );
		}
		
	}

	public override void Simulate()
	{
		base.Simulate();

		if( level == -1 )
			return;

		// Clamped so a level past the list end keeps paying the top tier; e.g. level 0 with
		// default values adds 50 credits per call.
		Upgrade next = upgrades[ Mathf.Min(level,upgrades.Count-1) ];
		if( next != null )
		{
			Player.instance.credits += next.income;
		}
	}

	public override void OnPlayerReady()
	{
		base.OnPlayerWarpExit();

		string title = "Mining Colony";
		string content = string.Empty;
		List<string> responses = new List<string>();
		if( level == -1 )
		{
			// first is pay entry
			content = firstContent;
			// With level at -1 this is upgrades[0], the establishing tier.
			Upgrade next = upgrades[ level + 1 ];

			content = content.Replace( "CREDITS_COST", next.cost.ToString() );
			content = content.Replace( "CREW_COST", next.crewCost.ToString() );
			content = content.Replace( "NEXT_INCOME", next.income.ToString() );

			if( Player.instance.credits >= next.cost && Player.playerShip.GetCrew() >= next.crewCost )
			{
				responses.Add( ESTABLISH );
			}
			else
			{
				content += "\n\nYou do not have enough resources to invest in this colony";
			}
		}
		else if( level + 1 < upgrades.Count )
		{
			Upgrade current = upgrades[ level ];
			Upgrade next = upgrades[ level + 1 ];
			if( next != null )
			{
				content = upgradeContent;
				content = content.Replace( "CREDITS_COST", next.cost.ToString() );
				content = content.Replace( "CREW_COST", next.crewCost.ToString() );
				content = content.Replace( "NEXT_INCOME", next.income.ToString() );
				// Must follow the NEXT_INCOME replace, since replacing INCOME first would also
				// rewrite the INCOME inside NEXT_INCOME and leave the next tier's placeholder
				// broken.
				content = content.Replace( "INCOME", current.income.ToString() );

				// The upgrade option appears only when both credits and crew cover the next tier;
				// otherwise the text explains why and only Leave is offered.
				if( Player.instance.credits >= next.cost && Player.playerShip.GetCrew() >= next.crewCost )
				{
					responses.Add( UPGRADE );
				}
				else
				{
					content += "\n\nYou do not have enough resources to invest in this colony";
				}
			}
		}
		else
		{
			content = endContent;
		}

		// Leave is always the last option, whichever branch ran.
		responses.Add( LEAVE );

		ModalDialog.instance.encounter = this;
		ModalDialog.instance.Init( title, content, ref responses );
	}

	public override void OnResponse( int response, string responseString )
	{
		base.OnResponse(response,responseString);

		switch( responseString )
		{
		case UPGRADE:
		// Establishing and upgrading take the same path; after the purchase the dialog is rebuilt
		// for the tier after the new one.
		case ESTABLISH:
			ApplyUpgrade();


			string title = "Mining Colony";
			string content = string.Empty;
			List<string> responses = new List<string>();

			// can upgrade?
			Upgrade current = upgrades[ level ];
			// Null when the new level is the top tier, which switches the dialog to endContent.
			Upgrade next = level + 1 < upgrades.Count ? upgrades[ level + 1 ] : null;
			if( next != null )
			{
				content = upgradeContent;
				content = content.Replace( "CREDITS_COST", next.cost.ToString() );
				content = content.Replace( "CREW_COST", next.crewCost.ToString() );
				content = content.Replace( "NEXT_INCOME", next.income.ToString() );
				content = content.Replace( "INCOME", current.income.ToString() );

				// Unlike the first dialog, no shortage text is added here; the Upgrade option
				// simply does not appear.
				if( Player.instance.credits >= next.cost && Player.playerShip.GetCrew() >= next.crewCost )
				{
					responses.Add( UPGRADE );
				}
			}
			else
			{
				content = endContent;
			}

			responses.Add( LEAVE );

			ModalDialog.instance.encounter = this;
			ModalDialog.instance.Init( title, content, ref responses );
			break;
		case LEAVE:
		default:
			ModalDialog.instance.Dismiss();
			break;
		}
	}

	public override XmlElement Serialize(XmlDocument doc )
	{
		XmlElement docElem = base.Serialize(doc);

		docElem.SetAttribute( "level", level.ToString() );

		return docElem;
	}

	public override void LoadFromXML( XmlElement elem )
	{
		base.LoadFromXML( elem );

		// A missing or non-numeric level attribute makes int.Parse throw.
		level = int.Parse( elem.GetAttribute( "level" ) );
	}
}
