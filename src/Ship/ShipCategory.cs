using UnityEngine;

//A size class of ships. GameVars.shipCategories is sorted by minWeight and index is the position in that list.
[System.Serializable]
public class ShipCategory {
	public string name = string.Empty;
	public int index;
	public float baseHP = 1000;
	public float maxSpeed = 10;
	public float maxAccel = 5;
	public int baseWeaponSlots = 4;
	public int minCrew = 5;
	public float minWeight;
	public Upgrade[] essentialUpgrades = new Upgrade[0];
	public Upgrade[] optionalUpgrades = new Upgrade[0];
	public int optionalUpgradeCount;

	public override string ToString() {
		return name;
	}
}
