/*
 * Footer input events, most of them empty marker classes for the spin, stop, auto-spin stop,
 * paytable, line and bet buttons. A few carry data: a Handled flag on SpinPressed, a spin flag on
 * MaxLinesPressed, a target line count on LinesSetPressed and a free-spin flag on FooterModeEvent.
 */
namespace Plugin.Common.Slot.Events
{
    public class FooterEvents
    {
        public class SpinPressed
        {
            /// <summary>
            /// Has a public setter, so any receiver can mark the press as handled after the event
            /// is created.
            /// </summary>
            public bool Handled { get; set; }
        }

        public class StopPressed
        {
        }

        public class LongSpinPressed
        {
        }

        public class StopAutoSpinPressed
        {
        }

        public class PaytablePressed
        {
        }

        public class MaxLinesPressed
        {
            public bool IsSpinPressed { get; private set; }
            public MaxLinesPressed(bool isSpinPressed)
            {
                IsSpinPressed = isSpinPressed;
            }
        }

        public class LinesDecreasePressed
        {
        }

        public class LinesIncreasePressed
        {
        }

        public class LinesIncreaseMaxPressed
        {
        }

        public class LinesDecreaseMaxPressed
        {
        }

        public class LinesSetPressed
        {
            /// <summary>
            /// Public mutable field rather than a property, so receivers can change it after
            /// construction.
            /// </summary>
            public int LineCount;

            public LinesSetPressed(int lineCount)
            {
                LineCount = lineCount;
            }
        }


        public class BetDecreasePressed
        {
        }

        public class BetIncreasePressed
        {
        }

        public class BetIncreaseMaxPressed
        {
        }

        public class BetDecreaseMaxPressed
        {
        }

        public class FooterModeEvent
        {
            public bool FreeSpin;
            public FooterModeEvent(bool freeSpin)
            {
                FreeSpin = freeSpin;
            }
        }
    }
}
