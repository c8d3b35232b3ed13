/// <summary>
/// Two-value mode; Multiple is zero, so unset fields default to it.
/// </summary>
public enum ActivationMode
{
    Multiple,
    Single
}
