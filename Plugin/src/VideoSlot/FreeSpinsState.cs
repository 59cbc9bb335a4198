namespace Plugin.VideoSlot
{
	/// <summary>
	/// Free spin round the client is in, including ordinary spins started inside a gift round.
	/// </summary>
	enum FreeSpinsState
	{
		/// <summary>
		/// Indicates client doesn't have free spin round.
		/// </summary>
		None = 0,

		/// <summary>
		/// Indicates client have ordinary free spins round.
		/// </summary>
		Ordinary = 1,

		/// <summary>
		/// Indicates client have free spins round during gift free spins round.
		/// </summary>
		FreeSpinsDuringGiftFreeSpins = 2,

		/// <summary>
		/// Indicates client have gift free spins round.
		/// </summary>
		Gifts = 3
	}
}
