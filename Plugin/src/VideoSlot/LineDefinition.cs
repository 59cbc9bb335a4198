/*
 * Describes one payline by its number and colour. One constructor takes a ready list of refraction
 * points; the other reads raw cell indices from a JSON array and adds end points, direction and a
 * retry count.
 */
using System.Collections.Generic;
using Evtero;
using Newtonsoft.Json.Linq;

namespace Plugin.VideoSlot {
	internal class LineDefinition {
		public readonly int number;
		public readonly int[] rawCells;
		public readonly Color color;
		public readonly ScreenPoint left;
		public readonly ScreenPoint right;
		public bool leftStartsHorizontally;
		public bool rightStartsHorizontally;
		public readonly int extensionTries;
		public List<ScreenPoint> refractions;
		public readonly bool isReverse;

		/// <summary>
		/// Leaves rawCells, left and right null; ToString handles a null refraction list.
		/// </summary>
		public LineDefinition(int number, Color color, List<ScreenPoint> refractions) {
			this.number = number;
			this.color = color;
			this.refractions = refractions;
		}

		public LineDefinition(int number, Color color, JArray rawExternalCells, ScreenPoint left, ScreenPoint right, bool isReverse, int extensionTries) {
			int length = rawExternalCells.Count;
			this.number = number;
			// Two extra slots pad the array: the JSON values go to indices 1..length, and index 0
			// and the last index stay 0, so three input cells a, b, c give [0, a, b, c, 0].
			this.rawCells = new int[length + 2];
			this.color = color;
			this.left = left;
			this.right = right;
			this.isReverse = isReverse;
			this.extensionTries = extensionTries;
			for (byte i = 0; i < length; i++)
				this.rawCells[i + 1] = (int)rawExternalCells[i];
		}

		public override string ToString() {
			return "LineDef[`" + number + "' " + Utils.ToString(rawCells) + ", L=" + left + ", R=" + right +
				",\n  refr(" + (refractions == null ? "" : "" + refractions.Count) + ")=" + Utils.ToString<ScreenPoint>(refractions) +
				"]";
		}
	}
}
