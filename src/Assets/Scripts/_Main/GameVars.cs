/*
 * Serializable set of tuning values that Game holds as a serialized field and exposes through
 * Game.gameVars. The initializers are only defaults, since Unity replaces them with any values
 * serialized in the Inspector.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GameVars
{
	public ShipCategory stationCategory;
	public string factionPath					= "Data/Factions/";
	
	public float expertisePerDamageTaken		= 0.1f;
	public float expertisePerDamageDealt		= 0.1f;
	
	public float velocityScale					= 10;
	public float globalThrustFactor				= 0.5f;

	public float blockDensity					= 1;
	public float blockCost						= 1;
	public float blockHP						= 2;
	public int maxShips							= 20;
	public float maxShipRadius					= 250;
	public float shipDrag						= 1;
	public float shipAngularDrag				= 2;
	public float shipDeathTime					= 10;
	public float shipRotationBase				= 50;
	/// <summary>
	/// 0.104719755 radians is about 6 degrees.
	/// </summary>
	public float shipMinRotationSpeed			= 0.104719755f; //in radians
	public float globalRotationFactor			= 3f;
	
	public float scrapRecoveryRateBase			= 0.1f;
	
	public float starMapToWorldScale			= 1;
	public float minOrbitDistance				= 5f;
	
	public float mapAsteroidFieldWidth			= 0.5f;
	
	public float warpDistance					= 50000;
	public float warpDuration					= 10f;

    public string defaultShip                   = "Trader";
    public string defaultStation                = "Outpost";
    public int starterStationCost               = 10000;

    public float baseShipRepairRate             = 10f;
    public float warpPassiveRate                = 100;

    public float stationScaleFactor             = 10;

    /// <summary>
    /// Header only adds an Inspector heading above the fields that follow; it has no runtime
    /// effect.
    /// </summary>
    [Header("Weapon Slot Buffs & Debuffs")]
    public float weaponSlotReloadDebuff         = 0.25f;
    public float weaponSlotReloadDebuffMax      = 99999f;
    public float weaponSlotReloadBuff           = -0.05f;
    public float weaponSlotReloadBuffMax        = -0.50f;
	public float weaponSlotSpeedDebuff          = -0.05f;
    public float weaponSlotSpeedDebuffMax       = -0.05f;
	public float weaponSlotTurnDebuff           = -0.05f;
    public float weaponSlotTurnDebuffMax        = -0.05f;

    /// <summary>
    /// Starts empty and is filled from serialized data.
    /// </summary>
    public List<ShipCategory> shipCategories = new List<ShipCategory>();

    [Header("AI")]
    public float aiChangeTargetTime = 120f;
    public float aiResetTargetListTime = 60f;
}
