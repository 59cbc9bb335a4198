/*
 * Slot 40 puts a start intro over the slot scene. Create builds the base slot first, then the
 * intro. The intro loads through a content manager that combines the plugin's content with this
 * game's package, and sits under a fade in one container added to the scene. When the intro's
 * "anim" state finishes entering, a delayed action removes the intro and frees that content
 * manager, or Destroy frees it if the plugin goes first.
 */
using Evtero.Content;
using Evtero.Scene;
using Plugin.Common;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;
namespace Plugin.VideoSlot
{
    public class VideoSlot40 : VideoSlotPlugin
    {
        private SceneObject m_startScene;
        /// <summary>
        /// Holds the intro's content from CreateIntroPopup until RemoveStartScreen disposes it and
        /// clears it.
        /// </summary>
        private Evtero.Content.IContentManager m_startContentManager;
        public VideoSlot40(GameService gameService, UserSettings userSettings, GameSession gameSession)
            : base(40, gameService, userSettings, gameSession,false)
        { }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            CreateIntroPopup();
        }

        /// <summary>
        /// Builds a centred intro over a 0.8 fade. It is removed 1000 ms after the "anim" state's
        /// enter action completes, and the subscription fires only once.
        /// </summary>
        protected virtual void CreateIntroPopup()
        {
            m_startContentManager = CompositeContentManager.Build(m_game, m_contentManager, this.GetPackageName());
            var root = new Evtero.Scene.SceneBuilder(m_game, m_startContentManager).BuildSceneObject<SceneObject>(
                "root", 
                m_startContentManager.Load<Evtero.SceneV2.Resource.SceneResource>("slot/popups/start/scene.object"));
            // Centres the root: x is half the spare width, and y is half the spare height plus the
            // coordinate system's Top. For example, a width of 1024 with a 600-wide root gives an
            // x of 212.
            root.Model.Position = new Evtero.Vector2D(
                (m_game.GraphicsDevice.CoordinateSystem.Width  -  root.Model.Size.Width)  * 0.5f,
                (m_game.GraphicsDevice.CoordinateSystem.Height - root.Model.Size.Height) * 0.5f + m_game.GraphicsDevice.CoordinateSystem.Top);
            var state = root.StateMachine.FindStateById<Evtero.States.State>("anim");
            Utils.SubscribeFireOnceEvent(a => state.EnterAction.Done += a, a => state.EnterAction.Done -= a, () =>
                Utils.BuildDelayedAction(RemoveStartScreen, 1000, m_game.Platform.GameThreadEnvironment.SynchronizationContext, this));
            var loadingSprite = new FadeSceneObject(m_game, m_startContentManager, 0.8f);
            m_startScene = new SceneObject(m_game, m_startContentManager);
            // The fade goes in before the root, and both sit in m_startScene, so one RemoveChild
            // takes away the whole intro.
            m_startScene.AddChild(loadingSprite);
            m_startScene.AddChild(root);
            Scene.AddChild(m_startScene);
        }

        private void RemoveStartScreen()
        {
            // The content manager is released before the disposed check, so it is freed even if
            // the plugin is already gone.
            if (m_startContentManager != null)
            {
                m_startContentManager.Dispose();
                m_startContentManager = null;
            }            
            // Once the plugin is disposed, the scene is left as it is and m_startScene keeps its
            // reference.
            if (IsDisposed)
                return;
            Scene.RemoveChild(m_startScene);
            m_startScene = null;
        }

        public override void Destroy()
        {
            // Covers destruction before the intro has been removed.
            if (m_startContentManager != null)
            {
                m_startContentManager.Dispose();
            }
            base.Destroy();
        }
    }
}
