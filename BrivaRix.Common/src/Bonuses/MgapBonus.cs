/*
 * Queues mini-games owed after coin purchases and plays them one at a time as sub-stages.
 * Transaction ids come from purchase, restore and user info events, and from the nested checker,
 * which polls the lobby for MGAP status after a purchase. AddMgapToQueue drops ids already queued
 * or already attempted and then signals a CollectMGAPEvent. TryCollect runs at most one collection
 * task at a time; that task peeks each id, shows its sub-stage, posts the outcome as an analytics
 * event and dequeues it. A static lock guards the queue and the attempted list, and a game launch
 * clears the pending ids.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Stages;
using BrivaRix.Common.Stages.MGAP;
using Evtero;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Events;
using Slots.Common.Config;
using Slots.Common.Events;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Bonus.MGAP;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Network;
using XLog;

namespace BrivaRix.Common.Bonuses
{
    public class MgapBonus : IListener<CoinsPurchasedEvent>, IListener<PurchaseRestoredEvent>, IListener<UserInfoLoadedEvent>, IListener<GameLaunchEvent>, IBonus
    {
        /// <summary>
        /// Polls the lobby for MGAP status after a purchase, up to MgapLoopCount times spaced
        /// MgapLoopTime milliseconds apart. It hands any transactions found to the MgapBonus stored
        /// in MGAP.
        /// </summary>
        public class MgapChecker: IListener<CoinsPurchasedEvent>
        {
            private RequestFacade _requestFacade;
            private LobbyService _lobbyService;
            private DynamicConfig _dynamicConfig;
            private FeaturesChecker.FeaturesChecker _featuresChecker;
            /// <summary>
            /// Assigned by the MgapBonus constructor; while it is null, transactions found by
            /// polling still end the polling but are not queued.
            /// </summary>
            public MgapBonus MGAP { get; set; }
            
            protected int MgapLoopTime = 3000;
            protected int MgapLoopCount = 5;
            /// <summary>
            /// Single-slot semaphore, so concurrent CheckMgap calls run one after another instead
            /// of polling in parallel.
            /// </summary>
            private readonly SemaphoreSlim _restoreSemaphoreSlim = new SemaphoreSlim(1);
            private static readonly Logger Log = LogManager.Default.GetLogger(typeof(MgapChecker).Name);

            public MgapChecker(LobbyService lobbyService, DynamicConfig dynamicConfig, 
                FeaturesChecker.FeaturesChecker featuresChecker, RequestFacade requestFacade)
            {
                _lobbyService = lobbyService;
                _dynamicConfig = dynamicConfig;
                _featuresChecker = featuresChecker;
                _requestFacade = requestFacade;
                
                // If parsing fails, the default is kept. A count
                // of 0 or 1 gives a single attempt, because the loop pre-decrements.
                int parsedValue;
                if (int.TryParse(_dynamicConfig.GetValueAsString("other:MGAPLoopTime"), out parsedValue))
                {
                    MgapLoopTime = parsedValue;
                }
                if (int.TryParse(_dynamicConfig.GetValueAsString("other:MGAPLoopCount"), out parsedValue))
                {
                    MgapLoopCount = parsedValue;
                }
            }

            public async Task CheckMgap()
            {
                if (!_featuresChecker.IsEnabled(FeatureType.MiniGameAfterPurchase))
                {
                    return;
                }

                // The purpose of this semaphore is to wait when pings are performed at the current time
                // for example, after sending a purchase - wait for restore event; wait 5*3sec
                await _restoreSemaphoreSlim.WaitAsync();
                var mgapLoopCount = MgapLoopCount;
                var mgapCollected = false;
                
                try
                {
                    // The delay also follows a successful attempt, so even a first-try hit holds
                    // the semaphore for one full MgapLoopTime before it is released.
                    do
                    {
                        mgapCollected = await CollectMgap();
                        await Task.Delay(MgapLoopTime);
                    } while (!mgapCollected && (--mgapLoopCount > 0));
                }
                catch (Exception e)
                {
                    // Exceptions are logged and swallowed, so the async void Handle never sees
                    // them, and the finally block still frees the semaphore.
                    Log.Warn(string.Format("CheckMGAP unhandled exception"), e);

                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                }
                finally
                {
                    _restoreSemaphoreSlim.Release();
                }
            }

            /// <summary>
            /// Returns true only when the status call succeeds and lists at least one transaction;
            /// a failed call or an empty list makes CheckMgap try again.
            /// </summary>
            private async Task<bool> CollectMgap()
            {
                var result = await _requestFacade.SafeCall(() =>
                {
                    return _lobbyService.GetMgapStatusAsync();
                });

                if (!result.Success)
                {
                    return false;
                }
                var userInfo = result.Result;
                if (userInfo.mgapInfo != null && userInfo.mgapInfo.transactions.Count > 0)
                {
                    if (MGAP != null)
                    {
                        MGAP.AddMgapToQueue(userInfo.mgapInfo);
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Runs alongside MgapBonus's own CoinsPurchasedEvent handler: that handler queues the
            /// ids carried by the event, while this one asks the server for the current status.
            /// </summary>
            public async void Handle(CoinsPurchasedEvent message)
            {
                await CheckMgap();
            }
        }
        
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(MgapBonus).Name);
        private static object _lockObject = new object();

        private FeaturesChecker.FeaturesChecker _featureChecker;
        private IStageManager _stageManager;
        private StageFactory _stageFactory;
        private IEventAggregator _eventAggregator;
        private MgapChecker _mgapChecker;

        /// <summary>
        /// Transaction ids waiting to be played. The head stays in place while its sub-stage runs,
        /// so IsBonusAvailable stays true until the id is dequeued.
        /// </summary>
        private readonly Queue<int> _mgapQueue = new Queue<int>();
        
        /// <summary>
        /// The running collection, or null or a completed task when none is running; every check
        /// pairs a null test with IsCompleted for this reason.
        /// </summary>
        private Task _currentCollectingMgap;
        /// <summary>
        /// Every id whose sub-stage was attempted, whether it succeeded or not. Nothing removes
        /// entries, so AddMgapToQueue never queues an attempted id again.
        /// </summary>
        private List<int> _listCollectedMgap = new List<int>();

        protected MgapBonus() {}

        public MgapBonus(FeaturesChecker.FeaturesChecker featureChecker, IStageManager stageManager, 
            StageFactory stageFactory, IEventAggregator eventAggregator, MgapChecker mgapChecker)
        {
            _featureChecker = featureChecker;
            _stageManager = stageManager;
            _stageFactory = stageFactory;
            _eventAggregator = eventAggregator;
            _mgapChecker = mgapChecker;
            
            _mgapChecker.MGAP = this;
        }
                
        public async Task<T> TryCollect<T>(StageBase requestedStage, CancellationToken cancellationToken = default(CancellationToken))
            where T : StageResultWithException, new()
        {
            // Returns a new T instead of null, also when there is nothing to play or a collection
            // is already running.
            if (!await IsBonusAvailable || (_currentCollectingMgap != null && !_currentCollectingMgap.IsCompleted) )
            {
                return new T();
            }
            
            // If the internal task finishes synchronously, for example with an empty queue, its
            // finally has already reset the field. This assignment then stores a completed task,
            // which the IsCompleted checks treat as idle.
            _currentCollectingMgap = TryCollectMiniGameInternal(requestedStage);
            await _currentCollectingMgap;
            return new T();
        }

        private async Task TryCollectMiniGameInternal(StageBase requestedStage) {
            try
            {
                // Evaluated once. Collection is skipped when the caller's stage is no longer
                // current, the feature is off or nothing is queued; a later change to the stage or
                // the feature does not stop a loop that is already running.
                var skipCollectingMGAP = (requestedStage != _stageManager.CurrentStage) ||
                                         !_featureChecker.IsEnabled(FeatureType.MiniGameAfterPurchase) ||
                                         _mgapQueue.Count == 0;

                while (!skipCollectingMGAP && _mgapQueue.Count > 0)
                {
                    int tranId = 0;
                    // The id is peeked, not dequeued, and recorded as attempted before play, so a
                    // repeated announcement of it during play is not queued again.
                    lock (_lockObject)
                    {
                        tranId = _mgapQueue.Peek();
                        // if we throw exception then need to call MGAP Impression and remove ID from queue
                        _listCollectedMgap.Add(tranId);
                    }
                    MGAPSubStage mgapStage = null;
                    try
                    {
                        mgapStage = _stageFactory.MGAPSubStage();
                        mgapStage.Initialize(tranId);
                        var result = await _stageManager.CurrentStage.ShowSubStage<StageParamsBase, StageResultBase>(mgapStage, StageParamsBase.Empty);
                        // A result carrying an exception is rethrown so it takes the same
                        // fail-impression and logging path as a thrown error.
                        if (result is StageResultWithException)
                        {
                            throw ((StageResultWithException)result).Exception;
                        }

                        EventStream.PostEvent(new MgapImpressionSuccessEvent(tranId, null, null));
                    }
                    catch (Exception e)
                    {
                        EventStream.PostEvent(new MgapImpressionFailEvent(tranId, null));
                        Log.Error("MGAP: Can't collect MGAP:", e);
                    }
                    finally
                    {
                        // Dequeued on success and failure alike, so a failing mini-game is not
                        // retried and the loop moves on to the next id.
                        lock (_lockObject)
                        {
                            _mgapQueue.Dequeue();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("MGAP: Error while collecting MGAP: ", e);
            }
            finally
            {
                // Clearing the field lets the next TryCollect or AddMgapToQueue start a new
                // collection.
                _currentCollectingMgap = null;
            }
        }

        public Task<bool> IsBonusAvailable
        {
            get { return Task.FromResult(_mgapQueue.Count > 0); }
        }

        public Task<bool> IsNeedRecovery
        {
            get { return Task.FromResult(_mgapQueue.Count > 0); }
        }

        public void Handle(CoinsPurchasedEvent message)
        {
            if (message.MGAPInfo != null && message.MGAPInfo.transactions.Count > 0)
            {
                AddMgapToQueue(message.MGAPInfo);
            }
        }

        public void Handle(PurchaseRestoredEvent message)
        {
            if (message.PaymentInfo.MGapInfo != null && message.PaymentInfo.MGapInfo.transactions.Count > 0)
            {
                AddMgapToQueue(message.PaymentInfo.MGapInfo);
            }
        }

        public void Handle(UserInfoLoadedEvent message)
        {
            if (message.Response.userInfo.mgapInfo != null && message.Response.userInfo.mgapInfo.transactions.Count > 0)
            {
                AddMgapToQueue(message.Response.userInfo.mgapInfo);
            }
            // Cleared after queuing, so later handlers reading the same response object find no
            // MGAP info.
            message.Response.userInfo.mgapInfo = null;
        }

        /// <summary>
        /// Waits for a running collection to finish before clearing, so the head being played is
        /// not removed from under it; ids already attempted stay recorded.
        /// </summary>
        public async void Handle(GameLaunchEvent message)
        {
            // game was launched, no need to ask current mgap
            if (_currentCollectingMgap != null && !_currentCollectingMgap.IsCompleted)
            {
                await _currentCollectingMgap;
            }
            lock (_lockObject)
            {
                _mgapQueue.Clear();
            }
        }
        
        /// <summary>
        /// Works on each id under the lock. For example, transactions 7, 7 and 9, with 9 already
        /// attempted, enqueue only 7. Nothing is queued while the feature is off.
        /// </summary>
        protected virtual void AddMgapToQueue(MgapInfo mgapInfo)
        {
            if (!_featureChecker.IsEnabled(FeatureType.MiniGameAfterPurchase))
            {
                return;
            }
            
            foreach (var tranId in mgapInfo.transactions)
            {
                lock (_lockObject)
                {
                    if (_mgapQueue.Contains(tranId))
                    {
                        continue;
                    }
                    if (_listCollectedMgap.Contains(tranId))
                    {
                        continue;
                    }
                    _mgapQueue.Enqueue(tranId);
                }
            }


            // The event is sent only when ids are pending and no collection is running; a running
            // loop picks up new ids itself because it checks the queue count on every pass.
            if (_mgapQueue.Count > 0 && (_currentCollectingMgap == null || _currentCollectingMgap.IsCompleted))
            {                
                // game can be loaded after showing MGAP, need to check it
                ContextMarshaller.MarshalAsync(Static.Game, () => _eventAggregator.SendMessageAsync(new CollectMGAPEvent()));
            }
        }
    }
}
