/*
 * Shared helpers for this slot: a random filler icon id, extension methods that read the current
 * spin result from a ResponseWrapper and turn its rows into per-reel columns, and an engine query
 * that finds fully visible stopped icons with a given drawable id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.Components;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot75
{
	internal static class WildQueensHelper
	{
		/// <summary>
		/// Returns 9 to 12 inclusive; the upper bound of Random.Next is exclusive. Rnd is only read
		/// when the delegate is called.
		/// </summary>
		public static readonly Func<int> CorrectionFunc = () => Rnd.Next(9, 13);
		private static readonly Random Rnd = new Random();
		public const int BonusId = 0;
		public const int MAX_ICONS_COUNT = 12;
		public static SpinResult GetSpinResult(this ResponseWrapper wrapper)
		{
			// Prefers the wrapper's own SpinResult and falls back to the game response's last spin
			// result when it is null.
			return wrapper.SpinResult ?? wrapper.GameResponse.lastSpinResult;
		}

		public static int GetRespinCount(this ResponseWrapper wrapper)
		{
			return wrapper.GetSpinResult().reSpinCount;
		}

		/// <summary>
		/// Transposes rows into columns. Rows [[1,2,3],[4,5,6]] become [[1,4],[2,5],[3,6]].
		/// </summary>
		public static int[][] GetViewReels(this ResponseWrapper wrapper)
		{
			var rows = wrapper.GetSpinResult().viewReels;
			// The width is the longest row, so a shorter row leaves zeros at its end in the
			// matching columns; an empty row list makes Max throw.
			int width = rows.Max(row => row.Count);
			var columns = new int[width][];
			for (int i = 0; i < columns.Length; i++)
			{
				columns[i] = new int[rows.Count];
			}

			for (int rowIndex = 0; rowIndex < rows.Count; rowIndex++)
				for (int columnIndex = 0; columnIndex < rows[rowIndex].Count; columnIndex++)
					columns[columnIndex][rowIndex] = rows[rowIndex][columnIndex];

			return columns;
		}

		/// <summary>
		/// Returns the indexes of the columns, in reel order, for which the filter returns true.
		/// </summary>
		public static List<int> GetReelIndexes(this ResponseWrapper wrapper, Func<int[], bool> filter)
		{
			var columns = wrapper.GetViewReels();
			var result = new List<int>();
			for (int i = 0; i < columns.Length; i++)
				if (filter(columns[i]))
					result.Add(i);
			return result;
		}

		/// <summary>
		///     Returns tuple (reel, line, position)
		/// </summary>
		internal static IEnumerable<Tuple<int, int, Vector2D>> GetAllIconsById(this ReelEngine engine, int iconId)
		{
			var lineIndex = engine.EntitiesEngine.GetComponentIndex(ComponentNames.LineIndex);
			var reelIndex = engine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
			var drawIndex = engine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
			var positionIndex = engine.EntitiesEngine.GetComponentIndex(ComponentNames.Position);
			var entities = engine.EntitiesEngine.GetAllEntities();

			foreach (var entity in entities.Array)
			{
				var lineId = entity.Get<int>(lineIndex);
				var reelId = entity.Get<int>(reelIndex);

				// The test reads the stopped entity at the same reel and line, not the iterated
				// entity itself.
				var stopedEntity = engine.GetStopedEntity(reelId, lineId);

				var entityPosition = stopedEntity.Get<Vector2D>(positionIndex);
				// Keeps an icon only if its Y lies between 0 and SlotSize.Y minus SymbolSize.Y,
				// with a 0.00001 tolerance. With a slot height of 450 and a symbol height of 150,
				// Y must be within 0 to 300. The method is a lazy iterator, so this test runs
				// again on every enumeration.
				if (stopedEntity.Get<int>(drawIndex) != iconId || entityPosition.Y <= -0.00001f || entityPosition.Y > engine.InternalConfig.SlotSize.Y - engine.InternalConfig.SymbolSize.Y + 0.00001f)
					continue;

				yield return new Tuple<int, int, Vector2D>(reelId, lineId, entityPosition);
			}
		}
	}
}
