using Slots.Common.Authentication.Model;

namespace Slots.Common
{
    /// <summary>
    /// The ids the server knows the device and the install by.
    /// </summary>
    public interface IIdService
    {
        void InitializeAuthRequest(InstallationTrackingParametersRequestPart request);

        string GetUdid();

        string GetNativeUdid();
    }
}
