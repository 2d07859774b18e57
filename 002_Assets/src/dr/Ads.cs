/*
 * Three string constants for the reward names coins, energy and supplies.
 */
using pellavel.ads;
namespace dr
{
    public static class Ads
    {
        public const string coins = "Coins";
        public const string energy = "Energy";
        public const string supplies = "Supplies";
    }
}
