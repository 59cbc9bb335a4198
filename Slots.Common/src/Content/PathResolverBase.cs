using Evtero;

namespace Slots.Common.Content
{
    /// <summary>
    /// Each platform names its own fonts.
    /// </summary>
    public abstract class PathResolverBase : IPathResolver
    {
        public abstract string[] Fonts { get; }
    }
}
