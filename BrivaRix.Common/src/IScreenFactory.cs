/*
 * Declares the factory through which callers obtain the lobby's and slot games' popups, screens
 * and panels. Most members return a task of the concrete view type, so the caller awaits creation.
 * The bottom, top and contest panels, the lobby and login screens, the server selector and the
 * game icon factory are returned directly. Lifecycle members sit alongside these: Initialize and
 * Dispose, preloading of the lobby and daily bonus, and release of the daily bonus screen. Many
 * members return the shared GenericPopup type, so the returned type alone does not tell which
 * popup was requested.
 */
using System.Threading.Tasks;

using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Contests;
using BrivaRix.Common.Screens.DailyBonus;
using BrivaRix.Common.Screens.DOS;
using BrivaRix.Common.Screens.Jackpot;
using BrivaRix.Common.Screens.MGAP;
using BrivaRix.Common.Screens.SuperBonus;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Screens.Popups.AccountRestore;
using BrivaRix.Common.Screens.Popups.Contests;
using BrivaRix.Common.Screens.Popups.FacebookReward;
using BrivaRix.Common.Screens.Popups.Friends;
using BrivaRix.Common.Screens.Popups.Gift;
using BrivaRix.Common.Screens.Popups.LevelUp;
using BrivaRix.Common.Screens.Popups.Merge;
using BrivaRix.Common.Screens.Popups.MysteryGift;
using BrivaRix.Common.Screens.Popups.ServerSelection;
using BrivaRix.Common.Screens.Popups.SuperBonus;
using BrivaRix.Common.Screens.Popups.TotalRewardSocial;
using BrivaRix.Common.Screens.DepositBox;

using Evtero.Content;

using Slots.Common.Lobby.Model.Gifts;

using Slots.Common.Lobby.Model.Payments;

using BrivaRix.Common.Screens.Lobby;

namespace BrivaRix.Common
{
    using System.Collections.Generic;
    using BrivaRix.Common.Managers.TotalRewardSocial;

    public interface IScreenFactory
    {
        Task<AboutPopup> AboutPopup();

        Task<GenericPopup> AccountRestoredOnAnotherDevicePopup();

        Task<AccountRestorePopup> AccountRestorePopup();

        Task<GenericPopup> AccountSuccessfullyRestoredPopup();

        Task<GenericPopup> AllFriendsAreInGamePopup();

        Task<AppForceUpdatePopup> AppForceUpdatePopup();

        Task<AppSoftUpdatePopup> AppSoftUpdatePopup();

        Task<BeSocialPopup> BeSocialPopup();

        Task<BigWinPopup> BigWinPopup();

        /// <summary>
        /// Like the slot-game popups further down, this one takes its IContentManager from the
        /// caller instead of from the factory.
        /// </summary>
        Task<BonusRecoveryPopup> BonusRecoveryPopup(IContentManager contentManager);

        IBottomPanel BottomPanel();

        /// <summary>
        /// Older buy-coins variant, taking a List; NewBuyCoinsPopup takes an IList plus a
        /// newTrsView flag, and the caller picks which one to call.
        /// </summary>
        Task<BuyCoinsPopup> BuyCoinsPopup(ITrsController trsController, List<CoinsCurrencyInfo> currencyInfos, int userLevel, double trsMultiplier, bool mgapEnabled);

        Task<NewBuyCoinsPopup> NewBuyCoinsPopup(ITrsController trsController, IList<CoinsCurrencyInfo> currencyInfos, int userLevel, double trsMultiplier, bool mgapEnabled, bool newTrsView);

        Task<BuyDoubleXpPopup> BuyDoubleXpPopup();

        Task<BuyMachinePopup> BuyMachinePopup(int gameSubTypeId);

        Task<BuyPayToReplayPopup> BuyPayToReplayPopup();

        /// <summary>
        /// A property of task type, so each read hands back a task to await; MergeNewUserPopup and
        /// MergeOldUserPopup work the same way.
        /// </summary>
        Task<CallToRatePopup> CallToRatePopup { get; }

        Task<GenericPopup> CannotRemoveMachinePopup(string gameName);

        Task<GenericPopup> ClipboardSuccessPopup();

        Task<ContestEnterForSaUserPopup> ContestEnterForSaUserPopup();

        Task<ContestEnterPopup> ContestEnterPopup(bool hideLine3);

        Task<ContestFinishedPopup> ContestFinishedPopup();

        Task<ContestFinishedWinPopup> ContestFinishedWinPopup();

        ContestPanel ContestPanel(IContestPanelEventHandler eventHandler);

        Task<ContestWelcomePopup> ContestWelcomePopup();

        Task<CouponCollectionPopup> CouponCollectionPopup();

        Task<DailyBonusScreen> DailyBonus();

        /// <summary>
        /// errorTitle is optional and can be left out.
        /// </summary>
        Task<GenericPopup> DeeplinkBonusErrorPopup(string errorText, string errorTitle = "");

        /// <summary>
        /// The amount is a long and goes with the coupon type of the bonus.
        /// </summary>
        Task<GenericPopup> DeeplinkBonusPopup(long amount, CouponType couponType);

        /// <summary>
        /// IScreenFactory does not extend IDisposable, so a using statement will not accept a
        /// variable of this type; the owner calls Dispose directly.
        /// </summary>
        void Dispose();

        Task<DoubleXpEndPopup> DoubleXpEndPopup();

        Task<GenericPopup> DownloadOnMeteredConnection();

        Task<EndFreeSpinsPopup> EndFreeSpinsPopup(IContentManager contentManager);

        /// <summary>
        /// Overload of the one above that also takes a scene string.
        /// </summary>
        Task<EndFreeSpinsPopup> EndFreeSpinsPopup(IContentManager contentManager, string scene);
        
        Task<IsSharingFreeSpinsPopup> IsSharingFreeSpinsPopup();

        Task<EndScatterPopup> EndScatterPopup(IContentManager contentManager);

        Task<EndProgressBonusPopup> EndProgressBonusPopup(IContentManager contentManager);

        Task<StartSlotPopup> StartSlotPopup(IContentManager contentManager, string scenePath);

        Task<EnterCodePopup> EnterCodePopup();

        Task<GenericPopup> ExitPopup();

        Task<FacebookRewardPopup> FacebookRewardPopup();
        
        Task<FiveOfKind> FiveOfKindePopup();

        Task<FreeDoubleXpPopup> FreeDoubleXpPopup();

        Task<FriendsPickerPopup> FriendsPickerPopup();

        Task<FriendsPopup> FriendsPopup();

        IGameIconFactory GetGameIconFactory();

        Task<GenericPopup> GetGenericPopup();

        Task<MysteryGiftPopup> GetMysteryGiftPopup();

        /// <summary>
        /// Generic creation for any type derived from UniversalSimplePopup; the caller names the
        /// concrete type, as in GetSimplePopup&lt;SomePopup&gt;().
        /// </summary>
        Task<T> GetSimplePopup<T>() where T : UniversalSimplePopup;

        Task<GiftSocialPopup> GiftBeSocialPopup();

        Task<GiftFreeSpinsPopup> GiftFreeSpinsPopup();

        Task<GiftPopup> GiftPopup();

        Task<GenericPopup> GiftsAreSentToAllFriendsPopup();

        Task<GoldenRoomUnlockedPopup> GoldenRoomUnlockedPopup();

        /// <summary>
        /// Lifecycle entry point, declared here next to Dispose.
        /// </summary>
        void Initialize();

        Task<InsufficientFundsPopup> InsufficientFundsPopup();

        Task<KeepFavoriteGamesPopup> KeepFavoriteGamesPopup();

        ILobbyScreen LobbyScreen();
        
        LoginScreen LoginScreen();

        Task<LogoutPopup> LogoutPopup();

        Task<MachineDownloadingPopup> MachineDownloadingPopup();

        Task<MachineDownloadPopup> MachineDownloadPopup();

        Task<MachineManagementInfoPopup> MachineManagementInfoPopup();

        Task<MachinePurchasedPopup> MachinePurchasedPopup();

        Task<MachineRemovePopup> MachineRemovePopup();

        Task<MaintenanceModePopup> MaintenanceModePopup();

        Task<MegaWinPopup> MegaWinPopup();

        Task<GenericPopup> MergeLimitReachedPopup();

        Task<MergeNewUserPopup> MergeNewUserPopup { get; }

        Task<MergeOldUserPopup> MergeOldUserPopup { get; }

        Task<GenericPopup> MGAPDuringBonusGame();

        Task<MGAPScreen> MGAPScreen();

        Task<MysteryBoxNotification> MysteryBox();

        Task<NewMachineUnlockedPopup> NewGameUnlockedPopup();

        Task<NewLevelUpPopup> NewLevelUpPopup();

        Task<NKindeInRowPopup> NKindeInRowPopup(IContentManager contentManager, string scenePath);

        /// <summary>
        /// canRetry defaults to true when the caller leaves it out.
        /// </summary>
        Task<GenericPopup> NoInternetConnectionPopup(bool canRetry = true);

        Task<GenericPopup> NotEnoughStoragePopup();

        Task<GenericPopup> OfferIsNotValidRightNow();

        Task<OutOfCoinsPopup> OutOfCoinsPopup();

        Task<Paytable> Paytable(IContentManager contentManager);

        Task<Paytable> PaytableWithPromo(IContentManager contentManager, string scenePath);
        
        Task<RandomMultiplierPromoWinPopup> RandomMultiplierPromoWinPopup(IContentManager contentManager, string scenePath);

        Task<PersonalOfferPopup> PersonalOfferPopup();

        Task<GenericPopup> PlayingAroundPopup();

        Task<GenericPopup> PPUpgradedPopup();

        /// <summary>
        /// Synchronous preparation for DailyBonus; ReleaseDailyBonusScreen is its counterpart.
        /// </summary>
        void PreInitDailyBonus();

        /// <summary>
        /// Synchronous preparation for the lobby, which LobbyScreen then returns without a task.
        /// </summary>
        void PreLoadLobbyScreen();

        Task<GenericPopup> PurchaseFailedPopup();

        Task<GenericPopup> PurchaseInProgressPopup();

        Task<GenericPopup> PurchaseRestoredPopup();

        /// <summary>
        /// Differs from PurchaseSuccessfulPopup below by one letter and returns
        /// PurchaseSuccessfullPopup, not GenericPopup; check which one a call site needs.
        /// </summary>
        Task<PurchaseSuccessfullPopup> PurchaseSuccessfullPopup();

        Task<GenericPopup> PurchaseSuccessfulPopup();

        void ReleaseDailyBonusScreen();

        Task<GenericPopup> RestorationTokenExpired();

        Task<GenericPopup> RestorationTokenSameDevice();

        Task<GenericPopup> RestorationTokenWasAlreadyUsed();

        ServerSelectorPopup ServerSelectorPopup();

        Task<ServicePopup> ServicePopup();

        Task<GenericPopup> SessionExpiredPopup();

        Task<SettingsPopup> SettingsPopup();

        /// <summary>
        /// Despite the name, this returns a ReconnectPopup.
        /// </summary>
        Task<ReconnectPopup> SomethingWentWrong();

        Task<StartFreeSpinsPopup> StartFreeSpinsPopup(IContentManager contentManager, string scene);
        
        Task<StartReSpinPopup> StartReSpinsPopup(IContentManager contentManager, string scene);

        Task<ISuperBonusScreen> SuperBonus();

        Task<SuperBonusInfoPopup> SuperBonusInfoPopup();
        
        Task<TokenSentPopup> TokenSentPopup();

        TopPanel TopPanel();

        /// <summary>
        /// The returned type is TrsFirstSessionWelcomePopup, although the name says existing user.
        /// </summary>
        Task<TrsFirstSessionWelcomePopup> TotalRewardForExistingUserWelcomePopup();

        Task<TrsSecondSessionWelcomePopup> TotalRewardForNewUserSecondSessionWelcomePopup();

        Task<TrsNewUserWelcomePopup> TrsNewUserWelcomePopup();
        
        Task<TrsNewUserWithBonusWelcomePopup> TotalRewardForNewUserWelcomeWithBonusPopup();

        Task<TotalRewardPopup> TotalRewardPopup();

        void UpdateGameIconFactory();

        Task<GenericPopup> UpdateGooglePlayStorePopup();

        Task<GenericPopup> UpdateIsRecommendedPopup();

        Task<GenericPopup> UpdateIsRequiredPopup();

        Task<GenericPopup> UpdateToPlay();

        Task<WelcomePopup> WelcomePopup();

        Task<EligibilityScreen> EligibilityScreen();

        Task<JackpotTopPanel> JackpotTopPanel();

        /// <summary>
        /// Named as a screen but returns JackpotInfoPopup.
        /// </summary>
        Task<JackpotInfoPopup> JackpotInfoScreen();

        Task<CompensationMinigameScreen> CompensationMinigameScreen();

        Task<JackpotMinigameScreen> JackpotMinigameScreen();

        Task<DosScreen> DOSScreen();

        Task<WhyPopup> WhyPopup();

        /// <summary>
        /// The caller passes both maxWin and sbrPrice as doubles.
        /// </summary>
        Task<AreYouSurePopup> SbrAreYouSurePopup(double maxWin, double sbrPrice);

        Task<TryAgainPopup> SbrTryAgainPopup();

        Task<DosTryAgainPopup> DosTryAgainPopup();

        Task<DosTransactionPopup> DosTransactionPopup();

        Task<DepositBoxScreen> DepositBoxScreen();

        Task<DepositBoxVideoScreen> DepositBoxVideoScreen();
    }
}
