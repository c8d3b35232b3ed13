// A player ghost that plays along in the current session.
public class SessionPlayerGhostData
{
    public string name;
    public int level;

    public SessionPlayerGhostData(string name, int level)
    {
        this.name = name;
        this.level = level;
    }
}
