// An item the player can tap; touched() tells whether the tap was taken.
public interface ITouchableItem
{
    bool touched();
}
