/*
 * Reports whether the graphics device is currently lost or in normal operation.
 */
namespace Evtero.Graphics
{
	public enum GraphicsDeviceStatus
	{
		Lost,
		Normal
	}
}
