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

        void AddListener(object listener, bool holdStrongReference);

        void RemoveListener(object listener);

        void SendMessage(object message);

        void SendMessage<T>() where T : new();

        void SendMessageAsync(object message);

        void SendMessageAsync(object message, Func<Action, Task> marshal);

        void SendMessageAsync<T>() where T : new();

        /// <summary>
        /// The typed send: delivers at once, or through marshal when one is given.
        /// </summary>
        void SendMessage<T>(T message, Func<Action, Task> marshal = null)
        {
            EventAggregatorExtensions.SendMessage(this, message, marshal);
        }

        void SendMessageAsync<T>(T message)
        {
            EventAggregatorExtensions.SendMessageAsync(this, message);
        }
    }
}
