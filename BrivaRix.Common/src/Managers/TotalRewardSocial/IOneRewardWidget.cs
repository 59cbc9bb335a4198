/*
 * Declares an async-initialized reward widget that yields a TrsStatus. It also exposes popup and
 * refresh calls, a current status, points per amount, and two parameterless change events.
 */
using System.Threading.Tasks;

namespace BrivaRix.Common.Managers.TotalRewardSocial
{
    public interface IOneRewardWidget
    {
        event System.Action StatusChanged;

        event System.Action DataUpdated;

        Task<TrsStatus> InitializeAsync(string trUrl, string appKey, string userId, string sessionId, string currency);

        void OpenPopup();

        TrsStatus CurrentStatus { get; }

        int GetStatusPointsForAmount(double amount);

        void RefreshData();
    }
}
