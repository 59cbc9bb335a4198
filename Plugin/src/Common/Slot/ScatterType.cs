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
		public string StopButtonBlockImg { get; private set; }
		public ScatterType(bool isTouchable, int iconId, string scatterInfo, string conformationButton) : this(isTouchable, iconId, scatterInfo)
		{			
			ConformationButton = conformationButton;
		}
		
		public ScatterType(bool isTouchable, int iconId, string scatterInfo) : this(isTouchable, iconId)
		{
			ScatterInfo = scatterInfo;
		}

		/// <summary>
		/// The form Slot63, 65 and 66 call by name (ordered apart from the scatter info one): the
		/// touchable flag, the icon, and the footer image, if any, that covers the stop button
		/// while the scatter game runs.
		/// </summary>
		public ScatterType(int scatterId, bool isConvertTypeInt, string stopButtonBlockImg = null) : this(isConvertTypeInt, scatterId)
		{
			StopButtonBlockImg = stopButtonBlockImg;
		}

		public ScatterType(bool isTouchable, int iconId)
		{
			IsTouchable = isTouchable;
			IconId = iconId;
		}
	}
}
