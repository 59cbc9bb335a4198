/*
 * Internal user actions; Close is zero, the default value.
 */
namespace BrivaRix.Common.Stages.DOS.Enums
{
    enum UserAction
    {
        Close,
        Collect,
        GetLoosingReward,
    }
}
