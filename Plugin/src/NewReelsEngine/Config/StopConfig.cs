
/*
 * Stop timing values: a delay and a bounce duration, both floats.
 */
namespace NewReelsEngine.Config
{
	public struct StopConfig
	{
		public float stopDelay;
		public float bounceDuration;
	};
}
