/*
 * Sets up a reel engine whose reels differ in height, supplies a braking system built with those
 * heights, and creates one entity per reel cell. CreateEntities stores every cell entity in
 * afterBrakingSystem.EntityCache by reel and line, and GetForceStopedEntity reads them back from
 * there. The constructor hands placmentSystem to the icon enumerator.
 */
using System;
using ReelsEngine;
using System.Collections.ObjectModel;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using Evtero;
using Evtero.Entities;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using Evtero.Actions;
using ReelsEngine.Systems;

namespace Plugin.Common.Slot.Slot.Slot90
{
    /// <summary>
    /// Reel engine with three short reels followed by three tall reels.
    /// </summary>
    class MermaidFantasyReelEngine : RhombusSlotReelEngine
    {
        /// <summary>
        /// A new collection is built on each read, and the same heights are passed to the braking
        /// system created below.
        /// </summary>
        protected override ReadOnlyCollection<int> ReelsColumnsHeight
        {
            get
            {
                // Heights per reel: reels 0 to 2 show 3 symbols and reels 3 to 5 show 7.
                return new ReadOnlyCollection<int>(new[]
               {
                   3,3,3,7,7,7
               });
            }
        }


        protected override RhombusSlotBrakingSystem CreateRhombusSlotBrakingSystem()
        {
            return new MermaidFantasySlotBrakingSystem(EntitiesEngine, InternalConfig, ReelConfig, ReelsColumnsHeight);
        }

        /// <summary>
        /// The icon enumerator must implement ISymbolPlacementSystemAware, or the cast in this
        /// constructor throws an InvalidCastException.
        /// </summary>
        public MermaidFantasyReelEngine(Evtero.Game game, IReelsIconsObject iconRenderObject,
            IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config,
              IIconEnumerator iconEnumerator)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
        {
            ((ISymbolPlacementSystemAware)this.iconEnumerator).SymbolPlacementSystem = placmentSystem;
        }

        public Entity GetForceStopedEntity(int reelIndex, int lineIndex)
        {
            return afterBrakingSystem.EntityCache[reelIndex, lineIndex];
        }

        protected override void CreateEntities()
        {
            for (int i = 0; i < InternalConfig.ReelCount; i++)
            {
                var offsetX = InternalConfig.Offset.X;
                // The Y offset in symbol heights, plus one, is taken off the line count, so the
                // upper rows sit at negative Y.
                var symbolsCount = InternalConfig.LineCount -
                                   (int)(Math.Abs(InternalConfig.Offset.Y) / InternalConfig.SymbolSize.Y + 1);
                for (int lineIndex = InternalConfig.LineCount - 1; lineIndex >= 0; lineIndex--)
                {
                    Entity entity = new Entity(engine);
                    // X is rounded up to a whole unit with Math.Ceiling, while Y is used as
                    // computed.
                    entity.AddComponent(ComponentNames.Position, new Vector2D((float)Math.Ceiling(i * InternalConfig.SymbolSize.X + offsetX),
                        (symbolsCount - 1) * InternalConfig.SymbolSize.Y));

                    // Enumeration runs from the bottom row up: the bottom line is 0, and rows
                    // below config.LineCount take initial icons.
                    var enumerationIndex = (uint)(InternalConfig.LineCount - lineIndex - 1);
                    int index = enumerationIndex < config.LineCount
                                     ? iconEnumerator.GetInitial(i, enumerationIndex)
                                     : iconEnumerator.GetNext(i, enumerationIndex);

                    entity.AddComponent(ComponentNames.DrawableIndex, index);
                    entity.AddComponent(ComponentNames.ReelIndex, i);
                    entity.AddComponent(ComponentNames.LineIndex, lineIndex);
                    entity.AddComponent(ComponentNames.EnumerationIndex, enumerationIndex);
                    entity.AddComponent(ComponentNames.Visible, true);
                    entity.Register();
                    // Cached by reel and line so that GetForceStopedEntity can return the cell's
                    // entity directly.
                    afterBrakingSystem.EntityCache[i, lineIndex] = entity;
                    symbolsCount--;
                }
            }
            // Holder entity for queued process animations.
            Entity eventsHolder = new Entity(engine);
            eventsHolder.AddComponent(ComponentNames.ProcessAnimation, new SetArray<AbstractIntervalAction>());
            eventsHolder.Register();
        }
    }
}
