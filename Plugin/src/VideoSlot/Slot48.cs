/*
 * Touchable slot that turns on the initial, final and start-final videos and uses a final delay of
 * 500.
 */
namespace Plugin.VideoSlot
{
    using Evtero.Content;
    using Slots.Common;
    using Evtero.Scene;
    using Slots.Common.Plugin.Model;

    public class Slot48 : TouchableSlot
    {
        #region Constructors

        public Slot48(SlotsGame game, IContentManager commonContentManager) : base(game, commonContentManager)
        {
        }
        #endregion Constructors

        #region Methods

        protected override bool IsNeedFinalVideo()
        {
            return true;
        }

        protected override bool IsNeedStartFinalVideo()
        {
            return true;
        }

        protected override bool IsNeedInitialVideo()
        {
            return true;
        }

        protected override void BuildScatterAnimation(WinLineResult resultWinLine, int iconIndex, SlotsGame game, SceneObject components)
        {
            // Every anticipation item is reset and stopped before the base builds the scatter
            // animation, so none keeps playing during it.
            foreach (var action in m_anticipationMap)
            {
                action.Value.ResetAnticipation();
                action.Value.Stop();
            }
            
            base.BuildScatterAnimation(resultWinLine, iconIndex, game, components);
        }
        
        protected override float GetFinalDelay()
        {
            return 500.0f;
        }
        #endregion Methods
    }
}
