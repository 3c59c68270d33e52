using System;
using System.IO;
using UnityEngine;
using Xunit;

// Plays the game as a player would, through the start program's own scenes and typed commands.
public static class Playing
{
	// A fresh start with a home folder of its own (saves under its Documents), run from the repository root (Data/).
	public static void BootInTempHome()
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
		// the same draws on every run: a test plays the same world and fights each time
		UnityEngine.Random.InitState(1);
		Start.Boot();
		Assert.StartsWith(home, Game.instance.savePath);
	}

	public static void Play(params string[] lines)
	{
		foreach (string line in lines)
			Commands.Execute(line, TextWriter.Null);
	}

	public static void StepUntil(Func<bool> done, float seconds)
	{
		for (float t = 0; t < seconds && !done(); t += EngineLoop.frameTime)
			EngineLoop.Step();
	}

	// Boots and starts a new game named NAME, played from the main menu, until the player is in the world.
	public static void NewGame(string name)
	{
		BootInTempHome();
		Play("type Game Name " + name, "click New Game");
		StepUntil(() => Game.level == Level.Game && !Game.instance.loadingScreenActive, 60f);
		Assert.True(Player.playerShip);
	}
}
