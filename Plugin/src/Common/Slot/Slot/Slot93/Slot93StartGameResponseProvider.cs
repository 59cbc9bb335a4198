/*
 * Applies IconConverter's edge rule to both the recovered spin's view reels and the initial reels
 * of a start-game response.
 */
namespace Plugin.Common.Slot.Slot.Slot93
{
    using Plugin.Common.Slot.ReelNetAPI;

    using ReelsEngine.BaseGame.ReelNetAPI;

    public class Slot93StartGameResponseProvider : StartGameResponseProvider
    {
        public override StartGameResponse ConvertObject(Slots.Common.Plugin.Model.StartGameResponse response)
        {
            var startGameResponse = base.ConvertObject(response);

            if (startGameResponse.SpinResponse != null)
            {
                IconConverter.TransformReels(startGameResponse.SpinResponse.ViewReels);
            }

            // Initial reels are transposed before and after the transform, so that TransformReel
            // works along their other axis.
            var reels = IconConverter.FlipReels(startGameResponse.InitialReels);
            IconConverter.TransformReels(reels);
            startGameResponse.InitialReels = IconConverter.FlipReels(reels);
            return startGameResponse;
        }   
    }
}
