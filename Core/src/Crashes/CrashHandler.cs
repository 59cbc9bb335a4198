using System;
using System.Threading.Tasks;

namespace Core.Crashes
{
    /// <summary>
    /// Once Init has run, an exception nothing caught is handed to collect and then the process is
    /// ended through die; with collectUnobservedTaskExceptions, faults of tasks nobody awaited are
    /// collected as well (the process goes on).
    /// </summary>
    public class CrashHandler
    {
        private readonly Action<Exception> _collect;
        private readonly Action _die;
        private readonly bool _collectUnobservedTaskExceptions;
        private bool _initialized;

        public CrashHandler(Action<Exception> collect, Action die, bool collectUnobservedTaskExceptions)
        {
            _collect = collect;
            _die = die;
            _collectUnobservedTaskExceptions = collectUnobservedTaskExceptions;
        }

        public void Init()
        {
            if (_initialized)
            {
                return;
            }
            _initialized = true;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            if (_collectUnobservedTaskExceptions)
            {
                TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
            }
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                _collect(exception);
            }
            _die();
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            _collect(e.Exception);
            e.SetObserved();
        }
    }
}
