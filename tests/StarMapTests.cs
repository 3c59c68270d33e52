using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 18 (star map) and the world a new game generates.
public class StarMapTests
{
	// After a new game's intro, the story's first dialog ("Faulty Warp") pauses the game.
	public static void WaitForStoryDialog()
	{
		// The dialog pausing the game is the signal that it is up; this waits at most 10 seconds
		// for it.
		Playing.StepUntil(() => Time.timeScale == 0f, 10f);
		Assert.Equal("Faulty Warp", ModalDialog.instance.Header.text);
	}

	// Moves the mouse onto a point and clicks (the camera left still first, as a player's eye would).
	public static void ClickAt(Camera camera, Vector3 world)
	{
		Playing.Play("wait 60");
		Vector3 s = camera.WorldToScreenPoint(world);
		// Invariant culture keeps "." as the decimal point, so a machine set to a comma-decimal
		// culture still sends a readable mouse position.
		Playing.Play("mouse " + s.x.ToString(CultureInfo.InvariantCulture) + " " + s.y.ToString(CultureInfo.InvariantCulture), "mouseclick", "wait");
	}

	/// <summary>
	/// True only for a node in front of the camera (z &gt; 0), at least 100 pixels inside the
	/// 100..1820 by 100..980 area, and whose own collider is the first one the map-layer ray hits,
	/// so nothing else covers it where the click will land.
	/// </summary>
	static bool OnScreen(Transform node)
	{
		Vector3 s = Cameras.starMap.WorldToScreenPoint(node.position);
		RaycastHit hit;
		// The mask holds only the map layer's bit, so colliders on other layers never block the
		// ray.
		return s.z > 0f && s.x > 100f && s.x < 1820f && s.y > 100f && s.y < 980f
			&& Physics.Raycast(Cameras.starMap.ScreenPointToRay(s), out hit, 10000f, 1 << WorldPrefabs.mapLayer) && hit.collider.transform == node;
	}

	[Fact]
	public void StarMapOpensClosesBrowsesAndPicksATarget()
	{
		Playing.NewGame("Ann");
		// Recording starts before the first dialog, so the check at the end also covers errors
		// raised while the map opens.
		List<string> log = WarpTests.Record();
		WaitForStoryDialog();
		WarpTargeter targeter = StarMap.instance.warpTargeter;
		Sector here = StarMap.sector;
		Assert.Contains(here, StarMap.instance.mapSpaceIndicator.sectorMemory);

		// "Follow the distress signal" opens the map on the signal's system, marked, known by its sectors and quest
		Playing.Play("click Choice 1", "wait");
		Assert.True(StarMap.open);
		Assert.True(StarMap.instance.GetComponent<Canvas>().enabled);
		SolarSystem signal = targeter.system;
		Assert.NotEqual(StarMap.system, signal);
		Assert.False(StarMap.localView);
		Assert.Equal(signal.name, targeter.Name.text);
		// The description starts with the count, e.g. "5 sectors".
		Assert.StartsWith(signal.sectors.Count + " sectors", targeter.Description.text);
		Assert.Contains("Main Story", targeter.Description.text);
		Assert.True(signal.questMarker.activeSelf);
		// another system's sectors are out of a warp's reach: Return does nothing
		Playing.Play("key Return", "wait");
		Assert.False(targeter.warpButton.interactable);
		Assert.Null(Player.instance.warpTarget);

		// back to the player's own sector: its name, faction and warp gates
		Playing.Play("click Center", "wait");
		Assert.True(StarMap.localView);
		Assert.Equal(here, targeter.sector);
		Assert.Equal(here.fullName, targeter.Name.text);
		Assert.Equal(here.faction ? here.faction.name + " controlled" : "", targeter.Faction.text);
		foreach (Sector s in here.warpGateTargets)
			Assert.Contains("Warpgate to " + s.system.name, targeter.Description.text);

		// Tab: the next sector, with what is known of its encounters; number keys: by its place in the system
		List<Sector> sectors = StarMap.system.sectors;
		// Tab wraps around: in a system of 5 sectors, Tab from the one at index 4 goes to index 0.
		Sector next = sectors[(sectors.IndexOf(here) + 1) % sectors.Count];
		Playing.Play("key Tab", "wait");
		Assert.Equal(next, targeter.sector);
		Assert.True(targeter.warpButton.interactable);
		foreach (Encounter e in next.encounters)
			Assert.Contains(e.description, targeter.Description.text);
		Playing.Play("key 1", "wait");
		Assert.Equal(sectors[0], targeter.sector);
		Playing.Play("key 9", "wait");
		// Key 9 is expected to fall back to the first sector when the system has fewer than nine.
		Assert.Equal(sectors.Count >= 9 ? sectors[8] : sectors[0], targeter.sector);

		// a click on a sector of the map, looked at from above (right drag: the map starts edge-on, its sectors in a row)
		Playing.Play("mousedown 1", "axis Mouse Y -1", "wait 40", "axis Mouse Y 0", "mouseup 1", "wait 60");
		// First throws when no other sector passes OnScreen, so the drag above must leave at least
		// one in view.
		Sector clicked = sectors.First(s => s != targeter.sector && OnScreen(s.transform));
		ClickAt(Cameras.starMap, clicked.transform.position);
		Assert.Equal(clicked, targeter.sector);

		// panning moves the map's camera; the galaxy view; a click on a neighbouring system
		Vector3 offset = Cameras.mouseOrbitStarMap.offset;
		Playing.Play("axis Pitch 1", "wait 20", "axis Pitch 0");
		Assert.NotEqual(offset, Cameras.mouseOrbitStarMap.offset);
		Playing.Play("press Toggle Local Map", "wait 60");
		Assert.False(StarMap.localView);
		// the right mouse button dragged tilts the map's camera down onto the galaxy; panned over to a neighbouring system
		Playing.Play("mousedown 1", "axis Mouse Y -1", "wait 45", "axis Mouse Y 0", "mouseup 1", "wait 60");
		SolarSystem other = StarMap.system.neighbours[0];
		// Distance from the camera's focus to the neighbour, flattened below into the two pan
		// axes.
		Vector3 way = other.transform.position - Cameras.mouseOrbitStarMap.offset;
		// This is the camera's forward direction on the ground plane; its z shrinks as the camera
		// tilts down.
		Vector3 ahead = Vector3.ProjectOnPlane(Cameras.starMap.transform.forward, Vector3.up);
		// Both axes are scaled by the distance to cover. Pitch is also divided by ahead.z to make
		// up for the tilt: with way.z = 300 and ahead.z = 0.6, pitch is 300 / 50 / 0.6 = 10.
		Playing.Play("axis Pitch " + (way.z / 50f / ahead.z).ToString(CultureInfo.InvariantCulture), "axis Yaw " + (way.x / 50f).ToString(CultureInfo.InvariantCulture), "seconds 2", "axis Pitch 0", "axis Yaw 0", "wait 60");
		Assert.True(OnScreen(other.transform));
		ClickAt(Cameras.starMap, other.transform.position);
		Assert.Equal(other, targeter.system);
		Assert.Equal(other.name, targeter.Name.text);
		Assert.StartsWith(other.sectors.Count + " sectors", targeter.Description.text);

		// closed by Escape, opened and closed by the Map key, opened by the map button, closed by its own
		Playing.Play("key Escape", "wait");
		Assert.False(StarMap.open);
		Assert.False(StarMap.instance.GetComponent<Canvas>().enabled);
		// The HUD is hidden only while the map is open.
		Assert.True(Player.ui.visible);
		Playing.Play("press Map", "wait");
		Assert.True(StarMap.open);
		Assert.False(Player.ui.visible);
		// The Map key closes the map here, and the map button reopens it.
		Playing.Play("press Map", "wait", "click Map", "wait");
		Assert.True(StarMap.open);
		Playing.Play("click Close Map", "wait");
		Assert.False(StarMap.open);
		Assert.DoesNotContain(log, l => l.StartsWith("Exception") || l.StartsWith("Error"));
	}

	// The generation rules that the map, warps and encounters rest on.
	[Fact]
	public void AGeneratedWorldHoldsItsRules()
	{
		Playing.BootInTempHome();
		WorldBuilder.CreateWorld(7);
		Playing.StepUntil(() => WorldBuilder.instance.done, 60f);
		World world = WorldBuilder.GetCreatedWorld();

		// Regions split the systems between them: none is empty and the counts add up. Single at
		// 136 also fails for a system listed in two regions.
		Assert.All(world.regions, r => Assert.NotEmpty(r.systems));
		Assert.Equal(world.systems.Count, world.regions.Sum(r => r.systems.Count));
		Assert.Equal(world.systems.Count, world.systems.Select(s => s.name).Distinct().Count());
		Assert.Equal(world.sectors.Count, world.sectors.Select(s => s.fullName).Distinct().Count());
		foreach (SolarSystem system in world.systems)
		{
			Assert.Equal(system.region, world.regions.Single(r => r.systems.Contains(system)));
			// InRange is inclusive, so maxOrbits itself is never reached: with minOrbits 3 and
			// maxOrbits 8, 3 to 7 orbits pass.
			Assert.InRange(system.orbits.Count, system.sunPrefab.minOrbits, system.sunPrefab.maxOrbits - 1);
			// At most three belts per system, and none when the sun's prefab turns asteroids off.
			Assert.InRange(system.orbits.Count(o => o.asteroidType != EAsteroidType.None), 0, system.sunPrefab.enableAsteroids ? 3 : 0);
			Assert.All(system.orbits, o => Assert.True(o.asteroidType != EAsteroidType.Rock || system.sunPrefab.rock));
			// Ice belts only where the prefab allows ice and has no rock; rock takes precedence.
			Assert.All(system.orbits, o => Assert.True(o.asteroidType != EAsteroidType.Ice || system.sunPrefab.ice && !system.sunPrefab.rock));
			// one sector per orbit, named by its place, on the orbit's ring; planets only where there is no belt
			Assert.Equal(system.orbits.Count, system.sectors.Count);
			for (int i = 0; i < system.sectors.Count; i++)
			{
				Sector sector = system.sectors[i];
				Assert.Equal((i + 1).ToString(), sector.name);
				Assert.Equal(system, sector.system);
				// The sector sits on its orbit's radius, to 3 decimal places.
				Assert.Equal(sector.orbit.range, Vector3.Distance(sector.transform.position, system.transform.position), 3);
				Assert.True(sector.planetPrefabs.Count == 0 || sector.orbit.asteroidType == EAsteroidType.None);
			}
			if (system.faction)
				Assert.Equal(system.faction, system.region.systems[0].faction);
		}
		// routes: two ways between near systems, gates at both ends
		Assert.NotEmpty(world.routes);
		foreach (Route route in world.routes)
		{
			Assert.NotEqual(route.A.system, route.B.system);
			// Route ends are at most two chunk sizes apart.
			Assert.InRange(Vector3.Distance(route.A.system.transform.position, route.B.system.transform.position), 0f, WorldBuilder.constants.chunkSize * 2f);
			Assert.Contains(route.B, route.A.warpGateTargets);
			Assert.Contains(route.A, route.B.warpGateTargets);
			Assert.Contains(route.B.system, route.A.system.neighbours);
			Assert.Contains(route.A.system, route.B.system.neighbours);
		}
		// factions hold whole regions, on up to three quarters of them
		Assert.NotEmpty(world.factions);
		// For example, 5 regions give ceil(3.75) = 4 factions at most.
		Assert.InRange(world.factions.Count, 1, Mathf.CeilToInt(world.regions.Count * 0.75f));
		Assert.Equal(world.factions.Count, world.factions.Distinct().Count());
		// directions drawn on the sphere from the world's random numbers point every way
		Vector3[] directions = Enumerable.Range(0, 64).Select(i => world.GetNextRandomSphere()).ToArray();
		// If the directions are uniform, 64 of them all missing one octant has a chance of
		// (7/8)^64, about 2 in 10,000.
		Assert.Contains(directions, d => d.x < 0f && d.y < 0f && d.z < 0f);
		Assert.All(directions, d => Assert.Equal(1f, d.magnitude, 3));
		// a nebula made with a random frequency keeps the one it drew
		Nebula nebula = Object.Instantiate(WorldBuilder.prefabs.nebula);
		nebula.randomFreq = true;
		// One frame passes so the nebula's own start-up runs and draws the frequency before the
		// check.
		Playing.Play("wait");
		Assert.InRange(nebula.frequency, 0.66f, 2.55f);
	}
}
