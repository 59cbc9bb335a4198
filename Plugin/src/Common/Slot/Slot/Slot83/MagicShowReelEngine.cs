/*
 * Builds this slot's reel grid. Each reel cell becomes one registered entity carrying a position,
 * a starting drawable index from the icon enumerator, its reel and line indices, an enumeration
 * index and a visible flag. Every cell entity is also stored in the after-braking system's cache
 * by [reel, line], which is where GetForceStopedEntity reads it back later. A final entity holds
 * an empty set of interval actions under ProcessAnimation.
 */
using System;
using System.Collections
  .Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot83
{
  internal class MagicShowReelEngine : ReelEngine
  {
    public MagicShowReelEngine(Game game,
      IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, IIconModel iconModel,
      IReelsConfig config, IIconEnumerator iconEnumerator)
      : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
    {
    }

    /// <summary>
    /// Looks up the entity that CreateEntities cached for this cell. reelIndex must be below
    /// ReelCount and lineIndex below LineCount.
    /// </summary>
    public Entity GetForceStopedEntity(int reelIndex, int lineIndex)
    {
      return this.afterBrakingSystem.EntityCache[reelIndex, lineIndex];
    }
    protected override void CreateEntities()
    {
      int YStart;
      for (int i = 0; i < InternalConfig.ReelCount; ++i)
      {
        /*Определение Y координаты верхнего символа на барабане*/
        YStart = InternalConfig.LineCount - (int)(Math.Abs(InternalConfig.Offset.Y) / InternalConfig.SymbolSize.Y + 1);
        for (int j = InternalConfig.LineCount - 1; j >= 0; --j)
        {
          /*Структура символа на барабане*/
          Entity itemReel = new Entity(this.engine);
          // X is rounded up to a whole unit. For example, SymbolSize.X 150.5, Offset.X 10 and reel
          // 1 give ceil(160.5) = 161.
          itemReel.AddComponent<Vector2D>(ComponentNames.Position, 
            new Vector2D(
            (float)Math.Ceiling(i * InternalConfig.SymbolSize.X + InternalConfig.Offset.X),
              YStart*InternalConfig.SymbolSize.Y)); //поиск Y координаты текущего символа
          // The index counts up as j counts down. With LineCount 4, j = 2, 1, 0 give 0, 1, 2. j =
          // 3 gives -1, which an unchecked cast turns into uint.MaxValue.
          uint enumIndex = (uint)(InternalConfig.LineCount - j - 2);
          // Indices below config.LineCount take the enumerator's initial icon for this reel. Any
          // other index, including a wrapped one, is resolved through GetNext.
          int nextDrawableIndex = enumIndex < config.LineCount ? this.iconEnumerator.GetInitial(i, enumIndex) : this.iconEnumerator.GetNext(i, enumIndex);
          itemReel.AddComponent<int>(ComponentNames.DrawableIndex, nextDrawableIndex);
          itemReel.AddComponent<int>(ComponentNames.ReelIndex, i);
          itemReel.AddComponent<int>(ComponentNames.LineIndex, j);
          itemReel.AddComponent<uint>(ComponentNames.EnumerationIndex, enumIndex);
          itemReel.AddComponent<bool>(ComponentNames.Visible, true);
          itemReel.Register();
          this.afterBrakingSystem.EntityCache[i, j] = itemReel;
          --YStart;
        }
      }

      var reelAnimationEntity = new Entity(this.engine);
      reelAnimationEntity.AddComponent(ComponentNames.ProcessAnimation, new SetArray<AbstractIntervalAction>());
      reelAnimationEntity.Register();
    }
  }
}
