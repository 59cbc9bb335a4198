/*
 * Reel engine that builds its own grid of symbol entities, stores each one in an entity cache and
 * registers an entity cache mapping system. It also swaps the base animation system for a Slot67
 * animation system. The command system is rebuilt around the new animation system with the same
 * update order. The placement and mapping systems are handed to the icon enumerator when it
 * implements the matching aware interfaces.
 */
using ReelsEngine;
using Evtero.Entities;
using ReelsEngine.ReelsSceneObjects;
using Evtero;
using System;
using ReelsEngine.Components;
using Evtero.Actions;
using ReelsEngine.Systems;

namespace Plugin.Common.Slot.Slot.Slot67
{
    class Slot67ReelsEngine : ReelEngine
    {
        protected EntityCacheMappingSystem entityCacheMappingSystem;
        
        private int directionChangeMask;
        protected IEntityCache entityCache;

        /// <summary>
        /// The shorter constructor provides a default entity cache sized to the configured reel
        /// count.
        /// </summary>
        public Slot67ReelsEngine(Game game, IReelsIconsObject iconRenderObject,
            IReelsIconsObject animIconRenderObject, IIconModel iconModel,
            IReelsConfig config, IIconEnumerator iconEnumerator)
            : this(game, iconRenderObject, animIconRenderObject, iconModel, config,
                   iconEnumerator, new DefaultEntityCache(config.ReelCount))
        {
        }
        public Slot67ReelsEngine(Game game, IReelsIconsObject iconRenderObject,
            IReelsIconsObject animIconRenderObject, IIconModel iconModel,
            IReelsConfig config, IIconEnumerator iconEnumerator, IEntityCache entityCache)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
        {
            this.entityCache = entityCache;

            // setup systems
            var ispSystem = iconEnumerator as ISymbolPlacementSystemAware;
            // Only enumerators that implement the aware interface receive the system. Other
            // enumerators are left unchanged.
            if (ispSystem != null)
            {
                ispSystem.SymbolPlacementSystem = placmentSystem;
            }
            var iceSystem = iconEnumerator as IEntityCacheSystemAware;
            if (iceSystem != null)
            {
                iceSystem.EntityCacheMappingSystem = entityCacheMappingSystem;
            }
        }
        
        protected override void CreateEntities()
        {
            for (int i = 0; i < InternalConfig.ReelCount; i++)
            {
                int iconIndex = InternalConfig.LineCount - (int)(Math.Abs(InternalConfig.Offset.Y) / InternalConfig.SymbolSize.Y + 1);

                for (int j = InternalConfig.LineCount - 1; j >= 0; j--)
                {
                    var entity = new Entity(engine);

                    // define full set of components
                    entity.AddComponent<Vector2D>(ComponentNames.Position, new Vector2D(
                        (float)Math.Ceiling(i * InternalConfig.SymbolSize.X + InternalConfig.Offset.X),
                        iconIndex * InternalConfig.SymbolSize.Y)
                    );

                    // Enumeration order is the reverse of the line order: line LineCount-1 is
                    // enumeration index 0.
                    uint enumerationIndex = (uint)(InternalConfig.LineCount - j - 1);

                    // Rows within the outer config's line count take their initial symbol. Any
                    // rows beyond it in the internal config are filled from GetNext.
                    if (enumerationIndex < config.LineCount)
                        entity.AddComponent<int>(ComponentNames.DrawableIndex, iconEnumerator.GetInitial(i, enumerationIndex));
                    else
                        entity.AddComponent<int>(ComponentNames.DrawableIndex, iconEnumerator.GetNext(i, enumerationIndex));

                    entity.AddComponent<int>(ComponentNames.ReelIndex, i);
                    entity.AddComponent<int>(ComponentNames.LineIndex, j);
                    entity.AddComponent<uint>(ComponentNames.EnumerationIndex, enumerationIndex);

                    entity.AddComponent<bool>(ComponentNames.Visible, true);

                    // register the entity
                    entity.Register();

                    // The same entity goes into the after-braking system's cache and into this
                    // engine's cache under the same [reel, line] key.
                    afterBrakingSystem.EntityCache[i, j] = entity;

                    if (entityCache == null)
                    {
                        // A cache sized to the reel count is created here if none has been
                        // assigned yet.
                        entityCache = new DefaultEntityCache(config.ReelCount);
                    }
                    entityCache[i, j] = entity;

                    iconIndex--;
                }
            }
            // A separate entity holds the set of interval actions under the process-animation
            // name.
            var animEntity = new Entity(engine);
            animEntity.AddComponent<SetArray<AbstractIntervalAction>>(ComponentNames.ProcessAnimation, new SetArray<AbstractIntervalAction>());
            animEntity.Register();
        }

        protected override void CreateSystems()
        {
            // define systems
            base.CreateSystems();
            entityCacheMappingSystem = new EntityCacheMappingSystem(engine, entityCache);
            // The very low update order puts the mapping system ahead of every system with a
            // larger order.
            entityCacheMappingSystem.UpdateOrder = int.MinValue + 1000;
            entityCacheMappingSystem.Register();

            int absOrder = animationSystem.UpdateOrder;
            // The base animation system is unregistered and replaced by the Slot67 version at the
            // same update order, with the engine's start and stop handlers attached.
            animationSystem.Unregister();
            var animSystem = new Slot67AnimationSystem(EntitiesEngine, IconModel);
            animSystem.UpdateOrder = absOrder;
            animSystem.OnAnimationStarted += OnAnimationStarted;
            animSystem.OnAnimationStopped += OnAnimationStopped;
            animationSystem = animSystem;

            absOrder = commandSystem.UpdateOrder;
            commandSystem.Unregister();
            // The command system is rebuilt because it takes the animation system in its
            // constructor. It keeps the old update order, so the replacement leaves the update
            // sequence unchanged.
            commandSystem = new CommandSystem(EntitiesEngine, animationSystem, brakingSystem, accelerationSystem, renderSystem);
            commandSystem.UpdateOrder = absOrder;
            commandSystem.Register();

            animationSystem.Register();
        }
    }
}
