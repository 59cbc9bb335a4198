namespace ReelsEngine.EventArgs.GiftSpins
{
    /// <summary>
    /// The game was entered in the middle of gift spins.
    /// </summary>
    public class Recovery
    {
    }
}
