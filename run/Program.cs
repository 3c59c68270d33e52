// The start program: plays Unity's part for the game (scenes, frame loop, typed player input).
using System;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		Console.WriteLine("Warfleet: the scenes are not built yet.");
		EngineLoop.Step();
		return 0;
	}
}
