/*
 * Scatter pay scene for this slot that adds nothing of its own and passes the environment, footer,
 * game and scatter type straight to ScatterPay.
 */
using Evtero;
using Plugin.Common.Slot.Footer;
using Plugin.VideoSlot;
using ReelsEngine.BaseGame;
using Evtero.Scene;

namespace Plugin.Common.Slot.Slot.Slot68
{
    internal class Slot68ScatterPay : ScatterPay
    {
        public Slot68ScatterPay(GameEnvironment env, FooterComponent footerComponent, Game game, ScatterType scatterType)
            :base(env, footerComponent, game, scatterType)
        {
        }
    }
}
