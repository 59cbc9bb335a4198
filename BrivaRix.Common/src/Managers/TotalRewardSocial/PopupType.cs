/*
 * Internal popup kinds; None is zero, so it is the default value.
 */
namespace BrivaRix.Common.Managers.TotalRewardSocial
{
    internal enum PopupType
    {
        None,
        FirstSession,
        SecondSession,
    }
}
