using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Jobs 1-7 (start and menus), played through the start program's own scenes with the player's typed commands.
public class StartAndMenusTests
{
	[Fact]
	public void NewGameReachesTheWorldIsSavedAndListedInTheMainMenu()
	{
		Playing.BootInTempHome();
		Assert.True(MainMenu.instance);
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);

		// These run in order: the name typed, the difficulty picked, then New Game.
		Playing.Play("type Game Name Alice", "click Hard", "click New Game");
		// The level alone isn't enough; the loading screen must be gone too.
		Playing.StepUntil(() => Game.level == Level.Game && !Game.instance.loadingScreenActive, 60f);
		Assert.Equal("World", SceneManager.GetActiveScene().name);
		Assert.True(Player.playerShip);
		Assert.True(StarMap.sector);
		Assert.Equal(StarMap.sectorRoot, Player.playerShip.transform.parent);
		Assert.Equal(Difficulty.Hard, Game.instance.difficulty);
		string save = Game.instance.savePath + "Alice/";
		// Each save folder is expected to hold these five files, named after the game.
		foreach (string file in new[] { "ship.ship", "Alice.faction", "Alice.save", "Alice.world", "Img.png" })
			Assert.True(File.Exists(save + file), file + " not written");

		// back in the main menu (from the HUD's Options, once the story's first dialog is answered) the game is listed (a
		// folder that holds no game is not)
		Directory.CreateDirectory(Game.instance.savePath + "Not A Game");
		Playing.StepUntil(() => Player.ui.animState == 4, 20f);
		Playing.Play("click Choice 1", "click Close Map", "click Options", "click Main Menu", "wait 3");
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		Assert.Single(MainMenu.instance.entryRoot.GetComponentsInChildren<GameEntry>());
		Playing.Play("click Alice");
		Assert.Equal("Alice", MainMenu.instance.selectedEntry.name);
		Assert.NotEmpty(MainMenu.instance.descriptionLabel.text);
	}

	[Fact]
	public void DemoGameStartsOnSkollWithEveryItemUnlocked()
	{
		// the demo build's flag, set as the start program sets it
		Environment.SetEnvironmentVariable("WARFLEET_DEMO", "1");
		try { Playing.NewGame("Demo"); }
		finally { Environment.SetEnvironmentVariable("WARFLEET_DEMO", null); }
		Assert.True(Game.instance.demoGame);
		Assert.Equal("Skoll", Player.playerShip.name);
		Faction faction = Player.playerFaction;
		// Every item counts as exactly one of turret, subsystem or upgrade, so the three sums must
		// cover the whole item list.
		Assert.Equal(Prefabs.items.Count, faction.GetUnlockedTurrets().Count + faction.GetUnlockedSubsystems().Count + faction.GetUnlockedUpgrades().Count);
	}
}
