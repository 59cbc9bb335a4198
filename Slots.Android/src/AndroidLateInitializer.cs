/*
 * Supplies an Android-specific subclass of LateInitializerBase that adds no members of its own, so
 * all late-initialization behavior comes from the base class.
 */
using Slots.Common;
using Slots.Common.AdExchange;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.DeviceInfo;
using Slots.Common.GoogleAdWords;
using Slots.Common.Notifications;

namespace Slots.Android
{
    public class AndroidLateInitializer : LateInitializerBase
    {
        /// <summary>
        /// Forwards all five dependencies to the base constructor unchanged and in the same order,
        /// with no checks here.
        /// </summary>
        public AndroidLateInitializer(IGalmeriaService galmeriaService, PerionServiceBase perionService,
            ISocialService socialService, UserSettings userSettings, IGoogleAdWords googleAdWords)
            : base(galmeriaService, perionService, socialService, userSettings, googleAdWords)
        {
        }
    }
}
