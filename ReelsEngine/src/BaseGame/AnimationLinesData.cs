using System.Collections.Generic;

namespace ReelsEngine.BaseGame
{
    /// <summary>
    /// The steps of a win presentation in order; the first holds every win line at once.
    /// </summary>
    public class AnimationLinesData : List<AnimationLinesDataItem>
    {
    }
}
