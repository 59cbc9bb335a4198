/*
 * Reveals wild symbol 15 with a whale that visits the columns once each, in random order. For each
 * column holding wilds, it starts the whale's state for that column, waits, then turns each wild
 * into a sticky icon. It waits for the whale's state before moving on. After every column it plays
 * the finish sound, switches the background sound and completes the base wait step. Cancellation
 * returns early without that step.
 */
namespace Plugin.Common.Slot.Slot.Slot101.MysteryWilds
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Evtero;
    using Evtero.Scene;
    using ReelsEngine;
    using BrivaRix.Common.Utils;

    internal class WhaleWildsComponent : BaseMysteryWildsComponent
    {
        private const string WHALE_PATTERN = "whale";

        private const int SHOW_WHALE_DELAY = 700;
        private const int WILDS_DELAY = 100;

        private SceneObject _whale;
        private readonly Random _random = new Random();
        private BaseSoundSceneObject _whaleFallSound;
        private BaseSoundSceneObject _wildShow;
        private BaseSoundSceneObject _finishSound;

        protected override int WildIndex { get { return 15; } }

        public override void Initialize()
        {
            base.Initialize();
            _whale = _slotScene.BFSearch<SceneObject>(WHALE_PATTERN);
            _whaleFallSound = _soundsScene.BFSearch<SceneObject>("whale_foll").FindByType<BaseSoundSceneObject>().First();

            _wildShow = _soundsScene.BFSearch<SceneObject>("whale_show_wild").FindByType<BaseSoundSceneObject>().First();

            _finishSound = _soundsScene.BFSearch<SceneObject>("whale_finish").FindByType<BaseSoundSceneObject>().First();

        }

        protected override async void WildsAnimation()
        {
            // Each column index is removed once drawn, so every column is visited exactly once.
            var colomnsIndexes = Enumerable.Range(0, _slotParams.SlotColumns).ToList();
            while (colomnsIndexes.Count > 0)
            {
                int index = _random.Next(0, colomnsIndexes.Count);
                int reelIndex = colomnsIndexes[index];
                colomnsIndexes.Remove(reelIndex);

                var linesPositions = GetWildsInReel(reelIndex);
                if (linesPositions.Count > 0)
                {
                    // Stopping before playing restarts the sound for each column.
                    _whaleFallSound.Stop();
                    _whaleFallSound.Play();
                    _whale.PostStateMachineEvent(DEFAULT_PATTERN);

                    // The whale's state is named after the column, e.g. "whale_3" for reel 3. It
                    // runs alongside the wild reveals and is awaited after them.
                    var moveWhaleTask = _whale.PostStateMachineEventAsync(WHALE_PATTERN + "_" + reelIndex);
                    await GameTimer.Wait(SHOW_WHALE_DELAY);

                    bool isApplayDelayToShow = true;
                    for (int i = 0; i < linesPositions.Count; i++)
                    {
                        if (isApplayDelayToShow)
                        {
                            isApplayDelayToShow = false;
                            await GameTimer.Wait(WILDS_DELAY * i);
                        }

                        if (_cancellationTokenSource.IsCancellationRequested)
                        {
                            return;
                        }

                        _wildShow.Stop();
                        _wildShow.Play();
                        // A true result means cancellation, so the reveal ends without the finish
                        // sounds or the base call.
                        if (await StickyAnimation(reelIndex, linesPositions[i]))
                        {
                            return;
                        }
                    }

                    await moveWhaleTask;
                }
            }

            _finishSound.Play();
            _bgSound.Stop();
            _nextBgSound.Play();
            base.WildsAnimation();
        }
    }
}
