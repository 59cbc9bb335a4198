/*
 * Two preallocated grid points, both starting at the origin with tangent 0.
 */
namespace Plugin.VideoSlot {
	internal class Reusables {
		internal readonly GridPoint gridPoint1 = new GridPoint(0, 0, 0);
		internal readonly GridPoint gridPoint2 = new GridPoint(0, 0, 0);
	}
}
