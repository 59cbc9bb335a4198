/*
 * Declares feature lookup by FeatureType, an awaited LoadFeatureStatuses, and an event that
 * carries a feature and two statuses.
 */
namespace BrivaRix.Common.FeaturesChecker
{
    using System;
    using System.Threading.Tasks;

    public interface IFeaturesChecker
    {
        FeatureStatus GetStatus(FeatureType feature);
        bool IsEnabled(FeatureType feature);
        Task LoadFeatureStatuses();

        event Action<FeatureType, FeatureStatus, FeatureStatus> OnFeatureStatusChanged;
    }
}
