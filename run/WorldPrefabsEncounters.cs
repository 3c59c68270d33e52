// The encounter and mission prefabs (one per class, named as their Serialize writes them) with the props they spawn
// (mine, explosion, FX, asteroid projectile, cache, altar, wreck, anomalies), and WorldBuilder's encounter lists.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class WorldPrefabs
{
	/// <summary>
	/// MakeEncounter appends to this list in build order, and Get and WorldBuilder.allEncounters
	/// read it.
	/// </summary>
	public static List<Encounter> allEncounters;
	public static List<Mission> missions;

	// Props the encounters spawn
	public static Explosion explosion;
	public static FX explosionFX, impactFX, flareFX, stationWarpFX, pulseFX, anomalyHitFX;
	public static Mine mine;
	public static ProjectileAsteroid projectileAsteroid;
	public static GameObject cache, altar, wreckSmoke;
	public static ShipWreck shipWreck;
	public static List<GameObject> anomalies;

	/// <summary>
	/// Matches only the exact runtime type and returns the first such encounter added, or null if
	/// none. It throws if BuildEncounters has not yet created the list.
	/// </summary>
	public static T Get<T>() where T : Encounter
	{
		return (T)allEncounters.Find(x => x.GetType() == typeof(T));
	}

	// The ship side's mine, explosion and FX come from Prefabs; the world's own props are built here.
	static void BuildEffects()
	{
		// These read fields of Prefabs, so Prefabs must already be built; Start.Boot calls
		// Prefabs.Build before WorldPrefabs.Build.
		explosion = Prefabs.mineExplosion;
		explosionFX = Prefabs.deathFX;
		impactFX = Prefabs.hitFX;
		// The FX made here have no parent and stand at the top of the hierarchy as prefabs.
		flareFX = MakeFX(null, "Solar Flare FX");
		stationWarpFX = MakeFX(null, "Station Warp FX");
		pulseFX = MakeFX(null, "Anomaly Pulse FX");
		anomalyHitFX = MakeFX(null, "Anomaly Hit FX");

		// Mine.Explode pools itself: the encounters instantiate it, so it carries its PoolObject
		mine = Prefabs.mine;
		mine.GetOrAddComponent<PoolObject>();

		GameObject go = Renderable(null, "Asteroid Projectile");
		projectileAsteroid = go.AddComponent<ProjectileAsteroid>();
		go.AddComponent<Rigidbody>().useGravity = false;
		go.AddComponent<SphereCollider>();
		go.AddComponent<Timer>().enabled = false;
		// This uses impactFX, which was assigned a few lines above, so the order of these
		// assignments matters.
		projectileAsteroid.deathFX = impactFX;
		// The projectile has no gravity, a sphere collider, a disabled Timer and a lifetime of 20.
		projectileAsteroid.lifetime = 20f;

		cache = Renderable(null, "Cache");
		Child(cache.transform, "Light", typeof(Light));

		altar = Renderable(null, "Altar");
		Explosion pull = altar.AddComponent<Explosion>();
		pull.duration = float.MaxValue;
		pull.force = 0f;

		// The smoke is a standalone ParticleSystem object, and shipWreck.smoke refers to it below.
		wreckSmoke = Child(null, "Wreck Smoke", typeof(ParticleSystem));
		go = Renderable(null, "Ship Wreck");
		go.tag = "ShipWreck";
		shipWreck = go.AddComponent<ShipWreck>();
		shipWreck.filter = go.GetComponent<MeshFilter>();
		shipWreck.meshRenderer = go.GetComponent<MeshRenderer>();
		// The wreck takes its mesh filter and renderer from what Renderable created, and it gets a
		// new MeshCollider.
		shipWreck.meshCol = go.AddComponent<MeshCollider>();
		shipWreck.smoke = wreckSmoke;

		// Ion Storm gets one pulse source at the centre, and Gravity Rift gets three around it.
		anomalies = new List<GameObject> {
			MakeAnomaly("Ion Storm", EDmgType.Thermal, 1),
			MakeAnomaly("Gravity Rift", EDmgType.Kinetic, 3)
		};
	}

	/// <summary>
	/// Places the pulse sources evenly around the anomaly. For sources 3, the angles are 0, 120 and
	/// 240 degrees, each 300 units out along the rotated forward axis. For sources 1, the angle is
	/// 0 and the distance is 0, so the source is at the centre. Every source has a scale of 300.
	/// </summary>
	static GameObject MakeAnomaly(string name, EDmgType damageType, int sources)
	{
		GameObject go = Prefab(name);
		Anomaly anomaly = go.AddComponent<Anomaly>();
		anomaly.damageType = damageType;
		Timer timer = go.AddComponent<Timer>();
		timer.description = "Pulse";
		timer.duration = 10f;
		// The timer's private _time is set to the full 10 seconds, the same value as its duration.
		timer.Set("_time", timer.duration);
		anomaly.cooldownTimer = timer;
		anomaly.pulseSources = new Transform[sources];
		for (int i = 0; i < sources; i++) {
			Transform source = Child(go.transform, "Pulse Source").transform;
			source.localPosition = Quaternion.Euler(0f, i * 360f / sources, 0f) * Vector3.forward * (sources > 1 ? 300f : 0f);
			source.localScale = Vector3.one * 300f;
			anomaly.pulseSources[i] = source;
		}
		anomaly.pulseFX = pulseFX;
		anomaly.onTargetFX = anomalyHitFX;
		return go;
	}

	// A prefab named as Encounter.Serialize writes it (the forced names of GhostShip, Cache and Battle included).
	static T MakeEncounter<T>(string name) where T : Encounter
	{
		T encounter = Prefab(name).AddComponent<T>();
		allEncounters.Add(encounter);
		return encounter;
	}

	static void BuildEncounters()
	{
		// A new list on each call keeps a rebuild from doubling the entries.
		allEncounters = new List<Encounter>();

		// The story chain, from its end: MainEncounter -> Remnants A -> B -> C -> Station
		MainEncounterStation finale = MakeEncounter<MainEncounterStation>("Main Encounter Station");
		finale.introDialogue = "This is the homeworld of the fleet that hunted the lost fleet. Its defenders move to stop you.";
		finale.postFightDialogue = "The defence fleet is destroyed. The station lies open for capture.";
		// The finale starts with one FleetPrefabEntry at its default values.
		finale.fleetPrefabEntries.Add(new MainEncounterStation.FleetPrefabEntry());

		MainEncounterFleetRemnantsC remnantsC = MakeEncounter<MainEncounterFleetRemnantsC>("Main Encounter Fleet Remnants C");
		remnantsC.introDialogue = "Three ships of the lost fleet are under attack. They join you for the fight.";
		remnantsC.postFightDialogue = "The attackers are beaten. The survivors will follow you to the enemy homeworld.";
		remnantsC.nextEncounter = finale;

		MainEncounterFleetRemnantsB remnantsB = MakeEncounter<MainEncounterFleetRemnantsB>("Main Encounter Fleet Remnants B");
		remnantsB.dialogue = "Empty wrecks of the lost fleet drift through SYSTEM_NAME. Their logs point to survivors nearby.";
		remnantsB.nextEncounter = remnantsC;

		MainEncounterFleetRemnantsA remnantsA = MakeEncounter<MainEncounterFleetRemnantsA>("Main Encounter Fleet Remnants A");
		remnantsA.introDialogue = "Salvagers are stripping the wrecks of a lost fleet. They turn their guns on you.";
		remnantsA.postFightDialogue = "The salvagers are gone. One wreck still sends a distress signal.";
		remnantsA.nextEncounter = remnantsB;

		MainEncounter main = MakeEncounter<MainEncounter>("Main Encounter");
		main.dialogue = "Your warp drive fails and drops you in SYSTEM_NAME. A faint distress signal comes from a nearby sector.";
		main.nextEncounter = remnantsA;

		StationEncounter station = MakeEncounter<StationEncounter>("Station Encounter");
		// This prop and the ones below (wreck, cache, mine, anomalies, projectile, flare FX) come
		// from BuildEffects, so it must run first. Otherwise they are null, and
		// AddRange(anomalies) throws.
		station.stationWarpFX = stationWarpFX;

		NeutralHubEncounter hub = MakeEncounter<NeutralHubEncounter>("Neutral Hub Encounter");
		hub.unique = true;
		hub.introDialogue = "A neutral hub welcomes all traders. You can recruit crew, buy upgrades or use its shipyard.";

		// Fights, events and traders
		MakeEncounter<DistressCrew>("Distress Crew");
		MakeEncounter<DistressStationDefense>("Distress Station Defense").successDialogue = "The station is safe. Its crew thanks you and sends you a gift.";
		MakeEncounter<DistressTrap>("Distress Trap");
		MakeEncounter<FedexEncounter>("Fedex Encounter");
		MakeEncounter<FleetEncounter>("Fleet Encounter");
		MakeEncounter<GhostShipEncounter>("Ghost Ship Encounter");
		MakeEncounter<BountyEncounter>("Bounty Encounter");
		MakeEncounter<ConvoyEncounter>("Convoy Encounter");
		MakeEncounter<BattleEncounter>("Battle Encounter");
		MakeEncounter<SlaverEncounter>("Slaver Encounter");
		MakeEncounter<BossEncounter>("Boss Encounter").unique = true;

		ShipWreckEncounter wrecks = MakeEncounter<ShipWreckEncounter>("Ship Wreck Encounter");
		// The wreck prefab field is set by reflection, and ShipWreckEncounter is made before
		// InfiniteBattleEncounter so that afterEncounter can refer to it.
		wrecks.Set("wreckPrefab", shipWreck);
		MakeEncounter<InfiniteBattleEncounter>("Infinite Battle Encounter").afterEncounter = wrecks;

		CacheEncounter cacheEncounter = MakeEncounter<CacheEncounter>("Cache Encounter");
		cacheEncounter.lootablePrefab = cache;
		cacheEncounter.explosionPrefab = explosion;
		cacheEncounter.minePrefab = mine;

		TrackDownEncounter trackDown = MakeEncounter<TrackDownEncounter>("Track Down Encounter");
		trackDown.questName = "Smuggler";
		trackDown.offerDialogue = "A smuggler hides in SECTOR_NAME. Find the ship and bring it down.";
		trackDown.secondOfferDialogue = "The smuggler offers you CREDIT_COUNT credits to look the other way.";
		trackDown.finalDialogueKilled = "The smuggler's ship is destroyed. You collect the bounty.";
		trackDown.finalDialogueFleeing = "The smuggler refuses to pay and powers up the warp drive.";

		ShipSalesmanEncounter salesman = MakeEncounter<ShipSalesmanEncounter>("Ship Salesman Encounter");
		salesman.offerDialogue = "A salesman offers you the SHIP_NAME for BUY_COST credits, or its blueprints for BP_COST credits.";
		salesman.noOfferDialogue = "A salesman shows you his ship, but you cannot afford anything he sells.";

		MakeEncounter<ShipTradeEncounter>("Ship Trade Encounter");

		// asteroid fields' own encounter: weighted up so it shows among the general ones there
		MiningColonyEncounter colony = MakeEncounter<MiningColonyEncounter>("Mining Colony Encounter");
		colony.weight = 200;
		// There are three upgrade tiers of credit cost, crew cost and income per jump: 200, 4 and
		// 50; then 500, 8 and 120; then 1000, 12 and 250.
		colony.upgrades.Add(ColonyUpgrade(200, 4, 50));
		colony.upgrades.Add(ColonyUpgrade(500, 8, 120));
		colony.upgrades.Add(ColonyUpgrade(1000, 12, 250));
		colony.firstContent = "This field is rich in ore. A colony costs CREDITS_COST credits and CREW_COST crew, and brings NEXT_INCOME credits per jump.";
		colony.upgradeContent = "The colony brings INCOME credits per jump. An upgrade costs CREDITS_COST credits and CREW_COST crew, and brings NEXT_INCOME credits per jump.";
		colony.endContent = "The colony is fully built and sends you its income.";

		// The gods: their rewards are items of the loot manager (ConfigureGame)
		MachineGodEncounter machineGod = MakeEncounter<MachineGodEncounter>("Machine God Encounter");
		machineGod.unique = true;
		machineGod.altarPrefab = altar;

		BloodGodEncounter bloodGod = MakeEncounter<BloodGodEncounter>("Blood God Encounter");
		bloodGod.unique = true;
		bloodGod.discoverText = "Deep under the dead planet's crust lies an ancient crypt.";

		SteelGodEncounter steelGod = MakeEncounter<SteelGodEncounter>("Steel God Encounter");
		steelGod.unique = true;
		steelGod.preDecisionText = "An alien forge drifts here. It hungers for the mass of a ship.";
		steelGod.postDecisionText = "The forge melts the ship down and leaves a blueprint behind.";
		steelGod.noValidShipText = "An alien forge drifts here. None of your ships is large enough to feed it.";
		steelGod.noRewardText = "The forge is cold. It has nothing left to give.";

		// Hazards (flavour)
		AnomalyEncounter anomaly = MakeEncounter<AnomalyEncounter>("Anomaly Encounter");
		// All four hazards are marked Secondary rather than left at the encounter type's default.
		anomaly.type = EEncounterType.Secondary;
		anomaly.availableAnomalies.AddRange(anomalies);

		MinefieldEncounter minefield = MakeEncounter<MinefieldEncounter>("Minefield Encounter");
		minefield.type = EEncounterType.Secondary;
		minefield.minePrefab = mine;

		AsteroidShowerEncounter shower = MakeEncounter<AsteroidShowerEncounter>("Asteroid Shower Encounter");
		shower.type = EEncounterType.Secondary;
		shower.prefab = projectileAsteroid;

		SolarFlareEncounter flare = MakeEncounter<SolarFlareEncounter>("Solar Flare Encounter");
		flare.type = EEncounterType.Secondary;
		flare.fxPrefab = flareFX;

		// There is one prefab per mission type, and ConfigureEncounters hands these to
		// WorldBuilder.missions.
		missions = new List<Mission> {
			Prefab("Mining Mission").AddComponent<MiningMission>(),
			Prefab("Research Mission").AddComponent<ResearchMission>(),
			Prefab("Exploration Mission").AddComponent<ExplorationMission>()
		};
	}

	static MiningColonyEncounter.Upgrade ColonyUpgrade(int cost, int crewCost, int income)
	{
		MiningColonyEncounter.Upgrade upgrade = new MiningColonyEncounter.Upgrade();
		upgrade.cost = cost;
		upgrade.crewCost = crewCost;
		upgrade.income = income;
		return upgrade;
	}

	// WorldBuilder's encounter lists and missions; the gods' rewards from the loot manager's items.
	static void ConfigureEncounters(WorldBuilder builder, Game game)
	{
		// The general list takes twenty of the encounters. The story chain, the station encounter,
		// the mining colony and the hazards go to their own fields or lists, or reach the builder
		// only through allEncounters.
		builder.encounters.AddRange(new Encounter[] {
			Get<DistressCrew>(), Get<DistressStationDefense>(), Get<DistressTrap>(), Get<FedexEncounter>(), Get<FleetEncounter>(),
			Get<GhostShipEncounter>(), Get<InfiniteBattleEncounter>(), Get<BountyEncounter>(), Get<CacheEncounter>(),
			Get<ConvoyEncounter>(), Get<BossEncounter>(), Get<BattleEncounter>(), Get<TrackDownEncounter>(), Get<SlaverEncounter>(),
			Get<ShipSalesmanEncounter>(), Get<ShipTradeEncounter>(), Get<ShipWreckEncounter>(), Get<MachineGodEncounter>(),
			Get<SteelGodEncounter>(), Get<NeutralHubEncounter>()
		});
		builder.flavourEncounters.AddRange(new Encounter[] { Get<AnomalyEncounter>(), Get<MinefieldEncounter>() });
		builder.allEncounters.AddRange(allEncounters);
		// Asteroid and ice fields both get the same colony and asteroid shower objects.
		builder.astEncounters.Add(Get<MiningColonyEncounter>());
		builder.astFlavourEncounters.Add(Get<AsteroidShowerEncounter>());
		builder.iceEncounters.Add(Get<MiningColonyEncounter>());
		builder.iceFlavourEncounters.Add(Get<AsteroidShowerEncounter>());
		builder.missions.AddRange(missions);
		builder.stationEncounter = Get<StationEncounter>();
		builder.mainEncounter = Get<MainEncounter>();

		// The loot manager is read from the game's private field. A null manager leads to an empty
		// item list.
		LootManager loot = (LootManager)game.Get("_lootManager");
		// Where(x => x) uses Unity's bool test to drop missing items. Sorting by cost descending
		// puts the most expensive item at index 0.
		List<Item> items = loot ? loot.items.Where(x => x).OrderByDescending(x => x.cost).ToList() : new List<Item>();
		// With no items, the gods' lists are not cleared and keep whatever they held before.
		if (items.Count == 0) return;

		MachineGodEncounter machineGod = Get<MachineGodEncounter>();
		machineGod.items.Clear();
		machineGod.budgets.Clear();
		// Budgets double from 2000: 2000, 4000, 8000 and 16000. The items are indexes 0 to 3
		// modulo the count, so two items give 0, 1, 0, 1.
		for (int i = 0; i < 4; i++) {
			machineGod.items.Add(items[i % items.Count]);
			machineGod.budgets.Add(2000f * (1 << i));
		}

		BloodGodEncounter bloodGod = Get<BloodGodEncounter>();
		bloodGod.rewards.Clear();
		// The three Blood God rewards take indexes 4, 5 and 6 modulo the count. Five items give 4,
		// 0 and 1.
		for (int i = 0; i < 3; i++) {
			BloodGodEncounter.Reward reward = new BloodGodEncounter.Reward();
			reward.reward = items[(4 + i) % items.Count];
			reward.preDecisionText = "Your crew finds a sealed chamber. Opening it will cost many lives.";
			reward.postDecisionText = "The chamber opens at a terrible price. Inside lies a relic.";
			bloodGod.rewards.Add(reward);
		}

		SteelGodEncounter steelGod = Get<SteelGodEncounter>();
		steelGod.rewards.Clear();
		// The Steel God rewards have minCategory 0 to 3 and items at indexes 7 to 10 modulo the
		// count. Ten items give 7, 8, 9 and 0, and only with eleven or more items are all eleven
		// gods' rewards different.
		for (int i = 0; i < 4; i++) {
			SteelGodEncounter.Reward reward = new SteelGodEncounter.Reward();
			reward.minCategory = i;
			reward.reward = items[(7 + i) % items.Count];
			steelGod.rewards.Add(reward);
		}
	}
}
