/*
 * Runs a caller predicate on each update, passing the two update times, until it first returns
 * true, which marks the action finished; Begin clears that flag so the action can run again.
 */
namespace Evtero
{
    using System;
    using Evtero.Actions;

    // ------ //

    public class ConditionalFuncAction : AbstractIntervalAction
    {
        public ConditionalFuncAction(Func<float, float, bool> func)
        {
            _func = func;
            Duration = 0;
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
            if (!_finished)
            {
                var result = _func(elapsedtime, lastupdatetime);
                _finished = result;
            }
        }

        public override void Begin()
        {
            base.Begin();
            _finished = false;
        }

        public override void End()
        {
            base.End();
            // If End comes before the predicate succeeded, the predicate is called once more with
            // the elapsed time and 0, and its result is ignored.
            if (!_finished)
            {
                _func(Elapsed, 0);
                _finished = true;
            }
        }

        protected override bool Finished()
        {
            return _finished;
        }

        readonly Func<float, float, bool> _func;
        bool _finished;

    }
}
