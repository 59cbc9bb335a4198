using System.Collections.Generic;

namespace Evtero.Graphics
{
	/// <summary>
	/// A list of polylines, as one resource.
	/// </summary>
	public class PolylineSheet
	{
		private readonly PolylineData[] _lines;

		public PolylineSheet(IEnumerable<PolylineData> lines)
		{
			_lines = new List<PolylineData>(lines).ToArray();
		}

		public int Count
		{
			get { return _lines.Length; }
		}

		public PolylineData this[int index]
		{
			get { return _lines[index]; }
		}
	}
}
