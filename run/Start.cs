// A fresh start of the game, as launching the player does: the prefabs, the scenes in build order, then the Menu scene.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Start
{
	public static void Boot()
	{
		EngineLoop.Reset();
		PlayerPrefs.Reload();
		// Game.savePath lies under the user's Documents folder, which .NET reports as "" while it doesn't exist.
		Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify));
		Prefabs.Build();
		WorldPrefabs.Build();
		Scenes.Register();
		SceneManager.LoadScene("Menu");
		for (int frame = 0; frame < 100 && !MainMenu.instance; frame++)
			EngineLoop.Step();
		EngineLoop.Step();
	}
}
