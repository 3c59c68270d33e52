using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Jobs 1-7 (start and menus), played through the start program's own scenes with the player's typed commands.
public class StartAndMenusTests
{
	// A fresh start with a home folder of its own (saves under its Documents), run from the repository root (Data/).
	static void BootInTempHome()
	{
		string home = Path.Combine(Path.GetTempPath(), "warfleet-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(home);
		Environment.SetEnvironmentVariable("HOME", home);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
		Assert.StartsWith(home, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify));
		string root = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(root, "Warfleet.sln")))
			root = Path.GetDirectoryName(root.TrimEnd('/'));
		Directory.SetCurrentDirectory(root);
		Start.Boot();
		Assert.StartsWith(home, Game.instance.savePath);
	}

	static void Play(params string[] lines)
	{
		foreach (string line in lines)
			Commands.Execute(line, TextWriter.Null);
	}

	static void StepUntil(Func<bool> done, float seconds)
	{
		for (float t = 0; t < seconds && !done(); t += EngineLoop.frameTime)
			EngineLoop.Step();
	}

	[Fact]
	public void NewGameReachesTheWorldIsSavedAndListedInTheMainMenu()
	{
		BootInTempHome();
		Assert.True(MainMenu.instance);
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);

		Play("type Game Name Alice", "click Hard", "click New Game");
		StepUntil(() => Game.level == Level.Game && !Game.instance.loadingScreenActive, 60f);
		Assert.Equal("World", SceneManager.GetActiveScene().name);
		Assert.True(Player.playerShip);
		Assert.True(StarMap.sector);
		Assert.Equal(StarMap.sectorRoot, Player.playerShip.transform.parent);
		Assert.Equal(Difficulty.Hard, Game.instance.difficulty);
		string save = Game.instance.savePath + "Alice/";
		foreach (string file in new[] { "ship.ship", "Alice.faction", "Alice.save", "Alice.world", "Img.png" })
			Assert.True(File.Exists(save + file), file + " not written");

		Play("click Options", "click Main Menu", "wait 3");
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		Play("click Alice");
		Assert.Equal("Alice", MainMenu.instance.selectedEntry.name);
		Assert.NotEmpty(MainMenu.instance.descriptionLabel.text);
	}
}
