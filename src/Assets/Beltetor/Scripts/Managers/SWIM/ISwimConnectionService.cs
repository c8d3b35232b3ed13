namespace Swim.Social
{
    // The service that connects the SocialSDK to the SWIM server (one per SDK).
    public interface ISwimConnectionService : ISwimService
    {
    }
}
