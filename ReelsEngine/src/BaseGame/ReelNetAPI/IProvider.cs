namespace ReelsEngine.BaseGame.ReelNetAPI
{
    /// <summary>
    /// Converts a server reply into the reels game's response.
    /// </summary>
    public interface IProvider<TIn, TOut>
    {
        TOut ConvertObject(TIn obj);
    }
}
