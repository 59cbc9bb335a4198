/*
 * Handles sticky wilds for the Sticky free-spins type. Wild positions are recorded, and sticky
 * wild entities are created there, hidden until the feature animation shows them. Long wild icons
 * already on the reels are switched to their long draw form. State machine events drive the
 * lifecycle: entering Sticky free spins from a scatter, or restoring such a game, registers two
 * StickyWildSystem instances. Gift spins and the end of free spins unregister them and clear all
 * sticky entities and positions. On leaving the end-of-free-spins state, the long-icon pieces on
 * the stopped reels are redrawn around isolated long-icon cells.
 */
namespace Plugin.Common.Slot.Slot.Slot92.Wilds
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Plugin.Common.Slot.EnvironmentComponents;
    using Plugin.Common.Slot.LongIcons;
    using Plugin.Common.Slot.ReelEngineExtentions;

    using Evtero;
    using Evtero.Entities;
    using Index = Evtero.Entities.Index;
    using Evtero.Events;
    using Evtero.States;

    using ReelsEngine.BaseGame.GameStateMachine.States;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using ReelsEngine.Components;

    internal class BeerFestStickyWildsComponent : BeerFestBaseWildsComponent
    {
        /// <summary>
        /// Pairs of (reel i, row j) that are already sticky. A cell is turned sticky once per
        /// series, and the list is cleared only by RemoveStickyWilds.
        /// </summary>
        private readonly List<Tuple<int, int>> _stickyPositions = new List<Tuple<int, int>>();
        /// <summary>
        /// Filled by CheckIconForWild. FeatureAnimation uses these entities and then clears the
        /// list.
        /// </summary>
        private readonly List<Entity> _entitiesToTransform = new List<Entity>();

        /// <summary>
        /// The two systems work on the acceleration and braking components, both with UpdateOrder
        /// 101. They are registered and unregistered together, guarded by _isRegistered.
        /// </summary>
        private StickyWildSystem _antiAccelerationSystem;
        private StickyWildSystem _antiBreakingSystem;

        /// <summary>
        /// Set in Initialize from the empty-named action of icon 29, truncated to int; used as the
        /// second wait of FeatureAnimation.
        /// </summary>
        private int _stickyTransformationDuration;
        private bool _isRegistered;
        private ResponseWrapper _responseWrapper;
        private IGraphicsSlotParams _slotParams;
        private Index _visibleIdx;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
            _slotParams = context.SlotParams;
        }

        /// <summary>
        /// Plays in three phases: wild long icons already on the reels turn into their sticky form,
        /// then the hidden sticky wilds appear, then everything stops. A cancellation skips the waits;
        /// the animations are still stopped and _entitiesToTransform cleared.
        /// </summary>
        protected override async Task FeatureAnimation(List<Entity> entities, SpinResponse response)
        {
            foreach (Entity entity in _entitiesToTransform)
            {
                entity.Set(_drawIdx, LongIconLineUtils.GetLongIconIndex(WildIndex));
                _reelEngine.StartAnimation(entity, string.Empty);
            }

            if (!_cancellationTokenSource.Token.IsCancellationRequested)
            {
                await GameTimer.Wait(_duration);
            }

            // These are the sticky wilds created hidden by CheckIconForWild; they are made visible
            // before they animate.
            foreach (Entity entity in entities)
            {
                entity.Set(_visibleIdx, true);
                _reelEngine.StartAnimation(entity, string.Empty);
            }

            if (!_cancellationTokenSource.Token.IsCancellationRequested)
            {
                await GameTimer.Wait(_stickyTransformationDuration);
            }
            
            foreach (Entity entity in entities)
            {
                _reelEngine.StopAnimation(entity, string.Empty);
            }

            foreach (Entity entity in _entitiesToTransform)
            {
                _reelEngine.StopAnimation(entity, string.Empty);
            }

            // Clearing here means each feature only transforms entities found since the previous
            // one.
            _entitiesToTransform.Clear();
        }

        /// <summary>
        /// Handles only a wild at a cell not yet in _stickyPositions. The cell is recorded first,
        /// so later calls for it do nothing. A hidden sticky entity is created and passed out
        /// through entities.
        /// </summary>
        protected override void CheckIconForWild(IReadOnlyList<List<int>> viewReels, int i, int j, List<Entity> entities)
        {
            if (viewReels[i][j] == WildIndex &&
                !_stickyPositions.Any(position => position.Item1 == i && position.Item2 == j))
            {
                var position = new Tuple<int, int>(i, j);
                _stickyPositions.Add(position);

                Entity wildEntity = _reelEngine.CreateStickyWildIconEntity(position.Item1, position.Item2, 29);

                if (wildEntity != null)
                {
                    wildEntity.Set(_visibleIdx, false);
                    entities.Add(wildEntity);
                }

                // If the stopped entity is missing, nothing is queued for transform, though the
                // cell stays recorded.
                Entity entity = _reelEngine.GetStopedEntity(i, j);

                if (entity == null)
                {
                    return;
                }

                int drawId = entity.Get<int>(_drawIdx);

                // A cell showing the long wild draw id + 1 is resolved to the entity one row up (j
                // - 1). Only an entity showing the long wild draw id itself is queued.
                if (drawId == LongIconLineUtils.GetLongIconIndex(WildIndex) + 1)
                {
                    entity = _reelEngine.GetStopedEntity(i, j - 1);

                    if (entity == null)
                    {
                        return;
                    }

                    drawId = entity.Get<int>(_drawIdx);
                }

                if (drawId == LongIconLineUtils.GetLongIconIndex(WildIndex))
                {
                    _entitiesToTransform.Add(entity);
                }
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            // Reads icon 29's action, so the icon model must already hold it when Initialize runs.
            _stickyTransformationDuration = (int)_gameEnvironment.IconModel.Icon(29, true).Actions[string.Empty]
                                                                 .Duration;

            // Each handler attached here is detached in Unsubscribe.
            _gameStateMachine.GiftSpin.Entered += RemoveStickyWilds;
            _gameStateMachine.EndOfFreeSpins.Exited += RemoveStickyWilds;
            _gameStateMachine.InitGame.ParamedEntering += RestoreStickyWilds;
            _gameStateMachine.ScatterToFreeSpin.Triggered += FreeSpinToMakeRequestOnTriggered;

            _antiAccelerationSystem = new StickyWildSystem(
                                                           _gameEnvironment.ReelEngine.EntitiesEngine,
                                                           ComponentNames.AccelerationInterpolate) { UpdateOrder = 101 };

            _antiBreakingSystem = new StickyWildSystem(_gameEnvironment.ReelEngine.EntitiesEngine, ComponentNames.BrakingCalculationInfo) { UpdateOrder = 101 };

            // CheckIconForWild and FeatureAnimation use _visibleIdx, so Initialize must run before
            // them.
            _visibleIdx = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.Visible);
        }

        /// <summary>
        /// Runs on game init and only for a Sticky session. It registers the systems, then
        /// recreates sticky entities from the last spin's restoredIconsIndexes, which are left
        /// visible.
        /// </summary>
        private void RestoreStickyWilds(SpinResponse current, SpinResponse previous)
        {
            if (current.GetFreeSpinsType() != FreeSpinsType)
            {
                return;
            }

            RegisterStickyWilds();

            List<int> restoredIconsIndexes = _responseWrapper.GameResponse.lastSpinResult.restoredIconsIndexes;

            if (restoredIconsIndexes == null)
            {
                return;
            }

            List<int> indexes = restoredIconsIndexes.Select(Convert.ToInt32).ToList();

            foreach (int index in indexes)
            {
                // These indexes are row-major: with 5 columns, index 7 gives row 1, column 2. The
                // position is stored as (column, row) to match CheckIconForWild's (i, j).
                int i = index / _slotParams.SlotColumns;
                int j = index % _slotParams.SlotColumns;

                _stickyPositions.Add(new Tuple<int, int>(j, i));
                _reelEngine.CreateStickyWildIconEntity(j, i, 29);
            }
        }

        /// <summary>
        /// Scans inner rows only (1 to Count - 2), so both neighbours always exist. A cell is
        /// processed only if it holds a long-icon value that differs from the cells above and
        /// below.
        /// </summary>
        protected override void EndOfFreeSpinsOnParamedExited(SpinResponse current, SpinResponse previous)
        {
            base.EndOfFreeSpinsOnParamedExited(current, previous);

            List<List<int>> viewReels = current.ViewReels;
            List<int> longIconIndexesList = _slotParams.LongIcons.Select(icon => icon.IconIndex).ToList();

            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 1; j < viewReels[i].Count - 1; j++)
                {
                    int iconIndex = viewReels[i][j];

                    if (!longIconIndexesList.Contains(iconIndex))
                    {
                        continue;
                    }

                    int prevIndex = viewReels[i][j - 1];
                    int nextIndex = viewReels[i][j + 1];

                    if (iconIndex == nextIndex || iconIndex == prevIndex)
                    {
                        continue;
                    }

                    Entity entity = _reelEngine.GetStopedEntity(i, j);

                    if (entity == null)
                    {
                        continue;
                    }

                    if (prevIndex == WildIndex)
                    {
                        // Offsets from j: the wild is at j - 1, the icon before it at j - 2, and
                        // the one before that at j - 3. For j = 3 that gives rows 2, 1 and 0.
                        const int WILD_RIGHT_SHIFT = -1;
                        const int PREV_ICON_RIGHT_SHIFT = WILD_RIGHT_SHIFT - 1;
                        const int PREV_PREV_ICON_RIGHT_SHIFT = PREV_ICON_RIGHT_SHIFT - 1;

                        int id = j + WILD_RIGHT_SHIFT;

                        Entity wildEntity = _reelEngine.GetStopedEntity(i, id);

                        // The current cell is hidden (draw id -1), and the wild's cell above shows
                        // this icon's long form instead.
                        entity.Set(_drawIdx, -1);
                        wildEntity.Set(_drawIdx, LongIconLineUtils.GetLongIconIndex(iconIndex));

                        // In this branch prevIndex equals WildIndex. So this block runs when the
                        // wild's value is in the long-icon list, and the ternary below resolves to
                        // OrdinaryIconIndex.
                        if (longIconIndexesList.Contains(prevIndex))
                        {
                            // Скрываем триплет , состоящий из ВИЛДа и иконок до него. Размещаем новый триплет попиксельно.
                            Entity prevIconEntity = _reelEngine.GetStopedEntity(i, j + PREV_ICON_RIGHT_SHIFT);
                            if (prevIconEntity != null)
                            {
                                prevIconEntity.Set(_drawIdx, -1);
                            }

                            Entity prevPrevIconEntity = _reelEngine.GetStopedEntity(i, j + PREV_PREV_ICON_RIGHT_SHIFT);
                            if (prevPrevIconEntity != null)
                            {
                                prevPrevIconEntity.Set(
                                                       _drawIdx,
                                                       LongIconLineUtils.GetLongIconIndex(
                                                                                          prevIndex == WildIndex
                                                                                              ? OrdinaryIconIndex
                                                                                              : prevIndex));
                            }
                        }
                    }
                    else
                    {
                        // The wild is not directly above. The cell below is hidden, and if its
                        // value is a long icon, the cell two below shows that icon's long form,
                        // with a wild replaced by OrdinaryIconIndex.
                        Entity nextIconEntity = _reelEngine.GetStopedEntity(i, j + 1);
                        nextIconEntity.Set(_drawIdx, -1);

                        if (!longIconIndexesList.Contains(nextIndex))
                        {
                            continue;
                        }

                        Entity nextNextIconEntity = _reelEngine.GetStopedEntity(i, j + 2);

                        if (nextNextIconEntity != null)
                        {
                            nextNextIconEntity.Set(
                                                   _drawIdx,
                                                   LongIconLineUtils.GetLongIconIndex(
                                                                                      nextIndex == WildIndex
                                                                                          ? OrdinaryIconIndex
                                                                                          : nextIndex));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A second call does nothing until RemoveStickyWilds resets the flag, so the systems are
        /// registered at most once per series.
        /// </summary>
        private void RegisterStickyWilds()
        {
            if (_isRegistered)
            {
                return;
            }

            _isRegistered = true;

            _antiAccelerationSystem.Register();
            _antiBreakingSystem.Register();
        }

        /// <summary>
        /// Both indexes come from one constant pair: Item1 is the ordinary icon, Item2 the wild.
        /// </summary>
        protected override int WildIndex => BeerFestConstants.STICKY_WILD_ICONS.Item2;
        protected override int OrdinaryIconIndex => BeerFestConstants.STICKY_WILD_ICONS.Item1;
        protected override BeerFestFreeSpinsType FreeSpinsType => BeerFestFreeSpinsType.Sticky;

        /// <summary>
        /// Does nothing when not registered, which also leaves _stickyPositions untouched.
        /// </summary>
        private void RemoveStickyWilds()
        {
            if (!_isRegistered)
            {
                return;
            }

            // The engine is read before unregistering and then used to remove every sticky icon
            // entity.
            Engine engine = _antiAccelerationSystem.Engine;

            _antiAccelerationSystem.Unregister();
            _antiBreakingSystem.Unregister();
            engine.RemoveAllStickyIconEntities();

            _stickyPositions.Clear();
            _isRegistered = false;
        }

        public override void Unsubscribe()
        {
            // A null state machine means there are no handlers to detach.
            if (_gameStateMachine == null)
            {
                return;
            }

            _gameStateMachine.GiftSpin.Entered -= RemoveStickyWilds;
            _gameStateMachine.EndOfFreeSpins.Exited -= RemoveStickyWilds;
            _gameStateMachine.InitGame.ParamedEntering -= RestoreStickyWilds;
            _gameStateMachine.ScatterToFreeSpin.Triggered -= FreeSpinToMakeRequestOnTriggered;
        }

        /// <summary>
        /// On the scatter-to-free-spins trigger, registers the systems only if the stopped spin's
        /// response is of the Sticky type.
        /// </summary>
        private void FreeSpinToMakeRequestOnTriggered(Event @event)
        {
            SpinResponse currentResponse = _gameStateMachine.Stop.CurrentResponse;

            if (currentResponse.GetFreeSpinsType() != FreeSpinsType)
            {
                return;
            }

            RegisterStickyWilds();
        }
    }
}
