/*
 * Each Update empties both icon lists and refills them, in entity array order, from the entities
 * that have an icon id and a position. An entity is skipped only when it carries a Visible
 * component set to false, which SetVisible writes. Each entry gets the icon model's icon for the
 * id, the animated flag and the reel. Its position is rounded when the entity is not moving.
 * Entities with a draw animation go to the animated list.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using Index = Evtero.Entities.Index;

namespace ReelsEngine.Systems
{
    /// <summary>
    /// Rebuilds the icon draw lists every frame from the entities with an icon and a position:
    /// visible ones playing an animation go to the animated icons object, the rest to the still
    /// one.
    /// </summary>
    public class UpdateRenderSystem : AbstractSystem
    {
        protected readonly Index drawIndex;
        protected readonly Index posIndex;
        protected readonly Index visibleIndex;
        protected readonly Index animationIndex;
        protected readonly Index velocityIndex;
        protected readonly Index reelIndex;
        /// <summary>
        /// Entities with an icon id and a position; visibility, velocity, animation and reel are
        /// optional.
        /// </summary>
        protected readonly IArrayHolder<Entity> drawable;
        protected readonly InternalReelsConfig config;
        protected readonly IIconModel iconModel;
        protected readonly IReelsIconsObject iconRenderObject;
        protected readonly IReelsIconsObject animIconRenderObject;

        public UpdateRenderSystem(Engine entitiesEngine, InternalReelsConfig config, IIconModel iconModel, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject)
            : base(entitiesEngine)
        {
            this.config = config;
            this.iconModel = iconModel;
            this.iconRenderObject = iconRenderObject;
            this.animIconRenderObject = animIconRenderObject;
            drawIndex = entitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            posIndex = entitiesEngine.GetComponentIndex(ComponentNames.Position);
            visibleIndex = entitiesEngine.GetComponentIndex(ComponentNames.Visible);
            animationIndex = entitiesEngine.GetComponentIndex(ComponentNames.DrawAnimation);
            velocityIndex = entitiesEngine.GetComponentIndex(ComponentNames.Velocity);
            reelIndex = entitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
            drawable = entitiesEngine.GetEntities(entitiesEngine.GetFilterByIndex(drawIndex, posIndex));
        }

        public void SetVisible(Entity entity, bool isVisible)
        {
            entity.Set(visibleIndex, isVisible);
        }

        public override void Update(GameTime time)
        {
            // Both lists are rebuilt from scratch, so an entity that is hidden or leaves the
            // filter is gone from them on the next frame.
            iconRenderObject.DrawableIcons.Clear();
            animIconRenderObject.DrawableIcons.Clear();
            foreach (var entity in drawable.Array)
            {
                // Entities that do not say otherwise are visible; those without a velocity rest.
                var visible = entity.Get(visibleIndex);
                if (visible != null && !(bool)visible)
                {
                    continue;
                }
                var id = entity.Get<int>(drawIndex);
                var position = entity.Get<Vector2D>(posIndex);
                // Icons at rest are drawn on whole pixels.
                var velocity = entity.Get(velocityIndex);
                if (velocity == null || Vector2D.Zero.Equals((Vector2D)velocity))
                {
                    // The cast truncates toward zero: (10.7, -3.4) becomes (10, -3).
                    position = new Vector2D((int)position.X, (int)position.Y);
                }
                // Having a draw animation component set is what makes the icon count as animated.
                var isAnimated = entity.Get<AbstractIntervalAction>(animationIndex) != null;
                // An entity without a reel component is passed to the icon model as reel 0.
                var iconInfo = new IconsInfo
                {
                    Icon = iconModel.Icon(id, isAnimated, (int)(entity.Get(reelIndex) ?? 0)),
                    Position = position,
                    Id = id
                };
                (isAnimated ? animIconRenderObject : iconRenderObject).DrawableIcons.Add(iconInfo);
            }
        }
    }
}
