// What a level piece's side joins: a closed side or an open one.
public enum PieceConnection
{
    CLOSED,
    OPEN
}
