using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 23-24: each encounter is put in a sector of the start system with the cheat panel's add-encounter, then the
// player picks that sector with the map's number key, warps there, and plays its dialog to the outcome.
static class Sectors
{
	// A sector of this system other than the player's and the kept ones.
	public static Sector Free(params Sector[] keep)
	{
		// Throws when every sector is the player's or kept. The keep list gives each placed
		// encounter a sector of its own.
		return StarMap.system.sectors.First(s => s != StarMap.sector && !keep.Contains(s));
	}

	// The map's number key picks the sector; the cheat panel clears it and adds T there.
	public static T Place<T>(Sector sector, bool clear = true) where T : Encounter
	{
		// The cheat panel acts on the sector the map has picked, so the sector is picked first.
		Target(sector);
		if (clear) Game.cheats.ClearEncounters();
		Game.cheats.addEncounter = WorldPrefabs.Get<T>();
		Game.cheats.AddEncounter();
		// Lets the encounter appear before it is looked up.
		Playing.Play("wait");
		// Returns null when no encounter of this type appeared there. The salesman check relies on
		// this.
		return sector.GetComponentInChildren<T>();
	}

	public static void Target(Sector sector)
	{
		// The Map key is pressed only when the map is closed.
		if (!StarMap.open) Playing.Play("press Map");
		// The number keys are 1-based: the sector at index 0 is "key 1".
		Playing.Play("key " + (StarMap.system.sectors.IndexOf(sector) + 1));
		Assert.Equal(sector, StarMap.instance.warpTargeter.sector);
	}

	// Warps to the sector and lets its intro play (PlayerReady opens the dialogs).
	public static void Enter(Sector sector)
	{
		Target(sector);
		Playing.Play("click Warp");
		// Animation state 10 is the intro. The first wait covers the warp and the start of the
		// intro; the second waits for the intro to end.
		Playing.StepUntil(() => StarMap.sector == sector && !StarMap.warping && Player.ui.animState == 10, 40f);
		Playing.StepUntil(() => Player.ui.animState != 10, 5f);
		Assert.Equal(sector, StarMap.sector);
	}

	/// <summary>
	/// Null unless the modal dialog is showing (state 4), so a check on the title also checks the
	/// dialog is up.
	/// </summary>
	public static string Title { get { return Player.ui.animState == 4 ? ModalDialog.instance.Header.text : null; } }
	public static string Text { get { return ModalDialog.instance.Content.text; } }

	public static void Choose(string choice)
	{
		// Buttons that are not interactable are skipped. First throws when no enabled button
		// carries the choice, which fails the test.
		Button button = ModalDialog.instance.buttonRoot.GetComponentsInChildren<Button>().First(b => b.interactable && b.GetComponentInChildren<Text>().text == choice);
		Playing.Play("click " + button.name, "wait");
	}

	// The loot dialog's items, paged through with its button.
	public static List<string> Loot()
	{
		List<string> items = new List<string>();
		// State 9 is the loot dialog. Each Next Item shows the next item, and the loop ends when
		// the dialog closes.
		while (Player.ui.animState == 9)
		{
			items.Add(Player.ui.lootDialog.title.text);
			Playing.Play("click Next Item");
		}
		return items;
	}

	// Turns the camera (right mouse held) until the object is in view, then clicks it.
	public static void ClickInWorld(GameObject go)
	{
		Playing.Play("mousedown 1", "axis Mouse X 1");
		// The camera keeps turning until the object is in front of it and between 300 and 1600
		// pixels across.
		Playing.StepUntil(() => { Vector3 p = Cameras.main.WorldToScreenPoint(go.transform.position); return p.z > 0 && p.x > 300 && p.x < 1600; }, 10f);
		Playing.Play("axis Mouse X 0", "mouseup 1");
		Vector3 s = Cameras.main.WorldToScreenPoint(go.transform.position);
		Playing.Play(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", s.x, s.y), "mouseclick");
	}
}

public class DialogEncounterTests
{
	[Fact]
	public void DialogEncountersPlayedToTheirOutcome()
	{
		AlliesTests.StartPlaying("Dora");
		Ship ship = Player.playerShip;
		Faction faction = Player.playerFaction;
		int locked = faction.GetLockedItems().Count;

		// The blood god's crypt needs more crew: leaving gives nothing
		Sector a = Sectors.Free();
		BloodGodEncounter crypt = Sectors.Place<BloodGodEncounter>(a);
		Sectors.Enter(a);
		Assert.Contains("too large to explore with your current crew", Sectors.Text);
		Sectors.Choose("Leave");
		Assert.Equal(0, Player.ui.animState);
		Assert.Equal(locked, faction.GetLockedItems().Count);
		Assert.True(crypt);

		// Distress call: the survivors join the crew
		Sector b = Sectors.Free(a);
		DistressCrew distress = Sectors.Place<DistressCrew>(b);
		Sectors.Enter(b);
		Assert.Equal("Distress Call", Sectors.Title);
		int survivors = distress.crew, crew = ship.GetCrew();
		Assert.Contains(survivors + " crewmen", Sectors.Text);
		Sectors.Choose("Take them aboard and let them join your crew");
		// The survivors join only up to the ship's maximum crew.
		Assert.Equal(Mathf.Min(ship.maxCrew, crew + survivors), ship.GetCrew());
		Assert.False(distress);

		// Cache salvaged: its scrap credits
		Sector c = Sectors.Free(a, b);
		CacheEncounter cache = Sectors.Place<CacheEncounter>(c);
		Sectors.Enter(c);
		Assert.Equal(new[] { "Salvage cache", "Scan and open cache", "Leave it alone" }, StoryTests.Choices());
		int credits = Player.instance.credits;
		Sectors.Choose("Salvage cache");
		Assert.Contains("salvage " + cache.credits + " credits", Sectors.Text);
		Assert.Equal(credits + cache.credits, Player.instance.credits);
		Sectors.Choose("Leave");
		Assert.Equal(0, Player.ui.animState);
		Assert.False(cache);

		// Cache scanned and trapped with mines: its items, then the mines go off by the ship
		cache = Sectors.Place<CacheEncounter>(b);
		// The scan chance is forced to 1 and the trap to mines, so the scan-and-trap path always
		// plays.
		cache.Set("scanChance", 1f);
		cache.trapType = CacheEncounter.TrapType.Mines;
		Sectors.Enter(b);
		// Counted after arrival so that only this cache's items count.
		locked = faction.GetLockedItems().Count;
		Sectors.Choose("Scan and open cache");
		Assert.Contains("filled with mines", Sectors.Text);
		Sectors.Choose("Brace for impact");
		List<string> items = Sectors.Loot();
		Assert.InRange(items.Count, 1, 2);
		// Each loot item unlocks one item that was locked.
		Assert.Equal(locked - items.Count, faction.GetLockedItems().Count);
		Assert.InRange(Object.FindObjectsOfType<Mine>().Length, 3, 9);
		Playing.StepUntil(() => ship.hull.HP < ship.hull.HPMax, 12f);
		Assert.True(ship.hull.HP < ship.hull.HPMax);

		// Ship graveyard: wrecks to salvage with the context menu (zoomed out: our ship hides less)
		Sectors.Place<ShipWreckEncounter>(c);
		Sectors.Enter(c);
		ShipWreck[] wrecks = Object.FindObjectsOfType<ShipWreck>();
		Assert.True(wrecks.Length >= 3);
		Playing.Play("axis Mouse ScrollWheel -20", "seconds 1", "axis Mouse ScrollWheel 0");
		Sectors.ClickInWorld(wrecks[0].gameObject);
		Assert.Equal(ContextMenu.TargetType.ShipWreck, ContextMenu.instance.targetType);
		credits = Player.instance.credits;
		Playing.Play("click Salvage Wreck");
		Assert.Equal(credits + wrecks[0].salvageValue, Player.instance.credits);
		Assert.Equal(ContextMenu.TargetType.None, ContextMenu.instance.targetType);
		// A salvaged wreck no longer opens the menu.
		Sectors.ClickInWorld(wrecks[0].gameObject);
		Assert.Equal(ContextMenu.TargetType.None, ContextMenu.instance.targetType);

		// A roaming trader with no ally to trade for
		ShipTradeEncounter trade = Sectors.Place<ShipTradeEncounter>(b);
		Sectors.Enter(b);
		Assert.Equal(new[] { "Leave the sector" }, StoryTests.Choices());
		Sectors.Choose("Leave the sector");
		Assert.False(trade);

		// The salesman's ship bought: half its cost, an ally, its design known
		ShipSalesmanEncounter salesman = Sectors.Place<ShipSalesmanEncounter>(c);
		ShipLibraryEntry sold = salesman.soldShipPrefab;
		Sectors.Enter(c);
		Assert.Equal(new[] { "Buy ship", "Buy ship's blueprints", "Leave" }, StoryTests.Choices());
		// Half the cost, rounded by Mathf.RoundToInt. A cost of 250 gives 125; a .5 result goes to
		// the even integer.
		int cost = Mathf.RoundToInt(sold.cost * 0.5f);
		credits = Player.instance.credits;
		Assert.Contains(sold.name + " for " + cost + " credits", Sectors.Text);
		Sectors.Choose("Buy ship");
		Assert.Equal(credits - cost, Player.instance.credits);
		Assert.Single(Player.instance.allies);
		Assert.Contains(sold, faction.availableShips);

		// Every design known (the cheat panel's Fill Ship Library), nothing cheaper is left to sell: no salesman comes
		Game.cheats.gameObject.SetActive(true);
		Playing.Play("click Fill Ship Library");
		Game.cheats.gameObject.SetActive(false);
		// Place returns null when no salesman appeared.
		Assert.False(Sectors.Place<ShipSalesmanEncounter>(b));

		// The trader takes the ally for blueprints, unlocked and shown
		trade = Sectors.Place<ShipTradeEncounter>(b);
		Sectors.Enter(b);
		Assert.Contains(Player.instance.allies[0].name, Sectors.Text);
		Sectors.Choose("Accept the offer");
		// Copied before the loot dialog is paged through.
		List<Item> blueprints = trade.blueprints.ToList();
		Assert.NotEmpty(blueprints);
		Assert.Equal(blueprints.Select(x => x.name), Sectors.Loot());
		Assert.All(blueprints, x => Assert.True(faction.IsUnlocked(x)));
		Assert.Empty(Player.instance.allies);

		// The steel god finds no ship to melt
		SteelGodEncounter god = Sectors.Place<SteelGodEncounter>(c);
		Sectors.Enter(c);
		Assert.Equal(god.noValidShipText, Sectors.Text);
		Sectors.Choose("Leave");
		Assert.Equal(0, Player.ui.animState);

		// Delivery job refused, then one accepted: it moves to a sector of a neighbouring system, marked on the map
		FedexEncounter job = Sectors.Place<FedexEncounter>(b);
		Sectors.Enter(b);
		Sectors.Choose("Refuse");
		Assert.False(job);
		job = Sectors.Place<FedexEncounter>(c);
		Sectors.Enter(c);
		Assert.Equal(new[] { "Accept the job", "Refuse" }, StoryTests.Choices());
		Sectors.Choose("Accept the job");
		Assert.NotEqual(StarMap.system, job.sector.system);
		Assert.Contains(job.sector.fullName, Sectors.Text);
		Assert.True(job.showMarker);
		Assert.True(StarMap.open);
		Assert.Contains("Pay: " + job.pay + " credits", StarMap.instance.warpTargeter.Description.text);

		// A mining colony out of reach of too few credits: nothing to pay, only to leave
		Sector d = Sectors.Free(a, b, c);
		Sectors.Place<MiningColonyEncounter>(d);
		credits = Player.instance.credits;
		// Too few credits for the colony. The real amount is put back afterwards.
		Player.instance.credits = 100;
		Sectors.Enter(d);
		Assert.Equal(new[] { "Leave" }, StoryTests.Choices());
		Assert.Contains("You do not have enough resources", Sectors.Text);
		Sectors.Choose("Leave");
		Assert.Equal(100, Player.instance.credits);
		Player.instance.credits = credits;

		// A mining colony established
		MiningColonyEncounter colony = Sectors.Place<MiningColonyEncounter>(b);
		Sectors.Enter(b);
		Assert.Contains("200 credits and 4 crew, and brings 50 credits", Sectors.Text);
		credits = Player.instance.credits;
		crew = ship.GetCrew();
		Sectors.Choose("Establish colony");
		Assert.Equal(credits - 200, Player.instance.credits);
		Assert.Equal(crew - 4, ship.GetCrew());
		Sectors.Choose("Leave");

		// The neutral hub's recruitment fills the crew; its stations throw nothing once the dialog is gone
		NeutralHubEncounter hub = Sectors.Place<NeutralHubEncounter>(c);
		// Enough crew at the hub for recruitment to fill the ship.
		hub.crew = hub.maxCrew = 50;
		Sectors.Enter(c);
		Assert.Equal(new[] { "Recruit Crew", "Shop for upgrades", "Access Shipyard", "Leave" }, StoryTests.Choices());
		Sectors.Choose("Recruit Crew");
		Assert.Equal(ContextMenu.TargetType.Recruit, ContextMenu.instance.targetType);
		// The slider is set to exactly the gap between the crew and the maximum.
		Playing.Play("click Recruit Crew", "slide Crew To Hire " + (ship.maxCrew - ship.GetCrew()), "click Hire", "click Close Recruitment");
		Assert.Equal(ship.maxCrew, ship.GetCrew());
		// After the recruitment window closes, one more second must log no new exception.
		int errors = Commands.Log.Count(l => l.StartsWith("Exception"));
		Playing.Play("seconds 1");
		Assert.Equal(errors, Commands.Log.Count(l => l.StartsWith("Exception")));

		// The crypt excavated at its price in crew: its relic
		Sectors.Enter(a);
		Sectors.Choose("Send crew to investigate");
		Sectors.Choose("Continue excavation");
		// Recruitment filled the crew; the excavation's cost comes off that maximum.
		Assert.Equal(ship.maxCrew - crypt.rewards[0].crewCost, ship.GetCrew());
		Sectors.Choose("Leave");
		Assert.True(faction.IsUnlocked(Game.lootManager.GetItem(Assert.Single(Sectors.Loot()))));
		Assert.False(crypt);

		// Back at the colony: its income came in every jump; the next upgrade is out of the crew's reach
		credits = Player.instance.credits;
		Sectors.Enter(b);
		// Exactly one jump since the count, so exactly one payment of 50.
		Assert.Equal(credits + 50, Player.instance.credits);
		Assert.Equal(new[] { "Leave" }, StoryTests.Choices());
		Assert.StartsWith("The colony brings 50 credits per jump. An upgrade costs 500 credits and 8 crew, and brings 120", Sectors.Text);
		Assert.Contains("You do not have enough resources", Sectors.Text);
		Sectors.Choose("Leave");

		// The machine god's guardians destroyed (the cheat panel's kill): its gift, then it moves on
		MachineGodEncounter machine = Sectors.Place<MachineGodEncounter>(c);
		Sectors.Enter(c);
		List<Ship> guardians = ((Fleet)machine.Get("fleet")).GetShips();
		Assert.NotEmpty(guardians);
		foreach (Ship guardian in guardians)
		{
			// At most ten presses to reach the guardian.
			for (int i = 0; i < 10 && ContextMenu.targetShip != guardian; i++) Playing.Play("press Next Target");
			Game.cheats.KillTarget();
			Game.cheats.KillTarget();
			Playing.Play("wait");
		}
		Playing.StepUntil(() => Player.ui.animState == 9, 20f);
		Assert.True(faction.IsUnlocked(Game.lootManager.GetItem(Assert.Single(Sectors.Loot()))));
		Assert.NotEqual(StarMap.system, machine.sector.system);
		Assert.True(StarMap.instance.canWarp);
	}

	// The steel god melts a captured ship for its first reward; a new game started from the menu begins at the first again
	[Fact]
	public void SteelGodGivesItsFirstRewardInEachNewGame()
	{
		AlliesTests.StartPlaying("Smith");
		for (int round = 0; round < 2; round++)
		{
			if (round == 1)
			{
				Playing.Play("click Options", "click Main Menu", "wait 3", "type Game Name Smith2", "click New Game");
				Playing.StepUntil(() => Game.level == Level.Game && !Game.instance.loadingScreenActive, 60f);
				Playing.StepUntil(() => Player.ui.animState == 4, 20f);
				Playing.Play("click Choice 1", "click Close Map", "wait");
			}
			AlliesTests.Target(AlliesTests.WarpInFleet(300)[0]);
			Playing.Play("click Empty Target", "click Capture Target", "wait");
			Assert.Single(Player.instance.allies);
			Sector s = Sectors.Free();
			SteelGodEncounter god = Sectors.Place<SteelGodEncounter>(s);
			Sectors.Enter(s);
			Sectors.Choose("Melt down ship");
			Sectors.Choose("Leave");
			// Both rounds must give the first reward: a new game starts the steel god's rewards
			// over.
			Assert.Equal(new[] { god.rewards[0].reward.name }, Sectors.Loot());
		}
	}
}
