/*
 * A reference-counted signal that can be awaited directly. Each AddRef must be matched by a
 * Release, and the task completes when the count returns to zero; after two AddRef calls, the
 * second Release completes it. The task is never recreated, so later awaits finish at once.
 * Awaiter<T> only adds a Result slot.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ReelsEngine
{
    public class Awaiter
    {
        private int counter;

        private TaskCompletionSource<bool> tcs;

        public Awaiter()
        {
            tcs = new TaskCompletionSource<bool>();
        }

        public TaskAwaiter<bool> GetAwaiter()
        {
            return tcs.Task.GetAwaiter();
        }

        public void AddRef()
        {
            counter++;
        }

        public void Release()
        {
            counter--;

            if (counter == 0)
            {
                tcs.TrySetResult(true);
            }
        }
    }

    public class Awaiter<T> : Awaiter
    {
        public T Result { get; set; }

        public Awaiter(T defaultResult)
        {
            Result = defaultResult;
        }

        public Awaiter()
        { }
    }
}
