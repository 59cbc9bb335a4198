/*
 * Drives the deposit box widget and opens the deposit box screen and video sub-stages in response
 * to events from the event aggregator. Most handlers act only when the features checker enables
 * the feature and the resource manager holds its remote content; IsFeatureReady also requires
 * Initialize to have run. Initialize must come before ShowWidget and the spin handlers, since they
 * use the widget it creates. Balance comes from each spin response or from UpdateBalance, while
 * Cap comes only from UpdateBalance, and together they decide the maxed-out state. Opening a
 * screen or video queues a blocking action, and the returned task completes when that action
 * reports a result.
 */
using System.Threading.Tasks;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Screens.DepositBox;
using BrivaRix.Common.Stages;
using BrivaRix.Common.Stages.DepositBox;
using BrivaRix.Common.Stages.Lobby;
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.Events;
using Slots.Common;
using Slots.Common.Events;
using static Slots.Common.Events.DepositBoxEvents;
using Slots.Common.Events.RemoteAssets;
using static Slots.Common.Events.TooltipEvents;
using Slots.Common.Helpers;
using Slots.Common.Lobby.Model.DepositBox;
using Slots.Common.Plugin;
using Slots.Common.RemoteAssets;
using XLog;

namespace BrivaRix.Common.Managers.DepositBox {
  public class DepositBoxController : IListener<SpinResponseEvent>, IListener<SlotEvents.SpinStartedEvent>, IListener<FooterEvents.SpinPressed>, 
    IListener<DepositBoxBuyFromScreenEvent>, IListener<DepositBoxBuyFromTooltipEvent>, IListener<PackageReady>,
    IListener<OnDepositBoxWidgetClickEvent>
    {
    private static readonly Logger Log = LogManager.Default.GetLogger(typeof(DepositBoxController).Name);

    private readonly IStageFactory _stageFactory;
    private readonly IStageManager _stageManager;
    private readonly IFeaturesChecker _featuresChecker;
    private readonly GameService _gameService;
    private readonly RequestFacade _requestFacade;
    private readonly IEventAggregator _eventAggregator;

    /// <summary>
    /// Set by Initialize; only decides whether UpdateBalance sends the initial tooltip event.
    /// </summary>
    private bool _isNewSession;
    /// <summary>
    /// Set by Initialize; when true and not maxed out, the widget cycles on show instead of staying
    /// still.
    /// </summary>
    private bool _initialState;
    private DepositBoxWidget _depositBoxWidget;
    private readonly IResourceManager _resourceManager;
    /// <summary>
    /// Set once by Initialize and never cleared; it is the third condition of IsFeatureReady.
    /// </summary>
    private bool _featureInited;
    private readonly DownloadAssetsController _featuresUpdater;

    /// <summary>
    /// Task of the last screen opened by a widget click, kept so a buy-from-screen request can wait
    /// for it.
    /// </summary>
    private Task _depositBoxSubStageTask;

    public bool IsFeatureAvailable {
      get {
        return _featuresChecker.IsEnabled(FeatureType.DepositBox);
      }
    }

    public bool IsResourceAvailable {
      get {
        // Content counts as available once the resource manager returns a content manager for the
        // deposit box package.
        return _resourceManager.GetContentManager(RemoteFetureTypes.deposit_box) != null;
      }
    }

    public double Balance { get; private set; }
    public double Cap { get; private set; }

    public bool IsFeatureReady {
      get {
        return IsFeatureAvailable && IsResourceAvailable && _featureInited;
      }
    }
      
    public DepositBoxController(IStageFactory stageFactory, IStageManager stageManager, GameService gameService,
      RequestFacade requestFacade, IResourceManager resourceManager, DownloadAssetsController featuresUpdater, 
        IEventAggregator eventAggregator, IFeaturesChecker featuresChecker) {
      _stageFactory = stageFactory;
      _stageManager = stageManager;
      _featuresChecker = featuresChecker;
      _gameService = gameService;
      _requestFacade = requestFacade;
      _eventAggregator = eventAggregator;
      _resourceManager = resourceManager;
      _featuresUpdater = featuresUpdater;
    }

    public void Handle(SpinResponseEvent ev) {
      if (!IsFeatureAvailable || !IsResourceAvailable)
        return;
      // Must run before Balance is overwritten, because it compares against the old value: Balance
      // 100 and a response of 120 plays Fly, then Balance becomes 120.
      ChooseSpinState(ev.SpinGameResponse.depositBoxBalance);
      Balance = ev.SpinGameResponse.depositBoxBalance;
    }

    public void Handle(SlotEvents.SpinStartedEvent message) {
      if (!IsFeatureAvailable || !IsResourceAvailable)
        return;
      // Uses the widget created in Initialize, which the guard above does not check.
      _depositBoxWidget.NoAnimation();
    }

    public void Handle(FooterEvents.SpinPressed message) {
      if (!IsFeatureAvailable || !IsResourceAvailable)
        return;
      _depositBoxWidget.NoAnimation();
    }

    public async void Handle(DepositBoxBuyFromScreenEvent message) {
      if (!IsFeatureAvailable || !IsResourceAvailable)
        return;

      // Waits until a screen opened from a widget click has reported its result before queuing the
      // video.
      if (_depositBoxSubStageTask != null)
        await _depositBoxSubStageTask;
      await OpenDepositBoxVideo();
    }

    public async void Handle(DepositBoxBuyFromTooltipEvent message) {
      if (!IsFeatureAvailable || !IsResourceAvailable)
        return;
      await OpenDepositBoxVideo();
    }

    public async void Handle(OnDepositBoxWidgetClickEvent message) {
      // Tooltips are disabled on every click, even when the box will not open.
      _eventAggregator.SendMessageAsync(new DisableAllTooltipsEvent ());
      if (IsFeatureAvailable && !IsResourceAvailable) {
        // A message that the box is on the way is sent only while the deposit box package itself
        // is the one downloading; other downloads stay silent.
        if (_featuresUpdater.CurrentDownloadingPackageName == RemoteFetureTypes.deposit_box.ToString()) {
          _eventAggregator.SendMessage(new DepositBoxOnTheWayEvent());
        }
      }
      if (!IsFeatureReady)
        return;
      
      // Stored before awaiting so the buy-from-screen handler can await the same task.
      _depositBoxSubStageTask = OpenDepositBox();
      await _depositBoxSubStageTask;
    }


    public void Initialize(SceneObject depositBoxWidget, bool isNewSession, bool initialState)
    {
      // When disabled nothing is set, so the widget stays null and IsFeatureReady stays false.
      if (!IsFeatureAvailable)
        return;
      _isNewSession = isNewSession;
      _depositBoxWidget = new DepositBoxWidget(_eventAggregator);
      _depositBoxWidget.Initialize(depositBoxWidget);
      _initialState = initialState;
      _featureInited = true;
    }

    public void ShowWidget() {
      if(!IsFeatureAvailable)
        return;
      ChooseInitState();
    }

    public async Task UpdateBalance() {
      if (!IsFeatureReady)
        return;
      
      // Repeats the request while it fails, bound to the current stage's screen and cancellation
      // token.
      var res = await _requestFacade.CallAndRepeatWhileFails(() => _gameService.GetDepositBoxData(), 
        _stageManager.CurrentStage.Screen, _stageManager.CurrentStage.StageCancellationToken);
      Balance = res.depositBoxUserData.coins;
      Cap = res.depositBoxUserData.cap;

      NotifyTooltipController();
    }

    public Task OpenDepositBox() {
      if (!IsFeatureReady)
        return TaskHelpers.CompletedTask;
      TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

      BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(
        async () => {
          var substage = _stageFactory.DepositBoxSubStage();
          await _stageManager.CurrentStage.ShowSubStage<DepositBoxStageParams, DepositBoxStageResult>(substage, 
            new DepositBoxStageParams(){ Balance = Balance, IsMaxedOut = IsMaxedOut});
        }, BlockingActionCommandType.DepositBox_OpenScreen,
        () => _stageManager.CurrentStage.IsCompleted, BlockingActionPriorityType.Low, true) {
          // The task completes with true whatever status arrives, so callers learn only that the
          // action ended, not how.
          Result = status => {
            tcs.TrySetResult(true);
          }
        });
      return tcs.Task;
    }


    public Task OpenDepositBoxVideo() {
      if (!IsFeatureReady)
        return TaskHelpers.CompletedTask;
      TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

      BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(
        async () => {
          var substage = _stageFactory.DepositBoxVideoSubStage();
          await _stageManager.CurrentStage.ShowSubStage<StageParamsBase, StageResultBase>(substage, StageParamsBase.Empty);
        }, BlockingActionCommandType.DepositBox_OpenVideo,
        () => _stageManager.CurrentStage.IsCompleted, BlockingActionPriorityType.Low, true) {
          Result = status => {
            tcs.TrySetResult(true);
          }
        });

      return tcs.Task;
    }

    public bool IsMaxedOut {
      // For example Balance 500 and Cap 500 is maxed out; before any data arrives both are 0, so
      // this is true.
      get { return Balance >= Cap; }
    }

    private void NotifyTooltipController() {
      if (_isNewSession) {
        _eventAggregator.SendMessageAsync(new DepositBoxInitialTooltipEvent() { Coins = Balance });
      }
    }

    private void ChooseInitState() {
      // Order of checks: missing content shows no animation, then maxed out wins, then the
      // session's initial state picks cycling or stillness.
      if (!IsResourceAvailable) {
        _depositBoxWidget.NoAnimation();
        return;
      }

      if (IsMaxedOut) {
        _depositBoxWidget.MaxedOut();
        return;
      }
      if (_initialState) {
        _depositBoxWidget.Cycle();
      }
      else {
        _depositBoxWidget.NoAnimation();
      }
    }

    private void ChooseSpinState(double newBalance) {
      if (!IsResourceAvailable) {
        _depositBoxWidget.NoAnimation();
        return;
      }

      if (IsMaxedOut) {
        _depositBoxWidget.MaxedOut();
        return;
      }
      // Fly plays only when the balance grew; an equal or lower balance shows no animation.
      if (newBalance > Balance) {
        _depositBoxWidget.Fly();
      } else {
        _depositBoxWidget.NoAnimation();
      }
    }

    public async void Handle(PackageReady message) {
      // Any PackageReady message triggers this, without checking which package became ready.
      if(!IsFeatureAvailable || !IsResourceAvailable || !_featureInited)
        return;
      // Awaited first so the maxed-out check in ChooseInitState uses the fresh Balance and Cap.
      await UpdateBalance();
      ChooseInitState();
    }
  }
}
