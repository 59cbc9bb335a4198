/*
 * Reveals wild symbol 14 with a crab that walks the reels from the rightmost column to the
 * leftmost. It stops on each wild in turn and turns it into a sticky icon. _currentPosition
 * records the crab's last cell, so each move's duration follows from how far it travels. Before
 * returning to the base, the reveal hides the crab and switches the background sound. Cancellation
 * at any checkpoint ends the reveal without that final step.
 */
namespace Plugin.Common.Slot.Slot.Slot101.MysteryWilds
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Evtero;
    using Evtero.Scene;
    using ReelsEngine;
    using Slots.Common.Utils;
    using BrivaRix.Common.Utils;

    internal class CrabWildsComponent : BaseMysteryWildsComponent
    {
        private const int OFFSET_DURATION = 500;

        private SceneObject _crab;
        private Position _currentPosition;
        /// <summary>
        /// Top cell of the last column, where each reveal begins.
        /// </summary>
        private Position _startPosition;
        private BaseSoundSceneObject _crabRunSound;
        private BaseSoundSceneObject _crabHideSound;
        private BaseSoundSceneObject _wildShow;

        protected override int WildIndex { get { return 14; } }

        public override void ProcessEnvironment(MachineEnvironment environment)
        { 
            base.ProcessEnvironment(environment);
            _startPosition = new Position(_slotParams.SlotColumns - 1, 0);
            _currentPosition = _startPosition;

            _crabRunSound = _soundsScene.BFSearch<SceneObject>("crub_reel_run").FindByType<BaseSoundSceneObject>().First();
            _crabHideSound = _soundsScene.BFSearch<SceneObject>("crub_finish").FindByType<BaseSoundSceneObject>().First();
            _wildShow = _soundsScene.BFSearch<SceneObject>("crab_show_wild").FindByType<BaseSoundSceneObject>().First();

            // Loops while the crab moves. MoveCrabAsync stops it after each move.
            _crabRunSound.Loop = true;
        }

        public override void Initialize()
        {
            base.Initialize();
            _crab = _slotScene.BFSearch<SceneObject>("crab");
        }

        protected override async void WildsAnimation()
        {
            _currentPosition = _startPosition;
            // Moving to the current position takes zero time, so this only snaps the crab to its
            // start cell.
            _crab.Model.Position = GetNextMoveInformation(_startPosition).Item1;
            _crab.PostStateMachineEvent("appear");
            await GameTimer.Wait(OFFSET_DURATION);

            if (_cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            // Reels are visited from right to left, and rows top to bottom within a reel, in the
            // order GetWildsInReel returns them.
            int reelIndex = _slotParams.SlotColumns - 1;
            while (reelIndex >= 0)
            {
                var wildsInReel = GetWildsInReel(reelIndex);
                if (wildsInReel.Count > 0)
                {
                    foreach (var lineIndex in wildsInReel)
                    {
                        await MoveCrabAsync(reelIndex, lineIndex);
                        _wildShow.Play();
                        // A true result means cancellation, so the reveal stops without hiding the
                        // crab or calling base.
                        if (await StickyAnimation(reelIndex, lineIndex))
                        {
                            return;
                        }    
                    }
                }
                else if (reelIndex == 0)
                {
                    await MoveCrabAsync(0, 0);
                }

                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                reelIndex--;
            }

            _bgSound.Stop();
            _crabHideSound.Play();
            _nextBgSound.Play();
            _crab.PostStateMachineEvent("hide");
            // Marks the base class's wait step as finished.
            base.WildsAnimation();
        }

        private async Task MoveCrabAsync(int reelIndex, int lineIndex)
        {
            _crabRunSound.Play();
            var moveInfo = GetNextMoveInformation(new Position(reelIndex, lineIndex));
            await _crab.MoveAsync(moveInfo.Item1, moveInfo.Item2);
            _crabRunSound.Stop();
        }

        /// <summary>
        /// Duration is the straight-line distance in cells, truncated to a whole number, times 500
        /// ms. Moving from (4,0) to (3,2) gives sqrt(5) ≈ 2.24, then 2, then 1000 ms. A diagonal
        /// step of one cell gives 500 ms. The target is the icons holder position plus the cell
        /// offset, and the crab's position is updated as a side effect.
        /// </summary>
        private Tuple<Vector2D, int> GetNextMoveInformation(Position nextPosition)
        {
            var duration = (int)Math.Sqrt(Math.Pow(_currentPosition.ReelIndex - nextPosition.ReelIndex, 2)
                + Math.Pow(_currentPosition.RowIndex - nextPosition.RowIndex, 2)) * OFFSET_DURATION;
            var moveVector = _iconsHolder.Model.Position + PositionInReels(nextPosition.ReelIndex, nextPosition.RowIndex);
            _currentPosition = nextPosition;
            return new Tuple<Vector2D, int>(moveVector, duration);
        }

        private struct Position
        {
            public readonly int ReelIndex;
            public readonly int RowIndex;

            public Position(int reelIndex, int rowIndex)
            {
                ReelIndex = reelIndex;
                RowIndex = rowIndex;
            }
        }
    }
}
