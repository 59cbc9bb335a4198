namespace BrivaRix.Common.Screens.Popups.TotalRewardSocial
{
	using BrivaRix.Common.Managers.TotalRewardSocial;

	/// <summary>
	/// The state names of the tier label's state machine: "bronze" ... "black_diamond".
	/// </summary>
	public static class TrsStatusToStateConverter
	{
		public static string ToStateString(TrsStatusType status)
		{
			switch (status)
			{
				case TrsStatusType.RoyalDiamond:
					return "royal_diamond";
				case TrsStatusType.BlackDiamond:
					return "black_diamond";
				default:
					return status.ToString().ToLowerInvariant();
			}
		}
	}
}
