/*
 * Shows slot wins in the footer in one of two ways: when KingOfGrillUtils.IsWinGrill is set, it
 * runs a counting digit animation on the KingOfGrillFooter's TotalWinCenter label, and otherwise
 * it calls _footer.SetWin. Load keeps the Game, Initialize builds the ActionActivator from it, and
 * CreateFooter builds the footer. Load must therefore come before Initialize for the activator to
 * get a game. A SpinPressed that arrives while the animation runs stops it and sets the win text
 * to zero.
 */
using System;
using XLog;
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Evtero.Actions;
using Plugin.GameControls;

using Slots.Common;
using Slots.Common.Utils;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot85;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Footer.SpinButtons;
using Plugin.Common.Slot.Events;
using static Plugin.Common.Slot.Events.SlotEvents;

namespace Plugin.Common.Slot.Footer
{
    class KingOfGrillFooterComponent : FooterWithGameStateMachine, IListener<Events.FooterEvents.SpinPressed>
    {
        private const int DigitsAnimateDuration = 1500;

        private KingOfGrillFooter _kingOfGrillFooter;

        private ActionActivator _actionActivator;

        private Game _game;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _game = context.Game;
        }

        public override void Initialize()
        {
            base.Initialize();

            _actionActivator = new ActionActivator(_game);
        }

        /// <summary>
        /// Runs the action through the shared activator and hooks a one-shot Done handler that
        /// stops the activator and then unsubscribes itself. A null action, or a call made before
        /// Initialize has built the activator, does nothing.
        /// </summary>
        private void StartDigitAnimation(AbstractAction abstractAction)
        {
            if (abstractAction == null || _actionActivator == null)
            {
                return;
            }

            _actionActivator.Action = abstractAction;
            // Declared before it is assigned so the lambda can refer to itself when it removes its
            // own subscription from Done.
            Action localAction = null;
            localAction = () =>
            {
                _actionActivator.Stop();
                abstractAction.Done -= localAction;
            };

            abstractAction.Done += localAction;
            _actionActivator.Start();
        }

        protected override SpinStopFooter CreateFooter(LoadContext context, SceneObject standardFooterScene)
        {
            _kingOfGrillFooter = new KingOfGrillFooter(standardFooterScene, context.ResponseWrapper.AutoSpinEnabled, IsMaxBetMode, context.EventAggregator);
            return _kingOfGrillFooter;
        }

        public override void Handle(Events.SlotEvents.Win message)
        {
            if (KingOfGrillUtils.IsWinGrill)
            {
                AbstractAction digitsAnimationAction = _kingOfGrillFooter.TotalWinCenter.GetAnimateTextLabelDigitAction(message.Count, DigitsAnimateDuration);
                StartDigitAnimation(digitsAnimationAction);
            }
			else
			{
				_footer.SetWin(message.Count, (long)message.FreeSpinsAmount);
			}
        }

        public void Handle(Events.FooterEvents.SpinPressed message)
        {
            // Only an animation that is still running is cut short; otherwise a spin press leaves
            // the win text as it is.
            if (_actionActivator != null && _actionActivator.Started)
            {
                _actionActivator.Stop();
                _footer.SetWin(0);
            }
        }

    }
}
