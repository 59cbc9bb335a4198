/*
 * Buys coins and products through the app's payment facade and its helpers, resolved from the
 * Static container of the app AppFixture started. Each outcome's PaymentStatusV2 is checked
 * against a StandInServer started for each test with a new player. The billing service answers
 * unpaid unless a test sets its Pays flag, and every test that sets it resets it in a finally
 * block so later tests in the shared collection see unpaid buys again. Fake<T> proxies replace the
 * store, screen factory and view context where a test needs fixed answers or must record which
 * screen was asked for. Mini games after purchase and personal offers are read back through the
 * lobby service, the session and the services' events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common;
using BrivaRix.Common.Bonuses;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Payment;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Stages;
using Slots.Android.Payments;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Events;
using Slots.Common.Exceptions;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Bonus.MGAP;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Payments;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// Purchases and personal offers as the started app's container wires them, against the game
    /// server stand-in.
    /// </summary>
    [Collection("App")]
    public class PurchaseAndOfferTests
    {
        /// <summary>
        /// The fixture parameter only makes xunit start the shared app before these tests; nothing
        /// is kept from it.
        /// </summary>
        public PurchaseAndOfferTests(AppFixture app)
        {
        }

        [Fact]
        public async Task AnUnpaidCoinPurchaseIsReadAsCancelledByEachBuyer()
        {
            using (var server = new StandInServer())
            {
                // A new guid logs in a new player, so no purchase from another test is on this
                // account.
                await server.LogIn(Guid.NewGuid().ToString());

                // The store stand-in answers unpaid, as when the buyer backs out.
                var payment = await Static.Get<IPaymentFacade>().Buy(ProductType.Coins, new CoinsCurrencyInfo { cost = 1.99, quantity = 19900, quantityWithDiscount = 19900 },
                    TransactionSource.ClassicRoom, PaymentType.IAP, null);

                // The names BuyCoinsSubStage, BuyMachineSubStage, PayToReplaySubStage and DosBuyState read.
                Assert.Equal(PaymentStatusV2.PurchaseCanceled, payment.Status);
                // These asserts and the one above pass together only if these status names share
                // one value. That way each buyer's own name check reads the same unpaid answer.
                Assert.Equal(PaymentStatusV2.USER_CANCEL, payment.Status);
                Assert.Equal(PaymentStatusV2.DeferredByUser, payment.Status);
                Assert.NotEqual(PaymentStatusV2.Error, payment.Status);

                // A product the store already holds: BuyMachineSubStage reads it as bought, and the
                // purchase's status step has no error to show.
                var store = Fake<IPurchaseService>.Of((method, args) => method.Name == "IsInitialized" || method.Name == "IsPurchased" ? (object)true : null);
                // The fake store answers true for IsInitialized and IsPurchased and the default
                // for every other call. The remaining services are left null, so Buy must report
                // the product as held from the store's answers alone.
                var owned = await new PaymentServiceOps(Static.Get<ILobbyService>(), null, null, store, null, null, null).Buy(new PaymentInfo(), null);
                Assert.Equal(PaymentStatusV2.ALREADY_PURCHASED, owned.Status);
                // With null screens and view context, the status step must finish for
                // ALREADY_PURCHASED without asking for a screen.
                await new PurchaseFinalProcessor(null, Static.Get<GameSession>(), null, null).ProcessPaymentStatus(null, owned);
            }
        }

        [Fact]
        public async Task APaidPurchaseIsCreditedWithItsMiniGameOnceAndAReusedOrBogusReceiptFails()
        {
            using (var server = new StandInServer())
            {
                // The session is kept to read the coin balance before and after the paid buy.
                var session = await server.LogIn(Guid.NewGuid().ToString());
                await Static.Get<FeaturesChecker>().LoadFeatureStatuses();
                var mgap = Static.Get<MgapBonus>();
                var lobby = Static.Get<LobbyService>();
                await lobby.GetUserInfoAsync();
                var payments = Static.Get<IPaymentFacade>();
                // The first coin pack the IAP payment page lists, a product the server sells,
                // unlike the pack bought further down.
                var pack = (await payments.GetPaymentPage(PaymentType.IAP, null, CancellationToken.None)).GetCurrencyInfos<CoinsCurrencyInfo>()[0];
                var billing = (PlayBillingService)Static.Get<IPlayBillingService>();
                // Makes the billing service answer paid; the finally block turns this back off for
                // the collection's later tests.
                billing.Pays = true;
                try
                {
                    var coins = session.CurrentCoins;
                    var payment = await payments.Buy(ProductType.Coins, pack, TransactionSource.ClassicRoom, PaymentType.IAP, null);
                    Assert.Equal(PaymentStatusV2.Completed, payment.Status);
                    // The balance grows by the pack's discounted quantity: a pack of 19900 takes a
                    // balance of 1000 to 20900.
                    Assert.Equal(coins + (long)pack.quantityWithDiscount, session.CurrentCoins);

                    // Its mini game after purchase: queued from the user info, collected once.
                    await Static.Get<Dispatch>().ToGameThreadAsync(() => { });
                    Assert.True(await mgap.IsBonusAvailable);
                    // The purchase must have queued exactly one mini game transaction on the
                    // server.
                    var transaction = Assert.Single((await lobby.GetMgapStatusAsync()).mgapInfo.transactions);
                    var won = await lobby.CollectMGapAsync(transaction);
                    Assert.True(won.rewards[won.winRewardIndex].coinsAmount > 0);
                    // Collecting the same transaction a second time is refused with an
                    // ApiRequestException.
                    await Assert.ThrowsAsync<ApiRequestException>(() => lobby.CollectMGapAsync(transaction));

                    // The receipt sent again, and a paid product that no page sells, are refused; the
                    // latter is shown as a failed purchase.
                    Assert.False(await Static.Get<IPurchaseValidator>().Validate(payment, Static.Get<IPurchaseService>().GetVerificationData(payment)));
                    // A price and quantity that no payment page lists, bought while the store
                    // still answers paid.
                    var bogus = await payments.Buy(ProductType.Coins, new CoinsCurrencyInfo { cost = 0.01, quantity = 1000000, quantityWithDiscount = 1000000 },
                        TransactionSource.ClassicRoom, PaymentType.IAP, null);
                    Assert.Equal(PaymentStatusV2.Failed, bogus.Status);
                    // Records the name of the last screen factory method called. It starts empty,
                    // so a step that asks for no screen fails the assert.
                    var shown = string.Empty;
                    var screens = Fake<IScreenFactory>.Of((method, args) =>
                    {
                        shown = method.Name;
                        return null;
                    });
                    // The view context fake answers every call with null or a default.
                    await new PurchaseFinalProcessor(screens, session, null, null).ProcessPaymentStatus(Fake<IViewContext>.Of((method, args) => null), bogus);
                    Assert.Equal("PurchaseFailedPopup", shown);
                }
                finally
                {
                    // Runs even when an assert fails, so later buys in the collection are unpaid
                    // again.
                    billing.Pays = false;
                }
            }
        }

        [Fact]
        public async Task ACollectedMiniGameAfterPurchaseGivesAResult()
        {
            using (var server = new StandInServer())
            {
                await server.LogIn(Guid.NewGuid().ToString());
                await Static.Get<FeaturesChecker>().LoadFeatureStatuses();
                var mgap = Static.Get<MgapBonus>();
                // The purchase event is handed to the bonus directly, with a made-up transaction,
                // instead of buying anything.
                mgap.Handle(new CoinsPurchasedEvent(new MgapInfo { transactions = new List<int> { 4242 } }));
                // IsBonusAvailable is awaited and turns true from that event alone.
                Assert.True(await mgap.IsBonusAvailable);

                // Asked for by a stage that is no longer the current one: nothing is played, a result is given.
                Assert.NotNull(await mgap.TryCollect<StageResultWithException>(null));
                mgap.Handle(new GameLaunchEvent());
            }
        }

        [Fact]
        public async Task AReceiptIsAcceptedOnlyForTheProductItNames()
        {
            using (var server = new StandInServer())
            {
                var session = await server.LogIn(Guid.NewGuid().ToString());
                var payments = Static.Get<IPaymentFacade>();
                // The page must list at least two coin packs, since both the first and second are
                // bought.
                var packs = (await payments.GetPaymentPage(PaymentType.IAP, null, CancellationToken.None)).GetCurrencyInfos<CoinsCurrencyInfo>();
                // Unpaid buys, for the product names the app gives two packs.
                var first = await payments.Buy(ProductType.Coins, packs[0], TransactionSource.ClassicRoom, PaymentType.IAP, null);
                // Both buys are unpaid. Each keeps the product name the app gave its pack, and the
                // receipts below are checked against those names.
                var second = await payments.Buy(ProductType.Coins, packs[1], TransactionSource.ClassicRoom, PaymentType.IAP, null);
                // The store's purchase of the first pack, not yet sent: its data is refused as the
                // second pack's receipt, as is a text that is no receipt, and accepted for its own.
                var billing = (PlayBillingService)Static.Get<IPlayBillingService>();
                billing.Pays = true;
                // Paid only for this one store purchase of the first pack's product, then switched
                // back, so no other call in this test is paid.
                var purchase = (await billing.PurchaseProduct(first.ProductName, "1")).Purchase;
                billing.Pays = false;
                try
                {
                    var validator = Static.Get<IPurchaseValidator>();
                    var store = Static.Get<IPurchaseService>();
                    second.PurchaseData = purchase.PurchaseData;
                    // GetVerificationData is read again after each change of PurchaseData, so each
                    // validation sees the data just set.
                    Assert.False(await validator.Validate(second, store.GetVerificationData(second)));
                    second.PurchaseData = "not-a-receipt";
                    Assert.False(await validator.Validate(second, store.GetVerificationData(second)));
                    var lobby = Static.Get<LobbyService>();
                    // The balance is read fresh just before the valid receipt, because accepting
                    // it credits the account on the server.
                    await lobby.GetUserInfoAsync();
                    var coins = session.CurrentCoins;
                    first.PurchaseData = purchase.PurchaseData;
                    Assert.True(await validator.Validate(first, store.GetVerificationData(first)));
                    // Reloads the user info so the session shows the credit. It must be exactly
                    // one first-pack quantity, so the refused receipts added nothing.
                    await lobby.GetUserInfoAsync();
                    Assert.Equal(coins + (long)packs[0].quantityWithDiscount, session.CurrentCoins);
                }
                finally
                {
                    // Consumes the store purchase whether or not the asserts passed, so it is not
                    // left held for later tests.
                    await billing.ConsumePurchase(purchase);
                }
            }
        }

        [Fact]
        public async Task ABuyWithNoOfferFails()
        {
            using (var server = new StandInServer())
            {
                await server.LogIn(Guid.NewGuid().ToString());

                // As PayToReplaySubStage buys when its payment page has no pay-to-replay offer.
                var payment = await Static.Get<IPaymentFacade>().Buy(ProductType.Payment, null, TransactionSource.PaymentPopup, PaymentType.BonusPurchase, null);

                // A failure the buyers' popup step (BuyProductStageHelper) shows as a failed purchase.
                Assert.Equal(PaymentStatusV2.Failed, payment.Status);
                // Besides the Failed status, the error names the cause: a buy with no currency
                // info gives InvalidCurrency.
                Assert.Equal(PaymentError.InvalidCurrency, payment.Error);
            }
        }

        [Fact]
        public async Task ReloadLoadsThePlayersOfferFromTheServer()
        {
            using (var server = new StandInServer())
            {
                var session = await server.LogIn(Guid.NewGuid().ToString());
                // The offers service is shared, so the listener below is removed in a finally
                // block.
                var offers = Static.Get<PersonalOffersService>();
                ActiveOfferChangedEvent changed = null;
                Func<ActiveOfferChangedEvent, Task> listener = e =>
                {
                    changed = e;
                    return Task.CompletedTask;
                };
                offers.ActiveOfferChanged += listener;
                try
                {
                    // Reload fetches the player's offer and raises ActiveOfferChanged while the
                    // listener is attached.
                    await offers.Reload();
                }
                finally
                {
                    offers.ActiveOfferChanged -= listener;
                }

                // What PersonalOfferPopup shows and the top panel's sale countdown reads.
                var offer = offers.ActiveGameOffer;
                // The offer from the server must sell coins for a price and end in the future.
                Assert.True(offer.coins > 0 && offer.cost > 0 && offer.endTime > DateTime.Now);
                // Reload also copies the offer's end time into the session.
                Assert.Equal(offer.endTime, session.PersonalOfferEndTime);
                // The event carries the same offer instance the service now holds.
                Assert.Same(offer, changed.GameOffer);
            }
        }
    }
}
