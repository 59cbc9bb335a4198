/*
 * Carries the user info and an optional transaction funnel id into the buy-coins sub-stage, which
 * hands the id on during OnLoad.
 */
namespace BrivaRix.Common.Stages.BuyCoins
{
    using Slots.Common.Lobby.Model.UserInfo;

    public class BuyCoinsStageParams : StageParamsBase
    {
        public BuyCoinsStageParams(UserInfo userInfo, ulong? tranFunnelId)
        {
            this.UserInfo = userInfo;
            this.TranFunnelId = tranFunnelId;
        }

        public ulong? TranFunnelId { get; private set; }

        public UserInfo UserInfo { get; private set; }
    }
}
