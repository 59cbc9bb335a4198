/*
 * A free-fall reel engine that differs from its base only in the internal config and
 * after-acceleration system it creates. The Slot93 action plan builder expects the environment's
 * engine to be this type.
 */
namespace Plugin.Common.Slot.Slot.Slot93
{
    using Evtero;
    using Evtero.Entities;
    using Evtero.Scene;

    using ReelsEngine;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.Config;
    using ReelsEngine.Components;
    using ReelsEngine.ReelsSceneObjects;

    using Slot.Slot57;

    internal class Slot93FreeFallReelsEngine : FreeFallReelsEngine
    {
        public Slot93FreeFallReelsEngine(
            Game game, 
            IReelsIconsObject iconRenderObject, 
            IReelsIconsObject animIconRenderObject,
            IIconModel iconModel, 
            IReelsConfig config, 
            IIconEnumerator iconEnumerator)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
        {
        }

        /// <summary>
        /// Swaps in the Slot93 easing curves for every reel.
        /// </summary>
        protected override void CreateInternalConfig(IReelsConfig config)
        {
            this.InternalConfig = new Slot93FreeFallInternalReelsConfig(config);
        }

        protected override AfterAccelerationSystem CreateAfterAccelerationSystem()
        {
            // Passes the negated symbol height to the after-acceleration system.
            return new AfterAccelerationSystem(this.EntitiesEngine, this.InternalConfig, -this.config.SymbolSize.Y);
        }
    }
}
