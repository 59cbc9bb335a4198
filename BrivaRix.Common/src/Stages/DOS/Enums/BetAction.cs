/*
 * Internal by default; Red is zero, NoBet the last choice.
 */
namespace BrivaRix.Common.Stages.DOS.Enums
{
    enum BetAction
    {
        Red,
        Black,
        NoBet
    }
}
