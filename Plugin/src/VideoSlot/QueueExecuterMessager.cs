/*
 * Runs round messages one at a time through an executor built from a content stream, and queues
 * any that arrive while one is running. Each message carries a flag, and when a flagged message's
 * run ends, OnMessageEnded is raised once before the next queued message starts. Clear drops
 * pending messages and marks the messager idle. Destroy also unhooks and disposes the executor.
 */
using System;
using System.Collections.Generic;
using Evtero.Content;
using Evtero.Scene;
using MinigameEngine.Infrastructure.Executor;
using MinigameEngine.Infrastructure.Messaging;

namespace Plugin.VideoSlot
{
    public class QueueExecuterMessager
    {
        private readonly Queue<Tuple<IRoundMessage, bool>> _queue = new Queue<Tuple<IRoundMessage, bool>>(); 
        private readonly MiniGameExecute _executor;
        private bool _isBusy;
        private readonly SceneObject _scene;
        private bool _isNeedRaiseOnEnded;
        public event EventHandler OnMessageEnded;

        public QueueExecuterMessager(IContentManager contentManager, string pathName, SceneObject scene)
        {
            _scene = scene;
            _executor = new MiniGameExecute(contentManager.OpenStream(pathName));
            _executor.OnExecuteEnded += OnExecuteEnded;
        }

        public void Proceed(IRoundMessage message, bool isNeedRaiseOnEnded = false)
        {
            if (_isBusy)
            {
                _queue.Enqueue(new Tuple<IRoundMessage, bool>(message, isNeedRaiseOnEnded));
            }
            else
            {
                _isBusy = true;
                // The flag belongs to the message that is starting now. A queued message brings
                // its own flag when it is dequeued.
                _isNeedRaiseOnEnded = isNeedRaiseOnEnded;
                _executor.Execute(_scene, message.Name, message);
            }
        }

        private void OnExecuteEnded(object sender, ExecuteArgs executeArgs)
        {
            // The event is raised while busy is still set, so a Proceed call from a handler is
            // queued rather than started inside this callback.
            if (_isNeedRaiseOnEnded && OnMessageEnded != null)
            {
                _isNeedRaiseOnEnded = false;
                OnMessageEnded(this, EventArgs.Empty);
            }

            // Busy is cleared before the dequeue, so the next message runs at once instead of
            // going back into the queue.
            _isBusy = false;

            if (_queue.Count > 0)
            {
                var newMessageInfo = _queue.Dequeue();
                Proceed(newMessageInfo.Item1, newMessageInfo.Item2);
            }
        }

        public void Clear()
        {
            _queue.Clear();
            // Once idle, the next Proceed calls Execute straight away.
            _isBusy = false;
        }

        public void Destroy()
        {
            Clear();

            if (_executor != null)
            {
                _executor.OnExecuteEnded -= OnExecuteEnded;
                _executor.Dispose();
            }
        }
    }
}
