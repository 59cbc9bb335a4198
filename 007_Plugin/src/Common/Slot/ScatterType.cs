namespace Plugin.Common.Slot
{
	/// <summary>
	/// Scatter icon description. Constructors chain, so ScatterInfo and ConformationButton stay
	/// null when a shorter overload is used.
	/// </summary>
	public class ScatterType
	{
		public bool IsTouchable { get; private set; }
		public string ScatterInfo { get; private set; }
		public int IconId { get; private set; }
		public string ConformationButton { get; private set; }
		public ScatterType(bool isTouchable, int iconId, string scatterInfo, string conformationButton) : this(isTouchable, iconId, scatterInfo)
		{			
			ConformationButton = conformationButton;
		}
		
		public ScatterType(bool isTouchable, int iconId, string scatterInfo) : this(isTouchable, iconId)
		{
			ScatterInfo = scatterInfo;
		}

		public ScatterType(bool isTouchable, int iconId)
		{
			IsTouchable = isTouchable;
			IconId = iconId;
		}
	}
}
