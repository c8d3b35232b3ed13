public enum suffix
{
    welcome_offer
}
