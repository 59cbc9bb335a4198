using System;
using Evtero;
using Evtero.Entities;
using ReelsEngine.Components;
using ReelsEngine.Systems;
using Plugin.Common.Slot.Slot.Slot57;
using ReelsEngine.ReelsSceneObjects;
using Vector2D = Evtero.Vector2D;

namespace ReelsEngine
{
	/// <summary>
	/// Reels engine whose symbols drop in from above; swaps the movement, after-acceleration and
	/// braking systems of the base engine.
	/// </summary>
	internal class FreeFallReelsEngine : ReelsEngine.ReelEngine
	{
        private readonly EntityHelper _entityHelper;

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
                // First y slot above the visible area, in symbol rows: LineCount minus the rows
                // covered by the vertical offset plus one. For LineCount 5, Offset.Y -200 and
                // SymbolSize.Y 100, it is 5 - 3 = 2.
                var hiddenLineScriptLine = InternalConfig.LineCount - (int)(Math.Abs(InternalConfig.Offset.Y) / InternalConfig.SymbolSize.Y + 1);
                
                // Lines are created bottom up, so each next entity is placed one symbol height
                // higher by the decrement below.
                for (int line = InternalConfig.LineCount - 1; line >= 0; line--)
				{
					var icon = new Entity(this.engine);
                    // Ceiling keeps the x position on whole pixels.
                    icon.AddComponent(ComponentNames.Position, new Vector2D(
                        (float)Math.Ceiling(reel * InternalConfig.SymbolSize.X + InternalConfig.Offset.X),
                        hiddenLineScriptLine * InternalConfig.SymbolSize.Y));

                    // Enumeration runs opposite to line order, so line LineCount-1 gets index 0.
                    var enumerationIndex = (uint)(InternalConfig.LineCount - line - 1);
                    // Indexes within the configured line count take initial symbols; extra
                    // internal lines beyond it take the next symbols from the enumerator.
                    var drawIndex = enumerationIndex < config.LineCount
                            ? this.iconEnumerator.GetInitial(reel, enumerationIndex)
                            : this.iconEnumerator.GetNext(reel, enumerationIndex);
					icon.AddComponent(ComponentNames.DrawableIndex, drawIndex);
					icon.AddComponent(ComponentNames.ReelIndex, reel);
					icon.AddComponent(ComponentNames.LineIndex, line);
					icon.AddComponent(ComponentNames.EnumerationIndex, enumerationIndex);
					icon.AddComponent(ComponentNames.Visible, true);
					icon.Register();

					this.entityCache[reel, line] = icon;

                    hiddenLineScriptLine -= 1;

				}
			}

            // A single entity carries the shared list of interval actions processed by the engine.
            var processor = new Entity(this.engine);
            processor.AddComponent(ComponentNames.ProcessAnimation, new SetArray<Evtero.Actions.AbstractIntervalAction>());
            processor.Register();
        }

        protected override void CreateInternalConfig(IReelsConfig config)
        {
            InternalConfig = new Slot57InternalReelsConfig(config);
        }

        public void HideEntity(Entity entity)
        {
            _entityHelper.HideEntity(entity);
        }

        public void MoveEntityTo(Entity entity, int toLine, Vector2D velocity)
        {
            // Velocity is turned into per-frame units before reaching the helper.
            _entityHelper.MoveEntityTo(entity, toLine, CalculateVelocityInFrames(velocity));
        }

        // Создает систему продолжения ускорения
        protected virtual AfterAccelerationSystem CreateAfterAccelerationSystem()
        {
            return new AfterAccelerationSystem(EntitiesEngine, InternalConfig, 0);
        }

        /// <summary>
        /// Base systems are created first so the ones replaced here can be unregistered.
        /// </summary>
        protected override void CreateSystems()
        {
            base.CreateSystems();

            movementSystemSystem.Unregister();
            movementSystemSystem = new FreeFallMovementSystem(EntitiesEngine, InternalConfig)
            {
                UpdateOrder = 600
            };
            movementSystemSystem.Register();

            // The handler moves to the after-acceleration system, which runs right after the
            // acceleration system.
            accelerationSystem.EntityAccelerated -= OnEntityAccelerated;
            var afterAccelerationSystem = CreateAfterAccelerationSystem();
            afterAccelerationSystem.EntityAccelerated += OnEntityAccelerated;
            afterAccelerationSystem.UpdateOrder = accelerationSystem.UpdateOrder + 1;
            afterAccelerationSystem.Register();

            // Braking runs at the same order as the after-acceleration system; it replaces the
            // base braking system.
            var braking = new BrakingCalculationSystem(EntitiesEngine, InternalConfig, IconEnumerator)
            {
                UpdateOrder = accelerationSystem.UpdateOrder + 1
            };

            brakingCalculationSystem.Unregister();
            braking.Register();
        }
	}
}
