/*
 * Sets the footer's pays-both-ways indicator with (true, false) at Initialize and with (false,
 * true) in OnSpin, skipping both when no footer was given. The spin hook uses the reels game
 * stored by Load, and Unsubscribe removes the handler under the same null checks.
 */
using Evtero.States;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot72
{
    /// <summary>
    /// Sets the pays-both-ways footer indicator at initialize and switches it on each spin request.
    /// </summary>
    class Slot72FooterAnimationComponent: EnvironmentComponent
    {
        FooterComponent _footer;
        protected BaseReelsGame _reelsGame;

        public Slot72FooterAnimationComponent(FooterComponent footer)
        {
            _footer = footer;
        }

        /// <summary>
        /// Left empty because nothing is read from the machine environment.
        /// </summary>
        public override void ProcessEnvironment (MachineEnvironment environment)
        {
        }

        public override void Initialize()
        {
            base.Initialize();

            if(_footer != null)
            {
                _footer.Footer.SetPaysBothWaysEnable(true, false);
            }
            
            // Depends on Load having run first. Otherwise _reelsGame is null and no spin
            // subscription is made.
            if(_reelsGame != null && _reelsGame.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequest.Entering += OnSpin;
            }
        }

        public override void Load (LoadContext context)
        {
            base.Load (context);
            _reelsGame = context.ReelsGame;
        }

        public override void Unsubscribe()
        {
            if(_reelsGame != null && _reelsGame.GameLogic != null)
            {
                // Removes the handler that Initialize added, so OnSpin stops firing. When Load
                // never ran, nothing was added and nothing is removed.
                _reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
            }
            
            base.Unsubscribe();
        }

        /// <summary>
        /// Runs as each spin request's state is entered.
        /// </summary>
        void OnSpin()
        {
            if(_footer != null)
            {
                _footer.Footer.SetPaysBothWaysEnable(false, true);
            }
        }
    }
}
