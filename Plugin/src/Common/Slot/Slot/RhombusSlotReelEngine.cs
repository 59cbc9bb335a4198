/*
 * Reel engine for a rhombus-shaped layout whose columns have different heights. It replaces the
 * base braking system with RhombusSlotBrakingSystem and recreates the command system around it.
 * After entities are created, it shifts each reel's entities by the per-reel offset from that
 * braking system, so placement and braking use one offset per reel.
 */
using System.Collections.ObjectModel;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;

namespace Plugin.Common.Slot.Slot
{
    class RhombusSlotReelEngine: ReelEngine
    {
        public RhombusSlotReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator) : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
        {
            
        }

        protected RhombusSlotBrakingSystem RhombusSlotBrakingSystem;

        /// <summary>
        /// Default column heights, one per reel. The property is overridable, and a new collection
        /// is built on each read.
        /// </summary>
        protected virtual ReadOnlyCollection<int> ReelsColumnsHeight {
            get { return new ReadOnlyCollection<int>(new [] { 3, 4, 5, 4, 3 }); }
        }

        protected override void CreateEntities()
        {
            base.CreateEntities();
            CreateRhombus();
        }

        protected override void CreateSystems()
        {
            base.CreateSystems();
            // The old braking system is unregistered and its DirectionChange handler is detached
            // before replacement. This way only the replacement stays registered and reports
            // direction changes to the engine.
            brakingSystem.Unregister();
            brakingSystem.DirectionChange -= OnReelDirectionChange;

            RhombusSlotBrakingSystem = CreateRhombusSlotBrakingSystem();
            brakingSystem = RhombusSlotBrakingSystem;
            brakingSystem.DirectionChange += OnReelDirectionChange;

            // The command system is recreated so that it receives the replacement braking system
            // together with the other existing systems.
            commandSystem.Unregister();

            commandSystem = new CommandSystem(
                engine,
                animationSystem,
                brakingSystem,
                accelerationSystem,
                renderSystem);

            // Update orders are assigned before Register is called on both replacement systems.
            commandSystem.UpdateOrder = 100;
            brakingSystem.UpdateOrder = 400;
            brakingSystem.Register();
            commandSystem.Register();
        }

        protected virtual RhombusSlotBrakingSystem CreateRhombusSlotBrakingSystem()
        {
            return new RhombusSlotBrakingSystem(EntitiesEngine, InternalConfig, ReelConfig, ReelsColumnsHeight);
        }

        /// <summary>
        /// Copies each reel's entities from the after-braking cache into a temporary cache, then
        /// shifts them. It reads RhombusSlotBrakingSystem, so CreateSystems must have set that
        /// system first.
        /// </summary>
        protected virtual void CreateRhombus()
        {
            DefaultEntityCache tempCache = new DefaultEntityCache(config.ReelCount);

            for (int reel = 0; reel < InternalConfig.ReelCount; reel++)
            {
                for (int line = InternalConfig.LineCount - 1; line >= 0; line--)
                {
                    tempCache[reel, line] = afterBrakingSystem.EntityCache[reel, line];
                }
            }

            ReplacePositions(tempCache);
        }

        private void ReplacePositions(DefaultEntityCache tempCache)
        {
            var positionIndex = EntitiesEngine.GetComponentIndex(ComponentNames.Position);
            
            for (int reel = 0; reel < InternalConfig.ReelCount; reel++)
            {
                Vector2D rhombusOffset = RhombusSlotBrakingSystem.CalculateOffset(reel);
                foreach (Entity entity in tempCache[reel])
                {
                    var oldPosition = entity.Get<Vector2D>(positionIndex);
                    // Subtracting the offset lowers the entity's Y by the offset. With offset (0,
                    // 100), a position at Y 250 is stored as Y 150.
                    entity.AddComponent(ComponentNames.Position, oldPosition - rhombusOffset);
                }
            }
        }
    }
}
