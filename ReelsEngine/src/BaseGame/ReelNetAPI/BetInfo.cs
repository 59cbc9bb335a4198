namespace ReelsEngine.BaseGame.ReelNetAPI
{
    /// <summary>
    /// The bet a spin was played with.
    /// </summary>
    public class BetInfo
    {
        public int Id { get; set; }
        public int Value { get; set; }
    }
}
