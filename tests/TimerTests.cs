/*
 * Checks that a Timer started for half a second makes a component on its object receive OnTimerEnd
 * exactly once, after its time is up, and then disables itself.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TimerTests
{
	class Receiver : MonoBehaviour
	{
		public int ends;
		void OnTimerEnd(Timer timer) { ends++; }
	}

	[Fact]
	public void TimerSendsOnTimerEndWhenItsTimeIsUp()
	{
		EngineLoop.Reset();   // whatever the test before left (a paused game)
		GameObject go = new GameObject("Timer");
		Timer timer = go.AddComponent<Timer>();
		Receiver receiver = go.AddComponent<Receiver>();
		timer.StartTimer(0.5f);

		EngineLoop.RunSeconds(0.4f);
		Assert.Equal(0, receiver.ends);
		// 0.4 s of 0.5 s elapsed gives a percent near 0.8.
		Assert.InRange(timer.percent, 0.7f, 0.9f);

		EngineLoop.RunSeconds(0.2f);
		Assert.Equal(1, receiver.ends);
		Assert.False(timer.enabled);

		Object.Destroy(go);
		// Object.Destroy takes effect only after a frame.
		EngineLoop.Step();
	}
}
