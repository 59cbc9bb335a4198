/*
 * Lets callers chain continuations that run once an action is done or a sound finishes playing.
 * Each of the first two constructors subscribes a handler through Utils.SubscribeFireOnceEvent
 * that invokes the queued continuations and then marks the invoker empty. Once it is empty, Then
 * runs a new continuation at once instead of queuing it. The parameterless constructor starts
 * empty, so every Then call on it runs immediately.
 */
using System;
using ValvoRix.Infrastructure.Sound;
using Evtero.Actions;
using Plugin;
using Plugin.Common.Minigame.Fluent.Core.Engine;

namespace MiniGame.Windows.MiniGame.Fluent
{
    // ReSharper disable once InconsistentNaming
    public class MonosyneOnDoneInvoker: IOnDoneInvoker
    {
        private bool isEmpty;

        /// <summary>
        /// Starts with a no-op delegate, so Invoke never meets a null event.
        /// </summary>
        private event Action OnDone = () => { };

        public MonosyneOnDoneInvoker(AbstractAction action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            Utils.SubscribeFireOnceEvent(x => action.Done += x, x => action.Done -= x, () =>
                {
                    OnDone.Invoke();
                    isEmpty = true;
                });
        }

        public MonosyneOnDoneInvoker(Sound song)
        {
            if (song == null)
            {
                throw new ArgumentNullException("song");
            }
            Utils.SubscribeFireOnceEvent(x => song.OnPlayingFinished += x, x => song.OnPlayingFinished -= x, () =>
                {
                    OnDone.Invoke();
                    isEmpty = true;
                });
        }

        public MonosyneOnDoneInvoker()
        {
            isEmpty = true;
        }

        public IOnDoneInvoker Then(Action action)
        {
            if (isEmpty)
            {
                action();
            }
            else
            {
                OnDone += action;
            }
            return this;
        }
    }
}
