/*
 * A rhombus reel engine whose five columns hold 3, 4, 4, 4 and 3 icons. Everything else is passed
 * straight to the base engine.
 */
using System.Collections.ObjectModel;
using Evtero;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot81
{
    internal class DragonChaseReelEngine : RhombusSlotReelEngine
    {
        public DragonChaseReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator)
			: base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
		{
		}

		protected override ReadOnlyCollection<int> ReelsColumnsHeight
		{
			// A new collection is built on every read.
			get { return new ReadOnlyCollection<int>(new [] { 3, 4, 4, 4, 3 }); }
		}
    }
}
