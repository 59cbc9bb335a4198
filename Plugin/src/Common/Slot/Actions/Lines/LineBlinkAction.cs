/*
 * Blinks every line the renderer currently holds by interpolating their alpha between 255 and 0.
 * Each iteration fades out and then back in, and each of those two steps lasts the given duration.
 * When fade is set, a final fade-out leaves the lines transparent. Every interpolation step writes
 * the new alpha into each drawable line's color.
 */
using System.Linq;
using Evtero;
using Evtero.Actions;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Actions.Lines
{
    internal class LineBlinkAction : BaseAction
    {
        private readonly IReelsLinesObject _renderer;
        private readonly float _duration;
        protected readonly int _iterations;
        protected readonly bool _fade;

        public LineBlinkAction(
            IReelsLinesObject renderer, 
            float duration,
            int iterations,
            bool fade = false)
        {
            _renderer = renderer;
            _duration = duration;
            _iterations = iterations;
            _fade = fade;
        }

        protected override AbstractIntervalAction Build()
        {
            var alphaIncrease = CreateInterpolateAction(0, 255);
            var alphaDecrease = CreateInterpolateAction(255, 0);
            AbstractIntervalAction blinkAction = new RepeatAction(
                new SequenceAction(
                    alphaDecrease,
                    alphaIncrease),
                    (uint)_iterations);
            if (!_fade) return blinkAction;
            return new SequenceAction(blinkAction, alphaDecrease);
        }

        /// <summary>
        /// DrawableLines is read on every value change, so lines added or removed during a blink
        /// are picked up at the next step.
        /// </summary>
        private void OnAlphaChanged(byte alpha)
        {
            foreach (var line in _renderer.DrawableLines)
            {
                var color = line.Color;
                line.Color = new Color(color.R, color.G, color.B, alpha);
            }
        }

        protected InterpolateAction<byte> CreateInterpolateAction(byte from, byte to)
        {
            var action = new InterpolateAction<byte>()
                    .WithParameters(_duration, from, to, (v1, v2, amount) =>
                                                             {
                                                                 // This is a linear blend computed in float and
                                                                 // truncated. For example, going from 255 to 0 at
                                                                 // amount 0.5 gives 255 - 127.5 = 127.5, which is
                                                                 // stored as 127.
                                                                 return (byte)(v1 + (v2 - v1) * amount);
                                                             });
            action.ValueChange += OnAlphaChanged;
            return action;
        }
    }
}
