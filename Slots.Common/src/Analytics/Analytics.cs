/*
 * Wraps one IAnalyticsService behind a static singleton and turns app events into a category,
 * action, label and value. Most public methods call the private LogEvent with fixed category and
 * action strings, so the service receives those strings rather than the method names.
 * ReportUserAgent, ScreenShown and both ExceptionOccured overloads call the service's own methods
 * directly, and PaymentPageFailed does both. Numbers placed in labels are formatted with the
 * invariant culture, so the device locale cannot change them.
 */
using System;
using System.Globalization;
using Slots.Common.Payments;

namespace Slots.Common.Analytics
{
    /// <summary>
    /// The app's analytics events, sent to the platform's analytics service. Instance is null until
    /// Initialize runs.
    /// </summary>
    public class Analytics
    {
        /// <summary>
        /// Every call goes to this single sink. The constructor sets it and it is never swapped, so
        /// sending to a different service takes a new Initialize.
        /// </summary>
        private readonly IAnalyticsService _service;

        /// <summary>
        /// Private, so instances come only from Initialize.
        /// </summary>
        private Analytics(IAnalyticsService service)
        {
            _service = service;
        }

        /// <summary>
        /// Calling a member through it before Initialize throws NullReferenceException.
        /// </summary>
        public static Analytics Instance { get; private set; }

        /// <summary>
        /// Each call builds a fresh instance and replaces the previous one; code still holding the
        /// old instance keeps sending to the old service.
        /// </summary>
        public static void Initialize(IAnalyticsService service)
        {
            Instance = new Analytics(service);
        }

        /// <summary>
        /// Forwards straight to the service; nothing is built or checked here.
        /// </summary>
        public void ReportUserAgent()
        {
            _service.ReportUserAgent();
        }

        public void ScreenShown(string screen)
        {
            _service.LogScreen(screen);
        }

        /// <summary>
        /// The two overloads reach different service methods: an Exception object goes to
        /// LogException, and a bare description goes to LogError.
        /// </summary>
        public void ExceptionOccured(Exception exception)
        {
            _service.LogException(exception);
        }

        public void ExceptionOccured(string description)
        {
            _service.LogError(description);
        }

        /// <summary>
        /// Reports twice: first a Payments/PaymentPageFailed event labelled with the message, then
        /// the exception itself. A null exception throws when Message is read, before anything is
        /// sent.
        /// </summary>
        public void PaymentPageFailed(Exception exception)
        {
            LogEvent("Payments", "PaymentPageFailed", exception.Message, 0);
            _service.LogException(exception);
        }

        /// <summary>
        /// Lines and bet per line as label, the total bet as value (capped at int.MaxValue).
        /// </summary>
        public void Spin(int linesCount, int featureValue, long totalFeatureValue)
        {
            // Example: 25 lines at 100 per line give the label "25x100", and the invariant culture
            // keeps it the same on every device.
            var label = string.Format(CultureInfo.InvariantCulture, "{0}x{1}", linesCount, featureValue);
            // The total is clamped before the int cast. A total of 3,000,000,000 is sent as
            // 2,147,483,647, while 2,500 passes through as 2500.
            LogEvent("Slots", "Spin", label, (int)Math.Min(totalFeatureValue, int.MaxValue));
        }

        /// <summary>
        /// Events with nothing to measure, like this one, send an empty label and a value of 0.
        /// </summary>
        public void AppStarted()
        {
            LogEvent("Application", "Started", string.Empty, 0);
        }

        public void ClientOutOfDate()
        {
            LogEvent("Application", "ClientOutOfDate", string.Empty, 0);
        }

        public void SupportPageOpened()
        {
            LogEvent("Application", "SupportPageOpened", string.Empty, 0);
        }

        public void UserLoggedInInSettings()
        {
            LogEvent("Settings", "UserLoggedIn", string.Empty, 0);
        }

        public void UserLoggedOutInSettings()
        {
            LogEvent("Settings", "UserLoggedOut", string.Empty, 0);
        }

        public void SlotLoadingFailed()
        {
            LogEvent("Slots", "SlotLoadingFailed", string.Empty, 0);
        }

        public void BonusGameLoadingFailed()
        {
            LogEvent("Slots", "BonusGameLoadingFailed", string.Empty, 0);
        }

        public void AutoSpinsPanelIsShown()
        {
            LogEvent("AutoSpin", "PanelShown", string.Empty, 0);
        }

        /// <summary>
        /// Sends the count twice: as invariant-culture text in the label and as the int value.
        /// </summary>
        public void AutoSpinsAreChosen(long count)
        {
            LogEvent("AutoSpin", "Chosen", count.ToString(CultureInfo.InvariantCulture), (int)count);
        }

        public void AutoSpinsAreStopped()
        {
            LogEvent("AutoSpin", "Stopped", string.Empty, 0);
        }

        /// <summary>
        /// The level is likewise both the label text and the value.
        /// </summary>
        public void FreeDoubleXpReceived(int level)
        {
            LogEvent("DoubleXp", "FreeReceived", level.ToString(CultureInfo.InvariantCulture), level);
        }

        public void GoldenRoomUnlocked()
        {
            LogEvent("Lobby", "GoldenRoomUnlocked", string.Empty, 0);
        }

        public void BuyCoinsOpened()
        {
            LogEvent("BuyCoins", "Opened", string.Empty, 0);
        }

        public void BuyCoins()
        {
            LogEvent("BuyCoins", "Buy", string.Empty, 0);
        }

        /// <summary>
        /// productCost becomes the label in the invariant culture, so 4.99 stays "4.99" instead of
        /// "4,99" under a comma-decimal locale. The int cost is the value.
        /// </summary>
        public void BuyCoinsOk(double productCost, int cost)
        {
            LogEvent("BuyCoins", "Ok", productCost.ToString(CultureInfo.InvariantCulture), cost);
        }

        public void BuyCoinsCanceled()
        {
            LogEvent("BuyCoins", "Canceled", string.Empty, 0);
        }

        /// <summary>
        /// Failure events put the error's ToString text in the label and send 0 as the value.
        /// </summary>
        public void BuyCoinsFailed(PaymentError error)
        {
            LogEvent("BuyCoins", "Failed", error.ToString(), 0);
        }

        /// <summary>
        /// Here the cost already arrives as a string and becomes the label unchanged; a null one
        /// becomes empty in LogEvent.
        /// </summary>
        public void BuyCoinsRestoredOk(string cost, int value)
        {
            LogEvent("BuyCoins", "RestoredOk", cost, value);
        }

        public void BuyCoinsRestoreFailed(PaymentError error)
        {
            LogEvent("BuyCoins", "RestoreFailed", error.ToString(), 0);
        }

        public void DoubleXpOpened()
        {
            LogEvent("DoubleXp", "Opened", string.Empty, 0);
        }

        public void BuyDoubleXp()
        {
            LogEvent("DoubleXp", "Buy", string.Empty, 0);
        }

        public void BuyDoubleXpOk(double productCost, int cost)
        {
            LogEvent("DoubleXp", "Ok", productCost.ToString(CultureInfo.InvariantCulture), cost);
        }

        public void BuyDoubleXpCanceled()
        {
            LogEvent("DoubleXp", "Canceled", string.Empty, 0);
        }

        public void BuyDoubleXpFailed(PaymentError error)
        {
            LogEvent("DoubleXp", "Failed", error.ToString(), 0);
        }

        public void BuyDoubleXpRestoredOk(string cost, int value)
        {
            LogEvent("DoubleXp", "RestoredOk", cost, value);
        }

        public void BuyDoubleXpRestoreFailed(PaymentError error)
        {
            LogEvent("DoubleXp", "RestoreFailed", error.ToString(), 0);
        }

        /// <summary>
        /// The BuyMachine events use the machine name as the label instead of a price.
        /// </summary>
        public void BuyMachineOpened(string machineName)
        {
            LogEvent("BuyMachine", "Opened", machineName, 0);
        }

        public void BuyMachine(string machineName)
        {
            LogEvent("BuyMachine", "Buy", machineName, 0);
        }

        /// <summary>
        /// Of the machine events, only Ok and RestoredOk carry the cost as the value; the rest send
        /// 0.
        /// </summary>
        public void BuyMachineOk(string machineName, int cost)
        {
            LogEvent("BuyMachine", "Ok", machineName, cost);
        }

        public void BuyMachineCanceled(string machineName)
        {
            LogEvent("BuyMachine", "Canceled", machineName, 0);
        }

        public void BuyMachineFailed(PaymentError error)
        {
            LogEvent("BuyMachine", "Failed", error.ToString(), 0);
        }

        public void BuyMachineRestoredOk(string machineName, int cost)
        {
            LogEvent("BuyMachine", "RestoredOk", machineName, cost);
        }

        /// <summary>
        /// Uses the same label and value scheme as the other RestoredOk methods, under the
        /// PersonalOffer category.
        /// </summary>
        public void BuyPersonalOfferRestoredOk(string cost, int value)
        {
            LogEvent("PersonalOffer", "RestoredOk", cost, value);
        }

        public void BuyPersonalOfferRestoreFailed(PaymentError error)
        {
            LogEvent("PersonalOffer", "RestoreFailed", error.ToString(), 0);
        }

        /// <summary>
        /// The ReplayBonusGame methods mirror the BuyCoins and DoubleXp sets one for one, with the
        /// same parameters, and differ only in category.
        /// </summary>
        public void BuyReplayBonusGameOpened()
        {
            LogEvent("ReplayBonusGame", "Opened", string.Empty, 0);
        }

        public void BuyReplayBonusGame()
        {
            LogEvent("ReplayBonusGame", "Buy", string.Empty, 0);
        }

        public void BuyReplayBonusGameOk(double productCost, int cost)
        {
            LogEvent("ReplayBonusGame", "Ok", productCost.ToString(CultureInfo.InvariantCulture), cost);
        }

        public void BuyReplayBonusGameCanceled()
        {
            LogEvent("ReplayBonusGame", "Canceled", string.Empty, 0);
        }

        public void BuyReplayBonusGameFailed(PaymentError error)
        {
            LogEvent("ReplayBonusGame", "Failed", error.ToString(), 0);
        }

        public void BuyReplayBonusGameRestoredOk(string cost, int value)
        {
            LogEvent("ReplayBonusGame", "RestoredOk", cost, value);
        }

        public void BuyReplayBonusGameRestoreFailed(PaymentError error)
        {
            LogEvent("ReplayBonusGame", "RestoreFailed", error.ToString(), 0);
        }

        /// <summary>
        /// The free-form payment details go into the label as given; these Payments events carry no
        /// value.
        /// </summary>
        public void PaymentError(string paymentInfo)
        {
            LogEvent("Payments", "Error", paymentInfo, 0);
        }

        public void PaymentRestoreError(string paymentInfo)
        {
            LogEvent("Payments", "RestoreError", paymentInfo, 0);
        }

        /// <summary>
        /// A collect and its failure are separate actions, not one action with a success label; the
        /// super bonus events follow the same split.
        /// </summary>
        public void DailyBonusCollected()
        {
            LogEvent("DailyBonus", "Collected", string.Empty, 0);
        }

        public void DailyBonusCollectFailed()
        {
            LogEvent("DailyBonus", "CollectFailed", string.Empty, 0);
        }

        public void DailyBonusFriendsCalc()
        {
            LogEvent("DailyBonus", "FriendsCalc", string.Empty, 0);
        }

        public void DailyBonusFriendsCalcFailed()
        {
            LogEvent("DailyBonus", "FriendsCalcFailed", string.Empty, 0);
        }

        public void SuperBonusCollected()
        {
            LogEvent("SuperBonus", "Collected", string.Empty, 0);
        }

        public void SuperBonusCollectFailed()
        {
            LogEvent("SuperBonus", "CollectFailed", string.Empty, 0);
        }

        /// <summary>
        /// The SBR_ methods all log under SuperBonus. Their action strings are fixed here and do
        /// not always match the method name: SBR_RespinBonusAfterPurchase_Screen sends
        /// "RespinAfterPurchaseScreen".
        /// </summary>
        public void SBR_RespinWindow()
        {
            LogEvent("SuperBonus", "RespinWindow", string.Empty, 0);
        }

        public void SBR_SpinAgain()
        {
            LogEvent("SuperBonus", "SpinAgain", string.Empty, 0);
        }

        public void SBR_CloseWindow()
        {
            LogEvent("SuperBonus", "CloseWindow", string.Empty, 0);
        }

        public void SBR_BuyDialog_Buy()
        {
            LogEvent("SuperBonus", "BuyDialogBuy", string.Empty, 0);
        }

        public void SBR_BuyDialogCancel()
        {
            LogEvent("SuperBonus", "BuyDialogCancel", string.Empty, 0);
        }

        public void SBR_RespinPayment_Successful()
        {
            LogEvent("SuperBonus", "RespinPaymentSuccessful", string.Empty, 0);
        }

        public void SBR_RespinPayment_Failed()
        {
            LogEvent("SuperBonus", "RespinPaymentFailed", string.Empty, 0);
        }

        public void SBR_RespinBonusAfterPurchase_Screen()
        {
            LogEvent("SuperBonus", "RespinAfterPurchaseScreen", string.Empty, 0);
        }

        public void SBR_RespinBonusAfterPurchase_SpinNow()
        {
            LogEvent("SuperBonus", "RespinAfterPurchaseSpinNow", string.Empty, 0);
        }

        public void SBR_RespinBonusAfterPurchase_Collected()
        {
            LogEvent("SuperBonus", "RespinAfterPurchaseCollected", string.Empty, 0);
        }

        public void SBR_AreYouSurePopup()
        {
            LogEvent("SuperBonus", "AreYouSurePopup", string.Empty, 0);
        }

        public void SBR_AreYouSurePopup_SpinNow()
        {
            LogEvent("SuperBonus", "AreYouSurePopupSpinNow", string.Empty, 0);
        }

        public void SBR_AreYouSurePopup_Close()
        {
            LogEvent("SuperBonus", "AreYouSurePopupClose", string.Empty, 0);
        }

        /// <summary>
        /// Gift sending, collecting and compensation each log an attempt action plus separate Ok
        /// and failure actions.
        /// </summary>
        public void GiftSend()
        {
            LogEvent("Gifts", "Send", string.Empty, 0);
        }

        public void GiftSendOk()
        {
            LogEvent("Gifts", "SendOk", string.Empty, 0);
        }

        public void GiftSendFailed()
        {
            LogEvent("Gifts", "SendFailed", string.Empty, 0);
        }

        public void CollectGift()
        {
            LogEvent("Gifts", "Collect", string.Empty, 0);
        }

        public void CollectGiftOk()
        {
            LogEvent("Gifts", "CollectOk", string.Empty, 0);
        }

        public void CollectGiftFailed()
        {
            LogEvent("Gifts", "CollectFailed", string.Empty, 0);
        }

        public void CollectCompensation()
        {
            LogEvent("Gifts", "CollectCompensation", string.Empty, 0);
        }

        public void CollectCompensationOk()
        {
            LogEvent("Gifts", "CollectCompensationOk", string.Empty, 0);
        }

        public void CollectCompensationFail()
        {
            LogEvent("Gifts", "CollectCompensationFail", string.Empty, 0);
        }

        /// <summary>
        /// The place string becomes the label as given; a null place becomes an empty label.
        /// </summary>
        public void FbFriendsUpsellShown(string place)
        {
            LogEvent("Facebook", "FriendsUpsellShown", place, 0);
        }

        public void FbFriendsUpsellGranted()
        {
            LogEvent("Facebook", "FriendsUpsellGranted", string.Empty, 0);
        }

        /// <summary>
        /// The friend count is both the label and the value, for shown and invited alike.
        /// </summary>
        public void FbInviteFriendsShown(int count)
        {
            LogEvent("Facebook", "InviteFriendsShown", count.ToString(CultureInfo.InvariantCulture), count);
        }

        public void FbInviteFriendsInvited(int count)
        {
            LogEvent("Facebook", "InviteFriendsInvited", count.ToString(CultureInfo.InvariantCulture), count);
        }

        /// <summary>
        /// Each button of the rate-us popup logs its own action under the RateUs category.
        /// </summary>
        public void RateUsPopupShown()
        {
            LogEvent("RateUs", "PopupShown", string.Empty, 0);
        }

        public void RateUsPopupRateClicked()
        {
            LogEvent("RateUs", "RateClicked", string.Empty, 0);
        }

        public void RateUsPopupLaterClicked()
        {
            LogEvent("RateUs", "LaterClicked", string.Empty, 0);
        }

        public void RateUsPopupNoThanksClicked()
        {
            LogEvent("RateUs", "NoThanksClicked", string.Empty, 0);
        }

        /// <summary>
        /// Wraps category and action in an AnalyticsEvent and passes the label and value on to the
        /// service.
        /// </summary>
        private void LogEvent(string category, string action, string label, int value)
        {
            // A null label is replaced with an empty string here, so callers such as
            // BuyMachineOpened may pass a null name.
            _service.LogEvent(new AnalyticsEvent(category, action), label ?? string.Empty, value);
        }
    }
}
