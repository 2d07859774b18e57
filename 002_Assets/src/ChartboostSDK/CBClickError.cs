/*
 * Click failure reasons, with each value fixed explicitly from zero to three.
 */
namespace ChartboostSDK
{
    public enum CBClickError
    {
        UriInvalid = 0,
        UriUnrecognized = 1,
        AgeGateFailure = 2,
        Internal = 3,
    }
}
