/*
 * Boots a fresh home and checks the first-start defaults, then opens the main menu's options
 * panel, which holds the game, and changes every setting. It checks that each change is applied at
 * once and that saving writes it to PlayerPrefs. A second boot must read the settings back into
 * both toggles and effects. Last, a separate run of the start program opens and saves the options,
 * and full screen must still be off.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

// Job 6 (options), played through the main menu's options panel.
public class OptionsTests
{
	/// <summary>
	/// Shorthand for the singleton that every assertion below reads.
	/// </summary>
	static Options options { get { return Options.instance; } }

	/// <summary>
	/// Finds the first component of type T on the camera rig or its children, where the image
	/// effects are checked.
	/// </summary>
	static T Effect<T>() where T : Behaviour
	{
		return Cameras.instance.GetComponentInChildren<T>();
	}

	[Fact]
	public void OptionsAreChangedSavedAppliedAndReadBackAtTheNextStart()
	{
		Playing.BootInTempHome();
		// the defaults of a first start
		Assert.True(options.ShadowToggles[1].isOn);
		Assert.True(Game.library.shipLightLow.enabled);
		Assert.Equal(Bloom.BloomQuality.High, Effect<Bloom>().quality);
		Assert.False(Effect<VignetteAndChromaticAberration>().enabled);
		Assert.False(options.autosave);

		Assert.Null(Commands.FindActive("Vignette"));   // the panel is shown only once opened
		// Opening the panel pauses the game until Close Options.
		Playing.Play("click Options");
		Assert.Equal(0f, Time.timeScale);
		// The choices here differ from the defaults checked above, so each assertion below can
		// only pass if the change took effect.
		Playing.Play("toggle Anti-aliasing on", "click Shadows High", "click VSync Every Frame", "click Bloom Cheap",
			"toggle Vignette on", "toggle SSAO on", "toggle Light Shafts off", "toggle Radial Blur off", "toggle Motion Blur off",
			"toggle Point Lights off", "toggle Simple Flight Controls off", "toggle Log Damage To Enemies off",
			"toggle Log Damage To Player off", "toggle Tutorial off", "toggle Autosave on", "toggle Full Screen off",
			"slide Master Volume 0.5", "slide Music Volume 0", "slide Interface Volume 7");
		// applied at once
		Assert.True(Effect<Antialiasing>().enabled);
		Assert.True(Game.library.shipLightHigh.enabled);
		Assert.False(Game.library.shipLightLow.enabled);
		Assert.Equal(1, QualitySettings.vSyncCount);
		Assert.Equal(Bloom.BloomQuality.Cheap, Effect<Bloom>().quality);
		Assert.True(Effect<VignetteAndChromaticAberration>().enabled);
		Assert.True(Effect<DeferredAO>().enabled);
		Assert.False(Effect<SunShafts>().enabled);
		Assert.False(Effect<RadialBlur>().enabled);
		Assert.False(Effect<CameraMotionBlur>().enabled);
		// The slider's 0.5 appears here as -20.
		Assert.Equal(-20f, options.masterVolume);
		Assert.Equal(-99999f, options.musicVolume);  // 0 mutes
		Assert.Equal(0f, options.uiVolume);          // the slider keeps 7 to its maximum
		Playing.Play("click Save Options", "click Close Options");
		Assert.Equal(1f, Time.timeScale);
		Assert.Null(Commands.FindActive("Vignette"));
		// Shadows High is the fourth shadow toggle, so it is saved as 3.
		Assert.Equal(3, PlayerPrefs.GetInt("Shadows"));
		Assert.Equal(0, PlayerPrefs.GetInt("Fullsreen"));
		// The fallback of 1 makes this pass only if 0 was actually written.
		Assert.Equal(0f, PlayerPrefs.GetFloat("Music Volume", 1f));

		// the next start reads them back and applies them
		Start.Boot();
		Assert.True(options.AAToggle.isOn);
		Assert.True(Effect<Antialiasing>().enabled);
		Assert.True(options.ShadowToggles[3].isOn);
		Assert.False(options.ShadowToggles[1].isOn);
		Assert.True(Game.library.shipLightHigh.enabled);
		Assert.True(options.vSyncToggles[1].isOn);
		Assert.True(options.bloomToggles[1].isOn);
		Assert.Equal(Bloom.BloomQuality.Cheap, Effect<Bloom>().quality);
		Assert.True(options.VignetteToggle.isOn);
		Assert.True(Effect<VignetteAndChromaticAberration>().enabled);
		Assert.True(Effect<DeferredAO>().enabled);
		Assert.False(options.lightShaftToggle.isOn);
		Assert.False(Effect<SunShafts>().enabled);
		Assert.False(options.radialBlur);
		Assert.False(Effect<RadialBlur>().enabled);
		Assert.False(Effect<CameraMotionBlur>().enabled);
		Assert.False(options.pointLights);
		Assert.False(options.simpleControls);
		Assert.False(options.logDmgToEnemies);
		// Left untouched in the panel, this option keeps its default.
		Assert.True(options.logDmgToAllies);
		Assert.False(options.logDmgToPlayer);
		Assert.False(options.tutorial);
		Assert.True(options.autosave);
		Assert.Equal(0.5f, options.masterVolumeSlider.value);
		Assert.Equal(-20f, options.masterVolume);
		Assert.Equal(-99999f, options.musicVolume);
		Assert.Equal(0f, options.uiVolume);
		Assert.Equal(0f, options.fxVolume);

		// a new run of the start program keeps the window mode: its Options, saved as they show, still say no full screen
		string script = Path.Combine(Application.persistentDataPath, "options.txt");
		File.WriteAllLines(script, new[] { "click Options", "click Save Options", "quit" });
		// The child process gets this process's environment, including HOME, so it uses the same
		// PlayerPrefs and saves.
		Process run = Process.Start(new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Warfleet.Run.dll") + "\" \"" + script + "\"") { RedirectStandardOutput = true });
		// Reading all output before WaitForExit keeps the child from blocking on a full pipe.
		string output = run.StandardOutput.ReadToEnd();
		run.WaitForExit();
		// The program echoes each command it runs with a leading "> ".
		Assert.Contains("> click Save Options", output);
		Assert.DoesNotContain("Nothing visible", output);
		// Reload picks up what the child process wrote.
		PlayerPrefs.Reload();
		Assert.Equal(0, PlayerPrefs.GetInt("Fullsreen"));
	}
}
