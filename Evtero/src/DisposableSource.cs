using System;

namespace Evtero
{
    /// <summary>
    /// Runs the given action on the first Dispose.
    /// </summary>
    public class DisposableSource : IDisposable
    {
        public DisposableSource(Action dispose)
        {
            _dispose = dispose;
        }

        public void Dispose()
        {
            var dispose = _dispose;
            _dispose = null;
            if (dispose != null)
            {
                dispose();
            }
        }

        Action _dispose;
    }
}
