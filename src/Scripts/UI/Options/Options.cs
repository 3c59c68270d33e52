/*
 * Loads, applies and saves graphics, audio, control and combat-log settings through PlayerPrefs.
 * Load runs from Start, reads each key with a default, sets the matching toggle or slider and
 * applies the value to camera effects, quality settings, lights or the audio mixer; Save reads the
 * controls back and writes them. Camera effects are found under Cameras.instance at each access,
 * so effects on any child camera are covered. Show and Hide also pause and resume game time.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityStandardAssets.ImageEffects;

public class Options : MonoBehaviour {
	public AudioMixer mixer;
	public Toggle[] ShadowToggles;

	public Toggle AAToggle;
	public Toggle lightShaftToggle;
	public Toggle[] bloomToggles;
	public Toggle[] vSyncToggles;

	public Toggle SSAOToggle;
	public Toggle VignetteToggle;
	public Toggle fullScreenToggle;

	public Toggle logDmgToEnemiesToggle;
	public Toggle logDmgToAlliesToggle;
	public Toggle logDmgToPlayerToggle;

	public Toggle logResourceGainToggle;

	public Toggle tutorialToggle;

	public Toggle radialToggle;
	public Toggle motionBlurToggle;
	public Toggle ptLightsToggle;
	public Toggle simpleControlsToggle;
	public Toggle autosaveToggle;


	public Slider masterVolumeSlider;
	public Slider uiVolumeSlider;
	public Slider fxVolumeSlider;

	public Slider musicVolumeSlider;
	
	static Options m_Instance = null;
	/// <summary>
	/// Cached on first use; FindObjectOfType runs again only while the cache is null.
	/// </summary>
	public static Options instance { get {if (m_Instance == null) m_Instance = FindObjectOfType<Options>(); return m_Instance; }}
	/// <summary>
	/// Each of these effect lists is rebuilt by a fresh component search on every read, so keep the
	/// result when using it more than once.
	/// </summary>
	public Bloom[] bloomEffects { get {return Cameras.instance.GetComponentsInChildren<Bloom>(); }}
	public SunShafts[] sunShaftEffects { get {return Cameras.instance.GetComponentsInChildren<SunShafts>(); }}
	public DeferredAO[] aoEffects { get {return Cameras.instance.GetComponentsInChildren<DeferredAO>(); }}
	public VignetteAndChromaticAberration[] vignetteEffects { get {return Cameras.instance.GetComponentsInChildren<VignetteAndChromaticAberration>(); }}
	public RadialBlur[] radialBlurs { get {return Cameras.instance.GetComponentsInChildren<RadialBlur>(); }}
	public Antialiasing[] aaEffects { get {return Cameras.instance.GetComponentsInChildren<Antialiasing>(); }}
	
	/// <summary>
	/// Stored only; nothing in this class turns point lights on or off.
	/// </summary>
	[SerializeField] bool _pointLights = true;
	public bool pointLights { get { return _pointLights; } set { _pointLights = value; } }
	
	public bool _simpleControls = true;
	public bool motionBlur { 
		set { 
			foreach (CameraMotionBlur cmb in Cameras.instance.GetComponentsInChildren<CameraMotionBlur>()) {
				cmb.enabled = value;
			}
		}
	}
	public bool simpleControls { get { return _simpleControls; } set { _simpleControls = value; } }
	public bool AAQuality {
		set {
			foreach (Antialiasing aa in aaEffects) {
				aa.enabled = value;
			}		
		}
	}
	public bool fullScreen {
		get { 
			return Screen.fullScreen; 
		}
		set {
			Screen.fullScreen = value;
		}
	}
	public int vSync {
		get {return QualitySettings.vSyncCount;}
		set {
			QualitySettings.vSyncCount = value;
		}
	}
	public bool radialBlur {
		// Reads the toggle, not the effects, so it can differ from what is enabled until the
		// setter runs.
		get { return radialToggle.isOn; }
		set {
			foreach (RadialBlur rb in radialBlurs) {
				rb.enabled = value;
			}		
		}
	}
	public bool lightShafts {
		set {
			foreach (SunShafts ss in sunShaftEffects) {
				ss.enabled = value;
			}		
		}
	}
	public int bloom {
		set {
			foreach (Bloom bm in bloomEffects) {
				// 0 disables bloom, 1 selects Cheap quality and 2 High; any other value falls to
				// default and disables it.
				switch (value)
				{
					default:
					case 0:
						bm.enabled = false;
						break;
					case 1:
						bm.enabled = true;
						bm.quality = Bloom.BloomQuality.Cheap;
						break;
					case 2:
						bm.enabled = true;
						bm.quality = Bloom.BloomQuality.High;
						break;
				}
			}		
		}
	}
	public bool ssao {
		set {
			foreach (DeferredAO ao in aoEffects)
			{
				ao.enabled = value;
			}
		}
	}
	public bool vignette {
		set {
			foreach (VignetteAndChromaticAberration va in vignetteEffects) {
				va.enabled = value;
			}
		}
	}
	public int shadowQuality {
		// Enables only the light whose index matches value, 0 to 3, and turns the other present
		// ones off; a value outside that range turns all of them off. Missing lights are skipped.
		set { 
			if (Game.library.shipLightOff) {
				Game.library.shipLightOff.enabled = value == 0; 
			}
			if (Game.library.shipLightLow) {
				Game.library.shipLightLow.enabled = value == 1; 
			}
			if (Game.library.shipLightMed) {
				Game.library.shipLightMed.enabled = value == 2; 
			}
			if (Game.library.shipLightHigh) {
				Game.library.shipLightHigh.enabled = value == 3; 
			}
		}
	}


	
	private bool _logEnemies = true;
	public bool logDmgToEnemies {
		get { return _logEnemies;}
		set { 
			_logEnemies = value;
		}
	}

	private bool _logAllies= true;
	public bool logDmgToAllies {
		get { return _logAllies;}
		set { 
			_logAllies = value;
		}
	}
	
	private bool _logPlayer = true;
	public bool logDmgToPlayer {
		get { return _logPlayer;}
		set { 
			_logPlayer = value;
		}
	}
	private bool _logResources= true;
	public bool logResourceGain {
		get { return _logResources;}
		set { _logResources = value; }
	}
	private bool _tutorial = true;
	public bool tutorial {
		get { return _tutorial;}
		set { _tutorial = value; }
	}
	
	private bool _autosave = true;
	public bool autosave {
		get { return _autosave;}
		set { _autosave = value; }
	}

	public float masterVolume {
		get { 
			float val;
			// Returns the mixer value in the units the setter wrote, not the 0 to 1 slider scale,
			// or 1 when the parameter is not exposed on the mixer.
			if ( mixer.GetFloat("Master Volume", out val) ) return val; return 1.0f; 
		}
		set {
			// Maps a 0 to 1 slider onto -40 to 0: 1 gives 0 and 0.5 gives -20. Zero is then
			// overridden with a far lower value so the group is effectively silent rather than at
			// -40.
			mixer.SetFloat("Master Volume", value * 40 - 40);
			if (value == 0) {
				mixer.SetFloat("Master Volume", -99999);
			}
		}
	}
	public float uiVolume {
		get { 
			float val;
			if ( mixer.GetFloat("UI Volume", out val) ) return val; return 1.0f; 
		}
		set {
			// Same mapping and zero override as the master volume.
			mixer.SetFloat("UI Volume", value * 40 -40);
			if (value == 0) {
				mixer.SetFloat("UI Volume", -99999);
			}
		}
	}
	public float fxVolume {
		get { 
			float val;
			if ( mixer.GetFloat("FX Volume", out val) ) return val; return 1.0f; 
		}
		set {
			mixer.SetFloat("FX Volume", value * 40 - 40);
			if (value == 0) {
				mixer.SetFloat("FX Volume", -99999);
			}
		}
	}
	public float musicVolume {
		get { 
			float val;
			if ( mixer.GetFloat("Music Volume", out val) ) return val; return 1.0f; 
		}
		set {
			mixer.SetFloat("Music Volume", value * 40 - 40);
			if (value == 0) {
				mixer.SetFloat("Music Volume", -99999);
			}
		}
	}

	// Use this for initialization
	void Start () {
		Load ();
	}

	public void Load()
	{
		// AA is on only when the stored value is exactly 1.
		int aa = PlayerPrefs.GetInt ("AA", 0);
		bool aaBool = aa == 1;
		AAToggle.isOn = aaBool;
		AAQuality = aaBool;

		int shadow =  PlayerPrefs.GetInt("Shadows", 1);
		// The stored index selects a toggle directly, so it must be less than
		// ShadowToggles.Length. The lights themselves are not set here.
		ShadowToggles[shadow].isOn = true;
	
		int vSync = PlayerPrefs.GetInt ("VSync", 0);
		// The toggle index is used as QualitySettings.vSyncCount, so toggle i means count i.
		vSyncToggles [vSync].isOn = true;
		this.vSync = vSync;

		// Default 2 selects High bloom; the index is both the toggle position and the bloom
		// setter's level.
		int bloom = PlayerPrefs.GetInt ("Bloom", 2);
		bloomToggles [bloom].isOn = true;
		this.bloom = bloom;

			
			
		// These on/off flags treat any stored value of 1 or more as on, while the later flags
		// require exactly 1.
		bool shaft = PlayerPrefs.GetInt ("Light Shafts", 1) >= 1;
		lightShaftToggle.isOn = shaft;
		lightShafts = shaft;

		bool ssao = PlayerPrefs.GetInt ("SSAO", 0) >= 1;
		SSAOToggle.isOn = ssao;
		this.ssao = ssao;

		bool vignette = PlayerPrefs.GetInt ("Vignette", 0) >= 1;
		VignetteToggle.isOn = vignette;
		this.vignette = vignette;

		bool radialBlur = PlayerPrefs.GetInt ("Radial Blur", 1) >= 1;
		radialToggle.isOn = radialBlur;
		this.radialBlur = radialBlur;

		bool ptLights =  PlayerPrefs.GetInt ("Point Lights", 1) >= 1;
		ptLightsToggle.isOn = ptLights;
		pointLights = ptLights;

		bool motion =  PlayerPrefs.GetInt ("Motion Blur", 1) >= 1;
		motionBlurToggle.isOn = motion;
		motionBlur = motion;



		// Volumes are stored on the 0 to 1 slider scale and converted by the setters.
		float vol =  PlayerPrefs.GetFloat ("Master Volume", 1.0f);
		masterVolumeSlider.value = vol;
		masterVolume = vol;
		vol = PlayerPrefs.GetFloat ("Music Volume", 1.0f);
		musicVolumeSlider.value = vol;
		musicVolume = vol;
		vol = PlayerPrefs.GetFloat ("Sound Effects Volume", 1.0f);
		fxVolumeSlider.value = vol;
		fxVolume = vol;
		vol = PlayerPrefs.GetFloat ("Interface Volume", 1.0f);
		uiVolumeSlider.value = vol;
		uiVolume = vol;

		bool controls =  PlayerPrefs.GetInt("Simple Flight Controls", 1) == 1;
		simpleControlsToggle.isOn = controls;
		simpleControls = controls;

		// Log flags write the backing fields directly, then mirror them into the toggles.
		logDmgToEnemiesToggle.isOn = _logEnemies = PlayerPrefs.GetInt ("LogEnemyDmg", 1) == 1;
		logDmgToAlliesToggle.isOn = _logAllies = PlayerPrefs.GetInt ("LogAllyDmg", 1) == 1;
		logDmgToPlayerToggle.isOn = _logPlayer = PlayerPrefs.GetInt ("LogPlayerDmg", 1) == 1;

		logResourceGainToggle.isOn = _logResources =  PlayerPrefs.GetInt ("LogResources", 1) == 1;

		tutorialToggle.isOn = _tutorial = tutorial = PlayerPrefs.GetInt ("Tutorial", 1) == 1;

		// Autosave defaults to off, unlike the log and tutorial flags.
		autosaveToggle.isOn = _autosave =  PlayerPrefs.GetInt ("Autosave", 0) == 1;
		
		
	}

	public void Save()
	{

		//Lighting 
		if (Game.library.shipLightOff && Game.library.shipLightOff.enabled) {
			PlayerPrefs.SetInt("Shadows", 0);
		}else if (Game.library.shipLightLow && Game.library.shipLightLow.enabled) {
			PlayerPrefs.SetInt("Shadows", 1);
		}else if (Game.library.shipLightMed && Game.library.shipLightMed.enabled) {
			PlayerPrefs.SetInt("Shadows", 2);
		}else if (Game.library.shipLightHigh && Game.library.shipLightHigh.enabled) {
			PlayerPrefs.SetInt("Shadows", 3);
		}
		PlayerPrefs.SetInt ("AA", AAToggle.isOn == true ? 1 : 0);
		PlayerPrefs.SetInt("Fullsreen", Screen.fullScreen == true ? 1 : 0);
		int vSyncIndex = 0;
		// Takes the last toggle that is on; if none is on, index 0 is saved.
		for (int i = 0; i < vSyncToggles.Length; i ++) 
		{
			if (vSyncToggles[i].isOn) 
				vSyncIndex =i;
		}

		int bloomIndex = 0;
		for (int i = 0; i < bloomToggles.Length; i ++) 
		{
			if (bloomToggles[i].isOn) 
				bloomIndex =i;
		}
		PlayerPrefs.SetInt ("VSync", vSyncIndex);
		PlayerPrefs.SetInt ("Light Shafts", lightShaftToggle.isOn == true ? 1 : 0);
		PlayerPrefs.SetInt ("Bloom", bloomIndex);
		PlayerPrefs.SetInt ("SSAO", SSAOToggle.isOn == true ? 1 : 0);
		PlayerPrefs.SetInt ("Vignette", VignetteToggle.isOn == true ? 1 : 0);
		PlayerPrefs.SetInt ("Radial Blur", radialToggle.isOn == true ? 1 : 0);
		PlayerPrefs.SetInt ("Point Lights", ptLightsToggle.isOn == true ? 1 : 0);
		PlayerPrefs.SetInt ("Motion Blur", motionBlurToggle.isOn == true ? 1 : 0);

		PlayerPrefs.SetFloat ("Master Volume", masterVolumeSlider.value);
		PlayerPrefs.SetFloat ("Music Volume", musicVolumeSlider.value);
		PlayerPrefs.SetFloat ("Sound Effects Volume", fxVolumeSlider.value);
		PlayerPrefs.SetFloat ("Interface Volume", uiVolumeSlider.value);

		PlayerPrefs.SetInt ("Simple Flight Controls", simpleControlsToggle.isOn == true ? 1 : 0);

		PlayerPrefs.SetInt ("LogEnemyDmg", logDmgToEnemiesToggle.isOn == true ? 1 : 0);
		PlayerPrefs.SetInt ("LogAllyDmg", logDmgToAlliesToggle.isOn == true ? 1 : 0);
		PlayerPrefs.SetInt ("LogPlayerDmg", logDmgToPlayerToggle.isOn == true ? 1 : 0);

		PlayerPrefs.SetInt ("LogResources", logResourceGainToggle.isOn == true ? 1 : 0);
		
		PlayerPrefs.SetInt ("Tutorial", tutorialToggle.isOn == true ? 1 : 0);

		PlayerPrefs.SetInt ("Autosave", autosaveToggle.isOn == true ? 1 : 0);

		// Flushes to disk; without it the values are written only when Unity saves preferences
		// itself, such as on a normal quit.
		PlayerPrefs.Save();
	}

	public void Show()
	{
		// Pauses the game while the options panel is shown; Hide sets the time scale back to 1
		// regardless of its value before Show.
		GetComponent<Animator> ().SetTrigger ("Show");
		Time.timeScale = 0;
	}

	public void Hide()
	{
		GetComponent<Animator> ().SetTrigger ("Hide");
		Time.timeScale = 1;
	}

	public void ToMainMenu()
	{
		Game.instance.ToMainMenu ();
	}
	public void SaveHelper()
	{
		Game.Save ();
	}

}
