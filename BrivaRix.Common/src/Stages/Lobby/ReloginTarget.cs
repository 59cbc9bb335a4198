namespace BrivaRix.Common.Stages.Lobby
{
    public enum ReloginTarget
    {
		/// <summary>
		/// Relogin to current Lobby
		/// </summary>
        Lobby,

		/// <summary>
		/// Relogin into a slot rather than the lobby.
		/// </summary>
		Slot
    }
}
