using System.Collections.Generic;

namespace ReelsEngine
{
    /// <summary>
    /// Tells the reel engine which icon each entity shows: the initial reels, the spinning tapes and
    /// the win tapes a spin stops on.
    /// </summary>
    public interface IIconEnumerator
    {
        void SetInitialReels(List<List<int>> initialReels);

        void SetSpinedReels(List<List<int>> spinedReels);

        int GetNext(int reelIndex, uint enumerationIndex);

        int GetInitial(int reelIndex, uint enumerationIndex);

        void SetWinTapes(int reel, IEnumerable<int> tapes);

        void SetWinIndex(int reel, int line, int winIndex);

        void SetMappedWinIndex(int reel, int line, uint enumerationId);
    }
}
