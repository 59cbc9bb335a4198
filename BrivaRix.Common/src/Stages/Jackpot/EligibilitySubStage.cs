/*
 * Shows the jackpot eligibility screen for one machine sub type and user level. It completes with
 * the bet the user chooses, or with no bet when the screen is closed. Bets and pools are read from
 * the jackpot data provider at start and again on every ticker update, and each update refreshes
 * the pools on the screen. When both lists come back empty, the stage is completed with bet 0 at
 * start or as a close on a ticker update. Unloading detaches the ticker and screen handlers.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Slots.Common;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Navigation;
using BrivaRix.Common.Managers.Jackpot;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Jackpot;

namespace BrivaRix.Common.Stages.Jackpot
{
    public class EligibilitySubStage : StageBase<EligibilityStageParams, EligibilityStageResult>
    {
        private readonly IScreenFactory _screenFactory;
        private readonly JackpotController _jackpotController;

        /// <summary>
        /// Both collections are replaced on each TryToUpdateBetsAndPoolsInfo call; OnRun and the
        /// ticker handler refresh them before reading.
        /// </summary>
        private Dictionary<JackpotPoolName, long> _bets = new Dictionary<JackpotPoolName, long>();
        private List<JackpotPoolInfo> _jpPools = new List<JackpotPoolInfo>();
        private int _userLevel;
        private int _gamesubTypeId;

        public EligibilitySubStage(IScreenFactory screenFactory,
            JackpotController jackpotController)
        {
            _screenFactory = screenFactory;
            _jackpotController = jackpotController;
        }

        /// <summary>
        /// Null until the factory returns in OnRun, which the subscribe and unsubscribe guards
        /// allow for.
        /// </summary>
        private EligibilityScreen EligibilityScreen { get; set; }

        public override IViewContext Screen
        {
            get { return EligibilityScreen; }
        }

        protected override async void OnRun()
        {
            _userLevel = Parameters.UserLevel;
            _gamesubTypeId = Parameters.MachineSubTypeId;

            // Basically if there is no bets and no pools we need to close screen without crash.
            if (!TryToUpdateBetsAndPoolsInfo())
            {
                // Close it !
                CompleteWithBet(0);
            }

            // Created after the data fetch so the screen is filled with the freshly read bets and
            // pools.
            EligibilityScreen = await _screenFactory.EligibilityScreen();
            EligibilityScreen.UpdateEligibilityData(_bets, _jpPools, _gamesubTypeId);

            // Called once the screen exists, so the screen's bet and close handlers are attached
            // along with the ticker handler.
            Subscribe();
            // Passes the stage completion task, which CompleteWithBet or ClosePressed completes.
            await Parent.Screen.ShowModal<EligibilityStageResult>(EligibilityScreen, StageCompletionSource.Task);
        }

        private void UpdateEligibilityScreen()
        {
            if (!TryToUpdateBetsAndPoolsInfo())
            {
                // On a ticker update with no data, the stage completes as if closed, giving a null
                // Bet.
                ClosePressed();
            }

            // Only the pools are pushed on ticker updates; the refreshed bets are stored but not
            // sent to the screen here.
            EligibilityScreen.UpdatePoolsData(_jpPools);
        }

        private bool TryToUpdateBetsAndPoolsInfo()
        {
            _bets = _jackpotController.JackpotDataProvider.GetEligibilityBetsByMachineAndLevel(_gamesubTypeId, _userLevel);
            _jpPools = _jackpotController.JackpotDataProvider.GetJackpotPoolsByMachineId(_gamesubTypeId);
            // Fails only when both are empty; bets without pools, or pools without bets, still
            // count as data.
            if (_bets.Count == 0 && _jpPools.Count == 0)
            {
                return false;
            }

            return true;
        }

        protected override void OnUnload()
        {
            Unsubscribe();
        }

        #region EventHandlers

        #region Subscribing-Unsubscribing

        private void Subscribe()
        {
            _jackpotController.JackpotTickerController.TickerUpdated += UpdateEligibilityScreen;
            // Without a screen only the ticker handler is attached, and Unsubscribe mirrors this
            // guard.
            if (EligibilityScreen == null) return;

            EligibilityScreen.OnBetChosen += CompleteWithBet;
            EligibilityScreen.OnClosePressed += ClosePressed;
        }

        private void Unsubscribe()
        {
            _jackpotController.JackpotTickerController.TickerUpdated -= UpdateEligibilityScreen;
            if (EligibilityScreen == null) return;

            EligibilityScreen.OnBetChosen -= CompleteWithBet;
            EligibilityScreen.OnClosePressed -= ClosePressed;
        }

        #endregion

        #region UI CallBacks

        /// <summary>
        /// The long converts to long?, so a chosen bet, including the fallback 0, yields a non-null
        /// Bet.
        /// </summary>
        private void CompleteWithBet(long bet)
        {
            CompleteStage(new EligibilityStageResult(bet));
        }

        private void ClosePressed()
        {
            CompleteStage(new EligibilityStageResult());
        }

        #endregion

        #endregion
    }

    public class EligibilityStageResult : StageResultBase
    {
        /// <summary>
        /// Null when the screen was closed; otherwise the chosen bet, or 0 when no data existed at
        /// start.
        /// </summary>
        public long? Bet { get; private set; }

        public EligibilityStageResult()
        {
            
        }

        public EligibilityStageResult(long? bet)
        {
            Bet = bet;
        }
    }

    public class EligibilityStageParams : StageParamsBase
    {
        public int MachineSubTypeId { get; set; }
        public int UserLevel { get; set; }

        public EligibilityStageParams(int machineSubTypeId, int userLevel)
        {
            MachineSubTypeId = machineSubTypeId;
            UserLevel = userLevel;
        }
    }
}
