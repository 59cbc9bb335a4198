/*
 * Device and install identifiers, all settable strings, that are sent together as one part of a
 * request. The property names are kept lower-case.
 */
namespace Slots.Common.Authentication.Model
{
    public class InstallationTrackingParametersRequestPart
    {
        public string guid { get; set; }
        public string udid { get; set; }
        public string odid { get; set; }
        public string androidId { get; set; }
        public string advertiserId { get; set; }
        public string macAddress { get; set; }
    }
}
