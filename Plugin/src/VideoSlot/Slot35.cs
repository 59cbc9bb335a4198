using Evtero.Content;
using Slots.Common;

namespace Plugin.VideoSlot
{
    internal class Slot35: Slot
    {
        private readonly IContentManager m_commonContentManager;

        public Slot35(SlotsGame game, IContentManager commonContentManager) : base(game, commonContentManager)
        {
            m_commonContentManager = commonContentManager;
        }

        /// <summary>
        /// Anticipation plays on the row of the first icon with id 1 on this reel, falling back to
        /// row 1 when the reel shows none.
        /// </summary>
        protected override void UpdateAnticipationReel(int reelIndex)
        {
            int reelIcon = ReelsSceneObjects[reelIndex].DisplayedIcons.IndexOf(1);
            foreach (var anticipation in m_anticipationMap)
            {
                anticipation.Value.Play(reelIndex, ReelsSceneObjects[reelIndex], reelIcon > -1 ? reelIcon : 1);
            }
        }

        /// <summary>
        /// The content manager passed in is left to the plugin that made this slot, which owns and
        /// disposes it.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
