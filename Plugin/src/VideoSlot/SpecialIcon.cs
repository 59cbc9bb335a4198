namespace Plugin.VideoSlot
{
	/// <summary>
	/// Icon ids that mean the same in every video slot; the wild is Slot.WILD_ICON.
	/// </summary>
	public enum SpecialIcon
	{
		Wild = 2,
	}
}
