/*
 * Waits for an event picked by name at run time: the constructor looks it up by reflection, and
 * Subscribe attaches a handler of the event's own delegate type that passes each raise's
 * arguments, boxed into an object array, to OnRaised. Accept decides whether a raise counts; the
 * first accepted one sets the flag that Finished reports and detaches the handler. Begin clears
 * the flag and attaches, End detaches if still attached.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Evtero.Actions
{
    /// <summary>
    /// Waits, from Begin, until the named event of the source is raised.
    /// </summary>
    public class WaitForAction : AbstractIntervalAction
    {
        private readonly object _source;
        private readonly EventInfo _event;
        private Delegate _handler;
        private bool _subscribed;
        private bool _raised;

        public WaitForAction(object source, string eventName)
        {
            _source = source;
            // GetEvent with only a name finds public events, so a non-public event also ends in
            // the exception below.
            _event = source.GetType().GetEvent(eventName);
            if (_event == null)
            {
                throw new ArgumentException(string.Format("{0} has no event {1}", source.GetType(), eventName), "eventName");
            }
        }

        public override void Begin()
        {
            _raised = false;
            Subscribe();
            base.Begin();
        }

        public override void End()
        {
            Unsubscribe();
            base.End();
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
        }

        protected override bool Finished()
        {
            return _raised;
        }

        /// <summary>
        /// Whether a raise with these arguments ends the wait.
        /// </summary>
        protected virtual bool Accept(object[] args)
        {
            return true;
        }

        private void OnRaised(object[] args)
        {
            // The flag check drops a second raise that arrives before the handler is removed.
            if (!_raised && Accept(args))
            {
                _raised = true;
                Unsubscribe();
            }
        }

        private void Subscribe()
        {
            if (_subscribed)
            {
                return;
            }
            // The handler is built once and kept, so RemoveEventHandler gets the same delegate
            // that was added.
            if (_handler == null)
            {
                // A handler of the event's own signature that hands its arguments to OnRaised.
                var invoke = _event.EventHandlerType.GetMethod("Invoke");
                // For an EventHandler(object sender, EventArgs e) this builds (sender, e) =>
                // OnRaised(new object[] { sender, e }), with value-type arguments boxed by the
                // Convert.
                var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
                var args = Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object))));
                var onRaised = typeof(WaitForAction).GetMethod("OnRaised", BindingFlags.Instance | BindingFlags.NonPublic);
                var body = Expression.Call(Expression.Constant(this), onRaised, args);
                _handler = Expression.Lambda(_event.EventHandlerType, body, parameters).Compile();
            }
            _event.AddEventHandler(_source, _handler);
            _subscribed = true;
        }

        private void Unsubscribe()
        {
            if (_subscribed)
            {
                _event.RemoveEventHandler(_source, _handler);
                _subscribed = false;
            }
        }
    }
}
