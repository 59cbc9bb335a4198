/*
 * Moves jackpot prizes forward locally between server payloads. A repeating GameTimer, driven by
 * the frame pulse, fires every TICKER_UPDATE_INTERVAL. Each time it adds a rate-based increment to
 * every live pool prize in the provider's Jackpots array and then raises TickerUpdated.
 */
using System;

using Evtero;

using Slots.Common.API.Model.Jackpot;

namespace BrivaRix.Common.Managers.Jackpot
{
    public class JackpotTickerController : IDisposable
    {
        private const float TICKER_UPDATE_INTERVAL = 100.0f;

        private readonly JackpotDataProvider _jackpotDataProvider;
        private readonly GameTimer _updateTickerTimer;

        public event Action TickerUpdated;

        public JackpotTickerController(JackpotDataProvider jackpotDataProvider, IFramePulse framePulse)
        {
            _jackpotDataProvider = jackpotDataProvider;
            _updateTickerTimer = new GameTimer(TICKER_UPDATE_INTERVAL,
                                               framePulse,
                                               GameTimer.TimerMode.Infinite);
            _updateTickerTimer.Elapsed += TimeElasped;
        }

        private void TimeElasped()
        {
            foreach (JackpotDto jackpot in _jackpotDataProvider.Jackpots)
            {
                foreach (JackpotPoolDto pool in jackpot.pools)
                {
                    // rate * 100 / 10000 comes to rate / 100, so a rate of 250 adds 2.5 per tick.
                    // Every pool is increased, whatever its status.
                    double prizePercentage = pool.rate * 100.0 / 10000.0;
                    pool.prize += prizePercentage;
                }
            }

            TickerUpdated.SafeInvoke();
        }

        public void Dispose()
        {
            _updateTickerTimer.Elapsed -= TimeElasped;
        }
    }
}
