/*
 * Lists animation states: flip, wild and two bottom curve directions.
 */
namespace Plugin.VideoSlot
{
	public enum AnimationState
	{
		flip,
		Wild,
		CurveBottomRight,
		CurveBottomLeft
	}
}
