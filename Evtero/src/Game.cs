using System;
using System.Threading.Tasks;
using Evtero.Graphics;

namespace Evtero
{
    /// <summary>
    /// The running game: its platform, its top-level components and the frame pulse. The host
    /// drives it once a frame through Update and Render (GameUpdatePass, GameRenderPass).
    /// </summary>
    public class Game : IFramePulse, IDisposable
    {
        public event Action<float> FramePulsate;

        public Game(IPlatform platform)
        {
            Platform = platform;
            Components = new GameComponentCollection<GameComponent>();
            Services = new ServiceContainer();
            TimeScale = 1;
            RenderSupport = new RenderSupport(platform.GraphicsDevice);
            EffectRegistrator = new EffectRegistrator(RenderSupport);
            _batchManager = new SpriteBatchManager(RenderSupport);
        }

        public IPlatform Platform { get; private set; }

        /// <summary>
        /// Services the game's parts look up by type.
        /// </summary>
        public ServiceContainer Services { get; private set; }

        public IGraphicsDevice GraphicsDevice
        {
            get { return Platform.GraphicsDevice; }
        }

        public RenderSupport RenderSupport { get; private set; }

        public EffectRegistrator EffectRegistrator { get; private set; }

        public GameComponentCollection<GameComponent> Components { get; private set; }

        public TimeSpan TotalTime { get; private set; }

        public float TimeScale { get; set; }

        public bool IsDisposed { get; private set; }

        public virtual void Initialize()
        {
            var all = Components.All;
            for (int i = 0; i < all.Count; i++)
            {
                if (!all[i].IsInitialized)
                {
                    all[i].Initialize();
                }
            }
        }

        /// <summary>
        /// Pulses the frame (in milliseconds, scaled by TimeScale), then updates the components.
        /// </summary>
        public virtual void Update(GameTime time)
        {
            TotalTime = time.TotalTime;
            var pulse = FramePulsate;
            if (pulse != null)
            {
                pulse((float)time.ElapsedTime.TotalMilliseconds * TimeScale);
            }
            Components.Update(time);
        }

        /// <summary>
        /// Draws the components by DrawOrder and flushes what they batched.
        /// </summary>
        public virtual void Render(GameTime time)
        {
            Components.Draw(time, _batchManager);
            _batchManager.Flush();
        }

        /// <summary>
        /// The platform's app went to the background (on Android, the activity's pause).
        /// </summary>
        public virtual void Pause()
        {
        }

        /// <summary>
        /// The platform's app came back to the foreground.
        /// </summary>
        public virtual void Resume()
        {
        }

        public void Marshal(Action action)
        {
            ContextMarshaller.Marshal(this, action);
        }

        public Task MarshalAsync(Action action)
        {
            return ContextMarshaller.MarshalAsync(this, action);
        }

        public Task MarshalAsync(Func<Task> action)
        {
            return ContextMarshaller.MarshalAsync(this, action);
        }

        public void Dispose()
        {
            if (!IsDisposed)
            {
                Dispose(true);
                IsDisposed = true;
                GC.SuppressFinalize(this);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Components.RemoveAll(ComponentRemoveMode.Dispose);
            }
        }

        readonly SpriteBatchManager _batchManager;
    }
}
