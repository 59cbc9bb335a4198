/*
 * Scatter pay component whose only change is that CreateScatterGame builds a Slot68ScatterPay.
 */
using Evtero;
using Plugin.Common.Slot.Footer;
using Plugin.VideoSlot;

namespace Plugin.Common.Slot.Slot.Slot68
{
    internal class Slot68ScatterPayComponent : ScatterPayComponent
    {
        public Slot68ScatterPayComponent(ScatterType scatterType, FooterComponent footerComponent)
            :base(scatterType, footerComponent)
        {
        }

        protected override AbstractScatterGame CreateScatterGame(ScatterType scatterType)
        {
            // The instance is kept in _scatterPayScene as well as returned, and it is built from
            // the stored _scatterType rather than the parameter.
            _scatterPayScene = new Slot68ScatterPay(_env, _footer, _game, _scatterType);
            return _scatterPayScene;
        }
    }
}
