using System.Threading;

namespace Evtero
{
    /// <summary>
    /// A thread that runs posted work: its id and the context that posts to it.
    /// </summary>
    public interface IThreadEnvironment
    {
        int ManagedThreadID { get; }

        SynchronizationContext SynchronizationContext { get; }
    }
}
