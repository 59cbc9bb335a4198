/*
 * String keys for entries in a bonus response's additionalValues dictionary, plus the open state
 * literal and the BonusState enum. GetBonusState reads Restore and compares bonusState with
 * OpenState.
 */
namespace ValvoRix.Infrastructure
{
	public static class BonusGameConstants
	{
		/// <summary>
		/// GetBonusState reads this key as a bool, and a true value overrides whatever bonusState
		/// says.
		/// </summary>
		public const string Restore = "IS_BONUS_GAME_RESTORED";
		public const string RoomNumber = "NUMBER_OF_ROOM";
		public const string Multiplayers = "MULTIPLIERS";
		public const string LastRound = "LAST_ROUND";
		public const string OpenState = "OPEN";
		public const string RestoredKeyPosition = "RESTORE_KEYPOSITION";
		public const string RestoredIcons = "RESTORE_ICONS";
		public const string RestoredChoices = "RESTORE_CHOISES";
		public const string RestoredBonusValues = "BONUS_ROUND";
		public const string NewLevelChoise = "USER_CHOISE_IN_NEW_LEWEL";
		public const string AdditionalItems = "ADDITIONAL_ITEMS";
		public const string KeyPosition = "KEYPOSITION";
		public const string Fails = "FAILS";
		public const string StateItems = "STATE_ITEMS";
		public const string RandomIndexKey = "RANDOM_INDEX";
		public const string PrizeTypes = "PRIZE_TYPES";

		#region ViewTellTales specific

		public const string KeysCounter = "KEYS_COUNTER";

		#endregion
	}

	/// <summary>
	/// Open is first, so default(BonusState) is Open as well.
	/// </summary>
	public enum BonusState
	{
		Open,
		Closed,
		Restored
	}
}
