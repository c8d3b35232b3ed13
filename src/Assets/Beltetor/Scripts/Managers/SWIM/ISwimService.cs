namespace Swim.Social
{
    // A service that the SocialSDK attaches and starts with itself.
    public interface ISwimService
    {
        void Initialize(SocialSDK SDK);
    }
}
