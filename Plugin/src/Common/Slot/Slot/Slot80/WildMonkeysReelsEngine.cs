/*
 * Reel engine that keeps the base systems but swaps in game-specific animation and render systems,
 * plus a command system wired to them.
 */
using Evtero;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysReelsEngine : ReelEngine
    {
        public WildMonkeysReelsEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject,
            IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator) 
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
        {
        }

        protected override void CreateSystems()
        {
            // Base systems are created first so that each replacement can copy the update order of
            // the system it replaces, which leaves the run order among systems unchanged.
            base.CreateSystems();

            int updateOrder;

            updateOrder = animationSystem.UpdateOrder;
            animationSystem.Unregister();
            var animationSystemCast = new WildMonkeysAnimationSystem(engine, IconModel);
            // Subscribing the engine's handlers to the new system keeps animation start and stop
            // notifications flowing.
            animationSystemCast.OnAnimationStarted += OnAnimationStarted;
            animationSystemCast.OnAnimationStopped += OnAnimationStopped;
            animationSystem = animationSystemCast;
            animationSystem.UpdateOrder = updateOrder;
            
            updateOrder = renderSystem.UpdateOrder;
            renderSystem.Unregister();
            renderSystem = new WildMonkeysUpdateRenderSystem(engine, InternalConfig, IconModel, IconRenderObject, AnimationIconRenderObject)
            {
                UpdateOrder = updateOrder
            };

            updateOrder = commandSystem.UpdateOrder;
            commandSystem.Unregister();
            // Recreated because it takes the animation and render systems as arguments; built
            // after them, it holds the new instances rather than the unregistered ones.
            commandSystem = new CommandSystem(EntitiesEngine, animationSystem, brakingSystem, accelerationSystem, renderSystem)
            {
                UpdateOrder = updateOrder
            };

            renderSystem.Register();
            commandSystem.Register();
            animationSystem.Register();
        }
    }
}
