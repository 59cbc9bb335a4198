/*
 * Footer behaviour for Slot111. It keeps the win display during free spins when the reels
 * accelerate, and it skips the base stop handling when expanded wilds sit on win lines.
 */
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Events;
using Plugin.Common.Slot.Footer;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot111
{
    public class Slot111FooterComponent : FooterComponent
    {
        private SlotStateListener _slotStateListener;

        public Slot111FooterComponent(int stepLines)
            : base(stepLines) { }

        public Slot111FooterComponent() {}

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _slotStateListener = (context.GameScene as GraphicsSlotGame<BaseReelsGame>).SlotStateListener;
        }

        public override void Handle(Events.ReelsEvents.Accelerate message)
        {
            // The win is cleared only outside free spins, so during free spins the previous win
            // stays on the footer.
            if (!_slotStateListener.IsFreeSpins)
            {
                _footer.ResetWin();
            }
            _footer.ToBusySpin();

            _footer.OnReelsAccelerate();
        }

        public override void Handle(Events.ReelsEvents.Stop message)
        {
            // Base stop handling runs only when a current spin result exists and Slot111Helper
            // reports no expanded wild on its win lines.
            if (_responseWrapper.SpinResult != null && !Slot111Helper.IsExpandedWildOnWinLines(_responseWrapper.SpinResult.winLines, _responseWrapper.SpinResult.viewReels))
            {
                base.Handle(message);
            }
        }
    }
}
