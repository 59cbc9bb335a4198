/*
 * Plays the wheel's tick sound each time HandleCollide is called, at most once per 50 ms. Six
 * players share one loaded sound resource and take turns, so a new tick can start while earlier
 * ones are still sounding. Stop and Dispose both release the resource and every player.
 */
using System;
using Evtero;
using Evtero.Audio;
using Evtero.AudioPlayers;
using Evtero.Content;

namespace BrivaRix.Common.Screens.DailyBonus
{
    public class Ticker : IDisposable
    {
        private readonly SoundPlayer[] _instancePool;
        private readonly SoundResource _tickEffect;
        private readonly IPlatform _platform;

        public Ticker(IContentManager contentManager)
        {
            _tickEffect = contentManager.Load<SoundResource>(@"Sounds/WheelTick.wav");
            _platform = Static.Game.Platform;
            _instancePool = new[] {
                new SoundPlayer(_platform, _tickEffect),
                new SoundPlayer(_platform, _tickEffect),
                new SoundPlayer(_platform, _tickEffect),
                new SoundPlayer(_platform, _tickEffect),
                new SoundPlayer(_platform, _tickEffect),
                new SoundPlayer(_platform, _tickEffect)
            };
        }
        
        private DateTime _lastPlayedAt = DateTime.MinValue;

        private readonly TimeSpan _minimumInterval = TimeSpan.FromMilliseconds(50);

        public void HandleCollide()
        {
            // DateTime.MinValue as the start value lets the first collision always play. Calls
            // that come less than 50 ms after the last played tick are dropped, not queued.
            if (_lastPlayedAt + _minimumInterval < DateTime.Now)
            {
                _lastPlayedAt = DateTime.Now;
                // The counter goes up before it is used, so the first tick uses player 1, then 2
                // through 5, then 0, and so on around the pool.
                _soundNum++;
                _instancePool[_soundNum % _instancePool.Length].Play();
            }
        }

        public void Stop()
        {
            Dispose();
        }

        private int _soundNum = 0;
        private bool _isDisposed;

        public void Dispose()
        {
            // A second Stop or Dispose call returns here, so resources are released only once.
            if (_isDisposed) { return; }
            _isDisposed = true;

            _tickEffect.Dispose();
            _tickEffect.Dispose();
            foreach (var player in _instancePool)
            {
                player.Dispose();
            }
        }
    }
}
