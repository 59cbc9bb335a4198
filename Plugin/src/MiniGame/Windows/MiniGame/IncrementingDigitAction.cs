/*
 * Animates one or more text labels counting up from a start value to an end value over a duration,
 * writing each step as a comma-separated number. The start is either passed in, or read back from
 * the first label's text when Begin runs. Update then interpolates linearly from the elapsed time,
 * and the action ends once the computed value passes EndValue.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common;
using System.Globalization;

namespace MiniGame.Windows.MiniGame
{
    public class IncrementingDigitAction : AbstractIntervalAction
    {
        private readonly List<BaseTextLabel> _textSceneObjects;
        private readonly bool _startFromCurrent;
        private long _delta;
        /// <summary>
        /// Set when Update overshoots EndValue, so Finished reports completion even if the base
        /// timer has not run out yet.
        /// </summary>
        private bool _isDone = false;
        private long _textValue;

        public long StartValue { get; private set; }
        public long EndValue { get; private set; }

        private IncrementingDigitAction(long start, long end, float duration)
        {
            UpdateStartValue(start, end);
            Duration = duration;
            _textSceneObjects = new List<BaseTextLabel>();
            // The start value is deliberately left unset here; Begin fills it in from the label
            // text.
            _startFromCurrent = false;
        }

        private IncrementingDigitAction(long end, float duration)
        {
            EndValue = end;
            Duration = duration;
            _textSceneObjects = new List<BaseTextLabel>();
            _startFromCurrent = true;
        }

        public IncrementingDigitAction(IEnumerable<BaseTextLabel> texts, long start, long end, float duration) :
            this(start, end, duration)
        {
            _textSceneObjects.AddRange(texts);
        }

        public IncrementingDigitAction(IEnumerable<BaseTextLabel> texts, long end, float duration) :
            this(end, duration)
        {
            _textSceneObjects.AddRange(texts);
        }

        public IncrementingDigitAction(BaseTextLabel text, long start, long end, float duration) :
            this(start, end, duration)
        {
            _textSceneObjects.Add(text);
        }

        public IncrementingDigitAction(BaseTextLabel text, long end, float duration) :
            this(end, duration)
        {
            _textSceneObjects.Add(text);
        }

        protected override bool Finished()
        {
            return base.Finished() || _isDone;
        }

        public override void Begin()
        {
            // The start is taken from the label at run time rather than at construction, so the
            // count continues from whatever is shown when the action begins.
            if (_startFromCurrent)
            {
                var val = 0L;
                // Parses the first label's text in invariant culture with thousands separators, so
                // "1,250" gives 1250. If parsing fails, TryParse leaves val at 0 and the count
                // starts from zero. First throws when no label was given.
                long.TryParse(_textSceneObjects.First().Text,
                    NumberStyles.Integer | NumberStyles.AllowThousands,
                    CultureInfo.InvariantCulture, out val);
                UpdateStartValue(val, EndValue);
            }
            base.Begin();
        }

        private void UpdateStartValue(long start, long end)
        {
            // Keeps the shown value, the bounds and the span that Update scales in step; for
            // example, start 200 and end 1000 give _delta 800.
            _textValue = StartValue = start;
            EndValue = end;
            _delta = EndValue - StartValue;
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
            // Linear interpolation, truncated toward zero by the cast. With start 0, end 1000,
            // Duration 2 and elapsed 0.5, the value is 250.
            _textValue = (long)(StartValue + ((_delta * elapsedtime) / Duration));
            if (_textValue <= EndValue)
            {
                foreach (var text in _textSceneObjects)
                {
                    text.Text = StringFormater.StringSeparatedByCommaFromNumber(_textValue);
                }
			}
			else
			{
                // Reached once the value passes EndValue, or on the first update when EndValue is
                // below the start. The labels are pinned to EndValue and the action ends itself.
                foreach (var text in _textSceneObjects)
				{
                    text.Text = StringFormater.StringSeparatedByCommaFromNumber(EndValue);
                }
                _isDone = true;
                this.End();
            }
        }
    }
}
