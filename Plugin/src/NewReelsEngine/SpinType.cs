/*
 * Spin kinds; Count comes last, so its value 4 equals the number of real kinds.
 */
namespace NewReelsEngine
{
	public enum SpinType
	{
		Regular,
		FreeSpin,
		TurboSpin,
		GiftSpin,

		Count
	}
}
