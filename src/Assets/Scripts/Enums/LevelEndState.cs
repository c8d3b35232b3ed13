/// <summary>
/// How a level ended: success, failure or cancelled.
/// </summary>
public enum LevelEndState
{
    STATE_SUCCESS,
    STATE_FAILED,
    STATE_CANCELLED
}
