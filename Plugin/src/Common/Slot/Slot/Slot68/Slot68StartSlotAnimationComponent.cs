/*
 * Start animation for this slot that stays on screen until the player's first spin instead of
 * being freed on a timer. Load takes the reels game from the load context. Initialize frees
 * resources at once when the last spin was a scatter; otherwise it subscribes to the request
 * state, and Unload removes that subscription. On the first request the scene and sound objects
 * are sent to their default state, and then resources are freed.
 */
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using ReelsEngine;
using ReelsEngine.BaseGame;
using BrivaRix.Common.Utils;
using Evtero.SceneV2.Resource;
using Plugin.Common.Slot;

namespace Plugin.Common.Slot.Slot.Slot68
{
    internal class Slot68StartSlotAnimationComponent : StartSlotAnimationComponent
    {
        ReelsEngine.BaseGame.BaseReelsGame _reelsGame;
        bool _firstSpin = true;

        public Slot68StartSlotAnimationComponent(string animStateName = "anim", bool isPopup = true)
            :base (animStateName, isPopup)
        {

        }

        public override void Load(Plugin.Common.Slot.Slot.LoadContext context)
        {
            base.Load(context);

            _reelsGame = context.ReelsGame;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Without a load context there is no last spin result to check, so nothing is
            // subscribed.
            if (_loadContext == null)
                return;

            if (_loadContext.ResponseWrapper.GameResponse.lastSpinResult.scatter)
            {
                FreeResources();
            }
            else
            {
                _reelsGame.GameLogic.MakeRequest.Entering += OnSpin;
            }
        }

        public override void Unload(Plugin.Common.Slot.Slot.LoadContext context)
        {
            base.Unload(context);

            if (_reelsGame != null && _reelsGame.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
            }
            _reelsGame = null;
        }


        /// <summary>
        /// Left empty so the base class's timed release does not run here; resources are released
        /// only in Initialize or OnSpin.
        /// </summary>
        protected override void StartFreeResourceTimer()
        {
        }

        private void OnSpin()
        {
            // Later requests do nothing, because the resources are freed only once.
            if (_firstSpin)
            {
                if (_sceneObject != null)
                    _sceneObject.PostStateMachineEventAsync("default");
                if (_soundObject != null)
                    _soundObject.PostStateMachineEventAsync("default");              

                FreeResources();
                _firstSpin = false;
            }
        }
    }
}
