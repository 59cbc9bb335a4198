/*
 * Builds every service the engine gets from the device once, in the constructor, and keeps them
 * for the activity's lifetime. The graphics device and game thread are exposed twice: through
 * engine interfaces for the game, and as concrete internal types so the activity can call
 * RunPending, Attach, LoseContext and RestoreContext.
 */
using Android.Content;
using Evtero.Content;
using Evtero.FileSystem;
using Evtero.Graphics;
using Evtero.Input;

namespace Evtero.Android
{
    /// <summary>
    /// The device as the engine sees it from an activity: assets, game thread, screen and touches.
    /// </summary>
    public class AndroidPlatform : IPlatform
    {
        private readonly GraphicsDevice _graphicsDevice;
        private readonly GameThreadEnvironment _gameThreadEnvironment;

        public AndroidPlatform(Context context, int width, int height)
        {
            // The size given here is only the starting coordinate system; the activity replaces it
            // when the surface reports its size.
            _graphicsDevice = new GraphicsDevice(new Rectangle(0, 0, width, height));
            _gameThreadEnvironment = new GameThreadEnvironment();
            // Asset files are read through the context's AssetManager, wrapped as the file
            // system's storage.
            FileSystem = new AndroidFileSystem(new AssetStorage(context.Assets));
            TouchPanel = new TouchPanel();
            ContentProviderFactory = new ContentProvidersFactory();
            Window = new AndroidWindow();
        }

        public IGraphicsDevice GraphicsDevice
        {
            get { return _graphicsDevice; }
        }

        public IThreadEnvironment GameThreadEnvironment
        {
            get { return _gameThreadEnvironment; }
        }

        public TouchPanel TouchPanel { get; private set; }

        public IFileSystem FileSystem { get; private set; }

        public IContentProvidersFactory ContentProviderFactory { get; private set; }

        public IWindow Window { get; private set; }

        internal GraphicsDevice Device
        {
            get { return _graphicsDevice; }
        }

        internal GameThreadEnvironment GameThread
        {
            get { return _gameThreadEnvironment; }
        }
    }
}
