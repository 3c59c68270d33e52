// What the scenes' animations and set dressing did, which the stand-in has no assets for. Kept minimal.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Stands for the animation event at the end of the player UI's sector intro clip (State 10): PlayerUI.PlayerReady,
// which tells the sector's encounters that the player has arrived (OnPlayerReady). The UI's animator runs on unscaled time
// (its dialogs play while the game is paused), so the intro also ends under a dialog that arrived with the warp (a
// mission's finds, State 9, or an encounter's choices, State 4, before the intro took over): that dialog is shown then,
// the finds whatever state PlayerReady left (the home station's, 3).
public class SectorIntroEvent : MonoBehaviour
{
	public float introDuration = 3f;
	PlayerUI ui;
	float time;

	void Awake()
	{
		ui = GetComponent<PlayerUI>();
	}

	void Update()
	{
		// The count restarts whenever the state leaves 10, so each intro is timed from zero.
		if (ui.animState != 10)
		{
			time = 0f;
			return;
		}
		time += Time.unscaledDeltaTime;
		if (time >= introDuration)
		{
			// Reset before PlayerReady, so the intro cannot fire twice.
			time = 0f;
			// SendMessage reaches every component on this object, PlayerUI among them.
			SendMessage("PlayerReady");
			// Checked after PlayerReady, which may change animState; pending finds win over an
			// encounter's choices.
			if (ui.lootDialog.itemQueue.Count > 0)
				ui.animState = 9;
			else if (ui.animState == 0 && ui.modalDialog.buttonRoot.GetComponentsInChildren<Button>().Any(b => b.interactable))
				ui.animState = 4;
		}
	}
}

// Stands for the main menu's background: now and then a ship of the ship library warps in as a MainMenuNPC (which
// warps out again on its own, sometimes after a duel).
public class MainMenuShips : MonoBehaviour
{
	public int maxShips = 4;
	public float interval = 6f;
	/// <summary>
	/// The first ship comes after one second of game time.
	/// </summary>
	float next = 1f;

	void Update()
	{
		if (Time.time < next)
			return;
		// The next try is set before the checks, so a full scene or an empty library waits a whole
		// interval.
		next = Time.time + interval;
		if (FindObjectsOfType<MainMenuNPC>().Length >= maxShips)
			return;
		ShipLibraryEntry entry = Game.shipLibrary.GetRandomShipEntry();
		if (!entry)
			return;
		// a copy of the library's (inactive, crewed) ship, switched on once its controller is on
		Ship ship = Instantiate(entry.prefab, transform);
		ship.name = entry.prefab.name;
		// Spawns in a box x -80..80, y -20..20, z 120..240, turned only about y.
		ship.transform.position = new Vector3(Random.Range(-80f, 80f), Random.Range(-20f, 20f), Random.Range(120f, 240f));
		ship.transform.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
		ship.gameObject.AddComponent<MainMenuNPC>();
		ship.gameObject.SetActive(true);
	}
}
