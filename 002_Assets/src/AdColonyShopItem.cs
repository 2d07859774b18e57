public class AdColonyShopItem : ShopItem
{
    public bool available
    {
        // Availability and the shown price both come from the Coins video reward through
        // AdManager.
        get { return pellavel.ads.AdManager.IsVideoAvailable(pellavel.ads.VideoReward.Coins); }
    }

    public override dr.Money money
    {
        get { return new dr.Money(0, pellavel.ads.AdManager.GetVideoRewardAmount(pellavel.ads.VideoReward.Coins)); }
    }
}
