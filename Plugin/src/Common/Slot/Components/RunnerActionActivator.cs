/*
 * Runs one interval action on the scene's frame pulse and holds a reference on an awaiter until
 * the action finishes. Start adds a reference to the awaiter and subscribes to the action's Done
 * event. ActionOnDone unsubscribes, drops the activator and releases the awaiter, so
 * IsAnimationStarted turns false after completion. Each Start overwrites the activator and awaiter
 * fields, so only the last call is tracked.
 */
using System;
using System.Threading;

using Evtero.Actions;
using Evtero.Scene;

using ReelsEngine;

namespace Plugin.Common.Slot.Components
{
    class RunnerActionActivator
    {
        private readonly SceneObject _scene;
        private ActionActivator _animationActivator;
        private Awaiter<bool> _animationAwaiter;
        private readonly CancellationToken _cancellationToken;

        public RunnerActionActivator(SceneObject scene, CancellationToken cancellationToken)
        {
            _scene = scene;
            _cancellationToken = cancellationToken;
        }

        public bool IsAnimationStarted
        {
            get
            {
                return _animationActivator != null && _animationActivator.Started;
            }
        }

        public void Start(AbstractIntervalAction action, Awaiter<bool> awaiter)
        {
            _animationAwaiter = awaiter;
            _animationAwaiter.AddRef();
            _animationActivator = new ActionActivator(_scene.FramePulse, action);
            _animationActivator.Action.Done += ActionOnDone;
            _animationActivator.Start();
        }

        private void ActionOnDone()
        {
            _animationActivator.Action.Done -= ActionOnDone;
            _animationActivator = null;
            _animationAwaiter.Release();
            _animationAwaiter = null;

            // Checked after the release, so the awaiter's reference is returned even when
            // cancellation then throws.
            _cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
