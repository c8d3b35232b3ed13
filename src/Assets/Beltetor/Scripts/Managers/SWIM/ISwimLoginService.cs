namespace Swim.Social
{
    // The service that checks the player in to a SWIM account (one per SDK).
    public interface ISwimLoginService : ISwimService
    {
    }
}
