/*
 * Declares the ConsoleCommand console variable, empty by default.
 */
using LunarConsolePlugin;
using System;

[CVarContainer]
public static class Variables
{
    public static readonly CVar ConsoleCommand = new CVar("ConsoleCommand", String.Empty);
}
