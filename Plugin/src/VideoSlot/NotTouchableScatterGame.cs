/*
 * Scatter game with no player choice: Start reports selection 0 right after Init, and results run
 * as "Win" plus the scatter count, such as "Win3".
 */
using MinigameEngine.Core.Messaging;

namespace Plugin.VideoSlot
{
    public class NotTouchableScatterGame : AbstractScatterGame
    {
        public override void Start()
        {
            base.Start();
            RaiseScatterSelected(0);
        }

        protected override string GetScatterRunName()
        {
            return SCATTER_RUN + _columns.Count;
        }
    }
}
