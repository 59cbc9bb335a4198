/*
 * Extends the reel engine so that the drawable an icon entity shows can be changed for one reel at
 * a time, outside the normal spin update.
 */
using ReelsEngine;
using ReelsEngine.Components;
using Evtero;
using Evtero.Entities;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot69
{
    class KingGoldReelEngine : ReelEngine
    {
        public KingGoldReelEngine(Game game, ReelsEngine.ReelsSceneObjects.IReelsIconsObject iconRenderObject, 
            ReelsEngine.ReelsSceneObjects.IReelsIconsObject animIconRenderObject, IIconModel iconModel, 
            IReelsConfig config, IIconEnumerator iconEnumerator)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
        {
        }

        /// <summary>
        /// Checks every entity that has a reel index. Those on reel leftIndex, with a Y position of
        /// 0 or more and a drawable in itemsToChange, get indexIncrement added. Example: drawable
        /// 13 becomes 17. Since 17 to 20 are not in the list, a second call on the same reel
        /// changes nothing.
        /// </summary>
        public void ForceUpdate(List<int> itemsToChange, int leftIndex, int indexIncrement)
        {
            var indexIndex = EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
            var filter = EntitiesEngine.GetFilterByIndex(indexIndex);
            var entities = EntitiesEngine.GetEntities(filter);
            var drawableIndex = EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            foreach (var entity in entities.Array)
            {
                var value = entity.Get<int>(indexIndex);
                var drawableValue = entity.Get<int>(drawableIndex);
                if (entity.Get<Vector2D>(EntitiesEngine.GetComponentIndex(ComponentNames.Position)).Y >= 0 && 
                    value == leftIndex && itemsToChange.Contains(drawableValue))
                {
                    entity.Set(drawableIndex, drawableValue + indexIncrement);
                }
            }
        }
    }
}
