using System;

namespace Slots.Common
{
    /// <summary>
    /// The player's experience within the current level. Add counts a bet's experience at once;
    /// AnimateIndicator tells the indicator to move to it (progress 0..1 of the level).
    /// </summary>
    public class ExperienceController
    {
        private readonly GameSession _gameSession;

        public ExperienceController(GameSession gameSession)
        {
            _gameSession = gameSession;
        }

        public event Action ExperienceStartChanging;
        public event Action<double> ExperienceChanged;

        public long CurrentExperience { get; private set; }

        /// <summary>
        /// Experience of a bet: bet times the multiplier the server gave for it.
        /// </summary>
        public void Add(double bet, double multiplier)
        {
            CurrentExperience += (long)(bet * multiplier);
        }

        public void AnimateIndicator()
        {
            var start = ExperienceStartChanging;
            if (start != null)
            {
                start();
            }
            var changed = ExperienceChanged;
            if (changed != null)
            {
                changed(Progress);
            }
        }

        internal void Set(long experience)
        {
            CurrentExperience = experience;
        }

        private double Progress
        {
            get
            {
                var next = _gameSession.UserLevel != null ? _gameSession.UserLevel.nextLevelExperience : 0;
                return next > 0 ? Math.Min(1.0, (double)CurrentExperience / next) : 0;
            }
        }
    }
}
