using System;

namespace Lanmeza.Common.Types
{
	/// <summary>
	/// Beatme equals Help and Invite combined, so it cannot be told apart from that flag
	/// combination.
	/// </summary>
	[Flags]
	public enum LanmezaMessageType
	{
		Invite = 1,
		Help = 2,
		Beatme = 3,
		Reward = 4
	}

	[Flags]
	public enum LanmezaPermissions
	{
		/// <summary>
		/// Allows getting to list of friends contact details.
		/// </summary>
		GetFriendsList = 1,

		/// <summary>
		/// This flag is required for your application to be able to send messages on-behalf of the user.
		/// </summary>
		SendMessage = 2,

		/// <summary>
		/// This flag enables your application to get to the profile of the user.
		/// </summary>
		GetProfile = 4
	}
}
