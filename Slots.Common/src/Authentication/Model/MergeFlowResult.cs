/*
 * Login outcome that offers to merge accounts. It carries the merge details from the response, the
 * social network profile, and flags for whether a merge is available or the limit is reached.
 */
using Slots.Common.Authentication.SocialNetwork;

namespace Slots.Common.Authentication.Model
{
    public class MergeFlowResult : LoginFlowResult
    {
        public bool MergeLimitReached { get; set; }
        public bool IsMergeAvailable { get; set; }
        public MergeResultInfo MergeResultInfo { get; set; }
        public SocialNetworkUserInfo SnUserInfo { get; set; }
    }
}
