using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.Storage;
using Slots.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using XLog;

namespace BrivaRix.Common.Screens.Overlay
{
    public class LoadingOverlay : Screen
    {
        public LoadingOverlay(IContentManager contentManager) : base(contentManager, "scene.object") { }
    }

    /// <summary>
    /// Hỗ trợ quản lý việc hiện màn hình chờ trong toàn game khi có một hoạt động lâu dài (loading hình).
    /// </summary>
    public class LoadingOverlayManager : ILoadingOverlayManager, ILoadingOverlayFactory, IDisposable
    {
        /// <summary>
        /// Loader overlays are pooled, with room for two. Nested calls stack them, and only the
        /// newest one is visible.
        /// </summary>
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(LoadingOverlayManager).Name);
        private readonly BrivaRixGame _game;
        private IContentManager _contentManager;
        private ObjectPool<Screen> _pool;
        private bool _initialized = false;
        private List<Screen> _lastShown = new List<Screen>();

        /// <summary>
        /// Khởi tạo lớp hỗ trợ hiện màn hình chờ trong toàn game khi có một hoạt động lâu dài (loading hình).
        /// </summary>
        public LoadingOverlayManager(BrivaRixGame game)
        {
            _game = game;
            // Screens find the overlay factory among the game's services.
            _game.Services.AddService<ILoadingOverlayFactory>(() => this);
        }

        /// <summary>
        /// Safe to call more than once; the content manager and pool are created only on the first
        /// call.
        /// </summary>
        public void Initialize()
        {
            if (!_initialized)
            {
                _contentManager = new ContentManager(_game, new ZipFileStorage(Static.ResourceManager.AssetsZipFile, "Common/Loader/"));
                _initialized = true;
                _pool = new ObjectPool<Screen>(CreateNew, 2);
            }
        }

        /// <summary>
        /// Biến kiểm tra màn hình chờ đang hiển thị.
        /// </summary>
        public bool IsShowing
        {
            get
            {
                // The overlay counts as showing only while the newest overlay is the top
                // component, so a scene added above it makes this false.
                return _lastShown.Any() && _game.ComponentManager.Top() == _lastShown.Last().SceneObject;
            }
        }

        /// <summary>
        /// Hiển thị màn hình chờ lên trên toàn bộ các scene khác và hủy nó khi trả <see cref="IDisposable"/>.
        /// </summary>
        /// <param name="contextName"> Tên đặt cho bộ lọc log. Ví dụ "Loader cho việc tải Face book". </param>
        public IDisposable ShowGlobalOverlay(
            string contextName = null,
            [CallerFilePath] string filePath = null,
            [CallerLineNumber] int lineNumber = 0,
            [CallerMemberName] string memberName = "")
        {
            Initialize();
            string contextLogItem = "";

            if (!string.IsNullOrWhiteSpace(contextName))
            {
                contextLogItem = contextName;
            }
            else
            {
                // Without a context name, the log tag is built from the caller, e.g. line 42 in
                // Foo.cs's Load method gives "42 Foo.Load()".
                contextLogItem = string.Format("{1} {0}.{2}()", Path.GetFileNameWithoutExtension(filePath), lineNumber, memberName);
            }

            Log.Trace(string.Format("LoadingOverlay SHOW ({0})", contextLogItem));

            var screen = _pool.TakeOne();
            // Centres the overlay in the coordinate system, e.g. 1280x720 gives (640, 360).
            screen.SceneObject.Model.Position = new Vector2D(_game.GraphicsDevice.CoordinateSystem.Width / 2, _game.GraphicsDevice.CoordinateSystem.Height / 2);
            screen.SceneObject.Hidden = false;
            // Transparent is false, so the overlay blocks the components beneath it.
            _game.ComponentManager.Add(screen.SceneObject, new ComponentOption() { Mode = Mode.Both, Transparent = false });

            // Older overlays are hidden so that only the newest one is drawn.
            foreach (var item in _lastShown)
                item.SceneObject.Hidden = true;

            _lastShown.Add(screen);

            // Disposing removes this overlay and shows the next newest one again. Closing in any
            // order keeps the last remaining overlay visible.
            return new DisposableSource(() =>
            {
                _game.ComponentManager.Remove(screen.SceneObject);
                _pool.Return(screen);
                _lastShown.Remove(screen);

                var last = _lastShown.LastOrDefault();
                if (last != null)
                    last.SceneObject.Hidden = false;

                Log.Trace(string.Format("LoadingOverlay HIDE ({0})", contextLogItem));
            });
        }

        /// <summary>
        /// Tạo mới một đối tượng của màn hình chờ.
        /// </summary>
        public LoadingOverlay CreateNew()
        {
            // The pool calls this factory, so the content manager must already exist.
            Initialize();
            var screen = new LoadingOverlay(_contentManager);
            screen.Load();
            
            return screen;
        }

        /// <summary>
        /// Every kind of overlay is the same loader screen.
        /// </summary>
        public LoadingOverlay Create(OverlayPriority priority)
        {
            return CreateNew();
        }

        /// <summary>
        /// Hủy đối tượng quản lý màn hình chờ.
        /// </summary>
        public void Dispose()
        {
            // Nothing was created before Initialize, so there is nothing to dispose.
            if (_initialized)
            {
                _contentManager.Dispose();
                _pool.Dispose();
            }
        }
    }
}
