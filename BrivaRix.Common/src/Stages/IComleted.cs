/*
 * Exposes a single read-only IsCompleted flag.
 */
namespace BrivaRix.Common.Stages
{
    public interface IComleted
    {
        bool IsCompleted { get; }
    }
}
