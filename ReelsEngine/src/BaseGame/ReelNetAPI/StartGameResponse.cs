using System.Collections.Generic;

namespace ReelsEngine.BaseGame.ReelNetAPI
{
    /// <summary>
    /// The reels game's view of the server's start-game reply. The reels are fields because slot
    /// params rebuild them in place (by ref).
    /// </summary>
    public class StartGameResponse
    {
        public List<List<int>> InitialReels;
        public List<List<int>> SpinedReels;

        public bool HasBonus { get; set; }
        public int BonusNumber { get; set; }
        public int CurrentFreeSpins { get; set; }
        public bool Collapsing { get; set; }
        public SpinResponse SpinResponse { get; set; }
    }
}
