/*
 * Handles wilds in Ordinary free spins. Unlike the base class, it keeps only the wild entities
 * that sit on a winning line of the stop response. FeatureAnimation does not animate anything
 * itself. It builds a SequenceAction that swaps the entities to the wild image, holds for
 * _duration, then stops them and clears IsWin, and publishes it through Animation. Because that
 * build is synchronous, Run releases its awaiter almost at once, and the sequence runs only when
 * something outside this class plays Animation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero;
using Plugin.Common.Slot.Slot.Slot92;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Actions;
using BrivaRix.Common.Utils;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.LongIcons;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.Components;
using Slots.Common.Utils;
using static System.Linq.Enumerable;

namespace Plugin.Common.Slot.Slot.Slot92.Wilds
{
    internal class BeerFestOrdinaryWildsComponent : BeerFestBaseWildsComponent
    {
        /// <summary>
        /// The base class's copy is private, so this class keeps its own copy, filled in Load, for
        /// the win-position calculation.
        /// </summary>
        private IGraphicsSlotParams _slotParams;

        /// <summary>
        /// The sequence built by the last FeatureAnimation call. It is replaced on every qualifying
        /// spin.
        /// </summary>
        public AbstractIntervalAction Animation { get; private set; }

        /// <summary>
        /// Set to true when a sequence is built for a non-empty entity list. The sequence's final
        /// step sets it back to false, so it stays true until the sequence has run to its end.
        /// </summary>
        public bool IsWin { get; private set; }

        protected override int WildIndex => BeerFestConstants.ORDINARY_WILD_ICONS.Item2;
        protected override int OrdinaryIconIndex => BeerFestConstants.ORDINARY_WILD_ICONS.Item1;
        protected override BeerFestFreeSpinsType FreeSpinsType => BeerFestFreeSpinsType.Ordinary;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _slotParams = context.SlotParams;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Takes the first component of the "helga" sound scene object as the additional sound.
            // This class's animation never plays it.
            _additionalSound = _sounds.BFSearch<SceneObject>("helga").Components.All[0] as BaseSoundSceneObject;
        }

        protected override async Task FeatureAnimation(List<Entity> entities, SpinResponse response)
        {
            if (_cancellationTokenSource.Token.IsCancellationRequested)
                return;

            IsWin = entities.Count > 0;
            var animation = new List<AbstractIntervalAction>();
            animation.Add(
                new FuncAction(() =>
                {
                    foreach (var entity in entities)
                    {
                        entity.Set(_drawIdx,
                            LongIconLineUtils.GetLongIconIndex(WildIndex));
                        _reelEngine.StartAnimation(entity, string.Empty);
                    }
                }));
            // The empty action only holds the sequence for the wild animation's length between the
            // start step and the stop step.
            animation.Add(new EmptyAction() {Duration = _duration});
            animation.Add(
                new FuncAction(() =>
                {
                    foreach (var entity in entities)
                    {
                        _reelEngine.StopAnimation(entity, string.Empty);
                    }

                    IsWin = false;
                }));
            Animation = new SequenceAction(animation);
            if (_cancellationTokenSource.Token.IsCancellationRequested)
                return;
            // The method has no real asynchronous work, so it ends on an already-completed task.
            await TaskUtils.CompletedTask;
        }

        protected override void CheckIconForWild(IReadOnlyList<List<int>> viewReels, int i, int j,
            List<Entity> entities)
        {
            if (viewReels[i][j] == WildIndex)
            {
                var longIconLine = LongIconLineUtils.GetCorrectLongIconLine(
                    WildIndex,
                    j,
                    ICON_LENGHT,
                    viewReels[i]);

                var entity = _reelEngine.GetStopedEntity(i, longIconLine);
                if (!entities.Contains(entity) && entity != null)
                {
                    var isWinning = false;
                    var stopResponse =
                        _gameStateMachine.Stop.CurrentResponse;
                    var winLines = stopResponse.WinLines;

                    // With no win lines, the method returns before adding anything, so no wild
                    // qualifies on that spin.
                    if (winLines == null) return;
                    // Win-line icon positions are numbered row by row. For example, with 5
                    // columns, column 2 in row 1 is position 5*1+2 = 7.
                    var positionInWinLine = _slotParams.SlotColumns * j + i;
                    foreach (var winline in winLines)
                    {
                        if (winline.IconsIndexes.Any((iconPosition) =>
                            iconPosition == positionInWinLine))
                        {
                            isWinning = true;
                        }
                    }

                    if (isWinning)
                    {
                        entities.Add(entity);
                    }
                }
            }
        }
    }
}
