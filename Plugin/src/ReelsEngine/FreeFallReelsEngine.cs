/*
 * Reel engine in which symbols fall out of a reel and are dropped back in instead of wrapping
 * round. CreateEntities lays out each reel's entities bottom to top, including hidden rows above
 * the visible area. CreateSystems swaps in a free-fall movement system and a new braking system,
 * moves the acceleration event to an after-acceleration system, and replaces placement with
 * DropSystem. StartEntity sends an entity falling until DropSystem stops it past the bottom and it
 * is parked; StopEntity then drops it onto its row with a new icon. Each landing updates the
 * cache, raises EntityStoped and reports the reel stopped once all its entities are still.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Entities;
using ReelsEngine.Components;
using ReelsEngine.Systems;
using Plugin.Common.Slot.Slot.Slot57;
using ReelsEngine.ReelsSceneObjects;
using Vector2D = Evtero.Vector2D;
using Index = Evtero.Entities.Index;

namespace ReelsEngine
{
	internal class FreeFallReelsEngine : ReelsEngine.ReelEngine
	{
        private readonly EntityHelper _entityHelper;
        /// <summary>
        /// Created in CreateSystems; StopEntity relies on it being set.
        /// </summary>
        private DropSystem _dropSystem;

        /// <summary>
        /// An entity landed on its line after StopEntity.
        /// </summary>
        public event Action<Entity> EntityStoped;

		public FreeFallReelsEngine(
            Game game,
            IReelsIconsObject iconRenderObject,
            IReelsIconsObject animIconRenderObject,
            IIconModel iconModel,
            IReelsConfig config,
            IIconEnumerator iconEnumerator)
			: base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
        {
            _entityHelper = new EntityHelper(EntitiesEngine, InternalConfig);
		}

        protected override void CreateEntities()
        {
            for (int reel = 0; reel < InternalConfig.ReelCount; reel++)
            {
                // Starting Y, in rows, for the top row; recomputed for every reel because the
                // inner loop counts it down. With LineCount 5, Offset.Y -200 and symbol height 100
                // it is 5 - (int)(2 + 1) = 2, so row 4 starts at Y 200, row 3 at 100 and row 0 at
                // -200.
                var hiddenLineScriptLine = InternalConfig.LineCount - (int)(Math.Abs(InternalConfig.Offset.Y) / InternalConfig.SymbolSize.Y + 1);
                
                for (int line = InternalConfig.LineCount - 1; line >= 0; line--)
				{
					var icon = new Entity(this.engine);
                    icon.AddComponent(ComponentNames.Position, new Vector2D(
                        (float)Math.Ceiling(reel * InternalConfig.SymbolSize.X + InternalConfig.Offset.X),
                        hiddenLineScriptLine * InternalConfig.SymbolSize.Y));

                    // Enumeration counts from the bottom: row LineCount - 1 gets 0 and row 0 gets
                    // LineCount - 1.
                    var enumerationIndex = (uint)(InternalConfig.LineCount - line - 1);
                    // Enumeration slots below config.LineCount take the enumerator's initial
                    // icons, and any slots beyond ask for the next icon.
                    var drawIndex = enumerationIndex < config.LineCount
                            ? this.iconEnumerator.GetInitial(reel, enumerationIndex)
                            : this.iconEnumerator.GetNext(reel, enumerationIndex);
					icon.AddComponent(ComponentNames.DrawableIndex, drawIndex);
					icon.AddComponent(ComponentNames.ReelIndex, reel);
					icon.AddComponent(ComponentNames.LineIndex, line);
					icon.AddComponent(ComponentNames.EnumerationIndex, enumerationIndex);
					icon.AddComponent(ComponentNames.Visible, true);
					icon.Register();

					// The cache holds the entity for each reel and row; OnEntityLanded later
					// overwrites a cell with the entity dropped onto it.
					this.entityCache[reel, line] = icon;

                    hiddenLineScriptLine -= 1;

				}
			}

            // An extra entity without reel, row or icon components carries the ProcessAnimation
            // action set, so DropSystem's entity filter never visits it.
            var processor = new Entity(this.engine);
            processor.AddComponent(ComponentNames.ProcessAnimation, new SetArray<Evtero.Actions.AbstractIntervalAction>());
            processor.Register();
        }

        protected override void CreateInternalConfig(IReelsConfig config)
        {
            // DropSystem and the other systems built in CreateSystems read rows, offsets, symbol
            // size and FPS from this wrapper, not from config.
            InternalConfig = new Slot57InternalReelsConfig(config);
        }

        public void HideEntity(Entity entity)
        {
            _entityHelper.HideEntity(entity);
        }

        public void MoveEntityTo(Entity entity, int toLine, Vector2D velocity)
        {
            // Velocity is converted by CalculateVelocityInFrames, as in StartEntity, before the
            // helper moves the entity to toLine.
            _entityHelper.MoveEntityTo(entity, toLine, CalculateVelocityInFrames(velocity));
        }

        /// <summary>
        /// The entity of the line speeds up to the velocity (per second) within the time
        /// (milliseconds) and falls out of the reel; it is then parked above the reel and
        /// EntityAccelerated is raised.
        /// </summary>
        public void StartEntity(int reelIndex, int lineIndex, Vector2D velocity, float time)
        {
            // The reel is reported started before the entity begins to accelerate. The time in
            // milliseconds becomes frames: 500 ms at 60 FPS gives 30.
            OnReelStarted(reelIndex);
            accelerationSystem.StartEntity(reelIndex, lineIndex, CalculateVelocityInFrames(velocity), time * InternalConfig.FPS / 1000);
        }

        /// <summary>
        /// The entity of the line falls from above the reel onto its line with the icon.
        /// </summary>
        public void StopEntity(int reelIndex, int lineIndex, int drawableIndex)
        {
            // Nothing happens when no entity of that reel and row is free to drop; see
            // DropSystem.Drop.
            _dropSystem.Drop(reelIndex, lineIndex, drawableIndex);
        }

        private void OnEntityLanded(Entity entity, int reel, int line, bool isReelStopped)
        {
            // The landed entity now occupies the cell, so later lookups by reel and row find it.
            entityCache[reel, line] = entity;
            if (EntityStoped != null)
            {
                EntityStoped(entity);
            }
            // Raised after EntityStoped, so handlers see the landing before the reel stop;
            // DropSystem passes true only for the last entity of its reel to land.
            if (isReelStopped)
            {
                OnReelStoped(reel);
            }
        }

        // Создает систему продолжения ускорения
        protected virtual AfterAccelerationSystem CreateAfterAccelerationSystem()
        {
            // The last argument is 0 here; Slot84FreeFallReelsEngine passes minus half a symbol
            // height instead.
            return new AfterAccelerationSystem(EntitiesEngine, InternalConfig, 0);
        }

        protected override void CreateSystems()
        {
            // The base systems are created first, because the code below unregisters or rewires
            // movementSystemSystem, accelerationSystem, brakingCalculationSystem and
            // placmentSystem.
            base.CreateSystems();

            movementSystemSystem.Unregister();
            movementSystemSystem = new FreeFallMovementSystem(EntitiesEngine, InternalConfig)
            {
                UpdateOrder = 600
            };
            movementSystemSystem.Register();

            // OnEntityAccelerated is moved from the acceleration system to the after-acceleration
            // system, numbered one step after it; without the unsubscribe both would raise it.
            accelerationSystem.EntityAccelerated -= OnEntityAccelerated;
            var afterAccelerationSystem = CreateAfterAccelerationSystem();
            afterAccelerationSystem.EntityAccelerated += OnEntityAccelerated;
            afterAccelerationSystem.UpdateOrder = accelerationSystem.UpdateOrder + 1;
            afterAccelerationSystem.Register();

            // Takes the same order number as the after-acceleration system and uses
            // IconEnumerator; it is registered only after the base braking system is unregistered.
            var braking = new BrakingCalculationSystem(EntitiesEngine, InternalConfig, IconEnumerator)
            {
                UpdateOrder = accelerationSystem.UpdateOrder + 1
            };

            brakingCalculationSystem.Unregister();
            braking.Register();

            // Symbols do not wrap round a free-fall reel: they fall out and are dropped in anew.
            placmentSystem.Unregister();
            // Order 610 follows the free-fall movement system at 600, so DropSystem checks the
            // positions this frame's movement produced.
            _dropSystem = new DropSystem(this) { UpdateOrder = 610 };
            _dropSystem.Register();
        }

        /// <summary>
        /// Takes the entities that fall out of the bottom of the reel off (the after-acceleration
        /// system then parks them above the reel), and drops the stopped ones onto their lines.
        /// </summary>
        private class DropSystem : AbstractSystem
        {
            private readonly FreeFallReelsEngine _owner;
            private readonly Index _reelIndex;
            private readonly Index _lineIndex;
            private readonly Index _positionIndex;
            private readonly Index _velocityIndex;
            private readonly Index _maxVelocityIndex;
            private readonly Index _relocatedIndex;
            private readonly Index _drawIndex;
            private readonly IArrayHolder<Entity> _icons;
            /// <summary>
            /// Entities falling onto a row, mapped to the row each must land on.
            /// </summary>
            private readonly Dictionary<Entity, int> _dropping = new Dictionary<Entity, int>();
            /// <summary>
            /// Entities stopped past the bottom during this frame; the next Update moves them to
            /// _parked.
            /// </summary>
            private readonly List<Entity> _fallen = new List<Entity>();
            /// <summary>
            /// Entities waiting above the reel for a Drop; while any is here, its reel does not
            /// count as stopped.
            /// </summary>
            private readonly HashSet<Entity> _parked = new HashSet<Entity>();

            public DropSystem(FreeFallReelsEngine owner) : base(owner.EntitiesEngine)
            {
                _owner = owner;
                var engine = owner.EntitiesEngine;
                _reelIndex = engine.GetComponentIndex(ComponentNames.ReelIndex);
                _lineIndex = engine.GetComponentIndex(ComponentNames.LineIndex);
                _positionIndex = engine.GetComponentIndex(ComponentNames.Position);
                _velocityIndex = engine.GetComponentIndex(ComponentNames.Velocity);
                _maxVelocityIndex = engine.GetComponentIndex(ComponentNames.MaxVelocity);
                _relocatedIndex = engine.GetComponentIndex(ComponentNames.RelocatedFlag);
                _drawIndex = engine.GetComponentIndex(ComponentNames.DrawableIndex);
                // Only entities with reel, row, position and icon components are visited.
                _icons = engine.GetEntities(engine.GetFilterByIndex(_reelIndex, _lineIndex, _positionIndex, _drawIndex));
            }

            private float SymbolHeight
            {
                get { return _owner.InternalConfig.SymbolSize.Y; }
            }

            private int HiddenLines
            {
                // Rows above the visible area: Offset.Y -200 with symbol height 100 gives 2.
                get { return (int)(Math.Abs(_owner.InternalConfig.Offset.Y) / SymbolHeight); }
            }

            public void Drop(int reel, int line, int drawableIndex)
            {
                // The first entity on that reel and row that is not already dropping is taken;
                // each call drops at most one entity.
                foreach (var entity in _icons.Array)
                {
                    if (entity.Get<int>(_reelIndex) != reel || entity.Get<int>(_lineIndex) != line || _dropping.ContainsKey(entity))
                    {
                        continue;
                    }
                    _fallen.Remove(entity);
                    _parked.Remove(entity);
                    // Drop also takes the entity out of _fallen, so the reset in Update would not
                    // run for it; setting the flag to 0 here does that instead and lets a later
                    // fall be caught again.
                    entity.AddComponent(ComponentNames.RelocatedFlag, 0);
                    entity.Set(_drawIndex, drawableIndex);
                    var velocity = entity.Get(_maxVelocityIndex);
                    // Falls at its MaxVelocity when it has one, otherwise at a quarter symbol
                    // height: 25 for a 100-unit symbol.
                    entity.AddComponent(ComponentNames.Velocity, velocity != null ? (Vector2D)velocity : new Vector2D(0f, SymbolHeight / 4));
                    _dropping.Add(entity, line);
                    return;
                }
            }

            public override void Update(GameTime time)
            {
                // The after-acceleration system has parked the entities fallen last frame.
                foreach (var entity in _fallen)
                {
                    // Clearing the flag arms the entity for its next fall; it then stays parked
                    // until Drop picks it.
                    entity.Set(_relocatedIndex, 0);
                    _parked.Add(entity);
                }
                _fallen.Clear();

                // Bottom edge of the visible area: (5 - 2) * 100 = 300 with five rows, two of them
                // hidden, and 100-unit symbols.
                var bottom = (_owner.InternalConfig.LineCount - HiddenLines) * SymbolHeight;
                var landed = new List<Entity>();
                foreach (var entity in _icons.Array)
                {
                    var position = entity.Get<Vector2D>(_positionIndex);
                    int line;
                    if (_dropping.TryGetValue(entity, out line))
                    {
                        // Same row-to-Y mapping as CreateEntities: row 3 with two hidden rows
                        // lands at Y 100.
                        var target = (line - HiddenLines) * SymbolHeight;
                        if (position.Y >= target)
                        {
                            // Snapping to the target keeps an overshoot from leaving the entity
                            // off its row.
                            entity.Set(_positionIndex, new Vector2D(position.X, target));
                            entity.Set(_velocityIndex, Vector2D.Zero);
                            landed.Add(entity);
                        }
                        // A dropping entity is never treated as falling out, even below the
                        // bottom.
                        continue;
                    }
                    var velocity = entity.Get(_velocityIndex);
                    var relocated = entity.Get(_relocatedIndex);
                    // Only a downward-moving entity at or below the bottom whose flag exists and
                    // is 0 is caught; the flag then set to 1 keeps it from being caught twice.
                    if (velocity != null && ((Vector2D)velocity).Y > 0 && position.Y >= bottom && relocated != null && (int)relocated == 0)
                    {
                        entity.Set(_velocityIndex, Vector2D.Zero);
                        entity.Set(_relocatedIndex, 1);
                        _fallen.Add(entity);
                    }
                }

                // Landings are reported after the scan, each removed from _dropping just before
                // its report. If two entities land on one reel in the same frame, the first sees
                // the second still dropping, so only the second reports the reel stopped.
                foreach (var entity in landed)
                {
                    var reel = entity.Get<int>(_reelIndex);
                    var line = _dropping[entity];
                    _dropping.Remove(entity);
                    _owner.OnEntityLanded(entity, reel, line, IsReelStopped(reel));
                }
            }

            private bool IsReelStopped(int reel)
            {
                foreach (var entity in _icons.Array)
                {
                    if (entity.Get<int>(_reelIndex) != reel)
                    {
                        continue;
                    }
                    var velocity = entity.Get(_velocityIndex);
                    var relocated = entity.Get(_relocatedIndex);
                    // A reel is stopped only when none of its entities is dropping, parked, moving
                    // or flagged; a missing velocity or flag component counts as still.
                    if (_dropping.ContainsKey(entity) || _parked.Contains(entity) || (velocity != null && !Vector2D.Zero.Equals((Vector2D)velocity))
                        || (relocated != null && (int)relocated != 0))
                    {
                        return false;
                    }
                }
                return true;
            }
        }
	}
}
