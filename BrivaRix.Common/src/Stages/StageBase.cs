namespace BrivaRix.Common.Stages
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using BrivaRix.Common.Screens;
    using BrivaRix.Common.Screens.Lobby;
    using BrivaRix.Common.Stages.Lobby;

    using Evtero;

    using XLog;

    public abstract class StageBase : IStage, IDisposable
    {
        protected static Logger Log = LogManager.Default.GetLogger(typeof(StageBase).Name);

        /// <summary>
        /// The default token never cancels. Load replaces it with a token from this stage's own
        /// source.
        /// </summary>
        protected CancellationToken CancellationToken = new CancellationToken();

        private StageBase _currentSubStage;

        // should be redefined for extended substages.
        public abstract IViewContext Screen { get; }

        public abstract bool IsCompleted { get; }

        public IStage Parent { get; set; }

        // Stage or SubStage level initializing. Called upon every stage switching
        protected virtual void OnLoad()
        {
        }

        // Stage or SubStage unloading. Called upon stage switching
        protected virtual void OnUnload()
        {
        }

        // Called from stage infrastructure only.
        public void Unload()
        {
            // Only the current substage's OnUnload runs here, not its full Unload, so the
            // substage's own token is not cancelled by this call.
            if (_currentSubStage != null)
            {
                _currentSubStage.OnUnload();
            }

            // Cancels this stage's token before its own OnUnload. This requires Load to have run,
            // since the source is null until then.
            _cancellationTokenSource.Cancel();
            this.OnUnload();
        }
        
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Reads the source created by Load, so it needs Load to have run first.
        /// </summary>
        public CancellationToken StageCancellationToken => _cancellationTokenSource.Token;

        // Stage or SubStage initialization. Called once upon stage creation.
        protected void Load()
        {
            // Each load creates a fresh source, so a reloaded stage gets an uncancelled token.
            _cancellationTokenSource = new CancellationTokenSource();
            this.CancellationToken = _cancellationTokenSource.Token;
            this.OnLoad();
        }

        // Stage state update (animations should be here). Called in every frame.
        public virtual void Update(GameTime time)
        {
            if (_currentSubStage != null)
            {
                _currentSubStage.Update(time);
            }
        }

        public virtual void CancelStage()
        {
            
        }

        // Game goes to background
        public virtual void Pause()
        {
            if (_currentSubStage != null)
            {
                _currentSubStage.Pause();
            }
        }

        // Game returns from background
        public virtual void Resume()
        {
            if (_currentSubStage != null)
            {
                _currentSubStage.Resume();
            }
        }

        /// <summary>
        /// Start SubStage. Set ISubStage dependencies: Parameters, Parent.
        /// Runs ISubStage and as future result returns this stage's result.
        /// </summary>
        /// <typeparam name="TParams">Type of Substage's Parameteres</typeparam>
        /// <typeparam name="TResult">Type of Substage's Result</typeparam>
        /// <param name="subStage">Substage to be shown</param>
        /// <param name="parameters"> Parameters of the stage</param>
        /// <returns>Result of the substage</returns>
        public async Task<TResult> ShowSubStage<TParams, TResult>(StageBase<TParams, TResult> subStage, TParams parameters)
            where TParams : StageParamsBase
            where TResult : StageResultBase
        {
            // Set before Load so that Update, Pause and Resume forward to the substage while it
            // loads and runs.
            _currentSubStage = subStage;
            subStage.Parent = this;

            // Substages always receive an empty property dictionary.
            subStage.Load(parameters, new Dictionary<string, object>());
            TResult result;

            try
            {
                result = await subStage.Run();
            }
            finally
            {
                // Unload and Dispose run even when Run faults or is cancelled. The exception then
                // propagates to the caller and skips the lines below.
                subStage.Unload();
                subStage.Dispose();
                _currentSubStage = null;
            }

            // The first collection queues finalizers, WaitForPendingFinalizers runs them, and the
            // second collection reclaims what they released.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            _currentSubStage = null;
            return result;
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Screen is disposed only on the explicit Dispose path. From the finalizer (disposing
        /// false) nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Screen.DisposeIfNotNull();
            }
        }

        ~StageBase()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Queues a blocking command and returns only when the queue executes it. A global overlay
        /// is added only if none is already showing.
        /// </summary>
        public async Task ClearActions()
        {
            var tcs = new TaskCompletionSource<bool>();
            IDisposable overlay = null;

            if (!Static.OverlayManager.IsShowing)
            {
                Log.Info("Stage_OnUnload_ClearActions adding overlay, because no other exists"); 
                overlay = Static.OverlayManager.ShowGlobalOverlay(BlockingActionCommandType.Stage_OnUnload_ClearActions.ToString());
            }
            else
            {
                Log.Info("Stage_OnUnload_ClearActions skip adding overlay, because other already exists"); 
            }

            var clearActionsCommand = new BlockingActionCommand(async () =>
            {
                tcs.SetResult(true);
                // overlay stays null when another overlay was already showing, so only an overlay
                // added here is removed.
                overlay.DisposeIfNotNull();
            }, BlockingActionCommandType.Stage_OnUnload_ClearActions);

            // The handler always answers true to the queue's clear-actions query.
            clearActionsCommand.NeedToClearActionsEvent += () => true;

            BlockingActionQueue.Instance.AddAction(clearActionsCommand);
            // Completes only when the queue runs the command. If the command never runs, this
            // await never finishes.
            await tcs.Task;
        }
    }
}
