using System;
using System.Threading.Tasks;
using Evtero;

namespace Slots.Common
{
    /// <summary>
    /// Runs work on the game thread: ToGameThread waits for it (inline when already there),
    /// ToGameThreadAsync posts it and lets the caller go on.
    /// </summary>
    public class Dispatch
    {
        private readonly IThreadEnvironment _gameThread;

        public Dispatch(IThreadEnvironment gameThread)
        {
            _gameThread = gameThread;
        }

        public void ToGameThread(Action action)
        {
            ContextMarshaller.Marshal(_gameThread, action);
        }

        public T ToGameThread<T>(Func<T> func)
        {
            T result = default(T);
            ContextMarshaller.Marshal(_gameThread, () => result = func());
            return result;
        }

        public Task ToGameThreadAsync(Action action)
        {
            return ContextMarshaller.MarshalAsync(_gameThread, action);
        }
    }
}
