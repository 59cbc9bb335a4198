namespace Plugin
{
	/// <summary>
	/// Plugin close reason
	/// </summary>
	public enum CloseReason
	{
		/// <summary>
		/// Default close reason
		/// </summary>
		Default,
		/// <summary>
		/// Close request from back button
		/// </summary>
		ByBack,
	}
}
