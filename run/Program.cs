// The start program: plays Unity's part for the game (scenes, frame loop, typed player input).
// Usage: dotnet run --project run [SCRIPT]   (commands from SCRIPT, else from standard input; "help" lists them)
using System;
using System.IO;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		Commands.Listen();
		Start.Boot();
		Commands.Execute("texts", Console.Out);
		Console.WriteLine("Ready. Type help for the commands.");
		TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		string line;
		while (!EngineLoop.quitRequested && (line = input.ReadLine()) != null)
		{
			if (args.Length > 0)
				Console.WriteLine("> " + line);
			if (!Commands.Execute(line, Console.Out))
				break;
		}
		return 0;
	}
}
