using System;
using System.Threading.Tasks;

namespace Slots.Common.Machines
{
    /// <summary>
    /// Downloads the seasonal assets package into the device storage while its feature is on.
    /// </summary>
    public interface ISpecialAssetsManager
    {
        /// <summary>
        /// The device storage the packages are downloaded to.
        /// </summary>
        IStorage Storage { get; }

        /// <summary>
        /// Raised with the package's name once it was downloaded as "name_tmp".
        /// </summary>
        event Action<string> OnPackageDownloaded;

        bool IsSpecialAssetsFeatureActive { get; set; }

        Task Initialize();
    }
}
