/*
 * Offers a pick of feature games when a spin ends in a MINI_GAME scatter, then restarts the spin
 * state machine with the chosen feature. Load stores the context; Initialize, which needs the
 * reels game from Load, hooks the Scatter state and, for recovery, the Idle and GiftSpinRecovery
 * states. Entering opens the subclass's popup through ShowNormalEvent and keeps the response; the
 * popup's Finished event completes the task and rewrites that response as a bonus, a free-spin
 * start or a coin win before DoStart. Unsubscribe removes the three hooks.
 */
namespace Plugin.Common.Slot.ScatterGameSelector
{
    using System;
    using System.Threading.Tasks;

    using MinigameEngine.Core.Messaging;

    using Evtero;
    using Evtero.Content;
    using Evtero.Scene;
    using Evtero.SceneV2;
    using Evtero.SceneV2.Widgets;

    using Plugin.Common.Slot.Components;

    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.GameStateMachine;
    using ReelsEngine.BaseGame.GameStateMachine.States;
    using ReelsEngine.BaseGame.ReelNetAPI;

    using Slots.Common;

    using SlotEvents = Plugin.Common.Slot.Events.SlotEvents;
    using FreeSpinEvents = ReelsEngine.EventArgs.FreeSpins;

    internal abstract class ScatterGameSelectorComponent : SlotComponent
    {
        #region Fields
        /// <summary>
        /// Fetched from the reels game environment in Initialize; null before that, which
        /// Unsubscribe checks.
        /// </summary>
        private GameStateMachine<SpinResponse> _gameStateMachine;

        /// <summary>
        /// Response of the scatter spin, kept so OnFinished can rewrite it and pass it to DoStart.
        /// </summary>
        private SpinResponse _scatterResponse;
        #endregion
        #region Members

        protected Slot.LoadContext.ScatterGameRequestAsync _scatterGameRequest;

        protected IContentManager _contentManager;

        protected SceneBuilder _builder;

        private TaskCompletionSource<bool> _taskCompletionSource;

        private BaseReelsGame _reelsGame;

        private ResponseWrapper _responseWrapper;

        protected Plugin.VideoSlot.GameFeatureManager _gameFeatureManager;

        /// <summary>
        /// Called on each MINI_GAME scatter entry; the popup supplies the scene, fade and centring
        /// flag for ShowNormalEvent and raises Finished with the pick.
        /// </summary>
        protected abstract AbstractScatterPopup CreateScatterPopup();
        #endregion
        #region Overrides
        public override void Load(Slot.LoadContext context)
        {
            _reelsGame = context.ReelsGame;
            _scatterGameRequest = context.DoScatterRequestAsync;
            _contentManager = context.ContentManager;
            _builder = context.SceneBuilder;
            _responseWrapper = context.ResponseWrapper;
        }

        public override void Initialize()
        {
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _gameFeatureManager = MachineEnvironment.BetManager;

            _gameStateMachine.Scatter.ParamedEntered += ScatterOnEntered;
            _gameStateMachine.Idle.ParamedEntered += CheckScatterRecovery;
            _gameStateMachine.GiftSpinRecovery.ParamedEntered += CheckScatterRecovery;
        }

        /// <summary>
        /// Runs after PopupIsOpened and before the popup is created; empty here.
        /// </summary>
        protected virtual void PrepareSlot()
        {
        }

        protected void CheckScatterRecovery(SpinResponse current, SpinResponse previous)
        {
            // Idle and GiftSpinRecovery entries reach the popup only while the response still
            // carries a scatter; the MINI_GAME check follows in ScatterOnEntered.
            if (current.IsScatter)
            {
                ScatterOnEntered(current, previous);
            }
        }

        private async void ScatterOnEntered(SpinResponse current, SpinResponse previous)
        {
            try
            {
                // Any other scatter type returns with nothing sent.
                if (current.ScatterType != "MINI_GAME")
                {
                    return;
                }

                MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>();

                PrepareSlot();

                var popup = this.CreateScatterPopup();
                popup.Finished += this.OnFinished;

                _taskCompletionSource = new TaskCompletionSource<bool>();
                // The task and response are replaced on each entry, so OnFinished acts on the
                // latest scatter.
                _scatterResponse = current;

                Utils.CenterSceneFullPosition(popup.Scene);

                this.MachineEnvironment.EventAggregator.SendMessage(
                    new SlotEvents.ShowNormalEvent(popup.Scene, _taskCompletionSource, popup.Fade, popup.IsShowFromCenter));

                // A cancelled task throws OperationCanceledException, caught below so this async
                // void handler ends quietly.
                await _taskCompletionSource.Task;
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void OnFinished(GameSelected gameSelected)
        {
            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.TrySetResult(true);
            }

            // None completes the task and leaves the response and state machine untouched.
            if (gameSelected.Type == FeaturedType.None)
            {
                return;
            }

            var response = this._scatterResponse;
            // Scatter flags are cleared so neither CheckScatterRecovery nor the MINI_GAME check
            // matches this response again.
            response.ScatterType = null;
            response.IsScatter = false;

            switch (gameSelected.Type)
            {
                case FeaturedType.Bonus:
                    {
                        response.IsBonus = true;
                        this._gameStateMachine.DoStart(response);
                        this.MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>();
                    }

                    break;

                case FeaturedType.FreeSpins:
                    {
                        // This branch sends no PopupIsClosed, unlike Bonus and Coins.
                        this.StartFreeSpins(gameSelected, response);
                    }

                    break;

                case FeaturedType.Coins:
                    {
                        this._gameStateMachine.DoStart(response);
                        this.MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>();

                        // The Win is sent after DoStart, carrying the popup's total.
                        this.MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(gameSelected.TotalWin));
                    }

                    break;
            }
        }

        protected virtual void StartFreeSpins(GameSelected gameSelected, SpinResponse response)
        {
            // TotalWin is used as the free-spin count. Example: 3 gift spins and a TotalWin of 10
            // give 13, written to current, total and FreeSpins.Count and sent in UpdateCount and
            // Recovery with the picked mode id; the sum is cast to int.
            var totalFreeSpinsCount = (int)((this._responseWrapper.SpinResult ?? this._responseWrapper.GameResponse.lastSpinResult).giftFreeSpins + gameSelected.TotalWin);
            response.freeSpinModeId = gameSelected.SelectedInfo.Id;
            response.CurrentFreeSpins = totalFreeSpinsCount;
            response.TotalFreeSpins = totalFreeSpinsCount;
            response.FreeSpins.Count = totalFreeSpinsCount;
            response.FreeSpins.IsBegin = true;

            this.MachineEnvironment.EventAggregator.SendMessageAsync(new FreeSpinEvents.UpdateCount(totalFreeSpinsCount, totalFreeSpinsCount, 0));
            this.MachineEnvironment.EventAggregator.SendMessageAsync(
                new FreeSpinEvents.Recovery(false, totalFreeSpinsCount, totalFreeSpinsCount, 0d, gameSelected.SelectedInfo.Id, 0));

            this._gameStateMachine.DoStart(response);
        }

        public override void Unsubscribe()
        {
            if (_gameStateMachine != null)
            {
                _gameStateMachine.Scatter.ParamedEntered -= ScatterOnEntered;
                _gameStateMachine.Idle.ParamedEntered -= CheckScatterRecovery;
                _gameStateMachine.GiftSpinRecovery.ParamedEntered -= CheckScatterRecovery;
            }
        }
        #endregion
    }
}
