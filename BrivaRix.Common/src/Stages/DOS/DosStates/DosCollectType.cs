/*
 * Internal DOS collect choices; Collect is zero, the default value.
 */
namespace BrivaRix.Common.Stages.DOS.DosStates
{
    internal enum DosCollectType
    {
        Collect,
        Close,
    }
}
