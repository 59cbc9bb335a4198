/*
 * Exposes one read-write float Angle property.
 */
namespace BrivaRix.Common.Screens.DailyBonus
{
    public interface IRotateable
    {
        float Angle { get; set; }
    }
}
