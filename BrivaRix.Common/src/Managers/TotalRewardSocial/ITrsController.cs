using System;
using System.Threading.Tasks;

namespace BrivaRix.Common.Managers.TotalRewardSocial
{
    /// <summary>
    /// Controller contract for the loyalty-rewards tier feature.
    /// </summary>
    public interface ITrsController
    {
        event Action Initialized;
        
        /// <summary>
        /// IsEnabled and IsFeatureEnabled are two separate flags; check each on its own.
        /// </summary>
        bool IsEnabled { get; }
        bool IsFeatureEnabled { get; }

        /// <summary>
        /// Opens TRS popup.
        /// </summary>
        Task OpenTrsNativePopup();

        /// <summary>
        /// Shows delayed popups after another one is going to be closed. It is expected that another popup will be closed.
        /// </summary>
        Task ShowDelayedPopup();

        void Initialize();

        // Invoked after mode changing (IsEnabled == true)
        event Action<TrsStatusType?> StatusUpdate;

        /// <summary>
        /// Callers handle a null tier through the StatusUpdate event, but this property is never
        /// null.
        /// </summary>
        TrsStatusType CurrentStatus { get; }

        Task RequestWelcomePopup();

        /// <summary>
        /// Converts a purchase amount into the status points it earns.
        /// </summary>
        int GetStatusPointsAmountForPurchase(double amount);

        int GetStatusPointsForLevelup();

        /// <summary>
        /// Should be called when user collect a bonus
        /// </summary>
        void HandleLevelUp();

        // Called after purchase to notify us that we should show points gain window after purchase
        void HandleSuccessfullPurchase();
    }
}
