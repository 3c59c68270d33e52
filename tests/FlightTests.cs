using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 11 (flight), played with the player's keys, axes and buttons through the start program.
public class FlightTests
{
	// The new game's story dialog pauses the game; answering it opens the star map, which the player closes.
	public static void ToTheSector(string name)
	{
		Playing.NewGame(name);
		// StepUntil gives up silently when its time runs out, so the asserts after the answer are
		// what catch a dialog that never paused the game.
		Playing.StepUntil(() => Time.timeScale == 0f, 10f);
		Playing.Play("click Choice 1", "click Close Map");
		Assert.Equal(1f, Time.timeScale);
		Assert.False(StarMap.open);
	}

	[Fact]
	public void ShipSteersThrottlesAndStops()
	{
		ToTheSector("Pilot");
		Ship ship = Player.playerShip;
		Image engineFill = (Image)Player.ui.Get("EngineFill");
		Vector3 start = ship.transform.position;

		Playing.Play("press Toggle Engines", "seconds 3");
		Assert.True(ship.enginesActive);
		Assert.Equal(1f, engineFill.fillAmount, 2);
		// Only the distance along the heading counts, so sideways drift can't pass: more than 20
		// units in 3 seconds with the engines on.
		Assert.True(Vector3.Dot(ship.transform.position - start, ship.transform.forward) > 20f);

		// the throttle pulled back too far stops at 10 % reverse, and the ship backs off
		Playing.Play("axis Engine Force -1", "seconds 2", "axis Engine Force 0", "seconds 3");
		Assert.Equal(-0.1f, ship.maxSpeedFactor, 3);
		Assert.True(Vector3.Dot(ship.body.velocity, ship.transform.forward) < 0f);
		// Two seconds at full forward bring the limit back up to 1, the full-forward end of the
		// throttle.
		Playing.Play("axis Engine Force 1", "seconds 2", "axis Engine Force 0");
		Assert.Equal(1f, ship.maxSpeedFactor, 3);

		// simple controls: yaw turns the ship and it stays level; roll does nothing
		float heading = ship.transform.eulerAngles.y;
		Playing.Play("axis Yaw 1", "seconds 1", "axis Yaw 0", "axis Roll 1", "seconds 1", "axis Roll 0");
		// DeltaAngle gives the signed shortest difference, so a heading wrapping past 360 still
		// reads as a small turn; 5 to 90 degrees asks for a turn to the positive side without a
		// spin.
		Assert.InRange(Mathf.DeltaAngle(heading, ship.transform.eulerAngles.y), 5f, 90f);
		Assert.True(Vector3.Angle(ship.transform.up, Vector3.up) < 3f);

		// full controls (Options): roll and pitch turn the ship freely; Align ship levels it again
		Playing.Play("click HUD/Options", "toggle Simple Flight Controls off", "click Close Options");
		Assert.False(Options.instance.simpleControls);
		Playing.Play("axis Roll 1", "axis Pitch 1", "seconds 0.5", "axis Roll 0", "axis Pitch 0");
		Assert.True(Vector3.Angle(ship.transform.up, Vector3.up) > 15f);
		Playing.Play("holdbutton Align ship");
		// The 12 seconds are only a budget; the assert after the release is what fails if the ship
		// never levels.
		Playing.StepUntil(() => Vector3.Angle(ship.transform.up, Vector3.up) < 3f, 12f);
		Playing.Play("releasebutton Align ship");
		Assert.True(Vector3.Angle(ship.transform.up, Vector3.up) < 3f);

		// the HUD's engine button cuts the engines and the ship drifts to a stop
		Playing.Play("click HUD/Engines", "seconds 4");
		Assert.False(ship.enginesActive);
		Assert.Equal(0f, engineFill.fillAmount, 2);
		Assert.True(ship.body.velocity.magnitude < 0.5f);

		// the engine trail kept by the sector root, the root off the origin (as while a warp centres the sector): its last
		// point is at the engine, and the ship at rest still has its trail behind it
		Trail trail = ship.GetComponentInChildren<Trail>();
		trail.root = StarMap.sectorRoot;
		// The root is bound to the trail before it is moved 300 units, so the trail's points are
		// checked against a root off the origin.
		StarMap.sectorRoot.position = new Vector3(0f, 0f, 300f);
		Playing.Play("click HUD/Engines", "seconds 2");
		Vector3[] line = (Vector3[])trail.lineRenderer.Get("positions");
		// The last point is the newest one and must sit within 0.01 of the engine.
		Assert.True(Vector3.Distance(trail.transform.position, line[line.Length - 1]) < 0.01f);
		Playing.Play("click HUD/Engines", "seconds 6");
		line = (Vector3[])trail.lineRenderer.Get("positions");
		// Six seconds after the engines are cut, the oldest point is still more than 10 units from
		// the newest.
		Assert.True(Vector3.Distance(line[0], line[line.Length - 1]) > 10f);
	}
}
