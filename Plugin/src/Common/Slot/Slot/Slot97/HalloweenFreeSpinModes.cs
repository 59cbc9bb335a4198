namespace Plugin.Common.Slot.Slot.Slot97
{
    /// <summary>
    /// The server's free-spin mode ids of this slot (freeSpinModeId).
    /// </summary>
    internal enum HalloweenFreeSpinModes
    {
        RegularFS = 1,
        MagicOrb = 2
    }
}
