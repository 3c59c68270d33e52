/*
 * Runs a two-stage convoy quest keyed on step. In the Informant step, Load spawns one ship of the
 * encounter's faction, and destroying or capturing it reveals the nearest sector without an
 * encounter. Dismissing that dialog moves the encounter into that sector, shows its marker and
 * targets it on the star map. In the Convoy step, Load warps in a faction fleet; once it has no
 * ships left, the final response grants items and credits and destroys the encounter. Faction and
 * step are saved as attributes, and a loaded Done step destroys it.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ConvoyEncounter : Encounter
{
	public enum EConvoyStep
	{
		Informant,
		Convoy,
		Done
	}

	/// <summary>
	/// Selects what Load spawns, how OnDeath and OnResponse react, and which description is shown.
	/// </summary>
	EConvoyStep step;
	Ship informant;
	Fleet convoy;
	/// <summary>
	/// Set when the informant dies and read by OnResponse to move the encounter; it is not
	/// serialized.
	/// </summary>
	Sector sect;
	Faction faction;

	public override string description
	{
		get
		{
			switch(step)
			{
				default:
					return "Ship detected";
				case EConvoyStep.Convoy:
					return "Convoy ambush";
			}
		}
	}

	public override void Load()
	{
		base.Load();
		switch(this.step)
		{
			case EConvoyStep.Informant:
				// The informant's budget is 25% to 75% of the player's fleet cost, but never below
				// 500.
				float cost = Mathf.Max(Random.Range(0.25f, 0.75f) * Player.instance.fleet.GetCost(), 500f);
				List<ShipLibraryEntry> composition = new List<ShipLibraryEntry>();
				// The composition holds exactly one entry, so the fleet has one ship and index 0
				// is the informant.
				composition.Add(Utility.GetRandom(ShipLibrary.GetRandomShips(cost, this.faction, 200)));
				Vector3 informantSpawnLocation = Utility.OnDisk(Mathf.Max(150f, Player.playerShip.radius * 2f));
				Fleet informantFleet = new Fleet(ref composition, informantSpawnLocation, faction);
				this.informant = informantFleet.GetShips()[0];
				break;
			case EConvoyStep.Convoy:
				Vector3 spawnLocation = Utility.OnDisk(Mathf.Max(150f, Player.playerShip.radius * 2f));
				// The convoy's budget is 25% to 100% of the player's fleet cost, with a floor of
				// 500.
				float convoyCost = Mathf.Max(Random.Range(0.25f, 1f) * Player.instance.fleet.GetCost(), 500f);
				this.convoy = new Fleet(convoyCost, spawnLocation, faction);
				this.convoy.WarpIn();
				break;
		}
	}

	public override void OnDeath(ShipController controller)
	{
		base.OnDeath(controller);
		switch(this.step)
		{
			case EConvoyStep.Informant:
				// Only the informant's death advances the quest; other deaths in this step are
				// ignored.
				if(controller.ship == this.informant)
				{
					Game.musicManager.PlayAmbient();
					this.sect = sector.GetClosestSectorWithoutEncounter();
					string title = "Convoy Ambush";
					string content = "Scanning the wreck of the ship, you find a small black box. Decrypting it, the black box reveals a convoy passing through " + sect.fullName + ". Whatever cargo that convoy is carrying must be important.";
					List<string> responses = new List<string>()
					{
						"Leave the sector",
					};
					ModalDialog.instance.encounter = this;
					ModalDialog.instance.Init(title, content, ref responses);
				}
				break;
			case EConvoyStep.Convoy:
				// The loot dialog opens only after the last convoy ship is gone.
				if(this.convoy.GetShips().Count == 0)
				{
					MusicManager.instance.PlayAmbient();
					string titleA = "Convoy Ambush";
					string contentA = "Scanning the defeated ships you find the cargo the convoy was carrying... \n\n";
					List<string> responsesA = new List<string>()
					{
						"Take the cargo",
					};
					ModalDialog.instance.encounter = this;
					ModalDialog.instance.Init(titleA, contentA, ref responsesA);
				}
				break;
		}
	}

	public override void OnCapture(ShipController controller)
	{
		this.OnDeath(controller);
	}

	public override void Randomize()
	{
		base.Randomize();
		// The faction is drawn from all world factions, not from the sector's own.
		this.faction = Utility.GetRandom(sector.world.factions);
	}

	public override void OnResponse(int response, string responseString)
	{
		base.OnResponse(response, responseString);
		// Each dialog here has a single button, so the step, not the response index, selects the
		// action.
		switch(this.step)
		{
			case EConvoyStep.Informant:
				ModalDialog.instance.Dismiss();
				this.step = EConvoyStep.Convoy;
				this.transform.SetParent(sect.transform);
				Utility.ResetCoordinates(this.transform, true, true, true);
				this.showMarker = true;
				this.sect.system.RefreshQuestMarkers();
				StarMap.Open();
				StarMap.instance.warpTargeter.target = sect.transform;
				Game.Autosave();
				break;
			case EConvoyStep.Convoy:
				this.showMarker = false;
				this.step = EConvoyStep.Done;
				ModalDialog.instance.Dismiss();
				// Grants 1 to 3 items, because the integer maximum is exclusive, plus 0 to just
				// under 10% of fleet cost in credits.
				int itemCount = Random.Range(1, 4);
				Player.UnlockRandomItem(itemCount, true);
				Player.instance.credits += Random.Range(0, Mathf.RoundToInt(Player.instance.fleet.GetCost() * 0.1f));
				Destroy(gameObject);
				Game.Autosave();
				break;
		}
	}

	public override void OnPlayerWarpExit()
	{
		// Combat music starts on every warp exit, whatever the step.
		MusicManager.instance.PlayCombat();
	}

	public override XmlElement Serialize (XmlDocument doc)
	{
		XmlElement parent = base.Serialize(doc);
		parent.SetAttribute("faction", faction.name);
		parent.SetAttribute("step", ((int)step).ToString());
		return parent;
	}

	public override void LoadFromXML(XmlElement elem)
	{
		base.LoadFromXML(elem);
		faction = sector.world.GetOrAddFaction(elem.GetAttribute("faction"));
		this.step = (EConvoyStep)int.Parse(elem.GetAttribute("step"));
		// The marker is shown only while the convoy is pending in its target sector.
		this.showMarker = (this.step == EConvoyStep.Convoy);
		if(this.step == EConvoyStep.Done)
		{
			Destroy(this.gameObject);
		}
	}
}
