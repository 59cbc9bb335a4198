using System.Collections.Generic;

namespace Evtero.Graphics
{
	/// <summary>
	/// The points of one polyline, in order.
	/// </summary>
	public class PolylineData
	{
		private readonly PolylineDataItem[] _items;

		public PolylineData(IEnumerable<PolylineDataItem> items)
		{
			_items = new List<PolylineDataItem>(items).ToArray();
		}

		public int Count
		{
			get { return _items.Length; }
		}

		public PolylineDataItem this[int index]
		{
			get { return _items[index]; }
		}
	}
}
