using System.Collections.Generic;

namespace ReelsEngine
{
    /// <summary>
    /// Places wilds that are taller than one icon.
    /// </summary>
    public interface IWildEnumerator
    {
        int WildSize { get; }

        int GetIconPosition(int lineIndex, int wildCount);

        int GetIconIndex(int icon, int reelIndex, List<List<int>> viewReels);
    }
}
