/*
 * Keeps the autospin footer listener behaviour but overrides both animation factories with empty
 * bodies. As a result, this component creates neither an autospin animation nor a regular spin
 * animation.
 */
using Evtero.Scene;
using Plugin.Common.NameConventions;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot.Slot57;
using System;

namespace Plugin.Common.Slot.Slot
{
    /// <summary>
    /// Disable blinking animation in auto spin mode
    /// </summary>
    class AutoSpinAnimationComponent : AutoSpinGameLogicComponentListener
    {
        public AutoSpinAnimationComponent(FooterComponent footerComponent)
            : base(footerComponent)
        { 
        }

        protected override void CreateAutoSpinAnimation()
        { }

        protected override void CreateRegularSpinAnimation()
        { }
    }
}
