/*
 * Connects spin responses, bet changes and free-spin state to the jackpot panel. Load only stores
 * context objects; Initialize then reads them to build the panel and hook the game state machine
 * and free-spin events, so it must run after Load. The init response supplies tier multipliers and
 * starting pools once, each later request pushes the pools of the last stopped response,
 * Accelerate asks the panel to roll its number up, and Run zeroes the won tier after a spin.
 */
using System.Globalization;
using System.Threading;
using Evtero.Scene;
using Plugin.Common.Slot.Common.Infra;
using Plugin.Common.Slot.Components;
using static Plugin.Common.Slot.Events.BetEvents;
using static Plugin.Common.Slot.Events.ReelsEvents;
using Plugin.VideoSlot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot101.Jackpot
{
    using System.Collections.Generic;

    /// <summary>
    /// Feeds progressive jackpot data and bet changes to the panel, and dims it during free spins.
    /// </summary>
    internal class MobyDickJackpotPanelComponent : ListenerSlotComponent,
        IRunnerComponent,
        IListener<Accelerate>,
        IListener<BetChanged>
    {
        #region Fields

        private SceneObject _slotScene;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private GameEnvironment _environment;

        private MobyDickJackpotPanel _panel;

        private CancellationTokenSource _cancellationTokenSource;

        private SlotStateProvider _slotState;

        private GameFeatureManager _betManager;

        private TickableObject _tickable;

        #endregion

        #region Public methods

        public override void Load(LoadContext context)
        {
            _slotScene = context.Scene;
            _environment = context.GameEnvironment;
            _cancellationTokenSource = context.CancellationTokenSource;
            _slotState = context.SlotState;
            _tickable = context.Tickable;
        }

        public override void Initialize()
        {
            _gameStateMachine = _environment.GetGameStateMachine<GameStateMachine<SpinResponse>>();

            _gameStateMachine.InitGame.ParamedEntered += InitGameOnParamedEntered;
            _gameStateMachine.MakeRequest.ParamedEntered += MakeRequestOnParamedEntered;

            _betManager = MachineEnvironment.BetManager;

            // Create must run before the panel is used, because it finds the child scene objects
            // and builds the rolling text lines.
            _panel = new MobyDickJackpotPanel(_slotScene.BFSearch<SceneObject>("jackpot"), _cancellationTokenSource);
            _panel.Create();

            _slotScene.AddChild(_panel);
            // Container returns the placeholder found by Create, so this line only gets a non-null
            // object after Create.
            _tickable.AddChild(_panel.Container);

            _slotState.StartGeneralFreeSpins += SlotStateOnStartGeneralFreeSpins;
            _slotState.StopGeneralFreeSpins += SlotStateOnStopGeneralFreeSpins;
        }

        private void MakeRequestOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            // Uses the last stopped response, not the new request, so the panel shows the values
            // that were on screen until the next spin ends.
            JackpotsUpdate(_gameStateMachine.Stop.CurrentResponse);
        }

        private void SlotStateOnStopGeneralFreeSpins(SpinResponse spinResponse)
        {
            _panel.SetActive(true);
        }

        private void SlotStateOnStartGeneralFreeSpins(SpinResponse spinResponse)
        {
            _panel.SetActive(false);
        }

        private void InitGameOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            // Multipliers are read only once, from the init response, after which this handler
            // removes itself.
            _gameStateMachine.InitGame.ParamedEntered -= InitGameOnParamedEntered;
            GetMultipliers(current);
            JackpotsUpdate(current);
            _panel.NextJackpotInfo();
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();

            // These checks let Unsubscribe run before Load or Initialize has set the fields.
            if (_slotState != null)
            {
                _slotState.StartGeneralFreeSpins -= SlotStateOnStartGeneralFreeSpins;
                _slotState.StopGeneralFreeSpins -= SlotStateOnStopGeneralFreeSpins;
            }

            if (_gameStateMachine != null)
            {
                _gameStateMachine.MakeRequest.ParamedEntered -= MakeRequestOnParamedEntered;
            }
        }

        #endregion

        public void Handle(Accelerate message)
        {
            // Called at the start of each spin; the panel rolls the number only while showing a
            // tier, defers the roll while changing tiers, and ignores it when disabled.
            _panel.Shift();
        }

        public void Handle(BetChanged message)
        {
            _panel.TotalBetUpdate(message.TotalBet);
        }

        private void JackpotsUpdate(SpinResponse current)
        {
            var states = GetProgressiveStates(current);
            if (states == null)
            {
                return;
            }
            // One entry per progressive state, indexed like the multipliers; the panel reads both
            // arrays at the tier index, which runs from 0 to 4, so each array needs at least five
            // entries.
            double[] jackpots = new double[states.Count];

            for (int i = 0; i < states.Count; i++)
            {
                jackpots[i] = states[i].coinsPrizePool;
            }

            // Total bet here is lines times the feature value.
            _panel.JackpotsUpdate(jackpots, _betManager.LinesCount*_betManager.FeatureValue);
        }

        private static List<ProgressiveState> GetProgressiveStates(SpinResponse current)
        {
            if (current == null)
            {
                return null;
            }

            // A null result makes the callers return early, so the panel keeps its previous pools
            // or multipliers.
            return current.ProgressiveStates;
        }

        private void GetMultipliers(SpinResponse current)
        {
            var states = GetProgressiveStates(current);
            if (states == null)
            {
                return;
            }

            // A fresh array is built on each call and handed to the panel, replacing the old one.
            var multipliers = new double[states.Count];

            for (int i = 0; i < states.Count; i++)
            {
                var checkpoints = states[i].checkpoints;

                if (checkpoints != null)
                {
                    foreach (var checkpoint in checkpoints)
                    {
                        // A tier with no multiplier checkpoint keeps 0, so its prize is its pool
                        // alone.
                        if (checkpoint.winType == "COLLECT_TOTAL_BET_MULTIPLIER_PRIZE")
                        {
                            multipliers[i] = System.Convert.ToDouble(checkpoint.value, CultureInfo.InvariantCulture);
                            // Only the first multiplier checkpoint of a tier counts; checkpoints
                            // valued "5" then "8" give 5.
                            break;
                        }
                    }
                }
            }

            _panel.SetMultipliers(multipliers);
        }

        /// <summary>
        /// After a jackpot win, the first tier that has checkpoints is reset to zero on the panel.
        /// </summary>
        public void Run(Awaiter<bool> awaiter)
        {
            // Reads the stopped response, not the request, so the tier matches the spin that just
            // finished.
            var current = _gameStateMachine.Stop.CurrentResponse;

            if (current == null)
            {
                return;
            }

            var states = current.ProgressiveStates;
            if (states == null)
            {
                return;
            }

            for (int index = 0; index < states.Count; index++)
            {
                if (states[index].checkpoints != null)
                {
                    // Only the tier's base pool is zeroed, and the text is not redrawn here; the
                    // new value shows at the next tier change or bet change. With a total bet of
                    // 200 and multiplier 5, that tier then shows 1000. The awaiter is not held, so
                    // the game does not wait for this step.
                    _panel.JackpotReset(index);
                    return;
                }
            }
        }
    }
}
