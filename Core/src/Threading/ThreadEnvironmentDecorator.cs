using System.Threading;
using Evtero;

namespace Core.Threading
{
    /// <summary>
    /// Hands on a thread environment to the app's services; reads go to the decorated one each
    /// time, so they see its thread once it has one.
    /// </summary>
    public class ThreadEnvironmentDecorator : IThreadEnvironment
    {
        private readonly IThreadEnvironment _inner;

        public ThreadEnvironmentDecorator(IThreadEnvironment inner)
        {
            _inner = inner;
        }

        public int ManagedThreadID
        {
            get { return _inner.ManagedThreadID; }
        }

        public SynchronizationContext SynchronizationContext
        {
            get { return _inner.SynchronizationContext; }
        }
    }
}
