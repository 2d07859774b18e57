//----------------------------------------------------------------------------------------------------------------------
// Does what Unity does at the game's start: creates the first scene's start object (Startup), runs the frames and
// feeds the input of a script, from a file (first argument) or standard input:
//   frames N | tap X Y | swipe X1 Y1 X2 Y2 | back | pause | resume | quit
// After each command it prints the active root objects, so a reader sees which screen is up.
// Settings: DEATHRUN_DATA (the data folder), DEATHRUN_SERVER (the game server).
//----------------------------------------------------------------------------------------------------------------------
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	const int FramesAfterInput = 3;

	public static int Main(string[] args)
	{
		TextReader script = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		new GameObject("Startup").AddComponent<Startup>();
		UnityPlayer.Frame();
		PrintRoots("start");
		string line;
		while (!UnityPlayer.quitRequested && (line = script.ReadLine()) != null)
		{
			string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#"))
				continue;
			switch (w[0])
			{
				case "frames": UnityPlayer.Frames(int.Parse(w[1])); break;
				case "tap": UnityPlayer.Tap(float.Parse(w[1]), float.Parse(w[2])); UnityPlayer.Frames(FramesAfterInput); break;
				case "swipe": UnityPlayer.Swipe(float.Parse(w[1]), float.Parse(w[2]), float.Parse(w[3]), float.Parse(w[4])); UnityPlayer.Frames(FramesAfterInput); break;
				case "back": UnityPlayer.Key(KeyCode.Escape); UnityPlayer.Frames(FramesAfterInput); break;
				case "pause": UnityPlayer.Pause(true); UnityPlayer.Frame(); break;
				case "resume": UnityPlayer.Pause(false); UnityPlayer.Frame(); break;
				case "quit": UnityPlayer.Quit(); break;
				default: Console.WriteLine("unknown command: " + line); continue;
			}
			PrintRoots(line.Trim());
		}
		if (!UnityPlayer.quitRequested)
			UnityPlayer.Quit();
		return 0;
	}

	static void PrintRoots(string after)
	{
		Console.WriteLine("== after " + after + ": " + string.Join(", ", Array.ConvertAll(UnityPlayer.ActiveRoots(), g => g.name)));
	}
}
