/*
 * Leaves out the base respin recovery popup when the recovered spin is a scatter.
 */
namespace Plugin.Common.Slot.Slot.Slot93
{
    using ReelsEngine.BaseGame.ReelNetAPI;

    using Slot.Slot57;

    internal class Slot93RespinRecoveryPopupComponent : RespinRecoveryPopupComponent
    {
        protected override void OnRespinRecovery(SpinResponse response)
        {
            if (response.IsScatter)
            {
                return;
            }

            base.OnRespinRecovery(response);
        }
    }
}
