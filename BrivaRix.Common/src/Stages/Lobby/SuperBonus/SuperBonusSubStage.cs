/*
 * Runs the super bonus wheel as a modal screen over the parent stage: it spins through the bonus
 * service, animates to the won segment, collects the win, and may then offer a paid respin.
 * Control moves through screen events: Play or Spin Now leads to a spin, the ball stop picks a
 * stop animation, and Collect either completes the stage or switches the screen to the respin
 * purchase state. The respin payment flow reports back through a nested callback class that writes
 * directly into this stage's fields (currency info, purchase flag, overlay, screen state). A
 * non-null accumulated result marks respin mode, and every path ends in CompleteStage, whose task
 * also closes the modal screen.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Payment;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Overlay;
using BrivaRix.Common.Screens.Popups.SuperBonus;
using BrivaRix.Common.Screens.SuperBonus;
using Core;
using Evtero;
using Slots.Common.Analytics;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Enums;
using Slots.Common.Analytics.EventStreaming.Payments;
using Slots.Common.DeviceInfo;
using Slots.Common.Exceptions;
using Slots.Common.Helpers;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.Bonus.Info;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Network;
using Slots.Common.Payments;

namespace BrivaRix.Common.Stages.Lobby.SuperBonus
{
    /// <summary>
    /// Sealed stage that takes SuperBonusSubStageParams and finishes with a
    /// SuperBonusSubStageResult; it owns the wheel screen from creation in OnRun until OnUnload
    /// disposes it.
    /// </summary>
    public sealed class SuperBonusSubStage : StageBase<SuperBonusSubStageParams, SuperBonusSubStageResult>
    {
        private readonly IScreenFactory _screenFactory;
        private readonly RequestFacade _requestFacade;
        private readonly IBonusService _bonusService;
        private readonly IFeaturesChecker _featuresChecker;
        private readonly ITrsController _totalRewardController;
        private readonly IPaymentFacade _paymentFacade;
        private readonly ILoadingOverlayManager _overlayManager;
        private readonly IDeviceInfo _deviceInfo;
        private readonly IEventStreamWritersFactory _esWritersFactory;
        /// <summary>
        /// Created in the constructor rather than injected, and bound to a callback object that
        /// wraps this instance.
        /// </summary>
        private readonly ISbrPaymentFlow _sbrPaymentFlow;

        private ISuperBonusScreen _superBonusScreen;
        /// <summary>
        /// Set by SpinSuperBonus from the spin result; the collect handler reads it, so a spin must
        /// have finished before Collect.
        /// </summary>
        private SuperBonusWinInfo _winInfo;
        /// <summary>
        /// Holds the result built up across the normal win and any respin; whether it is null also
        /// decides IsRespinMode.
        /// </summary>
        private SuperBonusSubStageResult _superBonusSubStageResult;
        /// <summary>
        /// The one global overlay handle held across payment callbacks; CreateOverlay and
        /// DestroyOverlay keep at most one open.
        /// </summary>
        private IDisposable _globalOverlay;
        /// <summary>
        /// Task from the payment flow started during the first spin; the collect handler awaits it
        /// before reading the respin cost, then clears it.
        /// </summary>
        private Task _sbrPaymentPageTask;
        /// <summary>
        /// Written by the payment callbacks: the first currency info of a received payment page, or
        /// null when the page fails.
        /// </summary>
        private CurrencyInfoBase _currencyInfo;
        /// <summary>
        /// Set when the payment flow reports elapsed time; the try-again path reads and clears it
        /// to restore the spin-again state.
        /// </summary>
        private bool _oneMinuteDelay;
        /// <summary>
        /// Bonus id from the latest spin; it is cast to int when the win is collected.
        /// </summary>
        private long _bonusId;
        /// <summary>
        /// True after a respin purchase succeeds or when a respin is recovered; once set,
        /// cancelling the screen no longer opens the exit dialog.
        /// </summary>
        private bool _respinPurchased;
        /// <summary>
        /// Created with a new transaction funnel id only when a respin is offered; the purchase
        /// dialogs and callbacks post payment events through it.
        /// </summary>
        private IEventStreamPaymentsWriter _esPaymentsWriter;

        /// <summary>
        /// Respin mode begins once a result object exists: after a successful normal collect, or at
        /// once on respin recovery.
        /// </summary>
        private bool IsRespinMode
        {
            get { return _superBonusSubStageResult != null; }
        }

        public SuperBonusSubStage(
            IScreenFactory screenFactory,
            RequestFacade requestFacade,
            IBonusService bonusService,
            IPaymentFacade paymentFacade,
            IFeaturesChecker featuresChecker,
            ITrsController totalRewardController,
            ILoadingOverlayManager overlayManager,
            IDeviceInfo deviceInfo,
            IEventStreamWritersFactory esWritersFactory)
        {
            _screenFactory = screenFactory;
            _requestFacade = requestFacade; 
            _bonusService = bonusService;
            _paymentFacade = paymentFacade;
            _featuresChecker = featuresChecker;
            _totalRewardController = totalRewardController;
            _overlayManager = overlayManager;
            _deviceInfo = deviceInfo;
            _esWritersFactory = esWritersFactory;

            // The flow gets a callback wrapper around this stage, so payment events can change its
            // private state and complete it.
            _sbrPaymentFlow = new SbrPaymentFlow(new ISBRCallBackImpl(this));
        }

        public override IViewContext Screen
        {
            get { return _superBonusScreen; }
        }

        /// <summary>
        /// Because this is async void, failures cannot reach a caller; they are caught here and
        /// turned into a stage completion.
        /// </summary>
        protected override async void OnRun()
        {
            try
            {
                Analytics.Instance.ScreenShown("SuperBonus");
                _superBonusScreen = await _screenFactory.SuperBonus();
                _superBonusScreen.BibIndicatorVisible =
                    _featuresChecker.IsEnabled(FeatureType.BiggerAndBetterIndicators);

                // Handlers are attached before the screen is shown, so no click can arrive
                // unhandled.
                _superBonusScreen.Canceled += OnSuperBonusScreenCanceled;

                _superBonusScreen.PlayClicked += OnSuperBonusScreenPlayClicked;
                _superBonusScreen.SpinNowClicked += OnSuperBonusScreenSpinNowClicked;
                _superBonusScreen.CollectClicked += OnSuperBonusScreenCollectClicked;
                _superBonusScreen.SpinAgainClicked += OnSuperBonusScreenSpinAgainClicked;
                _superBonusScreen.NoThanksClicked += OnSuperBonusScreenNoThanksClicked;
                _superBonusScreen.CloseClicked += OnSuperBonusScreenCloseClicked;
                _superBonusScreen.BallStopped += OnSuperBonusScreenBallStopped;

                // The reels start from the parameters' bonus info; a later respin offer replaces
                // that info and sets the reels up again.
                _superBonusScreen.SetupReelSectors(Parameters.SuperBonusInfo);
                
                // Respin recovery skips the normal spin: the screen jumps to its recovery state,
                // the respin counts as paid, and an empty result turns respin mode on, so the next
                // spin calls RespinSuperBonusAsync.
                if (Parameters.IsRecovery && Parameters.IsRespin)
                {
                    _superBonusScreen.GoToSBRecoveryState();
                    _respinPurchased = true;
                    _superBonusSubStageResult = new SuperBonusSubStageResult();
                }

                // The modal stays open until the stage's completion task finishes, so each
                // CompleteStage call also closes the screen.
                await Parent.Screen.ShowModalScreen(_superBonusScreen, StageCompletionSource.Task);
            }
            catch (Exception e)
            {
                // Builds diagnostic text naming whichever references were null, joined without
                // separators, for example "SuperBonusSubStage OnRun() _superBonusScreen ==
                // nullParameters == null".
                var localVariables = "SuperBonusSubStage OnRun() ";
                if (_screenFactory == null)
                    localVariables += "_screenFactory == null";
                if (_superBonusScreen == null)
                    localVariables += "_superBonusScreen == null";
                if (Parameters == null)
                    localVariables += "Parameters == null";
                if (Parent == null)
                    localVariables += "Parent == null";
                else if (Parent.Screen == null)
                    localVariables += "Parent.Screen == null";
                if (StageCompletionSource == null)
                    localVariables += "StageCompletionSource == null";
                // In respin mode the accumulated result is reused, so an earlier win's BonusAmount
                // is kept; otherwise the stage fails and asks for a reload.
                var superBonusSubStageResult = IsRespinMode
                                                   ? _superBonusSubStageResult
                                                   : new SuperBonusSubStageResult
                                                   {
                                                       Success = false,
                                                       ShouldReload = true
                                                   };
                // The caught exception becomes the inner exception, with the diagnostic text in
                // the message.
                superBonusSubStageResult.Exception = new Exception(
                    "Probably user relogin from SA to FB mode when SuperBonusSubStage started to show. " +
                    "Message: " + localVariables, e);

                CompleteStage(superBonusSubStageResult);
            }
        }

        /// <summary>
        /// True only when a payment page supplied currency info with a positive cost; with cost 0
        /// or no info, the collect handler completes without offering a respin.
        /// </summary>
        private bool IsRespinCostTaked
        {
            get { return _currencyInfo != null && _currencyInfo.cost > 0; }
        }

        /// <summary>
        /// The null check lets unload run even when OnRun failed before the screen existed;
        /// handlers are detached before the screen is disposed.
        /// </summary>
        protected override void OnUnload()
        {
            base.OnUnload();
            if (_superBonusScreen != null)
            {
                _superBonusScreen.Canceled -= OnSuperBonusScreenCanceled;
                _superBonusScreen.PlayClicked -= OnSuperBonusScreenPlayClicked;
                _superBonusScreen.CollectClicked -= OnSuperBonusScreenCollectClicked;
                _superBonusScreen.SpinAgainClicked -= OnSuperBonusScreenSpinAgainClicked;
                _superBonusScreen.NoThanksClicked -= OnSuperBonusScreenNoThanksClicked;
                _superBonusScreen.CloseClicked -= OnSuperBonusScreenCloseClicked;
                _superBonusScreen.BallStopped -= OnSuperBonusScreenBallStopped;

                _superBonusScreen.Dispose();
                _superBonusScreen = null;
            }
        }

        /// <summary>
        /// Frame time is forwarded only while the screen exists, so nothing runs after unload.
        /// </summary>
        public override void Update(GameTime time)
        {
            if (_superBonusScreen != null)
                _superBonusScreen.Update(time);
        }

        /// <summary>
        /// In respin mode before purchase, cancelling asks whether to leave; after purchase it is
        /// ignored; in normal mode it fails the stage with a reload.
        /// </summary>
        private async void OnSuperBonusScreenCanceled()
        {
            if (IsRespinMode && !_respinPurchased)
                await AskUserAboutExit();
            else if (!IsRespinMode)
                CompleteStage(new SuperBonusSubStageResult { Success = false, ShouldReload = true });
        }

        /// <summary>
        /// Play starts the normal spin with no extra events.
        /// </summary>
        public void OnSuperBonusScreenPlayClicked()
        {
            SpinSuperBonus();
        }

        /// <summary>
        /// After a purchased respin, the spin-now press also posts the after-purchase events; the
        /// spin itself is shared.
        /// </summary>
        private void OnSuperBonusScreenSpinNowClicked()
        {
            if (IsRespinMode)
            {
                Analytics.Instance.SBR_RespinBonusAfterPurchase_SpinNow();
                
                EventStream.PostEvent(new SBR_EventInfo
                    (SBR_EventName.WASLaunched,
                     Respin_dialog_action_id.Spin_Button_clicked,
                     Respin_dialog_type_id.After_purchase));
            }
                
            SpinSuperBonus();
        }

        /// <summary>
        /// Uses a spin result supplied in the parameters when there is one and skips the request;
        /// otherwise it asks the service for a spin or a respin, depending on mode.
        /// </summary>
        private async void SpinSuperBonus()
        {
            try
            {
                SuperBonusSpinResult spinResultDto;
                if (Parameters.SpinResultSBRInfo != null && Parameters.SpinResultSBRInfo.spinResultDto != null)
                {
                    spinResultDto = Parameters.SpinResultSBRInfo.spinResultDto;
                }
                else
                {
                    Func<Task<SpinSuperBonusResponse>> callRequest;
                    if (!IsRespinMode)
                        callRequest = () => _bonusService.SpinSuperBonusAsync();
                    else
                        callRequest = () => _bonusService.RespinSuperBonusAsync();

                    // SafeCall gets the screen and the stage's cancellation token; an unsuccessful
                    // response completes the stage.
                    var spinSuperBonusResponse = await _requestFacade.SafeCall(callRequest, Screen, CancellationToken);
                    if (!spinSuperBonusResponse.Success)
                    {
                        Analytics.Instance.SuperBonusCollectFailed();
                        // A failed normal spin returns Success false without ShouldReload, while a
                        // failed respin returns the accumulated result so the first win is kept.
                        CompleteStage(IsRespinMode
                                          ? _superBonusSubStageResult
                                          : new SuperBonusSubStageResult { Success = false });
                        return;
                    }

                    spinResultDto = spinSuperBonusResponse.Result.spinResultDto;
                }

                _bonusId = spinResultDto.bonusId;

                // Only the first spin starts the payment flow, in the background, to load the
                // respin price; the task is stored and not awaited here.
                if (!IsRespinMode)
                {
                    _sbrPaymentPageTask = _sbrPaymentFlow.StartRespinFlow(new CurrencyCostsState(_paymentFacade));
                }

                Analytics.Instance.SuperBonusCollected();
                // The computed segments are passed to the screen, which animates the wheel to
                // them.
                _winInfo = CalculateWinInfo(spinResultDto);

                _superBonusScreen.FinishWithSegment(_winInfo);
            }
            catch (AppException)
            {
                // Service errors and cancellation end the stage: with the accumulated result in
                // respin mode, otherwise with a failure that asks for a reload.
                CompleteStage(IsRespinMode
                                  ? _superBonusSubStageResult
                                  : new SuperBonusSubStageResult { Success = false, ShouldReload = true });
            }
            catch (OperationCanceledException)
            {
                CompleteStage(IsRespinMode
                                  ? _superBonusSubStageResult
                                  : new SuperBonusSubStageResult
                                      {
                                          Success = false,
                                          ShouldReload = true,
                                      });
            }
        }

        /// <summary>
        /// The ball's stop animation depends on whether this spin is a respin.
        /// </summary>
        private void OnSuperBonusScreenBallStopped()
        {
            if (IsRespinMode)
                _superBonusScreen.StopBallRespin();
            else
                _superBonusScreen.StopBallNormal();
        }

        /// <summary>
        /// Collects the last spin's bonus, then either finishes the stage or, after a normal win,
        /// may move the screen to the respin purchase offer.
        /// </summary>
        public async void OnSuperBonusScreenCollectClicked(bool shared)
        {
            try
            {
                SafeCallResult<CollectBonusResponse> collect;
                // The overlay covers only the collect request; the using block removes it before
                // any popup appears.
                using (_overlayManager.ShowGlobalOverlay())
                {
                    collect = await _requestFacade.SafeCall(
                        () => _bonusService.CollectUserBonusAsync((int)_bonusId, IsRespinMode ? "RESPIN_MEGABONUS" : "MEGA_BONUS"),
                        Screen,
                        CancellationToken);
                }

                // The first-time info popup appears only after a normal spin, and before the
                // success check, so it also shows when the collect failed.
                if (_winInfo.ShowInfoPopup && !IsRespinMode)
                {
                    var popup = await _screenFactory.SuperBonusInfoPopup().WithCancellation(CancellationToken);
                    await Screen.ShowModal(popup, CancellationToken);
                }

                // A missing or failed collect ends the stage, with the same per-mode results as a
                // failed spin.
                if (collect == null || !collect.Success)
                {
                    Analytics.Instance.SuperBonusCollectFailed();
                    CompleteStage(IsRespinMode
                                      ? _superBonusSubStageResult
                                      : new SuperBonusSubStageResult { Success = false });
                    return;
                }

                // A respin win is added to the earlier one, for example 500 plus 800 gives a
                // BonusAmount of 1300, and the stage completes.
                if (IsRespinMode)
                {
                    _superBonusSubStageResult.BonusAmount +=
                        _winInfo.TotalWinAmount;
                    _superBonusSubStageResult.Success = true;

                    Analytics.Instance.SBR_RespinBonusAfterPurchase_Collected();

                    EventStream.PostEvent(new SBR_EventInfo
                        (SBR_EventName.WASLaunched,
                         Respin_dialog_action_id.Reveal_win_clicked,
                         Respin_dialog_type_id.After_purchase));

                    CompleteStage(_superBonusSubStageResult);
                    return;
                }

                // Creating this result also turns respin mode on for every later handler.
                _superBonusSubStageResult = new SuperBonusSubStageResult
                    {
                        Success = true,
                        ShareInSocialNetwork = shared,
                        BonusAmount = _winInfo.TotalWinAmount
                    };

                // A respin is offered only when the feature is enabled and the collect response
                // marks one as available; a new funnel writer records the buy action.
                if (_featuresChecker.IsEnabled(FeatureType.SuperBonusRespin) &&
                     collect.Result.bonusInfo.reSpinAvailable)
                {
                    _esPaymentsWriter = _esWritersFactory.CreatePaymentsWriterWithNewTranFunnelId();
                    _esPaymentsWriter.PostUserBuyActionEvent(BuyActionSource.RegularRespinFlow, _deviceInfo, ApplicationState.InApp);
                }
                else
                {
                    CompleteStage(_superBonusSubStageResult);
                    return;
                }

                // Under an overlay, waits for the price from the first spin's payment flow, then
                // loads the respin bonus info with repeated calls until one succeeds.
                using (_overlayManager.ShowGlobalOverlay())
                {
                    if (_sbrPaymentPageTask != null)
                    {
                        await _sbrPaymentPageTask;
                        _sbrPaymentPageTask = null;
                    }

                    // Replacing the parameters' bonus info means the reel setup and the exit popup
                    // below show the respin's maximum win.
                    Parameters.SuperBonusInfo = await _requestFacade.CallAndRepeatWhileFails(
                       () => _bonusService.GetSuperBonusInfoAsync("RESPIN_MEGABONUS"),
                       Screen,
                       CancellationToken);
                }

                // The dialog impression is posted even when no respin cost is available.
                _esPaymentsWriter.PostMonetizationDialogImpressionEvent(_currencyInfo, IsRespinCostTaked);

                // Without a positive cost, the stage ends with the normal win and no respin offer.
                if (!IsRespinCostTaked)
                {
                    CompleteStage(_superBonusSubStageResult);
                    return;
                }

                Analytics.Instance.SBR_RespinWindow();
                EventStream.PostEvent(new SBR_EventInfo
                    (SBR_EventName.WasShown,
                     Respin_dialog_action_id.Was_shown,
                     Respin_dialog_type_id.After_win));

                // Sets up the reels for the respin, then shows the purchase state with the maximum
                // win, the cost and the total-reward points that cost would earn.
                _superBonusScreen.SetupReelSectors(Parameters.SuperBonusInfo);
                _superBonusScreen.GoToSBRPurchaseState(Parameters.SuperBonusInfo.megaBonus.MaxWin,
                                                       _currencyInfo.cost,
                                                       _totalRewardController.IsEnabled,
                                                       _totalRewardController.GetStatusPointsAmountForPurchase(_currencyInfo.cost));
            }
            catch (NullReferenceException)
            {
                var localVariables = "SuperBonusSubStage OnSuperBonusScreenCollectClicked(bool shared) ";
                if (_winInfo == null)
                    localVariables += "_winInfo == null; ";

                throw new AnalyticException(localVariables);
            }
            catch (AppException)
            {
                CompleteStage(new SuperBonusSubStageResult { Success = false, ShouldReload = true });
            }
            catch (OperationCanceledException)
            {
                CompleteStage(new SuperBonusSubStageResult { Success = false, ShouldReload = true });
            }
        }

        /// <summary>
        /// Records acceptance, then starts a respin purchase tagged as Spin Again; the call is not
        /// awaited, and its outcome arrives through the callback methods.
        /// </summary>
        private void OnSuperBonusScreenSpinAgainClicked()
        {
            _esPaymentsWriter.PostMonetizationDialogUserActionEvent(_currencyInfo, true);

            Analytics.Instance.SBR_SpinAgain();

            EventStream.PostEvent(new SBR_EventInfo
                (SBR_EventName.WASLaunched,
                 Respin_dialog_action_id.Spin_Again_clicked,
                 Respin_dialog_type_id.After_win));

            // The funnel id links the purchase to the impression events posted by the same writer.
            _sbrPaymentFlow.StartRespinFlow(new BuyRespinState(
                                                _paymentFacade,
                                                _currencyInfo,
                                                _esPaymentsWriter.TranFunnelId,
                                                TransactionSource.SuperBonusSpinAgain,
                                                3));
        }

        /// <summary>
        /// Records the refusal, then shows the exit dialog, which can still lead to a purchase.
        /// </summary>
        private async void OnSuperBonusScreenNoThanksClicked()
        {
            _esPaymentsWriter.PostMonetizationDialogUserActionEvent(_currencyInfo, false);

            Analytics.Instance.SBR_CloseWindow();
            
            EventStream.PostEvent(new SBR_EventInfo
                (SBR_EventName.WasClosed,
                 Respin_dialog_action_id.No_thanks_clicked,
                 Respin_dialog_type_id.After_win));
                
            await AskUserAboutExit();
        }

        /// <summary>
        /// Cancels any running payment flow and removes the held overlay before completing; it
        /// posts the same close action id as No Thanks.
        /// </summary>
        private void OnSuperBonusScreenCloseClicked()
        {
            Analytics.Instance.SBR_CloseWindow();
            
            EventStream.PostEvent(new SBR_EventInfo
                (SBR_EventName.WasClosed,
                 Respin_dialog_action_id.No_thanks_clicked,
                 Respin_dialog_type_id.After_win));
            
            _sbrPaymentFlow.Cancel();
            DestroyOverlay();

            // In respin mode the accumulated result ends the stage, otherwise a failure that asks
            // for a reload.
            CompleteStage(IsRespinMode
                              ? _superBonusSubStageResult
                              : new SuperBonusSubStageResult { Success = false, ShouldReload = true });
        }

        /// <summary>
        /// Shows a confirmation popup with the respin's maximum win and cost; on yes it starts a
        /// purchase tagged Are You Sure and awaits it, on no it completes with the current result.
        /// </summary>
        private async Task AskUserAboutExit()
        {
            _esPaymentsWriter.PostMonetizationDialogImpressionEvent(_currencyInfo, true, "Are You Sure");

            var result = await Screen.ShowModal(await _screenFactory.SbrAreYouSurePopup(Parameters.SuperBonusInfo.megaBonus.MaxWin, _currencyInfo.cost));
            _esPaymentsWriter.PostMonetizationDialogUserActionEvent(_currencyInfo, result, "Are You Sure");

            if (result)
            {
                await _sbrPaymentFlow.StartRespinFlow(new BuyRespinState(
                                                          _paymentFacade,
                                                          _currencyInfo,
                                                          _esPaymentsWriter.TranFunnelId,
                                                          TransactionSource.SuperBonusAreYouSure,
                                                          3));
            }
            else
            {
                CompleteStage(_superBonusSubStageResult);
            }
        }

        /// <summary>
        /// Idempotent: a second call while an overlay is held does nothing.
        /// </summary>
        private void CreateOverlay()
        {
            if (_globalOverlay != null)
                return;
            _globalOverlay = _overlayManager.ShowGlobalOverlay();
        }

        /// <summary>
        /// Idempotent: does nothing when no overlay is held, so any callback can call it.
        /// </summary>
        private void DestroyOverlay()
        {
            if (_globalOverlay == null)
                return;
            _globalOverlay.Dispose();
            _globalOverlay = null;
        }

        /// <summary>
        /// AmountSegmentId is winId minus one, while Amount comes from the bonus segment whose
        /// segmentId equals winId; for winId 3, the screen index is 2 and the value comes from
        /// segment 3. First throws if no segment matches.
        /// </summary>
        private SuperBonusWinInfo CalculateWinInfo(SuperBonusSpinResult spinResultDto)
        {
            return new SuperBonusWinInfo
                       {
                           AmountSegmentId = spinResultDto.winId - 1,
                           MultiplierSegmentId = spinResultDto.multiplierId,
                           TotalWinAmount = (long)spinResultDto.totalAmount,
                           SuperBonusAmount = (long)spinResultDto.megaBonusAmount,
                           Amount =
                               spinResultDto.bonusSegments.First(
                               s => s.segmentId == spinResultDto.winId).value,
                           Multiplier =
                               spinResultDto.multiplierSegments[spinResultDto.multiplierId],
                           ShowInfoPopup = spinResultDto.firstTimeSuperBonus
                       };
        }

        /// <summary>
        /// Replaces the screen reference without attaching any event handlers.
        /// </summary>
        public void SetSuperBonusScreen(ISuperBonusScreen superBonusScreen)
        {
            _superBonusScreen = superBonusScreen;
        }

        /// <summary>
        /// Turns payment flow events into changes of the stage's private state; most methods run
        /// their work through Task.Run, so it executes on the thread pool rather than the caller's
        /// context.
        /// </summary>
        private class ISBRCallBackImpl : ISbrCallBack
        {
            private readonly SuperBonusSubStage _superBonusSubStage;

            public ISBRCallBackImpl(SuperBonusSubStage superBonusSubStage)
            {
                _superBonusSubStage = superBonusSubStage;
            }

            /// <summary>
            /// Keeps the first currency info; an empty list or a null first entry leaves the
            /// previous value unchanged.
            /// </summary>
            public Task OnPaymentPageReceived(PaymentPage response)
            {
                return Task.Run(() =>
                    {
                        var currencyInfos = response.GetCurrencyInfos<CurrencyInfoBase>();
                        if (currencyInfos == null || !currencyInfos.Any())
                            return;

                        var currencyInfo = currencyInfos[0];
                        if (currencyInfo == null)
                            return;

                        _superBonusSubStage._currencyInfo = currencyInfo;
                    });
            }

            /// <summary>
            /// Clearing the info makes IsRespinCostTaked false, so the collect handler ends the
            /// stage without an offer.
            /// </summary>
            public Task OnPaymentPageFailed()
            {
                return Task.Run(() => _superBonusSubStage._currencyInfo = null);
            }

            /// <summary>
            /// After a successful purchase the overlay goes away, the screen waits for Spin Now,
            /// and the purchase flag stops cancel from opening the exit dialog.
            /// </summary>
            public Task OnPurchaseSuccessful(PaymentInfo response)
            {
                return Task.Run(() =>
                    {
                        Analytics.Instance.SBR_RespinPayment_Successful();
                        _superBonusSubStage.DestroyOverlay();
                        _superBonusSubStage._superBonusScreen.GoToSuperBonusSpinNowState();
                        _superBonusSubStage._respinPurchased = true;
                        Analytics.Instance.SBR_RespinBonusAfterPurchase_Screen();

                        EventStream.PostEvent(new SBR_EventInfo
                            (SBR_EventName.WasShown,
                             Respin_dialog_action_id.Was_shown,
                             Respin_dialog_type_id.After_purchase));
                    });
            }

            /// <summary>
            /// Offers a retry: refusing cancels the flow and completes the stage; accepting
            /// restores the spin-again state if the elapsed-time state was shown, then re-shows the
            /// overlay.
            /// </summary>
            public async Task OnErrorOccured()
            {
                _superBonusSubStage.DestroyOverlay();
                _superBonusSubStage._esPaymentsWriter.PostMonetizationDialogImpressionEvent(_superBonusSubStage._currencyInfo, true, "Try again");

                var result = await _superBonusSubStage.Screen.ShowModal(
                    await _superBonusSubStage._screenFactory.SbrTryAgainPopup().WithCancellation(_superBonusSubStage.CancellationToken));
                _superBonusSubStage._esPaymentsWriter.PostMonetizationDialogUserActionEvent(_superBonusSubStage._currencyInfo, result, "Try again");

                if (!result)
                {
                    _superBonusSubStage._sbrPaymentFlow.Cancel();
                    _superBonusSubStage.CompleteStage(_superBonusSubStage._superBonusSubStageResult);
                }
                else
                {
                    if (_superBonusSubStage._oneMinuteDelay)
                    {
                        _superBonusSubStage._superBonusScreen.GoToSpinAgainShowState();
                        _superBonusSubStage._oneMinuteDelay = false;
                    }

                    _superBonusSubStage.CreateOverlay();
                }
            }

            /// <summary>
            /// A failed transaction ends the stage with the accumulated result, keeping the normal
            /// win.
            /// </summary>
            public Task OnTransactionFailed()
            {
                return Task.Run(() =>
                    {
                        Analytics.Instance.SBR_RespinPayment_Failed();
                        _superBonusSubStage.DestroyOverlay();
                        _superBonusSubStage.CompleteStage(_superBonusSubStage._superBonusSubStageResult);
                    });
            }

            /// <summary>
            /// Shows the purchase-in-progress popup, waits for it to close, then completes with the
            /// accumulated result.
            /// </summary>
            public Task OnVerificationFailed()
            {
                return Task.Run(
                    async () =>
                    {
                        _superBonusSubStage.DestroyOverlay();
                        await
                            _superBonusSubStage.Screen.ShowModal(
                                await _superBonusSubStage._screenFactory.PurchaseInProgressPopup());
                        _superBonusSubStage.CompleteStage(_superBonusSubStage._superBonusSubStageResult);
                    });
            }

            /// <summary>
            /// A cancelled purchase reopens the exit dialog, which can start another purchase.
            /// </summary>
            public async Task OnUserCancelled()
            {
                Analytics.Instance.SBR_BuyDialogCancel();
                _superBonusSubStage.DestroyOverlay();
                await _superBonusSubStage.AskUserAboutExit();
            }

            /// <summary>
            /// The overlay shown when buying starts stays until a success, error, failure, timeout
            /// or close removes it.
            /// </summary>
            public Task OnBuyRespinStarted()
            {
                return Task.Run(() =>
                    {
                        Analytics.Instance.SBR_BuyDialog_Buy();
                        
                        EventStream.PostEvent(new SBR_EventInfo
                            (SBR_EventName.RespinStarted,
                             Respin_dialog_action_id.Was_shown,
                             Respin_dialog_type_id.After_win));
                            
                        _superBonusSubStage.CreateOverlay();
                    });
            }

            /// <summary>
            /// Removes the overlay and shows the delay state; the flag lets a later retry switch
            /// back to the spin-again state.
            /// </summary>
            public Task OnTimeElapsed()
            {
                return Task.Run(() =>
                    {
                        _superBonusSubStage.DestroyOverlay();
                        _superBonusSubStage._superBonusScreen.GoToOneMinuteDelayState();
                        _superBonusSubStage._oneMinuteDelay = true;
                    });
            }
        }
    }
}
