public interface IResetable
{
    void reset();
}
