/*
 * Adds two awaited developer shortcuts, for the daily bonus and deposit box screens, to IDevTools.
 */
namespace BrivaRix.Common.DeveloperTools
{
    using System.Threading.Tasks;
    using Slots.Common.DeveloperTools;

    public interface IGameDevTools : IDevTools
    {
        Task ShowDailyBonus();

        Task ShowDepositBoxScreen();
    }
}
