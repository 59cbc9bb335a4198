/*
 * Footer for this slot that builds a CustomFooter with the spin button and free-spin counter,
 * keeps a total-bonus-win text, and hides itself during magic-orb free spins. Load stores the
 * response wrapper and OnGameSceneLoaded finds the bonus text; both have to run before Initialize,
 * which writes the last spin's freeSpinsAmount into that text. Events from the shared free-spin
 * state provider reset the bonus text to 0 when a magic-orb round begins and show the footer again
 * when free spins end.
 */
using System;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Footer;
using ReelsEngine;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenFooterComponent : FooterWithGameStateMachine, IRunnerComponent
    {
        private readonly HalloweenFreeSpinStateProvider _freeSpinStateProvider;

        private CustomFooter _customFooter;
        private ResponseWrapper _responseWrapper;

        private TextSceneObject _bonusTxt;

        protected override SpinStopFooter CreateFooter(LoadContext context, SceneObject standardFooterScene)
        {
            _customFooter = new CustomFooter(standardFooterScene, context.ResponseWrapper.AutoSpinEnabled, MachineEnvironment.EventAggregator);
            return _customFooter;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
        }

        public override void OnGameSceneLoaded(SceneObject scene)
        {
            _customFooter.AddSpinButton(scene);
            _customFooter.AddFreeSpinsCounter(scene.FindById<TextSceneObject>("freespins_text"));
            _bonusTxt = scene.FindById<TextSceneObject>("total_bonus_win");
        }

        public override void Initialize()
        {
            base.Initialize();
            _bonusTxt.Text = _responseWrapper.GameResponse.lastSpinResult.freeSpinsAmount.ToCommaSeparatedString();
        }

        public HalloweenFooterComponent(HalloweenFreeSpinStateProvider freeSpinStateProvider)
        {
            _freeSpinStateProvider = freeSpinStateProvider;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _freeSpinStateProvider.BeginFreeSpin += OnBeginFreeSpin;
            _freeSpinStateProvider.EndFreeSpin += OnEndFreeSpin;
            _freeSpinStateProvider.FreeSpin += OnFreeSpin;
        }

        /// <summary>
        /// Only a magic-orb round resets the bonus total; other rounds keep the shown value.
        /// </summary>
        private void OnBeginFreeSpin(bool isMagicOrb)
        {
            if (isMagicOrb)
            {
                _bonusTxt.Text = "0";
            }
        }

        /// <summary>
        /// Hides the footer on each magic-orb free spin; OnEndFreeSpin shows it again.
        /// </summary>
        private void OnFreeSpin(bool isMagicOrb)
        {
            if (isMagicOrb)
            {
                Footer.Scene.SetVisibility(false);
            }
        }
        private void OnEndFreeSpin()
        {
            Footer.Scene.SetVisibility(true);
        }

        public override void Unsubscribe()
        {
            // Removes the same handlers Subscribe added before the base unsubscribes, so the
            // provider stops calling into this footer.
            _freeSpinStateProvider.BeginFreeSpin -= OnBeginFreeSpin;
            _freeSpinStateProvider.EndFreeSpin -= OnEndFreeSpin;
            _freeSpinStateProvider.FreeSpin -= OnFreeSpin;
            base.Unsubscribe();
        }

        public void Run(Awaiter<bool> awaiter)
        {
            // Animates the bonus text to the spin result's freeSpinsAmount, converted to a long,
            // with 750 as the animation length.
            _bonusTxt.AnimateDigitValue(Convert.ToInt64(_responseWrapper.SpinResult.freeSpinsAmount), 750f);
        }
    }
}
