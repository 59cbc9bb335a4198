/*
 * Extension helpers that create, find, refresh and remove marked entities in a reel engine's
 * entity store, and convert cell indexes to screen positions. Sticky wilds and substitutes are
 * plain entities with position, drawable, reel, line and visible components, plus a marker that
 * StickyWildSystem or SubstituteSystem filters on. CreateStickyWildEntity and SubstituteEntity
 * skip a cell that already holds a matching marked entity. When the icon has the looked-up action,
 * the sticky path later swaps the drawable to drawbleId × 100. ForceUpdate rewrites drawables from
 * a view grid, and the position helpers scale the reel and line indexes by the symbol size.
 */
using System;
using System.Collections.Generic;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.ReelEngineExtentions
{
	using Components = global::ReelsEngine.Components;

	public static class ReelEngineExtension
	{
		/// <summary>
		/// Returns true when no entity carrying the marker matches this reel, line and drawable,
		/// and false otherwise. The loop stops at the first match, and an empty set returns true.
		/// </summary>
		private static bool CheckEntity(ReelEngine engine, int reelIndex, int lineIndex, int drawbleId, Evtero.FastString marker)
		{
			var markerIndex = engine.EntitiesEngine.GetComponentIndex(marker);
			var markerFilter = engine.EntitiesEngine.GetFilterByIndex(markerIndex, engine.EntitiesEngine.GetComponentIndex(marker));
			var lineComponent = engine.EntitiesEngine.GetComponentIndex(Components.ComponentNames.LineIndex);
			var reelComponent = engine.EntitiesEngine.GetComponentIndex(Components.ComponentNames.ReelIndex);
			var drawableComponent = engine.EntitiesEngine.GetComponentIndex(Components.ComponentNames.DrawableIndex);
			var stickyWilds = engine.EntitiesEngine.GetEntities(markerFilter);
			var flag = true;

			for (var i = 0; i < stickyWilds.Array.Length && flag; i++)
			{
				var rIndex = stickyWilds.Array[i].Get<int>(reelComponent);
				var lIndex = stickyWilds.Array[i].Get<int>(lineComponent);
				var drawable = stickyWilds.Array[i].Get<int>(drawableComponent);

				if (reelIndex == rIndex && lIndex == lineIndex && drawable == drawbleId)
				{
					flag = false;
				}
			}

			return flag;
		}

		public static void CreateStickyWildEntity(this ReelEngine engine, int reelIndex, int lineIndex, int drawbleId,
			IIconModel iconModel)
		{
			// Both the base id and its × 100 form count as already present: drawbleId 7 is skipped
			// if a marked entity with 7 or 700 sits at this cell.
			if (CheckEntity(engine, reelIndex, lineIndex, drawbleId, StickyWildSystem.StickyWildMarker) &&
			    CheckEntity(engine, reelIndex, lineIndex, drawbleId*100, StickyWildSystem.StickyWildMarker))
			{
				var so = iconModel.Icon(drawbleId);
				var wild = engine.GetEntity(reelIndex, lineIndex, drawbleId, StickyWildSystem.StickyWildMarker);

				wild.Register();

				Evtero.Actions.AbstractIntervalAction action;
				// Without the action, only one animation starts. With it, finishing swaps the
				// entity to the × 100 drawable and starts the animation again.
				if (so.Actions.TryGetValue("", out action))
				{
					action.Done += () =>
					{
						// The four components are removed and re-added, and the drawable becomes
						// drawbleId × 100, so 7 becomes 700.
						wild.RemoveComponent(Components.ComponentNames.DrawableIndex);
						wild.RemoveComponent(Components.ComponentNames.ReelIndex);
						wild.RemoveComponent(Components.ComponentNames.LineIndex);
						wild.RemoveComponent(Components.ComponentNames.Visible);
						wild.AddComponent(Components.ComponentNames.DrawableIndex, drawbleId * 100);
						wild.AddComponent(Components.ComponentNames.ReelIndex, reelIndex);
						wild.AddComponent(Components.ComponentNames.LineIndex, lineIndex);
						wild.AddComponent(Components.ComponentNames.Visible, true);
						engine.StartAnimation(wild, "");
					};
				}

				engine.StartAnimation(wild, "");
			}
		}
		/// <summary>
		/// The substitute is drawn with the icon itself.
		/// </summary>
		public static void SubstituteEntity(this ReelEngine engine, int reelIndex, int lineIndex, int drawbleId)
		{
			SubstituteEntity(engine, reelIndex, lineIndex, drawbleId, drawbleId);
		}

		/// <summary>
		/// Skips when an entity with the substitute marker and drawbleId or substituteId already sits
		/// at this cell; the new entity is drawn with substituteId.
		/// </summary>
		public static void SubstituteEntity(this ReelEngine engine, int reelIndex, int lineIndex, int drawbleId, int substituteId)
		{
			if (CheckEntity(engine, reelIndex, lineIndex, drawbleId, SubstituteSystem.SubstituteMarker) &&
			    CheckEntity(engine, reelIndex, lineIndex, substituteId, SubstituteSystem.SubstituteMarker))
			{
				var wild = engine.GetEntity(reelIndex, lineIndex, substituteId, SubstituteSystem.SubstituteMarker);

				wild.Register();

				engine.StopAnimation(wild, "");
				engine.StartAnimation(wild, "");
			}
		}

		private static Entity GetEntity(this ReelEngine engine, int reelIndex, int lineIndex, int drawbleId, Evtero.FastString marker)
		{
			var wild = new Entity(engine.EntitiesEngine);
			wild.AddComponent(Components.ComponentNames.Position, new Evtero.Vector2D(
				engine.ReelConfig.SymbolSize.X * reelIndex,
				engine.ReelConfig.SymbolSize.Y * lineIndex));
			wild.AddComponent(Components.ComponentNames.DrawableIndex, drawbleId);
			wild.AddComponent(Components.ComponentNames.ReelIndex, reelIndex);
			wild.AddComponent(Components.ComponentNames.LineIndex, lineIndex);
			wild.AddComponent(Components.ComponentNames.Visible, true);
			wild.AddComponent(marker, true);
			return wild;
		}

		/// <summary>
		/// Unregisters every entity that carries the marker.
		/// </summary>
		public static void RemoveEntitiesByFilter(this Engine engine, Evtero.FastString marker)
		{
			var markerIndex = engine.GetComponentIndex(marker);
			var markerFilter = engine.GetFilterByIndex(markerIndex, engine.GetComponentIndex(marker));
			var stickyWilds = engine.GetEntities(markerFilter);

			foreach (var e in stickyWilds.Array)
			{
				e.Unregister();
			}
		}

		public static void ForceUpdate(this ReelEngine engine, List<List<int>> viewReels)
		{
			var reelComponent = engine.EntitiesEngine.GetComponentIndex(Components.ComponentNames.ReelIndex);
			var lineComponent = engine.EntitiesEngine.GetComponentIndex(Components.ComponentNames.LineIndex);
			var filter = engine.EntitiesEngine.GetFilterByIndex(reelComponent);
			var entities = engine.EntitiesEngine.GetEntities(filter);

			var drawableComponent = engine.EntitiesEngine.GetComponentIndex(Components.ComponentNames.DrawableIndex);

			for (var i = 0; i < entities.Array.Length; i++)
			{
				var rIndex = entities.Array[i].Get<int>(reelComponent);
				var lIndex = entities.Array[i].Get<int>(lineComponent);
				var drawable = viewReels[lIndex][rIndex];

				entities.Array[i].Set(drawableComponent, drawable);
			}
		}

		/// <summary>
		/// Filters on the sticky marker alone.
		/// </summary>
		public static Evtero.IArrayHolder<Evtero.Entities.Entity> GetStickyEntities(this Engine engine)
		{
			var markerIndex = engine.GetComponentIndex(StickyWildSystem.StickyWildMarker);
			var markerFilter = engine.GetFilterByIndex(markerIndex);
			return engine.GetEntities(markerFilter);
		}

		public static Evtero.Entities.Entity GetStickyIconEntity(this ReelEngine engine, int reel, int line, int? drawableIndex = null)
		{
			// The local names are crossed, but the net test compares the entity's ReelIndex with
			// reel and its LineIndex with line.
			var reelComponent = engine.EntitiesEngine.GetComponentIndex(Components.ComponentNames.LineIndex);
			var lineComponent = engine.EntitiesEngine.GetComponentIndex(Components.ComponentNames.ReelIndex);
			var drawableComponent = engine.EntitiesEngine.GetComponentIndex(Components.ComponentNames.DrawableIndex);
			foreach (var stickyIconEntity in engine.EntitiesEngine.GetStickyEntities().Array)
			{
				var reelIndex = stickyIconEntity.Get<int>(lineComponent);
				var lineIndex = stickyIconEntity.Get<int>(reelComponent);
				if (reelIndex == reel && lineIndex == line)
				{
					// With no drawable given, the first sticky entity at the cell is returned.
					// Otherwise the loop keeps looking for one whose drawable matches, and returns
					// null when none does.
					if (!drawableIndex.HasValue)
					{
						return stickyIconEntity;
					}
					else
					{
						var stickyIndex = stickyIconEntity.Get<int>(drawableComponent);
						if (stickyIndex == drawableIndex.Value)
						{
							return stickyIconEntity;
						}
					}
				}
			}
			return null;
		}

		public static Entity CreateStickyWildIconEntity(this ReelEngine engine, int reelIndex, int lineIndex,
			int drawbleId)
		{
			var wild = new Entity(engine.EntitiesEngine);

			// X is rounded up after the reel offset is added: reel 2, width 120.4 and offset 10
			// give 250.8, stored as 251. Unlike GetEntity, this method registers the entity before
			// returning it.
			wild.AddComponent(Components.ComponentNames.Position, new Evtero.Vector2D((float)Math.Ceiling(reelIndex * engine.ReelConfig.SymbolSize.X + engine.ReelConfig.Offset.X),
				lineIndex * engine.ReelConfig.SymbolSize.Y));
			wild.AddComponent(Components.ComponentNames.DrawableIndex, drawbleId);
			wild.AddComponent(Components.ComponentNames.ReelIndex, reelIndex);
			wild.AddComponent(Components.ComponentNames.LineIndex, lineIndex);
			wild.AddComponent(Components.ComponentNames.Visible, true);
			wild.AddComponent(StickyWildSystem.StickyWildMarker, true);
			wild.Register();
			return wild;
		}

		public static void RemoveAllStickyIconEntities(this Engine engine)
		{
			foreach (var stickyIconEntity in engine.GetStickyEntities().Array)
			{
				stickyIconEntity.Unregister();
			}
		}

		public static Tuple<int, int> GetLineReelIndexes(this ReelEngine engine, int pos)
		{
			// Item1 is pos / LineCount and Item2 is the remainder, so with 3 lines, pos 7 gives
			// (2, 1).
			return new Tuple<int, int>(pos / engine.InternalConfig.LineCount, pos%engine.InternalConfig.LineCount);
		}

		public static Evtero.Vector2D GetIconMiddlePosition(
			this ReelEngine reelEngine,
			Evtero.Entities.Entity entity)
		{
			var slotPosition = reelEngine.ReelConfig.SlotPosition;
			var symbolSize = reelEngine.ReelConfig.SymbolSize;
			var iconPosition = entity.Get<Evtero.Vector2D>(
				reelEngine.EntitiesEngine.GetComponentIndex(Components.ComponentNames.Position));
			// Adds half a symbol to reach the centre: slot (100, 50), icon (240, 0) and symbol
			// (120, 100) give (400, 100).
			return slotPosition + iconPosition + Evtero.Vector2D.Divide(symbolSize, 2);
		}

		public static Evtero.Vector2D GetIconMiddlePosition(
			this ReelEngine reelEngine, ReelsEngine.BaseGame.IconIndex icon)
		{
			var slotPosition = reelEngine.ReelConfig.SlotPosition;
			var symbolSize = reelEngine.ReelConfig.SymbolSize;
			// Builds the position from the indexes without any reel offset.
			var iconPosition = new Evtero.Vector2D(icon.Reel*symbolSize.X, icon.Line*symbolSize.Y);
			return slotPosition + iconPosition + Evtero.Vector2D.Divide(symbolSize, 2);
		}
	}
}
