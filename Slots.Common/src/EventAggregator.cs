/*
 * Keeps a list of listener objects and a reflection cache. Each send copies the list, looks up
 * each listener's Handle methods for the message's runtime type once per type pair, and invokes
 * them in the order the listeners were added. Two separate locks guard the list and the cache, so
 * listeners can be added or removed from any thread, even from inside a handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Evtero;

namespace Slots.Common
{
    /// <summary>
    /// Delivers each message to every added listener that implements IListener&lt;T&gt; for the
    /// message's type or a base of it. SendMessage delivers at once; SendMessageAsync posts the
    /// delivery to the game thread (or hands it to the given marshaller), so it runs after the caller.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly IThreadEnvironment _threadEnvironment;
        /// <summary>
        /// Strong references in insertion order; a listener stays alive until RemoveListener, and
        /// adding one twice keeps a single entry.
        /// </summary>
        private readonly List<object> _listeners = new List<object>();
        /// <summary>
        /// Maps listener type to message runtime type to its matching Handle methods; entries are
        /// never dropped, and an empty array records a pair with no handlers.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<Type, MethodInfo[]>> _handlers = new Dictionary<Type, Dictionary<Type, MethodInfo[]>>();

        public EventAggregator(IThreadEnvironment threadEnvironment)
        {
            _threadEnvironment = threadEnvironment;
        }

        public void AddListener(object listener)
        {
            lock (_listeners)
            {
                if (!_listeners.Contains(listener))
                {
                    _listeners.Add(listener);
                }
            }
        }

        /// <summary>
        /// Every listener is held by a strong reference until it is removed, so this adds it as
        /// AddListener(listener) does.
        /// </summary>
        public void AddListener(object listener, bool holdStrongReference)
        {
            AddListener(listener);
        }

        public void RemoveListener(object listener)
        {
            lock (_listeners)
            {
                _listeners.Remove(listener);
            }
        }

        public void SendMessage(object message)
        {
            object[] listeners;
            lock (_listeners)
            {
                // Copying under the lock lets handlers add or remove listeners mid-delivery; such
                // changes take effect from the next message on.
                listeners = _listeners.ToArray();
            }
            var args = new[] { message };
            foreach (var listener in listeners)
            {
                // A null message throws here once any listener is present.
                foreach (var handle in GetHandlers(listener.GetType(), message.GetType()))
                {
                    try
                    {
                        handle.Invoke(listener, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        // Rethrows the handler's own exception with its original stack trace, and
                        // the remaining handlers and listeners don't get this message.
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
        }

        public void SendMessage<T>() where T : new()
        {
            SendMessage(new T());
        }

        public void SendMessageAsync(object message)
        {
            // Runs later on the thread environment's context, so handler exceptions surface there
            // and not to this caller.
            _threadEnvironment.SynchronizationContext.Post(_ => SendMessage(message), null);
        }

        public void SendMessageAsync(object message, Func<Action, Task> marshal)
        {
            // The returned task is dropped, so handler failures inside it don't reach this caller.
            marshal(() => SendMessage(message));
        }

        public void SendMessageAsync<T>() where T : new()
        {
            SendMessageAsync(new T());
        }

        private MethodInfo[] GetHandlers(Type listenerType, Type messageType)
        {
            lock (_handlers)
            {
                Dictionary<Type, MethodInfo[]> byMessage;
                if (!_handlers.TryGetValue(listenerType, out byMessage))
                {
                    byMessage = new Dictionary<Type, MethodInfo[]>();
                    _handlers.Add(listenerType, byMessage);
                }
                MethodInfo[] handlers;
                if (!byMessage.TryGetValue(messageType, out handlers))
                {
                    // Matches IListener<X> where X is the message type or a base of it. For
                    // example, IListener<object> receives every message. A listener implementing
                    // IListener<A> and IListener<B>, with B deriving from A, gets a B twice.
                    handlers = listenerType.GetInterfaces()
                        .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IListener<>)
                                    && i.GetGenericArguments()[0].IsAssignableFrom(messageType))
                        .Select(i => i.GetMethod("Handle"))
                        .ToArray();
                    byMessage.Add(messageType, handlers);
                }
                return handlers;
            }
        }
    }
}
