using System;
using Xunit;

public class ConsoleCommandManagerTests
{
	[Fact]
	public void RegisteredCommandRunsByNameWithItsArgumentsUntilUnregistered()
	{
		string received = null;
		ConsoleCommandManager.RegisterConsoleCommand("addcrystals", new Action<string>(args => received = args), "Adds [X] crystals");

		ConsoleCommandManager.CallConsoleCommand("AddCrystals 25 now");
		Assert.Equal("25 now", received);

		ConsoleCommandManager.UnregisterConsoleCommand("addcrystals");
		ConsoleCommandManager.CallConsoleCommand("addcrystals 7");
		Assert.Equal("25 now", received);
	}
}
