/*
 * Checks three behaviours of CrashlyticsHelper. A key set to a null value is skipped. True is
 * stored as "True". Log joins its arguments with spaces, so a null argument leaves an empty gap.
 */
using Fabric.Crashlytics;
using Xunit;

public class CrashReportTests
{
	[Fact]
	public void CrashlyticsHelperReportsKeysAndJoinedLogLines()
	{
		CrashlyticsHelper.SetKeyValue("SHOP_Initialized", true);
		CrashlyticsHelper.SetKeyValue<string>("Skipped", null);
		CrashlyticsHelper.Log("User", null, 3);

		Assert.Equal("True", Crashlytics.Keys["SHOP_Initialized"]);
		Assert.False(Crashlytics.Keys.ContainsKey("Skipped"));
		Assert.Equal("User  3", Crashlytics.Logs[Crashlytics.Logs.Count - 1]);
	}
}
