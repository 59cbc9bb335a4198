/*
 * Builds the reel grid as engine entities. Each cell gets a position, a starting symbol from the
 * icon enumerator and its reel and line indices. Every cell is cached by reel and line. Rows are
 * placed starting above the visible area by the negative Y offset, which leaves room for tall
 * symbols. HalloweenReelEngineComponent installs this engine into the machine environment in place
 * of the default one.
 */
using System;
using Evtero.Entities;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.Components;

namespace Plugin.Common.Slot.Slot.Slot97
{
    class HalloweenReelEngine : ReelEngine
    {
        public HalloweenReelEngine(Evtero.Game game, ReelsEngine.ReelsSceneObjects.IReelsIconsObject iconRenderObject, ReelsEngine.ReelsSceneObjects.IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
        {
        }

        protected override void CreateEntities()
        {
            for (var reel = 0; reel < InternalConfig.ReelCount; ++reel) 	// проходимся по всем колонкам стола
            {
                // lineOffset is the row number of the first cell placed and is reset for each
                // reel. It counts down by one per row. With LineCount 5, Offset.Y -200 and
                // SymbolSize.Y 100, it starts at 5 - (200/100 + 1) = 2, so rows 4 to 0 sit at Y
                // 200, 100, 0, -100 and -200.
                var lineOffset = InternalConfig.LineCount - (int)(Math.Abs(InternalConfig.Offset.Y) / InternalConfig.SymbolSize.Y + 1);

                for (var line = InternalConfig.LineCount - 1; line >= 0; --line) // проходимся по всем линиям стола
                {
                    var entity = new Entity(engine);
                    entity.AddComponent(ComponentNames.Position,
                                        new Evtero.Vector2D((float)Math.Ceiling(reel * InternalConfig.SymbolSize.X + InternalConfig.Offset.X),
                                           lineOffset * InternalConfig.SymbolSize.Y));	// одна клетка стола

                    var enumerationIndex = (uint)(InternalConfig.LineCount - line - 1);
                    // Indices below the outer config's LineCount take initial symbols and the rest
                    // take the next ones. For example, if that count is 3 and InternalConfig has 5
                    // lines, indices 0 to 2 are initial and 3 to 4 are next.
                    var drawableIndex = enumerationIndex < config.LineCount ? iconEnumerator.GetInitial(reel, enumerationIndex) : iconEnumerator.GetNext(reel, enumerationIndex);

                    entity.AddComponent(ComponentNames.DrawableIndex, drawableIndex);
                    entity.AddComponent(ComponentNames.ReelIndex, reel);
                    entity.AddComponent(ComponentNames.LineIndex, line);
                    entity.AddComponent(ComponentNames.EnumerationIndex, enumerationIndex);
                    entity.AddComponent(ComponentNames.Visible, true);
                    entity.Register();
                    entityCache[reel, line] = entity;
                    --lineOffset;
                }
            }

            // One extra entity, registered after all cells, holds the set of running process
            // animations.
            var processEntity = new Entity(engine);
            processEntity.AddComponent(ComponentNames.ProcessAnimation, new Evtero.SetArray<Evtero.Actions.AbstractIntervalAction>());
            processEntity.Register();
        }
    }

    class HalloweenReelEngineComponent : BaseReelEngineComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.ReelEngine = new HalloweenReelEngine(_game, environment.IconRenderObject, environment.AnimIconRenderObject, environment.IconModel, environment.ReelConfig, environment.IconEnumerator);
        }
    }
}
