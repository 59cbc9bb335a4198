/*
 * Runs value animations on the engine's action system through one ActionActivator, driven either
 * by the given frame pulse or by Static.Game. Each method builds an interpolation or repeating
 * action, hooks the caller's value callback to it, assigns it to the shared activator and starts
 * it. The Task-returning methods complete when the action reports Done, or, for the endless
 * animation, when its token is cancelled. Dispose stops the activator.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;

namespace BrivaRix.Common.Utils
{
    internal class Animator : IDisposable
    {
        /// <summary>
        /// Needs Static.Game to be set, i.e. Static.Initialize to have run, when the animator is
        /// created.
        /// </summary>
        public Animator()
        {
            _activator = new ActionActivator(Static.Game);
        }

        public Animator(IFramePulse pulser)
        {
            _activator = new ActionActivator(pulser);
        }

        public void LinearInterpolation(float time, float from, float to, Action<float> action, Action onAnimationDone = null)
        {
            var linearInterpolationAction = new InterpolateAction<float>().WithParameters(time, from, to,
                MathHelper.LinearInterpolation);

            linearInterpolationAction.ValueChange += action;
            if (onAnimationDone!=null)
                linearInterpolationAction.Done += onAnimationDone;

            // Every method assigns to this one activator, so an Animator holds a single current
            // action, and starting another assigns over the previous one.
            _activator.Action = linearInterpolationAction;
            _activator.Start();
        }

        private readonly ActionActivator _activator;
        public void Dispose()
        {
            if (_activator != null)
            {
                _activator.Stop();
            }
        }


        /// <summary>
        /// Generic form with a caller-supplied interpolation function and an optional time function
        /// that is applied only when given.
        /// </summary>
        public Task InterpolateAsync<T>(float time, T from, T to, Action<T> valueChangeCallback,
            Func<T, T, float, T> interpolationFunc, Func<float, float, float, float> timeFunc=null) where T : IEquatable<T>
        {
            var tcs = new TaskCompletionSource<bool>();
            var interpolator = new InterpolateAction<T>().WithParameters(time, from, to, interpolationFunc);
            if (timeFunc != null)
                interpolator = interpolator.WithTimeFunction(timeFunc);
            interpolator.ValueChange += valueChangeCallback;
            // The Done event is the only path that completes the returned task.
            interpolator.Done += () => tcs.SetResult(true);
            _activator.Action = interpolator;
            _activator.Start();

            return tcs.Task;
        }


        public Task CustomInterpolationAsync(float time, float from, float to, Action<float> action,
            Func<float, float, float, float> interpolationFunc,  Func<float, float, float, float> timeFunc)
        {
            var tcs = new TaskCompletionSource<bool>();
            
            var interpolator = new InterpolateAction<float>().WithParameters(time, from, to, interpolationFunc).WithTimeFunction(timeFunc);

            interpolator.ValueChange += action;
            interpolator.Done += () => tcs.SetResult(true);

            _activator.Action = interpolator;
            _activator.Start();

            return tcs.Task;
        }

        public Task InfiniteDiscreteAnimation(float value, Action<float> valueChangedCallback,
            CancellationToken token)
        {
            var tcs = new TaskCompletionSource<bool>();

            var discreteAction = new DiscreteAction<float>();
            discreteAction.WithParameters(0, value);
            discreteAction.ValueChange += valueChangedCallback;
            // Wrapping in RepeatAction means the action never finishes by itself; only cancelling
            // the token ends it and completes the task.
            var innerAction = new RepeatAction(discreteAction);

            // If the token is already cancelled, the registered callback runs immediately inside
            // Register, before the action is assigned and started.
            token.Register(() =>
            {
                innerAction.End();
                tcs.SetResult(true);
            });

            _activator.Action = innerAction;
            _activator.Start();

            return tcs.Task;
        }
    }
}
