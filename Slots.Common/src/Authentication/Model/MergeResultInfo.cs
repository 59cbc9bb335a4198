/*
 * The merge details in a LoginResponse: experience, and how many merges are available and whether
 * to show that count.
 */
namespace Slots.Common.Authentication.Model
{
    public class MergeResultInfo
    {
        public double experience { get; set; }
        public bool displayAvailableMerges { get; set; }
        public int availableMerges { get; set; }
    }
}
