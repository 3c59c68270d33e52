using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Plays the game as a player would, through the start program's own scenes and typed commands.
public static class Playing
{
	// A fresh start with a home folder of its own (saves under its Documents), run from the repository root (Data/).
	public static void BootInTempHome()
	{
		// A new GUID folder each run, so no save from another test or run is found.
		string home = Path.Combine(Path.GetTempPath(), "warfleet-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(home);
		Environment.SetEnvironmentVariable("HOME", home);
		// These are cleared so that Documents is worked out from HOME; the assert checks it ended
		// up under it.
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
		// The budget is in game seconds: each step adds one frameTime. `done` is checked before
		// the first step, so nothing runs if it already holds. On timeout it returns without
		// failing.
		for (float t = 0; t < seconds && !done(); t += EngineLoop.frameTime)
			EngineLoop.Step();
	}

	// Left clicks where a player sees one of POINTS, zoomed out and turning the camera a quarter at a time (right drag)
	// until one is on screen and the click gives the context menu a target that PICKED accepts.
	public static void ClickOn(Func<GameObject, bool> picked, params Vector3[] points)
	{
		// Zooms out first, so more of the points come into view.
		Play("axis Mouse ScrollWheel -20", "seconds 1", "axis Mouse ScrollWheel 0");
		for (int turn = 0; turn < 4; turn++)
		{
			foreach (Vector3 point in points)
			{
				Vector3 p = Cameras.main.WorldToScreenPoint(point);
				// A z of 0 or less means the point is behind the camera; points off the screen
				// can't be clicked either.
				if (p.z <= 0f || p.x < 0f || p.x > Screen.width || p.y < 0f || p.y > Screen.height)
					continue;
				// The invariant culture writes the coordinates with '.' in any locale.
				Play(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", p.x, p.y), "mouseclick", "wait");
				if (ContextMenu.target && picked(ContextMenu.target))
					return;
			}
			Play("mousedown 1", "axis Mouse X 1", "seconds 0.36", "axis Mouse X 0", "mouseup 1", "seconds 0.5");
		}
		// After four turns with no accepted target, this fails.
		Assert.True(ContextMenu.target && picked(ContextMenu.target));
	}

	// At a shipyard: the neutral hub's of the starting system, reached by a warp and picked from the hub's dialog (Access
	// Shipyard), or, back there, clicked (its middle, else nearer its sides): the context menu shows Edit Ship and Build Ship.
	public static void AtShipyard()
	{
		NeutralHubEncounter hub = StarMap.system.GetComponentsInChildren<NeutralHubEncounter>().Single();
		if (StarMap.sector == hub.sector) {
			BoxCollider yard = UnityEngine.Object.FindObjectOfType<Shipyard>().GetComponent<BoxCollider>();
			// 0.4 of the size from the centre keeps every click inside the box: with a size of 10
			// along an axis, 4 units out from the centre.
			ClickOn(t => t.GetComponent<Shipyard>(), new[] { Vector3.zero, Vector3.right, Vector3.left, Vector3.up, Vector3.down }
				.Select(side => yard.transform.TransformPoint(yard.center + Vector3.Scale(side, yard.size) * 0.4f)).ToArray());
		}
		else {
			StoryTests.Arrive(hub.sector);
			Play("click Access Shipyard", "wait");
		}
		Assert.True(ContextMenu.target.GetComponent<Shipyard>());
	}

	// Boots and starts a new game named NAME (of the world SEED, if given), played from the main menu, until the player is
	// in the world.
	public static void NewGame(string name, string seed = null)
	{
		BootInTempHome();
		Play("type Game Name " + name);
		if (seed != null)
			Play("type Seed " + seed);
		Play("click New Game");
		// Up to 60 seconds for the world to load and the loading screen to go.
		StepUntil(() => Game.level == Level.Game && !Game.instance.loadingScreenActive, 60f);
		Assert.True(Player.playerShip);
	}
}
