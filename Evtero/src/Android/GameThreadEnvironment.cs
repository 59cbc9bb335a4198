using System;
using System.Threading;

namespace Evtero.Android
{
    /// <summary>
    /// The thread the game runs on (the activity's thread) and the context that posts work to it.
    /// </summary>
    public class GameThreadEnvironment : IThreadEnvironment
    {
        private readonly GameSynchronizationContext _context;

        public GameThreadEnvironment()
        {
            _context = new GameSynchronizationContext(this);
        }

        public int ManagedThreadID { get; private set; }

        public SynchronizationContext SynchronizationContext
        {
            get { return _context; }
        }

        /// <summary>
        /// Makes the calling thread the game thread, so awaits on it come back to it.
        /// </summary>
        public void Attach()
        {
            ManagedThreadID = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(_context);
        }

        public void RunPending()
        {
            _context.RunPending();
        }
    }
}
