using Slots.Common.AdExchange;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.DeviceInfo;
using Slots.Common.GoogleAdWords;
using Slots.Common.Notifications;

namespace Slots.Common
{
    /// <summary>
    /// Initializes push notifications, the ad exchange and AdWords once the dynamic config and the
    /// client settings are loaded. AdWords is optional (platforms without it pass null).
    /// </summary>
    public abstract class LateInitializerBase : ILateInitializer
    {
        protected readonly IGalmeriaService _galmeriaService;
        protected readonly PerionServiceBase _perionService;
        protected readonly ISocialService _socialService;
        protected readonly UserSettings _userSettings;
        protected readonly IGoogleAdWords _googleAdWords;

        protected LateInitializerBase(IGalmeriaService galmeriaService, PerionServiceBase perionService,
            ISocialService socialService, UserSettings userSettings, IGoogleAdWords googleAdWords)
        {
            _galmeriaService = galmeriaService;
            _perionService = perionService;
            _socialService = socialService;
            _userSettings = userSettings;
            _googleAdWords = googleAdWords;
        }

        public virtual void Initialize()
        {
            _galmeriaService.Initialize();
            _perionService.Initialize();
            if (_googleAdWords != null)
            {
                _googleAdWords.Initialize();
            }
        }
    }
}
