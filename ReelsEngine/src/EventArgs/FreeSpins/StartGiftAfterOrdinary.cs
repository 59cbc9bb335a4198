namespace ReelsEngine.EventArgs.FreeSpins
{
    /// <summary>
    /// Gift spins start right after ordinary free spins.
    /// </summary>
    public class StartGiftAfterOrdinary
    {
    }
}
