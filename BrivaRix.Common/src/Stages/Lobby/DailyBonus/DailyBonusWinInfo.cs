/*
 * Collects the parts of a daily bonus win, filled from a collect response by SetWinInfo. The
 * sub-stage later overwrites the daily, friends and friends-count parts when it recalculates.
 */
using Slots.Common;
using Slots.Common.Lobby.Model.Bonus;

namespace BrivaRix.Common.Stages.Lobby.DailyBonus
{
	public class DailyBonusWinInfo
	{
		public int SegmentId { get; set; }

		public long HouseBonusAmount { get; set; }

		public long HousePercent { get; set; }

		public long DailyBonusAmount { get; set; }

		public long FriendsBonusAmount { get; set; }

		public long FriendsCount { get; set; }

		public int Multiplier { get; set; }

        public long TotalWinAmount
        {
            // Multipliers below 1 count as 1. Amounts 100, 50 and 20 give 170 with a multiplier of
            // 0 and 510 with a multiplier of 3.
            get { return (DailyBonusAmount + FriendsBonusAmount + HouseBonusAmount) * (Multiplier < 1 ? 1 : Multiplier); }
        }

		public void SetWinInfo(CollectDailyBonusResponse message)
		{
			SegmentId = message.winningSegmentId;
			HouseBonusAmount = message.likeAmount;
			HousePercent = message.likePercent;
			DailyBonusAmount = message.amount;
			FriendsBonusAmount = message.friendsAmount;
			Multiplier = message.multiplier;
		}
	}
}
