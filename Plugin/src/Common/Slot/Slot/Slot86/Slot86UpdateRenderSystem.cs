/*
 * Rebuilds four icon draw lists each frame from the visible reel entities. Draw ids above 100 go
 * to the long-icon objects and the rest to the base objects. Within each pair, entities with an
 * attached animation go to the animated object. Both long objects must be set through their
 * setters before the first Update, because Update clears them without a null check.
 */
using System;
using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;

namespace Plugin.Common.Slot.Slot.Slot86
{
    class Slot86UpdateRenderSystem : UpdateRenderSystem
    {
        IReelsIconsObject _longIconRenderObject;
        IReelsIconsObject _longAnimIconRenderObject;

        public Slot86UpdateRenderSystem(Engine entitiesEngine, InternalReelsConfig config, IIconModel iconModel, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject) 
            : base(entitiesEngine, config, iconModel, iconRenderObject, animIconRenderObject)
        {
        }

        public void SetLongIconRenderObject(IReelsIconsObject obj)
        {
            _longIconRenderObject = obj;
        }

        public void SetLongAnimIconRenderObject(IReelsIconsObject obj)
        {
            _longAnimIconRenderObject = obj;
        }

        public override void Update(GameTime time)
        {
            var entities = drawable.Array;
            // All four lists are emptied first, so an icon that was hidden since the last frame is
            // no longer drawn.
            animIconRenderObject.DrawableIcons.Clear();
            iconRenderObject.DrawableIcons.Clear();
            _longIconRenderObject.DrawableIcons.Clear();
            _longAnimIconRenderObject.DrawableIcons.Clear();
            for (int i = 0; i < entities.Length; i++)
            {
                var entity = entities[i];
                if (entity.Get<bool>(visibleIndex))
                {
                    var drawId = entity.Get<int>(drawIndex);
                    var reelId = entity.Get<int>(reelIndex);
                    var velocity = entity.Get<Vector2D>(velocityIndex);

                    var pos = entity.Get<Vector2D>(posIndex);
                    // A stationary entity's position is truncated to whole units, so (10.7, 4.2)
                    // draws at (10, 4). Moving entities keep fractional positions.
                    var position = Vector2D.Zero.Equals(velocity) ? new Vector2D((int)(pos.X), (int)(pos.Y)) : pos;
                    var animation = entity.Get<Evtero.Actions.AbstractIntervalAction>(animationIndex);
                    // An entity counts as animated whenever its animation slot is not null.
                    var isAnim = animation != null;

                    var iconInfo = new IconsInfo
                    {
                        Icon = iconModel.Icon(drawId, isAnim, reelId),
                        Position = position,
                        Id = drawId
                    };


                    // For example, draw id 101 goes to a long list, while 100 stays with the base
                    // lists.
                    if (drawId > 100)
                    {
                        if(isAnim)
                            _longAnimIconRenderObject.DrawableIcons.Add(iconInfo);
                        else
                            _longIconRenderObject.DrawableIcons.Add(iconInfo);
                    }
                    else
                    {
                        if (isAnim)
                        {
                            animIconRenderObject.DrawableIcons.Add(iconInfo);
                        }
                        else
                        {
                            iconRenderObject.DrawableIcons.Add(iconInfo);
                        }
                    }
                }
            }
        }
    }
}
