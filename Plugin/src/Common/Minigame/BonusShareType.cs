/*
 * Two bonus share kinds; Default is zero, so it is also the default value.
 */
namespace Plugin.Common.Minigame
{
	public enum BonusShareType
	{
		Default,
		Custom
	}
}
