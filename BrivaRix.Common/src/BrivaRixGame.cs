using System;
using Autofac;
using BrivaRix.Common.Bootstrapper;
using BrivaRix.Common.Stages;
using Evtero;
using Slots.Common;
using XLog;

namespace BrivaRix.Common
{
    /// <summary>
    /// The app's game. Initialize builds the container through the platform's bootstrapper, sets up
    /// the global services, tells the activity (Initialized) and starts the first stage; every frame
    /// the lifecycle manager updates the stages and sends queued requests; it also hears the
    /// activity's pause and resume.
    /// </summary>
    public class BrivaRixGame : SlotsGame
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(BrivaRixGame).Name);

        private readonly BootstrapperBase _bootstrapper;
        private LifecycleManager _lifecycleManager;

        /// <summary>
        /// Raised once the container can resolve services, before the first stage starts.
        /// </summary>
        public event Action Initialized;

        public BrivaRixGame(IPlatform platform, BootstrapperBase bootstrapper) : base(platform)
        {
            _bootstrapper = bootstrapper;
            ComponentManager = new ComponentManager(this);
            Components.Add(ComponentManager);
        }

        /// <summary>
        /// The stack of scenes on screen.
        /// </summary>
        public ComponentManager ComponentManager { get; private set; }

        public override void Initialize()
        {
            base.Initialize();

            var container = _bootstrapper.CreateContainer(this);
            Static.Initialize(this, container, _bootstrapper.DeviceInfo);
            DeveloperTools.Dev.Initialize(container.Resolve<DeveloperTools.IGameDevTools>());
            _lifecycleManager = container.Resolve<LifecycleManager>();
            var stageManager = container.Resolve<IStageManager>();

            var initialized = Initialized;
            if (initialized != null)
            {
                initialized();
            }

            Log.Info("Game initialized, entering the pre-lobby stage");
            stageManager.ReloadGame();
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            if (_lifecycleManager != null)
            {
                _lifecycleManager.Update(time);
            }
        }

        public override void Pause()
        {
            base.Pause();
            if (_lifecycleManager != null)
            {
                _lifecycleManager.GamePaused();
            }
        }

        public override void Resume()
        {
            base.Resume();
            if (_lifecycleManager != null)
            {
                _lifecycleManager.GameResumed();
            }
        }

        /// <summary>
        /// True when a view on screen used the back press; false lets the activity ask whether to exit.
        /// </summary>
        public bool ProcessBackButton()
        {
            return Static.NavigationStack != null && Static.NavigationStack.NavigateBack();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Static.DeInitialize();
                if (_bootstrapper.Container != null)
                {
                    _bootstrapper.Container.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
