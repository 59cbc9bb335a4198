/*
 * Free-fall engine that differs only in its after-acceleration system, which gets minus half a
 * symbol height instead of 0.
 */
using Evtero;
using ReelsEngine.Components;
using Plugin.Common.Slot.Slot.Slot57;
using ReelsEngine.ReelsSceneObjects;
using Vector2D = Evtero.Vector2D;

namespace ReelsEngine
{
	internal class Slot84FreeFallReelsEngine : FreeFallReelsEngine
	{
        public Slot84FreeFallReelsEngine(
            Game game,
            IReelsIconsObject iconRenderObject,
            IReelsIconsObject animIconRenderObject,
            IIconModel iconModel,
            IReelsConfig config,
            IIconEnumerator iconEnumerator)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
        {
		}

        // Создает систему продолжения ускорения
        protected override AfterAccelerationSystem CreateAfterAccelerationSystem()
        {
            // Reads the symbol height from config, not InternalConfig; with 100-unit symbols the
            // value is -50.
            return new AfterAccelerationSystem(EntitiesEngine, InternalConfig, -config.SymbolSize.Y/2);
        }
	}
}
