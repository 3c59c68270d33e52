/*
 * Scatters count mines around the sector centre on load, each with radius 60 and damage 100, and
 * tells each mine whether the player is warping. Distance uses the mine's radius before it is set
 * to 60; for example, a ship radius of 20 and a mine radius of 10 give max(66, 50) = 66, so mines
 * land between 66 and 198 units out.
 */
using System.Collections.Generic;
using UnityEngine;
public class MinefieldEncounter : Encounter {

	public Mine minePrefab;
	public int count = 64;

	public List<Mine> mines = new List<Mine>();

	public override string description {
		get {
			return "Hazardous";
		}
	}

	public override void Load ()
	{
		base.Load ();
		for (int i = 0; i < count; i++) {
			var mine = Instantiate(minePrefab);
			mine.transform.SetParent(StarMap.sectorRoot);
			mine.transform.localPosition = Random.onUnitSphere * Mathf.Max(66, Player.playerShip.radius*2 + mine.radius) * Random.Range(1f,3f);
			mine.transform.localRotation = Quaternion.LookRotation(Random.onUnitSphere);
			mine.radius = 60;
			mine.damage = 100;
			mines.Add(mine);
			
			if (StarMap.warping) {
				mine.SendMessage("OnPlayerWarpBegin");
			} else {
				mine.SendMessage("OnPlayerWarpExit");
			}

		}
	}

	public override void OnPlayerWarpExit ()
	{
		
	}
}
