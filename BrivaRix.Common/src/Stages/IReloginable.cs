/*
 * Relogin in standalone or social network mode, each with an overload taking a ReloginTarget; the
 * current target is readable.
 */
using Evtero;
using Evtero.Scene;
using Slots.Common;
using System.Threading.Tasks;
using BrivaRix.Common.Stages.Lobby;

namespace BrivaRix.Common.Stages
{
    public interface IReloginable
    {
        Task ReloginInStandaloneMode();

        Task ReloginInStandaloneMode(ReloginTarget reloginTarget);

        Task ReloginInSocialNetworkMode();

        Task ReloginInSocialNetworkMode(ReloginTarget reloginTarget);

        ReloginTarget ReloginTarget { get; }
    }
}
