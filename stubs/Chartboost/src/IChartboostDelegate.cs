// A plain stand-in of the Chartboost ads SDK (no registry serves it): callbacks of ad events.
namespace Com.Chartboost.Sdk
{
    public interface IChartboostDelegate
    {
    }
}
