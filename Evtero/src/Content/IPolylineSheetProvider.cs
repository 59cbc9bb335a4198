using Evtero.Graphics;

namespace Evtero.Content
{
	/// <summary>
	/// Reads the polylines of one stream.
	/// </summary>
	public interface IPolylineSheetProvider
	{
		PolylineSheet GetPolylineSheet();
	}
}
