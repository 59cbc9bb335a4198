/*
 * Carries a game's total time and elapsed time as two public TimeSpan fields, both set only
 * through the constructor.
 */
namespace Evtero {
    using System;

    public class GameTime {
        public TimeSpan TotalTime;
        public TimeSpan ElapsedTime;

        public GameTime (TimeSpan totalTime, TimeSpan elapsedTime) {
            this.TotalTime = totalTime;
            this.ElapsedTime = elapsedTime;
        }

        /// <summary>
        /// One shared instance with both spans at zero length, so every reader of Zero gets the
        /// same object.
        /// </summary>
        public static readonly GameTime Zero = new GameTime(new TimeSpan(), new TimeSpan());
    }
}
