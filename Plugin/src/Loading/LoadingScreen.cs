/*
 * Builds and drives the loading screen. The constructor layers a "game" content manager and a
 * package-specific one over the common manager, builds the scene in one of two formats, and
 * subscribes a progress delegate to the game's FramePulsate. Each pulse advances LoadingProgress
 * by the elapsed time divided by 1000, then writes the resulting fraction into a progress bar or a
 * scaled sprite. Callers feed real progress through Advance and Done. Dispose must be called to
 * unsubscribe the delegate and release the scene and both content managers.
 */
using System;
using System.Diagnostics;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using Evtero.Video;
using Plugin.Common;
using Slots.Common;
using XLog;
using ProgressBar = Evtero.Scene.Widgets.ProgressBar;
using SceneObject = Evtero.Scene.SceneObject;

namespace Plugin.Loading
{
    public class LoadingScreen : IDisposable
    {
        #region Properties

        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(LoadingScreen).Name);

        public SceneObject Scene
        {
            get
            {
                return m_scene;
            }
        }

        #endregion

        #region Private Fields

        private readonly SlotsGame m_game;
        private PluginScene m_scene;
        private IContentManager m_gameContentManager;
        private IContentManager m_contentManager;
        private LoadingProgress m_progress;
        /// <summary>
        /// Built by Construct or ConstructV2 and added to m_game.FramePulsate in the constructor;
        /// the same instance must be removed in Dispose.
        /// </summary>
        private Action<float> m_updateLoadingProgressDelegate;

        #endregion

        #region Constructors

        public LoadingScreen(SlotsGame game, IContentManager commonContentManager, string packageName, bool isSceneV2 = false)
        {
            m_game = game;
            m_gameContentManager = CompositeContentManager.Build(game, commonContentManager, "game");
            // The package manager is built on top of the game manager, so both are kept and
            // disposed separately.
            m_contentManager = CompositeContentManager.Build(game, m_gameContentManager, packageName);

            if (!isSceneV2)
            {
                Construct(m_contentManager);
            }
            else
            {
                ConstructV2(m_contentManager);
            }

            // Subscribed only after the scene is built, because the delegate is assigned inside
            // Construct or ConstructV2.
            m_game.FramePulsate += m_updateLoadingProgressDelegate;
        }

        #endregion

        #region Private Methods

        private void ConstructV2(IContentManager contentManager)
        {
            var builder = new Evtero.Scene.SceneBuilder(m_game, contentManager);
            var sceneResource = contentManager.Load<SceneResource>("loading/scene.object");

            m_scene = new PluginScene(m_game, contentManager);
            var scene = builder.BuildSceneObject<SceneObject>("root", sceneResource);
            m_scene.AddChild(scene);
            // Zeroes the horizontal origin of the loaded root before it is centered.
            scene.Model.Origin = new Vector2D(0, scene.Model.Origin.Y);

            Utils.CenterScene(scene, m_game);

            m_progress = new LoadingProgress(100);

            // Both lookups use the same id. If the node is a V2 ProgressBar, its numeric value is
            // driven; otherwise the found object's X scale is set to the progress fraction, so 0.4
            // gives 40% width.
            var preloaderSceneObject = m_scene.FindById<SceneObject>("progress");
            var preloaderProgress = m_scene.FindById<Evtero.SceneV2.Widgets.ProgressBar>("progress");

            if (preloaderProgress != null)
            {
                preloaderProgress.Numeric.SetValues(0, 0, 100);
            }

            m_updateLoadingProgressDelegate = (dt) =>
                {
                    // Pulse time is divided by 1000 before it reaches LoadingProgress, so 16
                    // becomes 0.016.
                    m_progress.Update(dt / 1000.0f);

                    if (preloaderProgress != null)
                    {
                        preloaderProgress.Numeric.Value = m_progress.Progress * 100;
                    }
                    else if (preloaderSceneObject != null)
                    {
                        preloaderSceneObject.Model.Scale = new Vector2D(m_progress.Progress, preloaderSceneObject.Model.Scale.Y);
                    }
                };

            m_scene.Initialize();
        }

        private void Construct(IContentManager contentManager)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            var resource = new SceneBuilder().BuildScene(m_game, contentManager, contentManager.Load<Evtero.Scene.Resource.SceneResource>("loading/scene.object"));

            // EPD-578 patch
            Utils.CenterScene(resource.Components.All[0] as SceneObject, m_game);

            m_scene = new PluginScene(m_game, contentManager);
            m_scene.AddChild(resource);

            var progressSprite = m_scene.FindById<SceneObject>("progress.sprite");
            // The static progress sprite from the scene file is hidden and deactivated; a
            // ProgressBar widget drawing the same sprite name replaces it inside the placeholder.
            progressSprite.Visible = progressSprite.Active = false;

            var progress = new ProgressBar(m_game, contentManager);
            progress.Id = "progress";
            progress.SpriteName = "loading/progress.sprite.spr";
            progress.Numeric.SetValues(0, 0, 100);

            var placeholder = m_scene.FindById<SceneObject>("progress.placeholder");
            // Set size of progress bar onto placeholder's size.
            progress.Model.Size = placeholder.Model.Size;
            placeholder.AddChild(progress);

            var preloaderPlaceholder = m_scene.FindById<SceneObject>("preloader.placeholder");
            preloaderPlaceholder.AddChild(CreateLoadingVideo(contentManager));

            m_progress = new LoadingProgress(100);
            m_updateLoadingProgressDelegate = (dt) =>
                {
                    Log.Debug(string.Format("Lock debug: type = {0}. Method name = {1}. Started. Current thread ID = {2}", "Plugin.Loading.LoadingScreen", "construct.delegate(GameTime t)", Environment.CurrentManagedThreadId));

                    m_progress.Update(dt / 1000.0f);
                    // The value is truncated to an int percent, so progress 0.457 shows 45.
                    progress.Numeric.Value = (int)(m_progress.Progress * 100);

                    Log.Debug(string.Format("Lock debug: type = {0}. Method name = {1}. Finished. Current thread ID = {2}", "Plugin.Loading.LoadingScreen", "construct.delegate(GameTime t)", Environment.CurrentManagedThreadId));
                };

            m_scene.Initialize();

            stopwatch.Stop();

            Log.Debug(string.Format("loading screen construct: {0} ms", stopwatch.ElapsedMilliseconds));
        }

        #endregion

        #region Public methods

        public void Advance(float currentProgress)
        {
            // Only forwards to LoadingProgress; the bar shows it on the next pulse that reads
            // Progress.
            m_progress.Advance(currentProgress);
        }

        public void Done()
        {
            m_progress.Done();
        }

        private VideoSceneObject CreateLoadingVideo(IContentManager contentManager)
        {
            // The video is initialized and its player started at 0 before it is returned, so
            // playback is already running when it is added to the preloader placeholder.
            VideoSceneObject resource = new VideoSceneObject(m_game, contentManager, null)
                {
                    VideoName = "loading/loading.bik"
                };

            resource.Initialize();
            resource.VideoPlayer.Start(0);

            return resource;
        }

        #endregion

        public void Dispose()
        {
            // Unsubscribes first so no pulse runs the delegate against the disposed scene; the
            // package manager is disposed before the game manager it was built on.
            m_game.FramePulsate -= m_updateLoadingProgressDelegate;
            m_scene.Dispose();
            m_scene = null;
            m_contentManager.Dispose();
            m_contentManager = null;
            m_gameContentManager.Dispose();
            m_gameContentManager = null;
            m_progress = null;
        }
    }
}
