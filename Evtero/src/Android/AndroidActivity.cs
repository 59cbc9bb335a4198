using System;
using Stopwatch = System.Diagnostics.Stopwatch;
using Android.App;
using Android.Opengl;
using Android.OS;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;
using XLog;

namespace Evtero.Android
{
    /// <summary>
    /// The engine's activity: owns the platform, shows a GL view and, once the view has a surface,
    /// creates and initializes the game, then runs its passes (update, render) every frame.
    /// </summary>
    public abstract class AndroidActivity : Activity, GLSurfaceView.IRenderer
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(AndroidActivity).Name);

        private readonly Stopwatch _clock = new Stopwatch();
        private AndroidPlatform _platform;
        private GLSurfaceView _view;
        private PassesCollection _passes;
        private TimeSpan _lastFrameTime;

        public IPlatform Platform
        {
            get { return _platform; }
        }

        public Game Game { get; private set; }

        public abstract Game CreateGame();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            _view = new GLSurfaceView(this);
            _view.SetRenderer(this);
            _view.RenderMode = GLSurfaceView.RendermodeContinuously;
            _platform = new AndroidPlatform(this, _view.Width, _view.Height);
            // The game runs on the activity's thread.
            _platform.GameThread.Attach();
            SetContentView(_view);
        }

        protected override void OnResume()
        {
            base.OnResume();
            _view.OnResume();
            if (Game != null)
            {
                Game.Resume();
            }
        }

        /// <summary>
        /// The view gives up its surface, and with it the GL context. The game hears of the pause
        /// first; no frame runs while paused, so what it posted to the game thread runs now.
        /// </summary>
        protected override void OnPause()
        {
            _view.OnPause();
            if (Game != null)
            {
                Game.Pause();
                _platform.GameThread.RunPending();
                _platform.Device.LoseContext();
            }
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            if (Game != null)
            {
                Game.Dispose();
                Game = null;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// The first surface creates the game; a later one (after a pause) is the GL context coming back.
        /// </summary>
        public void OnSurfaceCreated(IGL10 gl, EGLConfig config)
        {
            if (Game != null)
            {
                _platform.Device.RestoreContext();
                return;
            }
            Log.Info("Creating the game");
            Game = CreateGame();
            _passes = new PassesCollection();
            _passes.Add(new GameUpdatePass(Game) { Mode = PassMode.EveryFrame, PassOrder = 0 });
            _passes.Add(new GameRenderPass(Game) { Mode = PassMode.EveryFrame, PassOrder = 1 });
            Game.Initialize();
            _clock.Start();
        }

        public void OnSurfaceChanged(IGL10 gl, int width, int height)
        {
            _platform.Device.CoordinateSystem = new Rectangle(0, 0, width, height);
        }

        public void OnDrawFrame(IGL10 gl)
        {
            var now = _clock.Elapsed;
            var time = new GameTime(now, now - _lastFrameTime);
            _lastFrameTime = now;
            _platform.GameThread.RunPending();
            if (Game != null && !Game.IsDisposed)
            {
                _passes.Do(time);
            }
        }
    }
}
