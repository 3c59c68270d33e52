using System.Linq;
using UnityEngine;
using Xunit;

// Job 24: the hazards, each put in a sector of the start system with the cheat panel's add-encounter and met there.
public class HazardTests
{
	[Fact]
	public void HazardsStrikeTheShipsInTheirSector()
	{
		AlliesTests.StartPlaying("Hal");
		Ship ship = Player.playerShip;

		// An anomaly pulses on its timer: the ship in its reach takes a quarter of its hull, shown in the combat log
		Sector a = Sectors.Free();
		Sectors.Place<AnomalyEncounter>(a);
		Sectors.Enter(a);
		Anomaly anomaly = Object.FindObjectOfType<Anomaly>();
		// Waits for the first hit or 12 seconds; if no pulse comes, the check below fails.
		Playing.StepUntil(() => ship.hull.HP < ship.hull.HPMax, 12f);
		// A hit of at least a fifth of the hull is required: with HPMax 100, HP must be 80 or
		// less.
		Assert.True(ship.hull.HP <= ship.hull.HPMax * 0.8f);
		Assert.Contains(Commands.VisibleTexts(), t => t.Contains("Player <b>Hull</b> takes") && t.Contains(anomaly.damageType.ToString()));

		// A minefield around the ship, armed, its triggers clear of the ship; asteroids hurled at the ships
		Sector b = Sectors.Free();
		Sectors.Place<MinefieldEncounter>(b);
		Sectors.Place<AsteroidShowerEncounter>(b, false);
		Sectors.Enter(b);
		Mine[] mines = Object.FindObjectsOfType<Mine>();
		Assert.Equal(64, mines.Length);
		Assert.All(mines, m => Assert.True(m.GetComponent<Collider>().enabled && Vector3.Distance(m.transform.position, ship.transform.position) > m.radius));
		Playing.Play("seconds 6");
		ProjectileAsteroid[] asteroids = Object.FindObjectsOfType<ProjectileAsteroid>();
		Assert.True(asteroids.Length >= 2);
		// all from one side, each aimed within 100 units of the ship
		Vector3 side = asteroids[0].body.velocity.normalized;
		foreach (ProjectileAsteroid rock in asteroids)
		{
			Vector3 v = rock.body.velocity, d = ship.transform.position - rock.transform.position;
			Assert.InRange(v.magnitude, 250f, 750f);
			// Cross(d, v̂) is the ship's distance from the rock's line of flight, so under 101 is
			// 100 units plus 1 of slack. A dot above 0.999 keeps every rock within about 2.6
			// degrees of the first one's direction.
			Assert.True(Vector3.Dot(side, v.normalized) > 0.999f && Vector3.Cross(d, v.normalized).magnitude < 101f);
		}
		// Six seconds of falling rocks have left all 64 mines in place.
		Assert.Equal(64, Object.FindObjectsOfType<Mine>().Length);

		// A solar flare: after its minute of cooldown, seconds of heat on every ship
		Sectors.Place<SolarFlareEncounter>(a);
		Sectors.Enter(a);
		float start = Time.time, hp = ship.hull.HP;
		Playing.StepUntil(() => ship.hull.HP < hp - ship.hull.HPMax * 0.1f, 65f);
		// A hit within 50 seconds would mean the cooldown did not hold the heat back.
		Assert.True(Time.time - start > 50f);
		Playing.Play("seconds 5");
		// With five more seconds of heat, the loss since entering is over half of HPMax.
		Assert.True(ship.hull.HP < hp - ship.hull.HPMax * 0.5f);
	}
}
