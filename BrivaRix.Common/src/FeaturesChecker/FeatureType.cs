/*
 * Identifies switchable features by explicit integer values. The values are not contiguous and do
 * not follow declaration order, so reordering members leaves every value unchanged. A new member
 * needs its own unused number. GetStatus and IsEnabled in IFeaturesChecker take these members, and
 * its change event reports them.
 */
namespace BrivaRix.Common.FeaturesChecker
{
    public enum FeatureType
    {
        TestFeature = 1,
        TutorialFeature = 5,
        Feature7 = 7,
        PayToUnlockMachine = 13,
        AccountRestoration = 17,
        PersonalOfferFeature = 20,
        SaContests = 21,
        MachineManagement = 22,
        NewRateUsTriggers = 31,
        PayToReplayBonusGame = 42,
        AutoSpin = 45,
        MegaWin = 46,
        BigWin = 53,
        FiveOfKind = 54,
        SuperBonusRespin = 55,
        HourlyAndSuperBonus = 61,
        TrButtonAnimation = 66,
        TRS = 67,
        MiniGameAfterPurchase = 72,
        GoldenRoom = 75,
        MysteryGiftGroupB = 85,
        MysteryGiftGroupC = 86,
        HouseBonus = 88,
        MarketingArea = 93,
        SpecialAssets = 109,
        Jackpot = 159,
        JackpotEligibility = 162,
        NPS = 163,
        TrsRebranding = 213,
        DOS = 300,
        DepositBox = 302,
        DoubleXpOnMaxBetIndicator = 316,
        NewPaymentPage = 319,
        HyperPowerIndicator = 330,
        BiggerAndBetterIndicators = 337,
        DownloadableAssets = 666
    }
}
