using Slots.Common.Config;

namespace BrivaRix.Common
{
    /// <summary>
    /// Parts of the app that can be switched off for a build or market through the shipped
    /// settings.
    /// </summary>
    public class CompatibilityManager
    {
        public CompatibilityManager(DynamicConfig dynamicConfig)
        {
            DisableInbox = dynamicConfig.GetValueAsString("other:disable_inbox") == "true";
        }

        /// <summary>
        /// When set, the push inbox is neither refreshed nor offered in the menu.
        /// </summary>
        public bool DisableInbox { get; private set; }
    }
}
