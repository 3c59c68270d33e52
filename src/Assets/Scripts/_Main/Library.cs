/*
 * Inspector fields hold the ship, FX, UI, material, light and sound assets that other code reads
 * directly. Ship parts can also be found by name through GetBlock. LoadAvailableFactions fills
 * factions from the .faction files in Game.gameVars.factionPath and enables each loaded one on
 * Game.instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Registry of the prefabs, materials and sounds the game instantiates at run time,
/// and of the factions available to a new world.
/// </summary>
[DisallowMultipleComponent]
public class Library : MonoBehaviour
{
	[Header("Ships")]
	public Ship shipPrefab;
	public GameObject npcPrefab;
	public Shipyard shipyard;
	public List<ShipPart> blocks = new List<ShipPart>();
	public List<ShipDebris> debris = new List<ShipDebris>();
	public GameObject shipEdgeLight;
	public Canvas shipText;

	[Header("FX")]
	public Explosion shipExplosion;
	public ParticleSystem shipDamageFX;
	public FX playerWarpChargeFX;

	[Header("UI")]
	public Widget widget;
	public CombatLogEntry combatLogEntry;
	public TurretGroupWidget turretGroupWidget;
	public CreateTurretButton createTurret;
	public SubsystemUI subsystemMounter;
	public ShipLibraryEntry shipLibraryEntry;

	[Header("Materials")]
	public Material ship;
	public Material shipSelected;
	public Material engineGlow;
	public Material engineTrail;

	[Header("Lights")]
	public Transform shipLights;
	public Light shipLightOff;
	public Light shipLightLow;
	public Light shipLightMed;
	public Light shipLightHigh;

	[Header("Sounds")]
	public AudioSource confirm;
	public AudioSource error;
	public AudioSource hover;
	public AudioSource reload;
	public AudioSource ssDeath;
	public AudioSource warpExit;
	public AudioSource shipExplosionSoundA;
	public AudioSource shipExplosionSoundB;

	public Dictionary<string, Faction> factions = new Dictionary<string, Faction>();

	public ShipPart GetBlock(string name)
	{
		// Returns the first part whose object name matches exactly, or null when none does.
		return blocks.Find(x => x.name == name);
	}

	public void LoadAvailableFactions()
	{
		foreach(string path in Directory.GetFiles(Game.gameVars.factionPath, "*.faction"))
		{
			// Each file gets a child made by Utility.AddChild from the file name without its
			// extension, with a Faction component on it.
			Faction faction = Utility.GetOrAddComponent<Faction>(Utility.AddChild(transform, Path.GetFileNameWithoutExtension(path)));
			if(faction.LoadFromFile(path))
			{
				// Only factions whose file loads are registered; Dictionary.Add throws if the name
				// is already a key.
				factions.Add(faction.name, faction);
				Game.instance.enabledFactions.Add(faction);
			}
		}
	}
}
