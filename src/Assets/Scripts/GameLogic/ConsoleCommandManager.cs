/*
 * Static registry of console commands keyed by name, ignoring case; registering a name again
 * replaces its command. A command line is split at its first space into the name and one argument
 * string.
 */
using System;
using System.Collections.Generic;

public static class ConsoleCommandManager
{
	private class ConsoleCommand
	{
		public Action<string> action;
		public string help;
	}

	private static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);

	public static void RegisterConsoleCommand(string name, Action action, string help)
	{
		RegisterConsoleCommand(name, args => action(), help);
	}

	public static void RegisterConsoleCommand(string name, Action<string> action, string help)
	{
		commands[name] = new ConsoleCommand { action = action, help = help };
	}

	public static void UnregisterConsoleCommand(string name)
	{
		commands.Remove(name);
	}

	public static void CallConsoleCommand(string commandLine)
	{
		// For example, "  spawn  3 4 " trims to "spawn  3 4", giving the name "spawn" and the
		// argument " 3 4", which is trimmed to "3 4" before the call; an empty line looks up ""
		// and warns.
		string[] parts = commandLine.Trim().Split(new[] { ' ' }, 2);
		ConsoleCommand command;
		if (!commands.TryGetValue(parts[0], out command))
		{
			UnityEngine.Debug.LogWarning("Unknown console command: " + parts[0]);
			return;
		}
		command.action(parts.Length > 1 ? parts[1].Trim() : string.Empty);
	}
}
