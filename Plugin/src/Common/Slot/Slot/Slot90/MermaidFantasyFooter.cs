/*
 * Footer that centres the free-spin border indicator horizontally. The indicator is placed halfway
 * between the world x of the slot scene's "indicator_holder" and the contest panel width.
 */
using Evtero.Scene;
using Plugin.Common.Slot.Footer;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot90
{
    class MermaidFantasyFooter : SpinStopFooter
    {
        private const string PLACEHOLDER = "indicator_holder";
        public MermaidFantasyFooter(SceneObject footerSceneObject, bool autoSpinEnabled, bool maxBetEnabled,
            IEventAggregator eventAggregator)
            : base(footerSceneObject, autoSpinEnabled, maxBetEnabled, eventAggregator)
        {
        }

        public void OffSetFsBorder(SceneObject gameScene,SceneObject slotScene, int contestPanelWidth)
        {
            // Sets the origin to the top centre, so the position assigned below is the indicator's
            // horizontal centre.
            _borderIndicator.Model.Origin = new Evtero.Vector2D(_borderIndicator.Model.Size.Width * 0.5f, 0);
           var indicator = slotScene.BFSearch<SceneObject>(PLACEHOLDER);
            // Midpoint of the placeholder's x and the panel width: x 200 and width 600 give 400.
            var fsBorderPosition = 
                (GetWorldPosiion(gameScene,indicator).X + contestPanelWidth) * 0.5f;
            _borderIndicator.Model.Position = new Evtero.Vector2D(fsBorderPosition,
                _borderIndicator.Model.Position.Y);
        }

        /// <summary>
        /// Adds the local positions of each parent up to, but not including, gameScene. gameScene
        /// must be an ancestor of sceneObject for the loop to end there.
        /// </summary>
        private Evtero.Vector2D GetWorldPosiion(SceneObject gameScene,SceneObject sceneObject)
        {
            var globalPosition = sceneObject.Model.Position;
            for (var paren = sceneObject.SceneParent; !paren.Equals((gameScene)); paren = paren.SceneParent)
            {
                globalPosition += paren.Model.Position;
            } 
            return globalPosition;
        }
    }
}
