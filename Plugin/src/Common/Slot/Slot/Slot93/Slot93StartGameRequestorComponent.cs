/*
 * Rewrites the start-game response before the base handles it. Every COMPOSITE_ICON_ID in
 * InitialReels is replaced in place, so both the base processing and the StartGameResponseReceived
 * message sent afterwards see the edited reels.
 */
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot93
{
    class Slot93StartGameRequestorComponent : StartGameRequestorComponent
    {
        protected override void ProcessStartGameResponse(StartGameResponse response)
        {
            // Replaces icon 12 with icon 3
            for (int reelName = 0; reelName < response.InitialReels.Count; reelName++)
            {
                for (int index = 0; index < response.InitialReels[reelName].Count; index++)
                {
                    if (response.InitialReels[reelName][index] == Slot93Constants.COMPOSITE_ICON_ID)
                        response.InitialReels[reelName][index] = 3;
                }
            }

            base.ProcessStartGameResponse(response);
            MachineEnvironment.EventAggregator.SendMessageAsync<Slot93Events.StartGameResponseReceived>(new Slot93Events.StartGameResponseReceived(response));
        }
    }
}
