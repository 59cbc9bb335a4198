/*
 * Messages for the event aggregator: two empty signals, for sand fall and giant icon showing, and
 * one carrying a received start-game response.
 */
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot93
{
    internal class Slot93Events
    {
        public class SandFallShow
        {
        }

        public class GiantIconShow
        {
        }

        public class StartGameResponseReceived
        {
            public StartGameResponse Response { get; private set; }

            public StartGameResponseReceived(StartGameResponse response)
            {
                Response = response;
            }
        }
    }
}
