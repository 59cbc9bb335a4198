/*
 * Drives the BeerFest wild features: after the reels stop, a subclass-specific set of wild
 * entities is found on the visible grid and its feature animation plays while the stop sequence
 * waits. Load caches the context objects and must run before Initialize, which reads the state
 * machine, reel engine, draw-index component, wild animation duration and icon sound from them.
 * Run is the entry point: it checks the free-spins type, collects entities through FindEntities
 * and CheckIconForWild, then awaits the abstract FeatureAnimation. When free spins or a gift spin
 * end, wild draw indexes left on the reels are turned back into the ordinary icon.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.LongIcons;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot92.Wilds
{
    internal abstract class BeerFestBaseWildsComponent : SlotComponent, IRunnerComponent
    {
        /// <summary>
        /// Height of a long icon in rows. It is passed to LongIconLineUtils to find the row of the
        /// cell that holds a long icon's entity.
        /// </summary>
        protected const int ICON_LENGHT = 2;

        protected SceneObject _slotScene,
            _sounds;

        /// <summary>
        /// Milliseconds of the wild icon's default ("") action, used to time how long the wild
        /// animation plays.
        /// </summary>
        protected int _duration;
        protected GameEnvironment _gameEnvironment;
        protected BaseReelsGame _reelsGame;
        protected GameStateMachine<SpinResponse> _gameStateMachine;
        protected ReelEngine _reelEngine;
        protected Index _drawIdx;
        protected BaseSoundSceneObject _iconSound;
        protected BaseSoundSceneObject _additionalSound;
        private IGraphicsSlotParams _slotParams;
        protected CancellationTokenSource _cancellationTokenSource;
        protected abstract int WildIndex { get; }
        protected abstract int OrdinaryIconIndex { get; }
        protected abstract BeerFestFreeSpinsType FreeSpinsType { get; }
        /// <summary>
        /// Each subclass plays its own effect here for the entities found by FindEntities. Run
        /// awaits it before releasing the stop awaiter.
        /// </summary>
        protected abstract Task FeatureAnimation(List<Entity> entities, SpinResponse response);

        public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
            _gameEnvironment = context.GameEnvironment;
            _slotScene = context.Scene;
            _sounds = context.SoundsScene;
            _slotParams = context.SlotParams;
            _cancellationTokenSource = context.CancellationTokenSource;
        }

        public override void Initialize()
        {
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _gameStateMachine.EndOfFreeSpins.ParamedExited += EndOfFreeSpinsOnParamedExited;
            _gameStateMachine.GiftSpin.ParamedExited += EndOfFreeSpinsOnParamedExited;
            _reelEngine = _reelsGame.ReelEngine;
            _drawIdx = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            // The action keyed by the empty string is the same one that TransformationIcon starts
            // and stops.
            _duration = (int)_gameEnvironment.IconModel.Icon(WildIndex).Actions[string.Empty].Duration;
            _iconSound = _gameEnvironment.IconModel.GetIconSound(OrdinaryIconIndex);
        }

        /// <summary>
        /// Runs when the EndOfFreeSpins or GiftSpin state exits. It scans every stopped entity and
        /// swaps the wild long-icon draw index back to the ordinary icon's, so wilds do not stay on
        /// the reels into later spins.
        /// </summary>
        protected virtual void EndOfFreeSpinsOnParamedExited(SpinResponse current, SpinResponse previous)
        {
            for (var i = 0; i < _slotParams.SlotColumns; i++)
            {
                // When a previous response exists, row -1 is scanned as well as the visible rows 0
                // to SlotRows-1.
                for (var j = previous == null ? 0 : -1; j < _slotParams.SlotRows; j++)
                {
                    var entity = _reelEngine.GetStopedEntity(i, j);
                    if (entity != null)
                    {
                        if (entity.Get<int>(_drawIdx) ==
                            LongIconLineUtils.GetLongIconIndex(WildIndex))
                        {
                            entity.Set(_drawIdx, LongIconLineUtils.GetLongIconIndex(OrdinaryIconIndex));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is async void, so the caller cannot await it. It holds the stop sequence through
        /// the awaiter instead: AddRef before the animation and Release after it. When IsRun
        /// rejects the spin or no entities are found, the awaiter is never touched and the game
        /// continues at once.
        /// </summary>
        public async void Run(Awaiter<bool> awaiter)
        {
            var cancellationToken = _cancellationTokenSource.Token;
            if (cancellationToken.IsCancellationRequested)
                return;
            var response = _gameStateMachine.Stop.CurrentResponse;
            var currentFreeSpinsType = BeerFestUtils.GetFreeSpinsType(response);
            if (IsRun(currentFreeSpinsType))
            {
                var entities = FindEntities(response.ViewReels);
                if (entities.Count > 0)
                {
                    awaiter.AddRef();
                    await FeatureAnimation(entities, response);
                    // A short extra pause of 10 ms after the feature before the awaiter is
                    // released.
                    await GameTimer.Wait(10);
                    awaiter.Release();
                }
            }
        }

        /// <summary>
        /// Subclasses use this to limit the feature to one free-spins mode. The default matches
        /// only the subclass's FreeSpinsType.
        /// </summary>
        protected virtual bool IsRun(BeerFestFreeSpinsType currentFreeSpinsType)
        {
            return currentFreeSpinsType == FreeSpinsType;
        }

        /// <summary>
        /// Visits every cell of the view reels (column i, row j) and lets CheckIconForWild decide
        /// which entities to collect.
        /// </summary>
        private List<Entity> FindEntities(IReadOnlyList<List<int>> viewReels)
        {
            var entities = new List<Entity>();

            for (var i = 0; i < viewReels.Count; i++)
            {
                for (var j = 0; j < viewReels[i].Count; j++)
                {
                    CheckIconForWild(viewReels, i, j, entities);
                }
            }

            return entities;
        }

        /// <summary>
        /// A wild cell is mapped to the row that holds its long icon's entity. The Contains check
        /// means cells that resolve to the same entity add it only once. A null entity is skipped.
        /// </summary>
        protected virtual void CheckIconForWild(IReadOnlyList<List<int>> viewReels, int i, int j,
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
                    entities.Add(entity);
                }
            }
        }

        /// <summary>
        /// Swaps every entity to the wild long-icon image and starts its animation. After waiting
        /// _duration it stops all the animations together. The entities keep the wild draw index
        /// afterwards, until EndOfFreeSpinsOnParamedExited reverts it.
        /// </summary>
        protected async Task TransformationIcon(List<Entity> entities)
        {
            foreach (var entity in entities)
            {
                entity.Set(_drawIdx, LongIconLineUtils.GetLongIconIndex(WildIndex));
                _reelEngine.StartAnimation(entity, string.Empty);
            }

            await GameTimer.Wait(_duration);

            foreach (var entity in entities)
            {
                _reelEngine.StopAnimation(entity, string.Empty);
            }
        }

        /// <summary>
        /// Detaches only the handlers added in Initialize. The null check covers components that
        /// were loaded but never initialized.
        /// </summary>
        public override void Unsubscribe()
        {
            if (_gameStateMachine != null)
            {
                _gameStateMachine.EndOfFreeSpins.ParamedExited -= EndOfFreeSpinsOnParamedExited;
                _gameStateMachine.GiftSpin.ParamedExited -= EndOfFreeSpinsOnParamedExited;
            }
        }
    }
}
