/*
 * Rebuilds, on every Update, the lists of icons that the static and animated icon render objects
 * draw. Entities with both a drawable index and a position are read from an array held by the
 * entities engine. Each visible entity goes to the animated layer when it has a draw animation and
 * to the static layer otherwise. The icon image is chosen by drawable index, an animated flag and
 * reel index. SetVisible writes the same Visible component that Update tests.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysUpdateRenderSystem : UpdateRenderSystem
    {
        private readonly Index _drawIndex;
        private readonly Index _posIndex;
        private readonly Index _visibleIndex;
        private readonly Index _animationIndex;
        private readonly Index _velocityIndex;
        private readonly Index _reelIndex;

        private Filter filter;
        private readonly IArrayHolder<Entity> _drawable;

        private readonly IIconModel _iconModel;
        private readonly IReelsIconsObject _iconRenderObject;
        private readonly IReelsIconsObject _animIconRenderObject;

        public WildMonkeysUpdateRenderSystem(Engine entitiesEngine, InternalReelsConfig config, IIconModel iconModel, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject) : base(entitiesEngine, config, iconModel, iconRenderObject, animIconRenderObject)
        {
            _iconModel = iconModel;
            _iconRenderObject = iconRenderObject;
            _animIconRenderObject = animIconRenderObject;
            
            _drawIndex = entitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            _posIndex = entitiesEngine.GetComponentIndex(ComponentNames.Position);
            _animationIndex = entitiesEngine.GetComponentIndex(ComponentNames.DrawAnimation);
            _reelIndex = entitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
            _visibleIndex = entitiesEngine.GetComponentIndex(ComponentNames.Visible);
            _velocityIndex = entitiesEngine.GetComponentIndex(ComponentNames.Velocity);

            // The filter covers only drawable index and position; the other components are read
            // for each entity inside Update.
            filter = entitiesEngine.GetFilterByIndex(_drawIndex, _posIndex);
            _drawable = entitiesEngine.GetEntities(filter);
        }
        
        /// <summary>
        /// An entity set to false here is left out of both draw lists from the next Update onward.
        /// </summary>
        public void SetVisible(Entity entity, bool isVisible)
        {
            entity.Set(_visibleIndex, isVisible);
        }
        
        public override void Update(GameTime time)
        {
            var entities = _drawable.Array;

            // Both lists are emptied before they are refilled, so each frame draws only what this
            // pass adds.
            if (_animIconRenderObject.DrawableIcons.Count > 0)
            {
                _animIconRenderObject.DrawableIcons.Clear();
            }

            if (_iconRenderObject.DrawableIcons.Count > 0)
            {
                _iconRenderObject.DrawableIcons.Clear();
            }
            
            for (uint i = 0; i < entities.Length; ++i)
            {
                var index = entities[i].Get<int>(_drawIndex);
                var reelIndex = entities[i].Get<int>(_reelIndex);
                
                
                // Invisible entities are skipped, so neither layer draws them this frame.
                if (entities[i].Get<bool>(_visibleIndex))
                {
                    var v = entities[i].Get<Vector2D>(_velocityIndex);
                    var p = entities[i].Get<Vector2D>(_posIndex);
                    // A stopped icon (zero velocity) has its position cut toward zero to whole
                    // numbers, e.g. (12.7, 40.2) becomes (12, 40). A moving icon keeps its
                    // fractional position.
                    var dPos = Vector2D.Zero.Equals(v) ? new Vector2D((int) p.X, (int) p.Y) : p;

                    // A null draw animation sends the static image to the static layer. Any
                    // animation action sends the animated image to the animated layer instead.
                    if (entities[i].Get<AbstractIntervalAction>(_animationIndex) == null)
                    {
                        var iconInfo = new IconsInfo
                        {
                            Icon = _iconModel.Icon(index, false, reelIndex),
                            Position = dPos,
                            Id = index
                        };
                        _iconRenderObject.DrawableIcons.Add(iconInfo);
                    }
                    else
                    {
                        var iconInfo = new IconsInfo
                        {
                            Icon = _iconModel.Icon(index, true, reelIndex),
                            Position = dPos,
                            Id = index
                        };
                        _animIconRenderObject.DrawableIcons.Add(iconInfo);
                    }
                }
            }
        }
    }
}
