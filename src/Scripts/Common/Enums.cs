/// <summary>
/// Shared enumerations for game modes, editor states, damage, materials, turrets, ships, factions
/// and asteroids, plus an interface for weighted items. Where no value is given, members number
/// from 0 in declared order.
/// </summary>
public enum Level {
	None,
	Editor,
	Game
}

public enum ESelectionType {
	EMPTY,
	BLOCKS,
	TURRETS,
	ENGINES,
	MODULES,
	MIXED
}

public enum EDmgType {
	Kinetic,
	Thermal,
	Explosive,
	True,

	/// <summary>
	/// Not a damage type: its value, 4, equals the number of members above it.
	/// </summary>
	DMG_TYPE_COUNT
}

public enum EMaterial {
	Fuel,
	Common_Metals,
	Rare_Metals,
	Dark_Matter,

	/// <summary>
	/// Value 4, the number of materials above it.
	/// </summary>
	COUNT
}

public enum EEditorState {
	CREATING,
	SELECTION,
	PLACE_ORIGIN,
	PLACE_FINAL,
	PLACE_EQUIPMENT,
	COPYING,
	SAVING,
	LOADING,
	NEW_SHIP
}

public enum ETurretCategory {
	SMALL,
	MEDIUM,
	LARGE,
	DOOMSDAY
}

public enum ETurretType {
	Silo,
	Cannon,
	Railcannon,
	Laser,
	Anti_Missile,
	Drone,
	Exotic,

	/// <summary>
	/// Value 7, the number of turret types above it.
	/// </summary>
	TURRET_TYPE_COUNT
}

public enum ETurretStatus {
    NONE, LOCKING, LOCKON
}

public enum EWarpGateStatus {
    None,
    Undiscovered,
    Discovered
}

public enum EShipLibraries {
    Default,
    User,
    Downloaded,

    LIBRARY_COUNT
}

public enum ERelationship {
    /// <summary>
    /// The explicit values ascend from War to Allied, so members compare in that order.
    /// </summary>
    War = 0,
    Hostile = 25,
    Neutral = 50,
    Allied = 80
}

public enum EAsteroidType {
    None,
    Rock,
    Ice,

    TYPE_COUNT
}

public enum LightShaftsShadowmapMode {
    Dynamic = 0,
    Static = 1
}

public enum TransformOp {
    None,
    Translate,
    Rotate,
    Scale
}

public enum EShipState {
    Idle,
    Editing,
    Dying,
    Empty,
    Warping
}

public enum EAbilityTargeting {
    None,
    Point,
    Target
}

public enum Difficulty {
    Easy,
    Normal,
    Hard
}

public enum EPoolOp {
    FIFO, 
    FILO,
    FIRO
}

public interface IWeighted {
    int weight { get; set; }
}
