// Stand-in for Lunar Mobile Console's variables (LunarConsolePlugin): a named console variable that holds its value.
using System;

namespace LunarConsolePlugin
{
	[AttributeUsage(AttributeTargets.Class)]
	public class CVarContainerAttribute : Attribute { }

	public class CVar
	{
		public readonly string Name;
		public string Value;
		public CVar(string name, string defaultValue) { Name = name; Value = defaultValue; }
	}
}
