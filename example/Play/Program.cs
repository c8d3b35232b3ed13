// The start: runs the game from its loading scene for a number of frames (the first argument, 600 by default), with the lines on its
// standard input typed into the game's debug console, then prints the profile.
using System;
using System.Threading;

namespace Play
{
	static class Program
	{
		static void Main(string[] args)
		{
			int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
			new Thread(() => { string line; while ((line = Console.ReadLine()) != null) Scenes.Type(line); }) { IsBackground = true }.Start();
			var profile = Scenes.Run(frames);
			Console.WriteLine("Profile: level " + profile.level + ", coins " + profile.coins + ", gems " + profile.gems + ", scene " + profile.scene);
		}
	}
}
