/*
 * The menu's buttons call the public methods here. Each method plays the library's confirm or
 * error sound and hands off to Game. Saved games come from the subfolders of
 * Game.instance.savePath and are laid out by BuildEntries, which Start runs once. The hue slider
 * drives both the live colour preview and the colour a new game starts with.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

/// <summary>
/// The main menu: lists the saved games, starts a new game, loads one, opens the ship builder and the options.
/// </summary>
[DisallowMultipleComponent]
public class MainMenu : MonoBehaviour
{
	public static MainMenu instance;

	[Header("Saved Games")]
	public GameEntry entryPrefab;
	public RectTransform entryRoot;
	public Text descriptionLabel;
	public Button loadButton;

	[Header("New Game")]
	public InputField nameInput;
	public InputField seedInput;
	public Slider hueSlider;
	public Image colorPreview;
	public Toggle[] difficultyToggles;

	GameEntry _selectedEntry;
	public GameEntry selectedEntry
	{
		get { return _selectedEntry; }
		set
		{
			_selectedEntry = value;
			// Setting null clears the description and disables Load; any entry enables it.
			descriptionLabel.text = value ? value.description : string.Empty;
			loadButton.interactable = value;
		}
	}

	public Color factionColor
	{
		// Uses full saturation and brightness: slider 0 or 1 gives red, and 1/3 gives green.
		get { return new HSBColor(hueSlider.value, 1, 1).ToColor(); }
	}

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		BuildEntries();
	}

	void Update()
	{
		colorPreview.color = factionColor;
	}

	public void BuildEntries()
	{
		Utility.DestroyChildren(entryRoot);
		// Valid entries stack downward 48 units apart; folders whose info fails to load are
		// destroyed and take no slot.
		float y = 0;
		foreach(string path in Directory.GetDirectories(Game.instance.savePath))
		{
			GameEntry entry = Instantiate(entryPrefab);
			entry.transform.SetParent(entryRoot);
			if(entry.LoadInfo(path.Replace('\\', '/')))
			{
				entry.transform.localPosition = new Vector3(0, y, 0);
				entry.button.onClick.AddListener(() => entry.selected = true);
				y -= 48;
			}
			else
			{
				Destroy(entry.gameObject);
			}
		}
		// Three valid saves leave y at -144, so the root becomes 144 tall.
		entryRoot.sizeDelta = new Vector2(entryRoot.sizeDelta.x, -y);
		selectedEntry = null;
	}

	public void NewGame()
	{
		string gameName = nameInput.text.Trim();
		// Refuses an empty name, a name with a character not allowed in file names, or a name that
		// already has a save folder.
		if(gameName == string.Empty || gameName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || Directory.Exists(Game.instance.savePath + gameName))
		{
			Debug.LogWarning("Cannot start a new game named \"" + gameName + "\"");
			Game.library.error.Play();
			return;
		}

		int seed;
		// Any text that is not an integer gives a random seed from 0 up to int.MaxValue - 1.
		if(!int.TryParse(seedInput.text, out seed))
			seed = Random.Range(0, int.MaxValue);

		// If several toggles are on, the last one wins; if none is on, the previous difficulty
		// stays.
		for(int i = 0; i < difficultyToggles.Length; i++)
		{
			if(difficultyToggles[i].isOn)
				Game.instance.difficultyInt = i;
		}

		Game.library.confirm.Play();
		Game.NewGame(gameName, factionColor, seed);
	}

	public void Load()
	{
		if(!selectedEntry)
		{
			Game.library.error.Play();
			return;
		}
		Game.library.confirm.Play();
		Game.Load(selectedEntry.name);
	}

	public void LoadBuilder()
	{
		Game.library.confirm.Play();
		Game.LoadBuilder();
	}

	public void ShowOptions()
	{
		Options.instance.Show();
	}

	public void Quit()
	{
		Application.Quit();
	}
}
