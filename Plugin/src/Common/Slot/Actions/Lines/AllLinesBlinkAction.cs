/*
 * Builds, at construction, a blink animation over the given lines and returns that same action
 * from Build. With no lines it is an empty action. Otherwise it is a sequence that clears the line
 * renderer, adds the lines as drawable, and blinks them with the spin config's blink duration and
 * iteration count.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Actions.Lines
{
    internal class AllLinesBlinkAction : BaseLineAction
    {
        private readonly AbstractIntervalAction _action;
        public IEnumerable<ColoringLine> Lines { get; private set; }

        public AllLinesBlinkAction(ReelEngine engine, IEnumerable<ColoringLine> lines,
            IReelsLinesObject lineRenderer, ISpinConfig config)
            : base(engine, lineRenderer, config)
        {
            Lines = lines;
            // Create is virtual and runs from the constructor, so an override runs before any
            // subclass constructor body and can rely only on Lines and what the base constructors
            // set.
            _action = Create();
        }

        protected override AbstractIntervalAction Build()
        {
            return _action;
        }

        protected virtual AbstractIntervalAction Create()
        {
            if (!Lines.Any())
            {
                return new EmptyAction();
            }

            return new SequenceAction(new ClearLinesAction(LineRenderer),
                                      this.AddDrawableLines(Lines),
                                      new LineBlinkAction(LineRenderer, Config.BlinkDuration,
                                                          Config.BlinkIterations, false));
        }
    }
}
