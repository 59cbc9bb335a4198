/*
 * Shows the mystery gift popup under a global overlay. When no bonus id was supplied, it first
 * creates a bonus on the server, and if that fails it shows an error popup instead. Tapping the
 * box collects the bonus with retries, records success and plays the win animation. Closing the
 * popup adds the won coins to the session. Once the modal or error popup ends, the popup's
 * handlers are detached, it is disposed and the stage completes with Succeed reporting whether
 * collection succeeded.
 */
namespace BrivaRix.Common.Stages.MysteryGift
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using BrivaRix.Common.Screens;
    using BrivaRix.Common.Screens.Popups;
    using BrivaRix.Common.Screens.Popups.MysteryGift;
    using Core;
    using Slots.Common;
    using Slots.Common.Lobby;
    using Slots.Common.Lobby.Model.Bonus;
    using XLog;

    public class MysteryGiftSubStage : StageBase<StageParamsBase, MysterySubStageResult>
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(MysteryGiftSubStage).Name);

        private readonly ScreenFactory _screenFactory;

        private readonly RequestFacade _requestFacade;

        private readonly GameSession _gameSession;

        private readonly BonusService _bonusService;

        private MysteryGiftPopup _popup;

        /// <summary>
        /// Set from bonusValue after a successful collect. It stays 0 otherwise, so closing the
        /// popup then adds nothing.
        /// </summary>
        private long _totalWin;

        /// <summary>
        /// A value of 0 means no bonus exists yet. OnRun asks the server to create one in that
        /// case.
        /// </summary>
        private int _bonusId;

        private bool _isSuccess;

        /// <summary>
        /// Ctr
        /// </summary>
        public MysteryGiftSubStage(
            ScreenFactory screenFactory,
            RequestFacade requestFacade,
            GameSession gameSession,
            BonusService bonusService)
        {
            _screenFactory = screenFactory;
            _requestFacade = requestFacade;
            _gameSession = gameSession;
            _bonusService = bonusService;
        }

        public override IViewContext Screen
        {
            get
            {
                return _popup;
            }
        }

        /// <summary>
        /// Call this before the stage runs. Passing 0 makes OnRun create a new bonus.
        /// </summary>
        public void Initiliaze(int bonusMysteryGiftId)
        {
            _bonusId = bonusMysteryGiftId;
        }

        protected override async void OnRun()
        {
            try
            {
                // This records failures raised inside the overlay block, so the error popup is
                // shown only after the overlay has been removed.
                var isError = false;

                using (Static.OverlayManager.ShowGlobalOverlay())
                {
                    try
                    {
                        _popup = await _screenFactory.GetMysteryGiftPopup();

                        _popup.OnTapBoxAction += OnTapBox;
                        _popup.Close += PopupOnClose;

                        if (_bonusId == 0)
                        {
                            CreateBonusResponse response = await _requestFacade.CallAndRepeatWhileFails(
                                () => _bonusService.CreateMysteryGiftBonusAsync(), Parent.Screen, CancellationToken);
                            // If the response carries no bonus, _bonusId stays 0 and the error
                            // popup is shown below.
                            if (response != null && response.bonus != null)
                            {
                                _bonusId = response.bonus.bonusId;
                            }
                        }
                    }
                    catch (AppException appException)
                    {
                        Log.Error("AppException: Get User Bonuses is failed", appException);
                        isError = true;
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Unknown exception: Get User Bonuses is failed", exception);
                        isError = true;
                    }
                }

                if (_bonusId == 0 || isError)
                {
                    await SomethingWentWrong();
                }
                else
                {
                    await Parent.Screen.ShowModal(_popup, CancellationToken, 0.75f);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                Log.Error("Unknown exception: Mystery Gift stage is failed", exception);
            }
            finally
            {
                // The popup's handlers are detached and the popup disposed on every path, but the
                // field itself is not cleared.
                if (_popup != null)
                {
                    _popup.OnTapBoxAction -= OnTapBox;
                    _popup.Close -= PopupOnClose;
                    _popup.Dispose();
                }
            }

            // Both outer catches swallow their exceptions, so completion is reached whenever OnRun
            // finishes.
            CompleteStage(new MysterySubStageResult { Succeed = _isSuccess });
        }

        private async Task SomethingWentWrong()
        {
            ReconnectPopup view = await _screenFactory.SomethingWentWrong();
            await Parent.Screen.ShowModal(view, default(CancellationToken), 0.85f);
        }

        /// <summary>
        /// The bool argument is ignored, and the coins are added however the popup was closed.
        /// </summary>
        private void PopupOnClose(bool b)
        {
            _gameSession.AddToCoins(_totalWin);
        }

        private async void OnTapBox()
        {
            try
            {
                CollectBonusResponse collectBonusResponse = await _requestFacade.CallAndRepeatWhileFails(
                    async () => await _bonusService.CollectUserBonusAsync(_bonusId), Parent.Screen, CancellationToken);
                // A null response or any status other than "SUCCESSFUL" leaves _isSuccess false
                // and shows the error popup.
                if (collectBonusResponse == null || collectBonusResponse.bonusOperationStatus != "SUCCESSFUL")
                {
                    _popup.ProcessError();
                    await SomethingWentWrong();
                    return;
                }

                Log.Error(string.Format("Collection status Mystery gift ... {0}", collectBonusResponse.bonusOperationStatus));

                _isSuccess = true;
                // Clearing the session's bonus info means GetBonusIdMysteryGift finds no pending
                // bonus afterwards.
                _gameSession.UserBonusInfo = null;

                _totalWin = collectBonusResponse.bonusValue;

                _popup.StartAnimation(_totalWin);
            }
            catch (AppException appException)
            {
                // On an exception the popup only shows its error state; no error popup follows.
                _popup.ProcessError();
                Log.Error("AppException: Collect user Mystery Gift is failed", appException);
            }
            catch (Exception exception)
            {
                _popup.ProcessError();
                Log.Error("Unknown exception: Collect user Mystery Gift is failed", exception);
            }
        }
    }

    /// <summary>
    /// MysterySubStageResult class.
    /// </summary>
    public class MysterySubStageResult : StageResultBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether the mystery gift was collected. 
        /// </summary>
        public bool Succeed { get; set; }
    }
}
