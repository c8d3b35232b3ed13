/// <summary>
/// Only Initial makes DefaultLoginService check whether the login's account differs from the
/// profile's.
/// </summary>
public enum LoginType
{
    Initial,
    ContinueWithRemoteProfile
}
