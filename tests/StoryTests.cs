using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 21: the story chain, played from the faulty warp to the captured enemy station, each step reached as the step
// before it left it (its sector picked on the map) and fought with the game's own means (targets, the cheat panel).
public class StoryTests
{
	// The choices the open dialog offers.
	public static string[] Choices()
	{
		// Only buttons that can be clicked count; each gives its child Text.
		return ModalDialog.instance.buttonRoot.GetComponentsInChildren<Button>().Where(b => b.interactable)
			.Select(b => b.GetComponentInChildren<Text>().text).ToArray();
	}

	// Warps to a sector (through a gate when it lies in another system: the system warp's own target), till the player
	// is ready there: the sector's intro over or a dialog open.
	public static void Arrive(Sector sector)
	{
		if (StarMap.open) Playing.Play("click Close Map", "wait");
		Player.instance.warpTarget = sector;
		// Waits up to 60 s to arrive with the warp over, then up to 5 s for the intro to end or a
		// dialog to pause the game.
		Playing.StepUntil(() => StarMap.sector == sector && !StarMap.warping, 60f);
		Assert.Equal(sector, StarMap.sector);
		Playing.StepUntil(() => Player.ui.animState != 10 || Time.timeScale == 0f, 5f);
	}

	// Targets the next enemy and kills it with the cheat panel (twice: the hull takes the first blow) till none is left
	// or a dialog opens. The last one is emptied and captured when asked.
	public static void KillAll(bool captureLast = false)
	{
		Game.cheats.gameObject.SetActive(true);
		// A dialog pauses the game, which ends the loop.
		while (Time.timeScale > 0f) {
			Playing.Play("press Next Target", "wait");
			Ship target = ContextMenu.targetShip;
			// Stops when Next Target finds nothing, a dying ship or one of the player's own
			// allies.
			if (!target || target.shipState == EShipState.Dying || Player.instance.allies.Contains(target)) break;
			// Counts the living, selectable NPC ships that are not allies; 1 means the target is
			// the last.
			bool last = Ship.allShips.Count(s => s.selectable && s.shipState != EShipState.Dying && s.controller is NPC && !Player.instance.allies.Contains(s)) == 1;
			if (captureLast && last)
				Playing.Play("click Empty Target", "click Capture Target", "wait");
			else
				Playing.Play("click Kill Target", "click Kill Target", "wait");
		}
		Game.cheats.gameObject.SetActive(false);
	}

	// A new game with autosave switched on in the options first.
	public static void NewGame(string name)
	{
		Playing.BootInTempHome();
		Playing.Play("click Options", "toggle Autosave on", "click Save Options", "click Close Options", "type Game Name " + name, "click New Game");
		Playing.StepUntil(() => Game.level == Level.Game && !Game.instance.loadingScreenActive, 60f);
		Assert.True(Options.instance.autosave);
		Playing.StepUntil(() => Time.timeScale == 0f, 10f);
	}

	// The encounters the world save holds in a sector.
	public static XmlElement[] Saved(Sector sector)
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(Game.instance.savePath + Player.playerFaction.name + "/" + Player.playerFaction.name + ".world");
		return doc.SelectNodes("//System[@name='" + sector.system.name + "']//Sector[@name='" + sector.name + "']/Encounter")
			.Cast<XmlElement>().ToArray();
	}

	static T Next<T>() where T : Encounter
	{
		// Single throws unless the world holds exactly one encounter of this type.
		return StarMap.world.GetComponentsInChildren<T>().Single();
	}

	// A chain step left the player on the map with the next step's sector picked, marked, and saved.
	static T Handed<T>() where T : Encounter
	{
		T next = Next<T>();
		Assert.True(StarMap.open);
		Assert.True(next.showMarker);
		Transform picked = StarMap.instance.warpTargeter.target;
		// A sector in another system is picked through its system, so either one counts.
		Assert.True(picked == next.sector.transform || picked == next.sector.system.transform);
		Assert.Contains(Saved(next.sector), e => e.GetAttribute("prefabName") == next.name);
		return next;
	}

	[Fact]
	public void TheStoryLeadsFromTheFaultyWarpThroughTheRemnantsToTheCapturedHomeStation()
	{
		NewGame("Story");
		Assert.Equal("Faulty Warp", ModalDialog.instance.Header.text);
		Assert.Contains(StarMap.system.name, ModalDialog.instance.Content.text);
		Assert.Equal(new[] { "Follow the distress signal" }, Choices());
		Playing.Play("click Choice 1", "wait");
		Assert.Empty(StarMap.sector.GetComponentsInChildren<MainEncounter>());
		MainEncounterFleetRemnantsA a = Handed<MainEncounterFleetRemnantsA>();
		// the signal leads out of the system: the map's warp button can't take the player there
		Playing.Play("click Warp", "wait");
		Assert.Null(Player.instance.warpTarget);

		// Salvagers: fight; the last one captured ends the fight as a kill does
		Arrive(a.sector);
		Assert.Equal("Salvagers", ModalDialog.instance.Header.text);
		Assert.Equal(new[] { "Fight" }, Choices());
		Playing.Play("click Choice 1", "wait");
		Assert.Equal(1f, Time.timeScale);
		int allies = Player.instance.allies.Count;
		KillAll(true);
		Assert.Equal(allies + 1, Player.instance.allies.Count);
		Assert.Equal(new[] { "Investigate" }, Choices());
		Playing.Play("click Choice 1", "wait");
		// A destroyed Unity object compares equal to null.
		Assert.True(a == null);
		MainEncounterFleetRemnantsB b = Handed<MainEncounterFleetRemnantsB>();

		// Remnants B: empty wrecks to take, and the signal to follow
		Arrive(b.sector);
		Assert.Equal("Fleet Remnants", ModalDialog.instance.Header.text);
		Assert.NotEmpty(b.ships);
		Assert.All(b.ships, s => Assert.Equal(EShipState.Empty, s.shipState));
		Playing.Play("click Choice 1", "wait");
		MainEncounterFleetRemnantsC c = Handed<MainEncounterFleetRemnantsC>();

		// Remnants C: three near-invulnerable survivors join the fleet for the fight, and keep their own strength after it
		Arrive(c.sector);
		Assert.Equal(new[] { "Fight" }, Choices());
		Assert.Equal(3, c.allyShips.Count);
		Assert.All(c.allyShips, s => Assert.Contains(s, Player.instance.allies));
		// During the fight the survivors are expected to hold over 1e8 hull HP; after it, under
		// 1e5 (587).
		Assert.All(c.allyShips, s => Assert.True(s.hull.HP > 1e8f));
		Playing.Play("click Choice 1", "wait");
		KillAll();
		Assert.Equal(0, c.enemyFleet.Count);
		Assert.Equal(new[] { "Leave sector" }, Choices());
		Playing.Play("click Choice 1", "wait");
		Assert.All(c.allyShips, s => Assert.Equal(s.hull.HPMax, s.hull.HP));
		Assert.All(c.allyShips, s => Assert.True(s.hull.HP < 1e5f));
		Assert.All(c.allyShips, s => Assert.True(s.warpCore.HPMax < 1e5f));
		MainEncounterStation finale = Handed<MainEncounterStation>();

		// the enemy homeworld: its fleet beaten, its station captured becomes the home station
		Arrive(finale.sector);
		Assert.Equal("Enemy Homeworld", ModalDialog.instance.Header.text);
		Ship enemyStation = finale.station;
		// The station can't be selected, so KillAll never targets it while its fleet is fought.
		Assert.False(enemyStation.selectable);
		Playing.Play("click Choice 1", "wait");
		KillAll();
		Assert.Equal(new[] { "Capture Station" }, Choices());
		Playing.Play("click Choice 1", "wait 2");
		Assert.True(finale == null);
		Assert.True(enemyStation == null);
		StationEncounter home = Player.stationEncounter;
		Assert.Equal(StarMap.sector, home.sector);
		Assert.Equal(Player.playerFaction, home.station.controller.faction);
		Assert.Equal(Player.playerFaction.name + " home station", home.description);
		Assert.Contains(Saved(home.sector), e => e.GetAttribute("prefabName") == "Station Encounter");
	}
}
