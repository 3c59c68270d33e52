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

		Playing.Play("type Game Name Alice", "click Hard", "click New Game");
		Playing.StepUntil(() => Game.level == Level.Game && !Game.instance.loadingScreenActive, 60f);
		Assert.Equal("World", SceneManager.GetActiveScene().name);
		Assert.True(Player.playerShip);
		Assert.True(StarMap.sector);
		Assert.Equal(StarMap.sectorRoot, Player.playerShip.transform.parent);
		Assert.Equal(Difficulty.Hard, Game.instance.difficulty);
		string save = Game.instance.savePath + "Alice/";
		foreach (string file in new[] { "ship.ship", "Alice.faction", "Alice.save", "Alice.world", "Img.png" })
			Assert.True(File.Exists(save + file), file + " not written");

		Playing.Play("click Options", "click Main Menu", "wait 3");
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		Playing.Play("click Alice");
		Assert.Equal("Alice", MainMenu.instance.selectedEntry.name);
		Assert.NotEmpty(MainMenu.instance.descriptionLabel.text);
	}
}
