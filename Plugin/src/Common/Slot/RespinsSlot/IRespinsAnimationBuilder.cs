/*
 * Declares builders of interval actions for respins, one per transition, and each one takes the
 * current spin response.
 */
using Evtero.Actions;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.RespinsSlot
{
    interface IRespinsAnimationBuilder
    {
        /// <summary>
        /// The names of the methods below read as from-to pairs of states, such as make request to
        /// stop, or stop to begin respins.
        /// </summary>
        AbstractIntervalAction RespinsRecoveryAnimation(SpinResponse current);
        AbstractIntervalAction RespinsToMakeRequestAnimation(SpinResponse current);
        AbstractIntervalAction MakeRequestToStopBeginRespinsAnimation(SpinResponse current);
        AbstractIntervalAction StopToBeginRespinsAnimation(SpinResponse current);
        AbstractIntervalAction MakeRequestToStopRespinsAnimation(SpinResponse current);
        AbstractIntervalAction StopToRespinsAnimation(SpinResponse current);
        AbstractIntervalAction StopToEndRespinsAnimation(SpinResponse current); 
    }
}
