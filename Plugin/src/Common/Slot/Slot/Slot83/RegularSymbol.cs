namespace Plugin.Common.Slot.Slot.Slot83
{
    /// <summary>
    /// Icon ids of this slot (see MagicShowConstats and MagicShowSlotsParams): 2 is the wild, 3 the
    /// cloner.
    /// </summary>
    internal enum RegularSymbol
    {
        Wild = 2,
        TheCloner = MagicShowConstats.CLONING_ICON_INDEX
    }
}
