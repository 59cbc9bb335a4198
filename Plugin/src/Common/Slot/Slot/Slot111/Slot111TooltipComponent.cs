/*
 * Drives the "tooltip_progress" button through its state machine events: it is shown when
 * initialized, moved "up" on every spin request and on free-spins end, and disabled on free-spins
 * start or recovery. Event listening is registered in Load and removed in Unload. Initialize needs
 * the game scene to be loaded first, because it posts to the button without a null check.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Plugin.Common.Slot.Components;
using ReelsEngine.BaseGame;
using ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot111
{
   class Slot111TooltipComponent : SlotComponent, IListener<Start>, IListener<Recovery>, IListener<End>
    {
        private BaseReelsGame _reelsGame;
        private Button _tooltipButton;
        /// <summary>
        /// Set by a free-spins recovery so that Initialize does not show the tooltip again after it
        /// was disabled.
        /// </summary>
        private bool _freeSpinsRecovered;

        public override void OnGameSceneLoaded(SceneObject scene)
        {
            base.OnGameSceneLoaded(scene);
            _tooltipButton = scene.FindById<Button>("tooltip_progress");
        }

        public override void Initialize()
        {
            base.Initialize();
            _reelsGame.GameLogic.IdleToMakeRequest.Triggered += OnSpin;
            if (!_freeSpinsRecovered)
            {
                _tooltipButton.PostStateMachineEvent("show");
            }

        }
        public void Handle(Start e)
        {
            EnableTooltip(false);
        }
        public void Handle(Recovery e)
        {
            _freeSpinsRecovered = true;
            EnableTooltip(false);
        }
        public void Handle(End e)
        {
            EnableTooltip(true);
        }
        /// <summary>
        /// Returns quietly if the scene has not supplied the button; "up" enables it and "disable"
        /// disables it.
        /// </summary>
        public void EnableTooltip(bool enable)
        {
            if (_tooltipButton == null)
                return;

            string transitionEvent = enable ? "up" : "disable"; 
            _tooltipButton.PostStateMachineEvent(transitionEvent);
        }
        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);
            MachineEnvironment.EventAggregator.RemoveListener(this);
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            // Guards against Unsubscribe running before Load has set the reels game.
            if (_reelsGame != null && _reelsGame.GameLogic != null)
            {
                _reelsGame.GameLogic.IdleToMakeRequest.Triggered -= OnSpin;
            }
        }

        private void OnSpin(Event e)
        {
            // Posts "up" on every spin, including during free spins, with no check that the
            // tooltip was disabled.
            _tooltipButton.PostStateMachineEvent("up");
        }
    }
}
