/*
 * Builds the reel engine variant that also feeds long-icon and animated long-icon render objects,
 * and lays out one entity per reel cell. The constructor casts the base renderSystem field to the
 * Slot86UpdateRenderSystem that CreateRenderSystem returns so it can hand over the two long-icon
 * objects. CreateEntities fills the braking system's entity cache and then adds one more entity
 * holding the animation set.
 */
using System;
using Evtero;
using Evtero.Entities;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;

namespace Plugin.Common.Slot.Slot.Slot86
{
	internal class Slot86ReelEngine : ReelEngine
	{
		public Slot86ReelEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject,
			IReelsIconsObject longIconRenderObject, IReelsIconsObject longAnimIconRenderObject, IIconModel iconModel,
			IReelsConfig config, IIconEnumerator iconEnumerator) :
			base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator)
		{
			var s86rs = renderSystem as Slot86UpdateRenderSystem;
			s86rs.SetLongIconRenderObject(longIconRenderObject);
			s86rs.SetLongAnimIconRenderObject(longAnimIconRenderObject);
		}

		protected override UpdateRenderSystem CreateRenderSystem()
		{
			return new Slot86UpdateRenderSystem(engine, InternalConfig, IconModel, IconRenderObject, AnimationIconRenderObject);
		}

		protected override void CreateEntities()
		{
			for(int stringIndex = 0; stringIndex < InternalConfig.ReelCount; stringIndex++)
			{
				int stringPosition = InternalConfig.LineCount-(int)(Math.Abs(InternalConfig.Offset.Y) / InternalConfig.SymbolSize.Y+1)-1;
				for(int lineIndex = InternalConfig.LineCount - 1; lineIndex >= 0; lineIndex--)
				{
					Entity entity = new Entity(engine);

					entity.AddComponent<Vector2D>(ComponentNames.Position, new Vector2D(
						(float)Math.Ceiling(stringIndex * InternalConfig.SymbolSize.X + InternalConfig.Offset.X), 
						stringPosition * InternalConfig.SymbolSize.Y));

					uint enumerationIndex = (uint)(InternalConfig.LineCount - lineIndex - 1);
					int drawImageIndex = (enumerationIndex < config.LineCount) ?
						iconEnumerator.GetInitial(stringIndex, enumerationIndex) :
						iconEnumerator.GetNext(stringIndex, enumerationIndex);

                    entity.AddComponent(ComponentNames.DrawableIndex, drawImageIndex);
					entity.AddComponent(ComponentNames.ReelIndex, stringIndex);
					entity.AddComponent(ComponentNames.LineIndex, lineIndex);
					entity.AddComponent(ComponentNames.EnumerationIndex, enumerationIndex);
					entity.AddComponent(ComponentNames.Visible, true);
					entity.Register();

					// Each entity is cached by reel and line so the braking system can find a
					// cell's entity directly.
					afterBrakingSystem.EntityCache[stringIndex, lineIndex] = entity;
					stringPosition--;
				}
			}

			// A separate entity carries the empty set of interval actions registered under
			// ProcessAnimation.
			Entity processEntity = new Entity(engine);
			processEntity.AddComponent(ComponentNames.ProcessAnimation, new Evtero.SetArray<Evtero.Actions.AbstractIntervalAction>());
			processEntity.Register();
		}
	}
}
