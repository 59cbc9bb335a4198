/*
 * The bet multiplier's id and value, sent inside a Spin request.
 */
namespace Slots.Common.Network.ApiRequests
{
    public class MultiplierData
    {
        public int betMultiplierId { get; set; }
        public int betMultiplierValue { get; set; }
    }
}
