/*
 * Runs a selectable scatter round shown as an overlay rather than inside the reel scene. When the
 * reels start a scatter, OnStartScatter builds the game, positions its scene and sends it out with
 * ShowNormalEvent and a fresh task. A player pick goes through OnSelectionScatter, which requests
 * the result, updates the free-spin counter and has the game show it. The round closes on the
 * confirmation button's click or on the game's own end event, whichever was subscribed, and
 * OnScatterGameEnded then completes the task, reports the chosen free-spin mode and sends the
 * reels to MakeRequest. The base class's Load must run first, since every step uses the context it
 * stores.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MinigameEngine.Core.Messaging;
using Evtero.Scene;
using Evtero.SceneV2;
using ReelsEngine.BaseGame;
using Evtero.SceneV2.Widgets;
using Plugin.VideoSlot;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slot = Plugin.Common.Slot.Slot;
using SlotEvents = Plugin.Common.Slot.Events.SlotEvents;
using FreeSpinEvents = ReelsEngine.EventArgs.FreeSpins;

namespace Plugin.Common.Slot.Scatter
{
    internal class AdvancedScatterGameComponent : BaseScatterGameComponent
    {
        /// <summary>
        /// Handed to ShowNormalEvent when the scene is shown and completed in OnScatterGameEnded;
        /// recreated for each round.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;

        /// <summary>
        /// When the scene has this button, its click ends the round and the game's ScatterGameEnded
        /// event is not subscribed.
        /// </summary>
        private Button _conformationButton;

        private readonly bool _onCenter;

        /// <summary>
        /// Passed to ShowNormalEvent; the horizontal-position constructor keeps the default 0.35
        /// and leaves _onCenter false.
        /// </summary>
        private readonly float _fade;

        /// <summary>
        /// Set only when the server returns an info for the picked item; its Id becomes
        /// FreeSpinModeId in ScatterIsFinished, which falls back to 0 while this is null.
        /// </summary>
        private ScatterInfo _selectedScatterInfo;

        private SceneObject _stopButtonBlock;

        /// <summary>
        /// Null leaves X where centring or the scene builder put it.
        /// </summary>
        private readonly float? _horizontalPosition;

        public AdvancedScatterGameComponent(ScatterType scatterType, bool onCenter = false, float fade = 0.35f)
            : base(scatterType)
        {
            this._onCenter = onCenter;
            this._fade = fade;
        }

        /// <summary>
        /// The form the expanding scatter machines call by name (ordered apart from the one above):
        /// the game is placed at the given share of the free horizontal range. Like every scatter
        /// game of this component it is shown growing from the centre, expanding or not.
        /// </summary>
        public AdvancedScatterGameComponent(ScatterType scatter, float horizontalPosition, bool isExpandingScatter)
            : this(scatter)
        {
            this._horizontalPosition = horizontalPosition;
        }

        protected override void OnStartScatter(List<List<int>> viewReels)
        {
            // Base OnStartScatter is not called, so the cheat area, dark overlay, ScatterIsStarted
            // message and scatter_holder container handled there are not touched in this variant.
            this._scatterGame = CreateScatterGame(_scatterType);
            
            this._scatterGame.Create(viewReels, _scatterType.IconId, _sceneBuilder, _contentManager, _slotParams.ResourceConvention.ScatterSceneName);

            this._scatterGame.OnSelectionScatter += OnSelectionScatter;

            if (_scatterType.ConformationButton != null)
            {
                this._conformationButton = this._scatterGame.Scene.FindById<Button>(_scatterType.ConformationButton);
            }

            if (this._conformationButton != null)
            {
                this._conformationButton.Clicked += OnScatterGameEnded;
            }
            else
            {
                this._scatterGame.ScatterGameEnded += OnScatterGameEnded;                
            }

            // The footer image named by the scatter type covers the stop button until the round ends.
            if (_scatterType.StopButtonBlockImg != null)
            {
                this._stopButtonBlock = MachineEnvironment.FooterScene.FindById<SceneObject>(_scatterType.StopButtonBlockImg);
            }

            if (this._stopButtonBlock != null)
            {
                this._stopButtonBlock.Visible = true;
            }

            // Created before the show message so the event carries this round's task.
            _taskCompletionSource = new TaskCompletionSource<bool>();

            if (this._onCenter)
            {
                Utils.CenterSceneFullPosition(this._scatterGame.Scene, null);
            }

            if (this._horizontalPosition.HasValue)
            {
                // Centring sets Y and the size first; only X is replaced. Example: width 1280,
                // Left 0, scene width 480 and position 0.25 give X = (1280 - 480) * 0.25 + 0 =
                // 200; 0 gives X = Left and 1 gives Left + Width - scene width. Values are not
                // clamped.
                var model = Utils.CenterSceneFullPosition(this._scatterGame.Scene, null).Model;
                model.Position = new Evtero.Vector2D((Utils.CoordinateSystem.Width - model.Size.Width) * this._horizontalPosition.Value + Utils.CoordinateSystem.Left, model.Position.Y);
            }

            MachineEnvironment.EventAggregator.SendMessageAsync(
                new SlotEvents.ShowNormalEvent(this._scatterGame.Scene, _taskCompletionSource, this._fade, true));

            // Start comes after the show message; for AdvancedTouchableScatterGame it does
            // nothing, so the round waits on a button click.
            _scatterGame.Start();
        }

        public override void Unload(Slot.LoadContext context)
        {
            if (this._scatterGame != null)
            {
                this._scatterGame.ScatterGameEnded -= OnScatterGameEnded;
                this._scatterGame.Dispose();
            }  

            // Base Unload then unhooks StartScatter and pays any _coinsScatterWin, which this
            // variant never adds to.
            _selectedScatterInfo = null;
            _conformationButton = null;
            _stopButtonBlock = null;

            base.Unload(context);
        }

        protected override async void OnSelectionScatter(int selection)
        {
            // Unhooked before the await so later picks are ignored; it is not re-subscribed, so a
            // null response leaves the scene shown with no results.
            this._scatterGame.OnSelectionScatter -= OnSelectionScatter;
            var response = await this.DoScatterGameRequestAsync(selection);

            if (response == null)
            {
                return;
            }

            var selectedScatterInfo = response.ScatterInfos[selection];

            if (selectedScatterInfo != null)
            {
                // Falls back to the stored game response's last spin when there is no current spin
                // result. Example: 2 gift spins and a picked info worth 8 give 10, sent as both
                // current and total count. Unlike the base handler, PossibleWins is not added to
                // _coinsScatterWin.
                var totalFreeSpinsCount = (this._responseWrapper.SpinResult ?? this._responseWrapper.GameResponse.lastSpinResult).giftFreeSpins + selectedScatterInfo.FreeSpinCount;

                MachineEnvironment.EventAggregator.SendMessageAsync(
                    new FreeSpinEvents.UpdateCount(totalFreeSpinsCount, totalFreeSpinsCount, 0));

                this._selectedScatterInfo = selectedScatterInfo;
            }                

            this._scatterGame.ShowResults(response, selection);
        }

        protected void OnScatterGameEnded()
        {
            // Unhooks the same source OnStartScatter chose, so a later click or end event cannot
            // run this a second time.
            if (this._conformationButton != null)
            {
                this._conformationButton.Clicked -= OnScatterGameEnded;
            }
            else
            {
                this._scatterGame.ScatterGameEnded -= OnScatterGameEnded;
            }
            

            if (this._stopButtonBlock != null)
            {
                this._stopButtonBlock.Visible = false;
            }

            this._scatterGame.Dispose();

            // Completing the task lets whatever waits on the task handed to ShowNormalEvent
            // continue.
            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.TrySetResult(true);
            }

            MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.FreeSpinInResult>();

            MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.ScatterIsFinished {FreeSpinModeId = this._selectedScatterInfo != null ? this._selectedScatterInfo.Id : 0});

            // The scatter request takes the free-spin request's animation before the state machine
            // moves to MakeRequest; the base component goes to NextProcess instead.
            _reelsGame.GameLogic.ScatterToMakeRequest.Animation =
                _reelsGame.GameLogic.FreeSpinToMakeRequest.Animation;

            ReelsStates.GoTo(_reelsGame.GameLogic, ReelsStates.MakeRequest);
        }

        protected override AbstractScatterGame CreateScatterGame(ScatterType scatterType)
        {
            return new AdvancedTouchableScatterGame();
        }
    }
}
