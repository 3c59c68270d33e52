/*
 * Fills the sector intro labels from the current StarMap system and sector, then sets the UI
 * animState to 10.
 */
using UnityEngine;
using UnityEngine.UI;

public class SectorIntroPanel : MonoBehaviour {
	public Text systemLabel;
	public Text sectorLabel;
	public Text factionLabel;
	
	public void Play()
	{
		//Populate a system label
		systemLabel.text = StarMap.system.name;
		sectorLabel.text = "Sector " + StarMap.sector.name;
		
		
		// A system with no faction reads Uncontrolled.
		if (StarMap.system.faction)
		{
			factionLabel.text = StarMap.system.faction.name + " controlled";
		}
		else
		{
			factionLabel.text = "Uncontrolled";
		}
		Player.ui.animState = 10;
		
		
	}
}
