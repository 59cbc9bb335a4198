using System;
using System.Threading.Tasks;

namespace Slots.Common
{
    /// <summary>
    /// Sends messages to the listeners (IListener&lt;T&gt;) added to it.
    /// </summary>
    public interface IEventAggregator
    {
        void AddListener(object listener);

        void RemoveListener(object listener);

        void SendMessage(object message);

        void SendMessage<T>() where T : new();

        void SendMessageAsync(object message);

        void SendMessageAsync(object message, Func<Action, Task> marshal);

        void SendMessageAsync<T>() where T : new();
    }
}
