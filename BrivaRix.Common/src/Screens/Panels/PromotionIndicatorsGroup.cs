/*
 * Indicator choices, not flags: None is zero, then two HyperPower variants.
 */
namespace BrivaRix.Common.Screens.Panels
{
    public enum PromotionIndicatorsGroup
    {
        None,
        HyperPowerGray,
        HyperPowerRed,
    }
}
