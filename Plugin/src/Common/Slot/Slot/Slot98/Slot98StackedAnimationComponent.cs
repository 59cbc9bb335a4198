/*
 * Makes the stacked-animation component create a MultiplierStackedAnimation instead of the base
 * type. The game, content manager, scene builder, placeholder, slot size and icon bounds are
 * passed through unchanged.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;

using Plugin.Common.Slot.Components.Stack;

using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot98
{
    internal class Slot98StackedAnimationComponent : StackedAnimationComponent
    {
        protected override StackedAnimation CreateStackedAnimation(Game game, IContentManager manager, SceneBuilder sceneBuilder,
                                                                    SceneObject placeholder, Size slotSize, Vector2D iconBounds)
        {
            return new MultiplierStackedAnimation(game, manager, sceneBuilder, placeholder, slotSize, iconBounds);
        }
    }
}
