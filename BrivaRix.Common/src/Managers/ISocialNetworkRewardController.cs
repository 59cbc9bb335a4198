/*
 * Declares one awaited call that collects a social network reward and shows its popup in the given
 * view context, with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Lobby.Model.Bonus;
using BrivaRix.Common.Screens;

namespace BrivaRix.Common.Managers
{
    public interface ISocialNetworkRewardController
    {
        Task CollectRewardsWithPopup(UserBonusesResponse facebookReward, IViewContext viewContext,
            CancellationToken cancellationToken);
    }
}
