/*
 * Loads a scene from a content manager into a new parentless wrapper scene object, which
 * SceneObject exposes. Load runs once: it builds the "root" object, calls InitializeComponents,
 * initializes the wrapper and then calls OnInitialized, so subclasses look up children before
 * reacting to them. A content manager that the screen created for its own folder is disposed with
 * the screen; one passed in is left to its owner. If loading fails after the game has been
 * disposed, the error becomes GameDisposedException.
 */
using System;
using System.Threading.Tasks;
using XLog;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.MVC;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.Storage;
using Slots.Common;
using Slots.Common.Exceptions;
using Slots.Common.Helpers;
using Slots.Common.Navigation;
using BrivaRix.Common.Screens.Popups;

namespace BrivaRix.Common.Screens
{
    /// <summary>
    ///     Represents both SceneObject and ContentManager
    ///     Separates screen scene object and resources in it's own content manager.
    /// </summary>
    public class Screen : ViewContextImpl, IScreen
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof (Screen).Name);

        private static readonly FastString RootObjectId = FastString.Make("root");

        protected IContentManager _contentManager;
        protected readonly SoundManager _soundManager = Static.SoundManager;
        protected SceneBuilder _sceneBuilder;
        /// <summary>
        /// The built root, which subclasses search for children; _scene is the wrapper around it.
        /// </summary>
        protected SceneObject _sceneObject;
        protected SceneObject _scene;
        protected string _sceneName;
        bool _initialized;
        /// <summary>
        /// Set only by the constructors that take an existing manager; Dispose compares against it
        /// to skip disposing a manager it does not own.
        /// </summary>
        readonly IContentManager _sharedContentManager;

        /// <summary>
        /// Returns the wrapper rather than the root, and null before Load.
        /// </summary>
        public override SceneObject SceneObject
        {
            get { return _scene; }
        }

        public static implicit operator SceneObject(Screen screen)
        {
            return screen.SceneObject;
        }

        public IContentManager ContentManager
        {
            get { return _contentManager; }
        }

        protected BrivaRixGame Game { get; private set; }

        /// <summary>
        /// Sets only Game; the content manager and scene name stay null.
        /// </summary>
        public Screen()
        {
            InitGame();
        }

        #region Construction and initialization

        /// <summary>
        /// Creates a content manager that reads entries under path + "/" in the zip file obtained
        /// for commonContentManager, chains to commonContentManager and is tagged with path.
        /// Dispose releases it because _sharedContentManager stays null. Example: LoginScreen
        /// passes "Login" and reads from "Login/".
        /// </summary>
        public Screen(string path, string sceneName, IHierarchicContentManager commonContentManager = null) : base(Static.Game.ComponentManager)
        {
            InitGame();
            _contentManager = new HierarchicContentManager(
                commonContentManager,
                   Game,
                new ZipFileStorage(Static.ResourceManager.GetZipFile(commonContentManager), path + "/"))
            {
                Tag = path
            };
            _sceneName = sceneName;
        }

        [Obsolete("Not used anymore, cuz this construcor use Static.Game")]
        public Screen(IContentManager sharedContentManager, string sceneName) : base(Static.Game.ComponentManager)
        {
            InitGame();
            _contentManager = sharedContentManager;
            _sharedContentManager = sharedContentManager;
            _sceneName = sceneName;
        }

        public Screen(IContentManager sharedContentManager, string sceneName, IComponentManager componentManager) : base(componentManager)
        {
            InitGame();
            _contentManager = sharedContentManager;
            _sharedContentManager = sharedContentManager;
            _sceneName = sceneName;
        }

        void InitGame()
        {
            Game = Static.Game;
        }

        /// <summary>
        /// Runs Load on a thread-pool task; any exception, including GameDisposedException, is
        /// carried by the returned task.
        /// </summary>
        public Task LoadAsync()
        {
            return Task.Run(() => Load());
        }

        /// <summary>
        /// _initialized is set only after every step succeeds, so a failed load repeats all the
        /// steps on the next call.
        /// </summary>
        public void Load()
        {
            try
            {
                if (!_initialized)
                {
                    Log.Trace(string.Format(">> Screen '{0} loading...", GetType().Name));
                    LoadScene();
                    InitializeComponents();
                    _scene.Initialize();
                    OnInitialized();
                    _initialized = true;
                    Log.Trace(string.Format(">> Screen '{0} loading COMPLETED", GetType().Name));
                }
            }
            catch
            {
                // Only a disposed game turns the error into GameDisposedException; any other error
                // is rethrown unchanged.
                if (Game.IsDisposed)
                {
                    throw new GameDisposedException();
                }
                throw;
            }
        }

        protected virtual void OnInitialized()
        {
        }

        protected virtual void InitializeComponents()
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && _contentManager != null && _contentManager != _sharedContentManager)
            {
                _contentManager.Dispose();
            }
        }

        /// <summary>
        /// A null resource becomes a ResourceException that names the scene. Both phases are timed
        /// and traced. When PreserveAspectRation is true, the root's model is centered, not the
        /// wrapper's.
        /// </summary>
        private void LoadScene()
        {
            Evtero.SceneV2.Resource.SceneResource sceneResource;
            using (StopwatchHelper.Profile(string.Format("{0} loading in content manager", GetType().Name), x => Log.Trace(x)))
            {
                _sceneBuilder = new SceneBuilder(Game, _contentManager);
                sceneResource = _contentManager.Load<Evtero.SceneV2.Resource.SceneResource>(_sceneName);
            }
            if (sceneResource == null)
                throw new ResourceException(string.Format("Resource '{0}' couldn't be loaded", _sceneName));
            using (StopwatchHelper.Profile(string.Format("{0} scene building", GetType().Name), x => Log.Trace(x)))
                _sceneObject = _sceneBuilder.BuildSceneObject<SceneObject>(RootObjectId, sceneResource);

            _scene = new SceneObject(Game, _contentManager);
            _scene.AddChild(_sceneObject);

            if (PreserveAspectRation)
            {
                Static.DeviceScreen.CenterScreenInLobby(_sceneObject.Model, Game);
            }
        }

        #endregion

        /// <summary>
        /// A service of the game, null when none is registered for T.
        /// </summary>
        protected T GetService<T>() where T : class
        {
            return Game.Services.GetService<T>();
        }

        /// <summary>
        /// Disposes a screen that no scene holds any more; one still placed in a scene is left to
        /// it.
        /// </summary>
        protected static void ReleaseReference(Screen screen)
        {
            if (screen != null && screen.SceneObject.SceneParent == null)
            {
                screen.Dispose();
            }
        }

        /// <summary>
        /// Override it to return true to have LoadScene center the root through
        /// Static.DeviceScreen.
        /// </summary>
        protected virtual bool PreserveAspectRation
        {
            get { return false; }
        }

        /// <summary>
        /// Moves the coin right by half of the text box's unused width, never left. Example: a box
        /// 200 wide with text bounds 151 wide gives (200 - 151) / 2 = 24 in integer division, so
        /// the coin sits at the original X + 24. Text wider than the box gives 0.
        /// </summary>
        protected static void ChangeCoinPosition(SceneObject coin, Vector2D coinOriginalPosition, TextSceneObject coinRelatedText)
        {
            int offset = coinRelatedText.Model.Size.Width - coinRelatedText.TextLineRenderer.TextBounds.Width;
            offset = offset / 2;
            if (offset < 0)
                offset = 0;
            coin.Model.Position = new Vector2D(coinOriginalPosition.X + offset, coinOriginalPosition.Y);
        }
    }
}
