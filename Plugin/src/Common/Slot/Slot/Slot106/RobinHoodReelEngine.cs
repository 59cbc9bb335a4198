/*
 * Reel engine for a rhombus layout with column heights 3, 4, 5, 6, 6 and 6. CreateRhombus shifts
 * every cached entity on reel i by the braking system's offset for that reel. When a reel changes
 * direction, entities whose Y exceeds the slot height minus that reel's offset get their drawable
 * index set to -1.
 */
using System.Collections.ObjectModel;
using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodReelEngine : RhombusSlotReelEngine
	{
		private readonly Index _drawableIndex;
        private readonly Index _positionIndex;

		public RobinHoodReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject,
			IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator)
			: base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
		{
			ReelDirectionChange += OnDirectionChange;
			_drawableIndex = EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            _positionIndex = EntitiesEngine.GetComponentIndex(ComponentNames.Position);
		}

		private void OnDirectionChange(int reel)
		{
            foreach (var entity in entityCache[reel])
            {
                if (entity.Get<Vector2D>(_positionIndex).Y >
                    ReelConfig.SlotSize.Y - RhombusSlotBrakingSystem.CalculateOffset(reel).Y)
				{
                    entity.Set(_drawableIndex, -1);
				}
			}
		}

		protected override ReadOnlyCollection<int> ReelsColumnsHeight
		{
			get { return new ReadOnlyCollection<int>(new[] { 3, 4, 5, 6, 6, 6 }); }
		}

		protected override void CreateRhombus()
		{
			var positionIndex = EntitiesEngine.GetComponentIndex(ComponentNames.Position);
			for (int i = 0; i < InternalConfig.ReelCount; i++)
			{
				foreach (var entity in entityCache[i])
				{
					var position = entity.Get<Vector2D>(positionIndex);
					var offset = RhombusSlotBrakingSystem.CalculateOffset(i);
					entity.AddComponent(ComponentNames.Position, position - offset);
				}
			}
		}
	}
}
