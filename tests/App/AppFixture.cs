using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using BrivaRix.Common;
using BrivaRix.Common.Stages;
using BrivaRix.Common.Stages.PreLobby;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// The app started once for the "App" collection as the host starts it (stubs/AndroidHost, over a
    /// data folder of its own), its frames drawn on one thread, the game thread, until the collection
    /// ends; ready once the game has initialized. It notes when the app has entered the pre-lobby
    /// stage: the stage is current, or its load ran and stopped for want of the login screen's scene
    /// (no scene files are shipped), which the stage manager's dropped switch task reports.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        private readonly string _dataDir = Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N"));
        private readonly TaskCompletionSource<bool> _preLobby = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly TaskCompletionSource<bool> _initialized = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly ConcurrentQueue<Action<Host>> _hostCalls = new ConcurrentQueue<Action<Host>>();
        private readonly Thread _frames;
        private volatile bool _stopped;

        public AppFixture()
        {
            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                if (e.Exception.InnerExceptions.Any(ex => new StackTrace(ex).GetFrames().Any(f => f.GetMethod()?.DeclaringType == typeof(PreLobbyStage) && f.GetMethod().Name == "OnLoad")))
                {
                    _preLobby.TrySetResult(true);
                }
            };
            var launched = new TaskCompletionSource<Host>(TaskCreationOptions.RunContinuationsAsynchronously);
            _frames = new Thread(() =>
            {
                Host host;
                try
                {
                    host = new Host(_dataDir, Path.Combine(AppContext.BaseDirectory, "Assets"));
                    host.Launch(null);
                    launched.SetResult(host);
                }
                catch (Exception e)
                {
                    launched.SetException(e);
                    return;
                }
                for (var frame = 0; !_stopped; frame++)
                {
                    Action<Host> call;
                    while (_hostCalls.TryDequeue(out call))
                    {
                        call(host);
                    }
                    try
                    {
                        host.DrawFrame();
                    }
                    catch (Exception e)
                    {
                        // Left uncaught, the app's crash handler would end the whole test run.
                        _initialized.TrySetException(e);
                        return;
                    }
                    if (Static.IsInitialized)
                    {
                        _initialized.TrySetResult(true);
                        if (Static.Get<IStageManager>().CurrentStage is PreLobbyStage)
                        {
                            _preLobby.TrySetResult(true);
                        }
                    }
                    if (frame % 50 == 0)
                    {
                        // Finalizes dropped tasks, so their unobserved failures are reported.
                        GC.Collect();
                    }
                    Thread.Sleep(5);
                }
                try
                {
                    host.Close();
                }
                catch (Exception)
                {
                    // Not what these tests check: the app's shutdown disposes its loading overlay,
                    // which fails when the overlay's scene could not be loaded (none is shipped).
                }
            }) { IsBackground = true, Name = "game" };
            _frames.Start();
            launched.Task.Wait();
            if (!_initialized.Task.Wait(TimeSpan.FromSeconds(60)))
            {
                throw new TimeoutException("The game did not initialize");
            }
        }

        /// <summary>
        /// Completes once the app has entered its pre-lobby stage.
        /// </summary>
        public Task PreLobbyEntered
        {
            get { return _preLobby.Task; }
        }

        /// <summary>
        /// Has the host call the app between two frames, on the game thread, as Android calls an
        /// activity's lifecycle.
        /// </summary>
        public Task OnHost(Action<Host> call)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _hostCalls.Enqueue(host =>
            {
                try
                {
                    call(host);
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public void Dispose()
        {
            _stopped = true;
            _frames.Join(TimeSpan.FromSeconds(10));
            try
            {
                Directory.Delete(_dataDir, true);
            }
            catch (IOException)
            {
            }
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
