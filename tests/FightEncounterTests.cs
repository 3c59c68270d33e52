using System.Linq;
using UnityEngine;
using Xunit;

// Job 22: the fight encounters, each put in a sector of the system with the cheat panel's Add Encounter (the map's
// pick), warped to from the map, and fought with the game's own means (targets, the cheat panel) to its outcome.
public class FightEncounterTests
{
	// Picks another sector of the system on the map, clears it, adds the encounter there and warps to it.
	static T Place<T>() where T : Encounter
	{
		Game.cheats.gameObject.SetActive(true);
		Game.cheats.addEncounter = WorldPrefabs.Get<T>();
		// Sectors holding a station are skipped, so a station is never cleared.
		Sector sector = StarMap.system.sectors.First(s => s != StarMap.sector && !s.GetComponentInChildren<StationEncounter>());
		// The number key is the sector's index plus one.
		Playing.Play("click Map", "key " + (StarMap.system.sectors.IndexOf(sector) + 1), "click Clear Encounters", "click Add Encounter", "wait");
		T encounter = sector.GetComponentInChildren<T>();
		// The clear leaves the new encounter alone in the sector.
		Assert.Single(sector.encounters);
		Assert.Contains(encounter.description, StarMap.instance.warpTargeter.Description.text);
		Playing.Play("click Warp", "wait");
		Game.cheats.gameObject.SetActive(false);
		StoryTests.Arrive(sector);
		Playing.StepUntil(() => Player.ui.animState != 10, 5f);   // the intro, under a dialog that came with the warp
		return encounter;
	}

	// Cycles the targets till the ship is the one targeted.
	static void Target(Ship ship)
	{
		// At most 50 presses. Each press waits so the new target can settle.
		for (int i = 0; i < 50 && ContextMenu.targetShip != ship; i++)
			Playing.Play("press Next Target", "wait");
		Assert.Equal(ship, ContextMenu.targetShip);
	}

	static void Kill(Ship ship)
	{
		Target(ship);
		Game.cheats.gameObject.SetActive(true);
		Playing.Play("click Kill Target", "click Kill Target", "wait");
		Game.cheats.gameObject.SetActive(false);
		Assert.Equal(EShipState.Dying, ship.shipState);
	}

	static void Capture(Ship ship)
	{
		Target(ship);
		Game.cheats.gameObject.SetActive(true);
		// The target is emptied before it is captured.
		Playing.Play("click Empty Target", "click Capture Target", "wait");
		Game.cheats.gameObject.SetActive(false);
		Assert.Contains(ship, Player.instance.allies);
	}

	static Ship[] Enemies()
	{
		// Counts only selectable NPC ships that are not dying and not the player's allies.
		return Ship.allShips.Where(s => s.selectable && s.shipState != EShipState.Dying && s.controller is NPC && !Player.instance.allies.Contains(s)).ToArray();
	}

	[Fact]
	public void FleetsTrapBattlesAndTheBossAreFoughtDown()
	{
		Playing.NewGame("Fighter");
		// The game stops (time scale 0) under the start dialog, which is answered next.
		Playing.StepUntil(() => Time.timeScale == 0f, 10f);
		Playing.Play("click Choice 1", "click Close Map", "wait");

		// the distress beacon: an ambush worth the starting ship alone warps in once the player is there
		DistressTrap trap = Place<DistressTrap>();
		Ship[] ambush = Enemies();
		Assert.NotEmpty(ambush);
		Assert.All(ambush, s => Assert.Equal(EShipState.Warping, s.shipState));
		// The ambush never costs more than the player's fleet.
		Assert.True(ambush.Sum(s => s.cost) <= Player.instance.fleet.GetCost());
		Sector beacon = trap.sector;
		foreach (Ship ship in ambush) Kill(ship);
		Playing.Play("wait", "click Map", "key " + (StarMap.system.sectors.IndexOf(beacon) + 1));
		// Unity reports a destroyed object as equal to null. The same holds for every "== null"
		// check below.
		Assert.True(trap == null);
		Assert.DoesNotContain("Distress beacon", StarMap.instance.warpTargeter.Description.text);
		Playing.Play("click Close Map");

		// a fleet: its ships as described; one captured, the rest killed; then it is gone
		FleetEncounter fleet = Place<FleetEncounter>();
		Assert.Equal(fleet.prefabs.Count, fleet.fleet.Count);
		Assert.Equal(fleet.prefabs.Select(p => p.name).OrderBy(n => n), fleet.fleet.GetShips().Select(s => s.name).OrderBy(n => n));
		Assert.True(Game.musicManager.combat.isPlaying);
		Capture(fleet.fleet.GetShips()[0]);
		foreach (Ship ship in fleet.fleet.GetShips()) Kill(ship);
		Playing.Play("wait");
		Assert.True(fleet == null);
		Assert.True(Game.musicManager.ambient.isPlaying);

		// a battle: the two fleets fight each other, then are fought down
		BattleEncounter battle = Place<BattleEncounter>();
		Assert.All(battle.fleetA.GetShips(), s => Assert.Contains(s.controller.targetShip, battle.fleetB.GetShips()));
		Assert.All(battle.fleetB.GetShips(), s => Assert.Contains(s.controller.targetShip, battle.fleetA.GetShips()));
		foreach (Ship ship in battle.fleetA.GetShips().Concat(battle.fleetB.GetShips())) Kill(ship);
		Playing.Play("wait");
		Assert.True(battle == null);

		// an intense battle: a side down to one ship gets a new fleet; at its last tick it leaves a wreck field
		InfiniteBattleEncounter infinite = Place<InfiniteBattleEncounter>();
		Assert.Equal(2, infinite.fleets.Count);
		Fleet side = infinite.fleets[0];
		Faction faction = side.faction;
		while (side.Count > 1) Kill(side.GetShips()[0]);
		Assert.Equal(3, infinite.fleets.Count);
		Assert.Equal(faction, infinite.fleets[2].faction);
		Assert.All(infinite.fleets[2].GetShips(), s => Assert.Equal(EShipState.Warping, s.shipState));
		Sector battlefield = infinite.sector;
		// No battle ticks remain, so the battle ends when the player leaves. The next Place warps
		// away and leaves the wreck field.
		infinite.simsLeft = 0;

		// the boss attacks at once; reinforcements warp in; the escorts don't end it, the boss's death pays
		BossEncounter boss = Place<BossEncounter>();
		Assert.True(infinite == null);
		Assert.NotNull(battlefield.GetComponentInChildren<ShipWreckEncounter>());
		Ship main = (Ship)boss.Get("mainShip");
		Assert.Equal(Player.playerShip, main.controller.targetShip);
		Assert.All(boss.upgrades, u => Assert.True(main.HasUpgrade(u)));
		// The reinforcements are waited for for up to 31 seconds.
		Playing.StepUntil(() => boss.fleet.Count > 1, 31f);
		Assert.Contains(Commands.VisibleTexts(), t => t.Contains("Enemy reinforcements warping in"));
		Ship escort = boss.fleet.GetShips().First(s => s != main);
		Playing.StepUntil(() => escort.shipState == EShipState.Idle, 10f);
		Kill(escort);
		// The escort's death does not end the encounter.
		Assert.True(boss != null);
		int credits = Player.instance.credits;
		Kill(main);
		// The boss's death pays at least its full salvage value.
		Assert.True(Player.instance.credits >= credits + main.salvageValueMax);
		Assert.All(boss.fleet.GetShips(), s => Assert.False(s.killable));
		Playing.Play("wait");
		Assert.True(boss == null);
	}

	[Fact]
	public void RescuesWrecksSlaversAndTheConvoyEndWithTheirRewards()
	{
		StoryTests.NewGame("Hunter");
		Playing.Play("click Choice 1", "click Close Map", "wait");

		// a station under attack: its attackers beaten, the station's thanks and a gift
		DistressStationDefense defense = Place<DistressStationDefense>();
		Ship station = (Ship)defense.Get("station");
		Assert.False(station.selectable);
		int items = Player.playerFaction.GetLockedItems().Count;
		foreach (Ship ship in Enemies()) Kill(ship);
		Assert.Equal("Distress Call", ModalDialog.instance.Header.text);
		Assert.Equal(new[] { "Leave" }, StoryTests.Choices());
		Playing.Play("click Choice 1", "wait");
		Assert.Equal(items - 1, Player.playerFaction.GetLockedItems().Count);
		Assert.Equal(9, Player.ui.animState);
		Playing.Play("click Next Item", "wait");
		Assert.True(defense == null);

		// ghost ships: empty wrecks, one captured, the rest salvaged for their crews
		GhostShipEncounter ghosts = Place<GhostShipEncounter>();
		Ship[] wrecks = ghosts.ships.ToArray();
		Assert.All(wrecks, s => Assert.Equal("Empty Wreck", s.description));
		Assert.All(wrecks, s => Assert.Equal(EShipState.Empty, s.shipState));
		Capture(wrecks[0]);
		foreach (Ship wreck in wrecks.Skip(1)) {
			int crew = Player.playerShip.GetCrew();
			Target(wreck);
			Playing.Play("click Salvage", "wait");
			// A salvaged empty wreck brings its minimum crew aboard.
			Assert.Equal(crew + wreck.minCrew, Player.playerShip.GetCrew());
		}
		Playing.Play("wait");
		Assert.True(ghosts == null);

		// slavers: an escort's death changes nothing; the slave ship's frees half its slaves, who may join the crew
		SlaverEncounter slavers = Place<SlaverEncounter>();
		Ship slaveShip = Enemies().Single(s => s.description == "Slaves onboard");
		foreach (Ship escort in Enemies().Where(s => s != slaveShip)) Kill(escort);
		// After the escorts die, the time scale is still 1: no dialog has paused the game.
		Assert.Equal(1f, Time.timeScale);
		Kill(slaveShip);
		Assert.Equal("Precious Cargo", ModalDialog.instance.Header.text);
		Assert.Equal(new[] { "Allow them to join your crew", "Refuse, leaving them at the next station" }, StoryTests.Choices());
		// The first all-digit word in the text is the freed count. Split can give empty words, and
		// All is true on an empty word, so the length check is needed.
		int freed = int.Parse(ModalDialog.instance.Content.text.Split(' ').First(w => w.All(char.IsDigit) && w.Length > 0));
		int before = Player.playerShip.GetCrew();
		Playing.Play("click Choice 1", "wait");
		Assert.Equal(before + freed, Player.playerShip.GetCrew());
		Assert.True(slavers == null);

		// a convoy: the informant's black box names a sector; the encounter moves there, the convoy warps in, its cargo taken
		ConvoyEncounter convoy = Place<ConvoyEncounter>();
		Sector informantSector = convoy.sector;
		Kill(Enemies().Single());
		Assert.Equal("Convoy Ambush", ModalDialog.instance.Header.text);
		Playing.Play("click Choice 1", "wait");
		Sector ambush = convoy.sector;
		Assert.NotEqual(informantSector, ambush);
		Assert.Contains(ambush.fullName, ModalDialog.instance.Content.text);
		Assert.True(convoy.showMarker);
		Assert.True(StarMap.open);
		Assert.Equal("Convoy ambush", convoy.description);
		// The saved sector records the encounter at step "1": the ambush step.
		Assert.Equal("1", StoryTests.Saved(ambush).Single(e => e.GetAttribute("prefabName") == convoy.name).GetAttribute("step"));
		StoryTests.Arrive(ambush);
		Assert.NotEmpty(Enemies());
		items = Player.playerFaction.GetLockedItems().Count;
		int credits = Player.instance.credits;
		foreach (Ship ship in Enemies()) Kill(ship);
		Assert.Equal(new[] { "Take the cargo" }, StoryTests.Choices());
		Playing.Play("click Choice 1", "wait");
		// The cargo unlocks between one and three items.
		Assert.InRange(Player.playerFaction.GetLockedItems().Count, items - 3, items - 1);
		Assert.True(Player.instance.credits >= credits);
		// Three presses page through the largest possible cargo.
		Playing.Play("click Next Item", "click Next Item", "click Next Item", "wait");
		Assert.True(convoy == null);
	}

	// The quests that send the player to another sector: their marker follows them, and goes when they end.
	[Fact]
	public void BountiesAndTrackDownsLeadToTheirTargetAndPayWhenRefusedBribedOrKilled()
	{
		Playing.NewGame("Tracker");
		Playing.StepUntil(() => Time.timeScale == 0f, 10f);
		Playing.Play("click Choice 1", "click Close Map", "wait");

		// a bounty notice at a station, marked on the map: refused, it goes with its marker
		BountyEncounter bounty = Place<BountyEncounter>();
		Sector office = bounty.sector;
		Assert.Equal("Bounty Notice", ModalDialog.instance.Header.text);
		Assert.Equal(new[] { "Accept the bounty", "Refuse" }, StoryTests.Choices());
		Assert.True(office.questMarker.activeSelf);
		Playing.Play("click Choice 2", "wait");
		Assert.True(bounty == null);
		Assert.False(office.questMarker.activeSelf);

		// accepted, the warlord's fleet waits in a sector of a neighbouring system, marked there; killed, it pays
		bounty = Place<BountyEncounter>();
		office = bounty.sector;
		Playing.Play("click Choice 1", "wait");
		Sector lair = bounty.sector;
		Assert.Contains(lair.fullName, ModalDialog.instance.Content.text);
		Assert.Contains(lair.system, StarMap.system.neighbours);
		Assert.Equal(BountyEncounter.EBountyStep.Kill, bounty.step);
		Assert.False(office.questMarker.activeSelf);
		Assert.False(office.system.questMarker.activeSelf);
		Assert.True(lair.questMarker.activeSelf);
		// The map's warp target is the lair's system.
		Assert.Equal(lair.system.transform, StarMap.instance.warpTargeter.target);
		StoryTests.Arrive(lair);
		Assert.All(Enemies(), s => Assert.False(s.captureable));
		int credits = Player.instance.credits;
		foreach (Ship ship in Enemies()) Kill(ship);
		Assert.True(Player.instance.credits >= credits + bounty.pay);
		Playing.Play("click Next Item", "wait");
		Assert.True(bounty == null);

		// track down: accepted, the target waits in the closest empty sector; it buys its way out, and the hunt is over
		TrackDownEncounter trackDown = Place<TrackDownEncounter>();
		Assert.Equal(new[] { "Accept", "Refuse" }, StoryTests.Choices());
		Playing.Play("click Choice 1", "wait");
		Sector hideout = trackDown.sector;
		Assert.Contains(hideout.fullName, ModalDialog.instance.Content.text);
		StoryTests.Arrive(hideout);
		Ship target = Enemies().Single();
		// Integer division: a cost of 1000 gives a bribe of 333.
		int bribe = ((ShipLibraryEntry)trackDown.Get("prefab")).cost / 3;
		Assert.Contains(bribe.ToString(), ModalDialog.instance.Content.text);
		credits = Player.instance.credits;
		Playing.Play("click Choice 1", "wait");
		Assert.Equal(credits + bribe, Player.instance.credits);
		Assert.True(trackDown == null);
		Assert.False(hideout.questMarker.activeSelf);
		// After the bribe, the target ship leaves and is gone within 10 seconds.
		Playing.StepUntil(() => target == null, 10f);
		Assert.True(target == null);

		// another: its bribe refused, it powers up its warp drive, and is hunted down before it flees
		trackDown = Place<TrackDownEncounter>();
		Playing.Play("click Choice 1", "wait");
		StoryTests.Arrive(trackDown.sector);
		target = Enemies().Single();
		Playing.Play("click Choice 2", "wait");
		Assert.Equal(new[] { "Attack" }, StoryTests.Choices());
		Playing.Play("click Choice 1", "wait");
		int items = Player.playerFaction.GetLockedItems().Count;
		Kill(target);
		Assert.Equal(new[] { "Ok" }, StoryTests.Choices());
		Playing.Play("click Choice 1", "wait");
		Assert.Equal(items - 1, Player.playerFaction.GetLockedItems().Count);
		Playing.Play("click Next Item", "wait");
		Assert.True(trackDown == null);
	}
}
