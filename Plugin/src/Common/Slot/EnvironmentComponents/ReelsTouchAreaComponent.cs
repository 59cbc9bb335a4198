/*
 * Puts a swipe area over the reels that asks for a spin. ProcessEnvironment creates the area,
 * attaches it under a named placeholder, publishes it on the environment, hooks OnCheat to its
 * Swipe event, and keeps the reels game and slot state that OnCheat reads. Unsubscribe detaches
 * the handler, and Dispose disposes the area.
 */
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine;
using Slots.Common;
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.Common.Infra;
using static Plugin.Common.Slot.Events.FooterEvents;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    internal class ReelsTouchAreaComponent : EnvironmentComponent
    {
        #region Fields

        private AbstractCheatArea _cheatArea;
        private BaseReelsGame     _reelsGame;
        private SlotStateProvider _slotState;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Subclasses can override this to place the area under another node; by default it goes
        /// under the icons holder.
        /// </summary>
        protected virtual string CheatAreaPlaceholderTemplate
        {
            get { return MachineEnvironment.SlotParams.ResourceConvention.IconsHolderName; }
        }

        #endregion Properties

        #region Methods

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _cheatArea = CreateCheatArea(environment);
            var placeholder = environment.SlotScene.BFSearch<SceneObject>(CheatAreaPlaceholderTemplate);
            // When no placeholder is found, the area is still created and published but is not
            // added to the scene.
            if (placeholder != null)
                placeholder.AddChild(_cheatArea);
            environment.CheatArea = _cheatArea;
            _cheatArea.Swipe += OnCheat;
            _reelsGame = environment.ReelsGame;
            _slotState = environment.SlotState;
        }

        protected virtual AbstractCheatArea CreateCheatArea(MachineEnvironment environment)
        {
            IReelsConfig reelConfig = environment.ReelConfig;

            // The area is one symbol wide and as tall as the whole slot, both truncated to int,
            // and it is told the reel count.
            return new CheatArea(environment.Game,
                new Evtero.Size((int)reelConfig.SymbolSize.X, (int)reelConfig.SlotSize.Y),
                reelConfig.ReelCount, MachineEnvironment.EventAggregator);
        }

        protected void OnCheat()
        {
            // Swipes during autospins are ignored.
            if (_slotState.IsAutospins)
            {
                return;
            }

            // Either the reel logic or the game state machine being idle is enough; SpinPressed
            // is sent at most once per swipe.
            if (_reelsGame.GameLogic != null && ReelsStates.ActiveStateIs(_reelsGame.GameLogic, ReelsStates.Idle))
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<SpinPressed>();
            }
            else if (GameStateMachine != null && GameStateMachine.ActiveStateIs(ReelsStates.Idle))
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<SpinPressed>();
            }
        }

        public override void Unsubscribe()
        {
            if (_cheatArea != null)
            {
                _cheatArea.Swipe -= OnCheat;
            }
        }

        public override void Dispose()
        {
            _cheatArea.DisposeIfNotNull();
            base.Dispose();
        }

        #endregion Methods
    }
}
