namespace ReelsEngine.BaseGame.ReelNetAPI
{
    /// <summary>
    /// The free spins left after a spin, whether they begin with it and whether they are gift spins.
    /// </summary>
    public class FreeSpin
    {
        public int Count { get; set; }
        public bool IsBegin { get; set; }
        public bool IsGift { get; set; }
    }
}
