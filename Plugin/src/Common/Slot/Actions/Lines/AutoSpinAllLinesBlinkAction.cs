/*
 * The auto-spin version of the all-lines blink. Its Build makes a new clear, draw and blink
 * sequence on every call and does not use the action that the base constructor prepared through
 * Create.
 */
using System.Collections.Generic;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Actions.Lines
{
    /// <summary>
    /// Blinks only once, with optional fade, and skips the empty-lines check, so it always clears
    /// and redraws.
    /// </summary>
    internal class AutoSpinAllLinesBlinkAction : AllLinesBlinkAction
    {
        /// <summary>
        /// This is assigned after the base constructor has run. The base constructor's Create does
        /// not read it, so only Build sees the chosen value.
        /// </summary>
        protected readonly bool _fade;

        public AutoSpinAllLinesBlinkAction(ReelEngine engine, IEnumerable<ColoringLine> lines,
                                           IReelsLinesObject lineRenderer, ISpinConfig config,
                                           bool fade)
            : base(engine, lines, lineRenderer, config)
        {
            this._fade = fade;
        }

        /// <summary>
        /// Lines is read here, when the action is built, instead of once in the constructor as in
        /// the base class.
        /// </summary>
        protected override AbstractIntervalAction Build()
        {
            return new SequenceAction(new ClearLinesAction(LineRenderer),
                                      this.AddDrawableLines(Lines),
                                      new LineBlinkAction(LineRenderer, Config.BlinkDuration, 1,
                                                          this._fade));
        }
    }
}
