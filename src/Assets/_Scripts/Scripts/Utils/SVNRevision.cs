// The build writes the source revision into Revision; a local build has none.
public static class SVNRevision
{
	public const string Revision = "0";

	public static string GetRevision()
	{
		return Revision;
	}
}
