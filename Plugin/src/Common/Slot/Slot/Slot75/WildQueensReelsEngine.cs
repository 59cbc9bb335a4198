/*
 * Reel engine that hands the symbol placement system to its icon enumerator and builds one entity
 * per reel cell. The enumerator must be a WildQueensIconEnumerator that implements
 * ISymbolPlacementSystemAware, or the constructor casts throw. Each reel start first clears the
 * enumerator's CheckUpper flag.
 */
using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;
using System;

namespace Plugin.Common.Slot.Slot.Slot75
{
	internal class WildQueensReelsEngine : ReelEngine
	{
		private readonly WildQueensIconEnumerator _specificEnumerator;

		public WildQueensReelsEngine(Evtero.Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject, IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator)
			:base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
		{
			((ISymbolPlacementSystemAware)this.iconEnumerator).SymbolPlacementSystem = placmentSystem;
			_specificEnumerator = (WildQueensIconEnumerator)this.iconEnumerator;
		}

		protected override void CreateEntities()
		{
			for (int i = 0; i < InternalConfig.ReelCount; ++i)
			{
				// The starting row is LineCount minus the rows covered by the vertical offset,
				// minus one. For example, LineCount 4, Offset.Y -100 and SymbolSize.Y 100 give 4 -
				// 2 = 2. The first entity then sits at y 100, and the next ones at 0, -100 and
				// -200.
				var currentY = InternalConfig.LineCount - (int)(System.Math.Abs(InternalConfig.Offset.Y) / InternalConfig.SymbolSize.Y + 1);
				for (int j = InternalConfig.LineCount - 1; j >= 0; --j)
				{
					var entity = new Entity(engine);
					entity.AddComponent(ComponentNames.Position, new Vector2D(
						(float)System.Math.Ceiling(i * InternalConfig.SymbolSize.X + InternalConfig.Offset.X), (currentY - 1) * InternalConfig.SymbolSize.Y));

					// Lines are walked from the last one down, so index is 0 for line LineCount-1
					// and rises from there.
					var index = (uint)(InternalConfig.LineCount - j - 1);
					// Entities whose index is below config.LineCount take the enumerator's initial
					// symbol; any beyond that take the next one.
					var iconIndex = index < config.LineCount ? iconEnumerator.GetInitial(i, index) : iconEnumerator.GetNext(i, index);

					entity.AddComponent(ComponentNames.DrawableIndex, iconIndex);
					entity.AddComponent(ComponentNames.ReelIndex, i);
					entity.AddComponent(ComponentNames.LineIndex, j);
					entity.AddComponent(ComponentNames.EnumerationIndex, index);
					entity.AddComponent(ComponentNames.Visible, true);
					entity.Register();

					// The cache is keyed by reel and by line j, not by index.
					afterBrakingSystem.EntityCache[i, j] = entity;

					--currentY;
				}
			}

			// A separate entity holds the shared ProcessAnimation set.
			var systemEntity = new Entity(engine);
			systemEntity.AddComponent(ComponentNames.ProcessAnimation, new SetArray<Evtero.Actions.AbstractIntervalAction>());
			systemEntity.Register();
		}

		public override void Start(int reelIndex, Vector2D velocity, float time)
		{
			_specificEnumerator.CheckUpper = false;
			base.Start(reelIndex, velocity, time);
		}
	}
}
