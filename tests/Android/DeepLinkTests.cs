/*
 * Drives the app through its Android entry points. A view intent carrying a link is handed to the
 * launcher activity and must reach the deeplinking service's queue. The reward widget controller
 * is initialized and followed through its status updates against a StandInServer started for each
 * test. Both classes depend on process-wide state, the app's Static container and
 * Application.Context, so their collections switch off parallel runs. The reward tests take the
 * AppFixture, whose constructor returns only once the game has initialized, and they post
 * Initialize to the game thread through Dispatch.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AppTests;
using BrivaRix.Android;
using BrivaRix.Android.Activities;
using BrivaRix.Common;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers.TotalRewardSocial;
using Core;
using Slots.Common;
using Slots.Common.Lobby;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Xunit;

namespace AndroidTests
{
    /// <summary>
    /// The launcher activity's early start (its logs, crash handling) is the process's; these tests
    /// run alone, after the others.
    /// </summary>
    [CollectionDefinition("Launcher activity", DisableParallelization = true)]
    public class LauncherActivityCollection
    {
    }

    /// <summary>
    /// The app the host starts, for tests that need it as the process's one application (the app reads
    /// Application.Context): run alone, after the others, whose rigs make applications of their own.
    /// </summary>
    [CollectionDefinition("Started app, alone", DisableParallelization = true)]
    public class StartedAppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>
    /// Joins the collection defined above, so the launcher activity's start never runs beside other
    /// tests.
    /// </summary>
    [Collection("Launcher activity")]
    public class DeepLinkTests
    {
        [Fact]
        public void ALinkTheAppIsOpenedWithIsQueuedForTheGame()
        {
            // Passing MainApplication makes the rig's application the app's own class rather than
            // a plain Application. The using block deletes the rig's data folder only after the
            // activity is destroyed below.
            using (var rig = new AndroidRig(typeof(MainApplication)))
            {
                // A separate Instrumentation from the rig's own; it creates and drives only the
                // launcher activity.
                var instrumentation = new Instrumentation();
                // A view intent with the browsable and default categories, as a link opened from
                // outside arrives. Its coupon_token value tok-7 is what the queued item must
                // carry.
                var link = new Intent(Intent.ActionView, Android.Net.Uri.Parse("wildluckcasino://gift?coupon_token=tok-7"))
                    .AddCategory(Intent.CategoryBrowsable).AddCategory(Intent.CategoryDefault);
                var activity = instrumentation.NewActivity(typeof(AndroidMainGoogleActivity), rig.Context, rig.Application, link);

                // Called with no saved state, as on a fresh launch. The link must be queued by
                // this call for the wait below to succeed.
                instrumentation.CallActivityOnCreate(activity, null);

                var queued = new TaskCompletionSource<DeepLinkItem>();
                // The handler may be called more than once, so TrySetResult keeps only the first
                // item. Each item is answered at once with a completed true task.
                Static.DeeplinkingService.ProcessLinks(item =>
                {
                    queued.TrySetResult(item);
                    return Task.FromResult(true);
                });
                // Gives the queueing five seconds; a false Wait fails the test instead of blocking
                // it.
                Assert.True(queued.Task.Wait(5000));
                // Assert.IsType both checks that the item is a gift link and returns it typed, so
                // its Token can be compared.
                Assert.Equal("tok-7", Assert.IsType<GiftDeeplinkItem>(queued.Task.Result).Token);
                instrumentation.CallActivityOnDestroy(activity);
            }
        }
    }

    /// <summary>
    /// The reward widget (TRS) of the app the host started, on the reward SDK's stand-in and the game
    /// server stand-in's reward data.
    /// </summary>
    [Collection("Started app, alone")]
    public class RewardWidgetTests
    {
        /// <summary>
        /// The parameter is unused. Asking for the AppFixture makes xunit start the shared app
        /// first, and its constructor waits up to 60 seconds for the game to initialize.
        /// </summary>
        public RewardWidgetTests(AppFixture app)
        {
        }

        /// <summary>
        /// Plays one spin. machineIndex counts only the first game's sub-games whose levelTypeId is
        /// at most 1, and betIndex picks from the bets the started game offers, so Spin(1, 2) spins
        /// the second such machine at its third bet.
        /// </summary>
        private static async Task Spin(int machineIndex, int betIndex)
        {
            var lobby = Static.Get<LobbyService>();
            var games = Static.Get<GameService>();
            var game = (await lobby.GetGamesInfoAsync()).games[0].subGames.Where(g => g.levelTypeId <= 1).ElementAt(machineIndex);
            var start = await games.StartGameAsync(game.gameTypeId, game.gameSubTypeId);
            var bet = start.availableBets[betIndex];
            await games.SpinAsync<SpinGameResponse>(start.linesCount, bet.id, (int)bet.value, game.gameTypeId, game.gameSubTypeId, null);
        }

        [Fact]
        public async Task TheRewardStatusFollowsThePlayersPlayAndItsPopupOpens()
        {
            using (var server = new StandInServer())
            {
                await server.LogIn(Guid.NewGuid().ToString());
                await Static.Get<FeaturesChecker>().LoadFeatureStatuses();
                var trs = Static.Get<ITrsController>();
                // An unbounded channel keeps every status update in arrival order. next reads one
                // update, and its token cancels after five seconds, so a missing update fails the
                // read instead of hanging.
                var updates = Channel.CreateUnbounded<TrsStatusType?>();
                Action<TrsStatusType?> heard = status => updates.Writer.TryWrite(status);
                Func<Task<TrsStatusType?>> next = () => updates.Reader.ReadAsync(new CancellationTokenSource(5000).Token).AsTask();
                // Subscribed before the first Initialize, so that call's update is not missed.
                trs.StatusUpdate += heard;
                try
                {
                    // A new player has no reward data yet: TRS stays off.
                    await Static.Get<Dispatch>().ToGameThreadAsync(trs.Initialize);
                    // The first update carries no status at all.
                    Assert.Null(await next());
                    Assert.False(trs.IsEnabled);

                    // One spin gives the player reward data, so the second Initialize reports
                    // Bronze with 10 points left to the next level.
                    await Spin(0, 0);
                    await Static.Get<Dispatch>().ToGameThreadAsync(trs.Initialize);
                    Assert.Equal(TrsStatusType.Bronze, await next());
                    Assert.Equal(10, trs.GetStatusPointsForLevelup());

                    // More play: the level-up's retrieve brings the new status (after the updates of the
                    // data the start received).
                    await Spin(1, 2);
                    trs.HandleLevelUp();
                    // Updates that come before Silver are skipped. If Silver never comes, next
                    // throws after five seconds.
                    while (await next() != TrsStatusType.Silver)
                    {
                    }

                    Intent opened = null;
                    // Application.Context wraps the host's ContextImpl, whose ActivityStarting
                    // event reports each intent the app starts. The handler is attached only while
                    // the popup opens.
                    var host = (ContextImpl)((ContextWrapper)Application.Context).BaseContext;
                    Action<Intent, int> starting = (intent, code) => opened = intent;
                    host.ActivityStarting += starting;
                    await trs.OpenTrsNativePopup();
                    host.ActivityStarting -= starting;
                    // The popup must start the reward SDK's popup activity, named by this
                    // component.
                    Assert.Equal("com.galsazo.one.reward.popup.OneRewardPopup", opened.Component);
                }
                finally
                {
                    // The controller is shared by the collection's tests, so the handler is
                    // removed even when an assert fails.
                    trs.StatusUpdate -= heard;
                }
            }
        }

        /// <summary>
        /// The expected 49 is 4.99 times 10 with the fraction dropped, so 49.9 is not rounded up to
        /// 50.
        /// </summary>
        [Fact]
        public async Task APurchasesStatusPointsComeFromTheExchangeRateInThePlayersRecord()
        {
            using (var server = new StandInServer())
            {
                await server.LogIn(Guid.NewGuid().ToString());
                await Static.Get<FeaturesChecker>().LoadFeatureStatuses();
                // A spin comes first, because a new player without play has no reward data and the
                // controller would stay off.
                await Spin(0, 0);
                var trs = Static.Get<ITrsController>();
                var started = new TaskCompletionSource<bool>();
                Action heard = () => started.TrySetResult(true);
                trs.Initialized += heard;
                await Static.Get<Dispatch>().ToGameThreadAsync(trs.Initialize);
                // Initialized must be raised within five seconds. The handler is then removed,
                // since the controller outlives this test.
                Assert.True(started.Task.Wait(5000));
                trs.Initialized -= heard;

                // The record's rate is 10 status points a dollar: a $4.99 purchase screen shows 49.
                Assert.Equal(49, trs.GetStatusPointsAmountForPurchase(4.99));
            }
        }
    }
}
