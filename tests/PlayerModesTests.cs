using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 30: screenshot, photo mode, hide UI, pause and resume, with the player's buttons in a game.
public class PlayerModesTests
{
	[Fact]
	public void ScreenshotPhotoModeHideUIAndPause()
	{
		Playing.NewGame("Snapper");
		Playing.StepUntil(() => Player.ui.animState == 4, 20f);
		Playing.Play("click Choice 1", "click Close Map", "wait");
		Player player = Player.instance;

		// a screenshot: Saves/<faction>/Screenshots/Warfleet dd-MM-yyyy HH-mm-ss.png, told in the combat log
		Playing.Play("press Screenshot", "wait");
		// NewGame made a fresh home, so this screenshot must be the only file there.
		string shot = Assert.Single(Directory.GetFiles(Game.instance.savePath + "Snapper/Screenshots"));
		// Anchored at the end; \d{4} is the year.
		Assert.Matches(@"/Snapper/Screenshots/Warfleet \d\d-\d\d-\d{4} \d\d-\d\d-\d\d\.png$", shot);
		Assert.Contains("TextLabel: Saved screenshot " + shot, Commands.VisibleTexts());

		// photo mode: the UI hides, the camera lets go of the ship and the steering is locked; pressed again, all comes back
		Quaternion heading = player.transform.rotation;
		// Yaw is held for 30 frames; in photo mode the rotation must stay exactly the same.
		Playing.Play("press Photo Mode", "axis Yaw 1", "wait 30", "axis Yaw 0");
		Assert.False(Player.ui.visible);
		Assert.Null(Cameras.mouseOrbit.target);
		Assert.Equal(heading, player.transform.rotation);
		// The same input after leaving photo mode must turn the ship, so the lock is shown to be
		// released and not the input to be missing.
		Playing.Play("press Photo Mode", "axis Yaw 1", "wait 30", "axis Yaw 0");
		Assert.True(Player.ui.visible);
		Assert.Equal(player.transform, Cameras.mouseOrbit.target);
		Assert.NotEqual(heading, player.transform.rotation);

		// hide UI, and back: the HUD goes from the screen and comes back
		Playing.Play("press Hide UI");
		Assert.False(Player.ui.visible);
		Assert.False(ContextMenu.instance.visible);
		Assert.Null(Commands.FindActive("HUD/Quick Save"));
		Playing.Play("press Hide UI");
		Assert.True(Player.ui.visible);
		Assert.NotNull(Commands.FindActive("HUD/Quick Save"));

		// pause: time stands still (the ship too) until Pause is pressed again
		Playing.Play("axis Engine Force 1", "seconds 1");
		float time = Time.time;
		Vector3 position = player.transform.position;
		Playing.Play("press Pause", "seconds 1");
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(position, player.transform.position);
		// A paused second advances the game clock by less than 0.05; after resuming, the clock
		// gains almost a full second.
		Assert.True(Time.time - time < 0.05f);
		Playing.Play("press Pause", "seconds 1");
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Time.time - time > 0.9f);
		Assert.NotEqual(position, player.transform.position);
	}
}
