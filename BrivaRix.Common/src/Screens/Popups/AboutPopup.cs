/*
 * The About popup shows the app version and a website link, and has buttons that open the rules,
 * privacy policy, terms and customer support pages in the browser. The DI constructor chains to
 * the content-manager constructor, which loads About.object. InitializeComponents then fills the
 * widget fields, and OnInitialized adds click sounds and handlers to four buttons. Callers set it
 * up with the fluent WithOptions and WithTrs methods. Apart from the rules page, every address is
 * read from DynamicConfig keys when the user clicks, so a config change affects the next click.
 */
using System;
using Autofac;
using BrivaRix.Common.Screens.SceneConstructors;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Input;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common;
using Slots.Common.Analytics;
using Slots.Common.Authentication.Flow;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;
using Slots.Common.Helpers;

namespace BrivaRix.Common.Screens.Popups
{
    [SceneResource(@"Popups/About.object", ScreenConstructor.SharedCM)]

    public class AboutPopup : Popup<Unit>
    {	
        private readonly IBrowser _browser;
        private readonly GameSession _gameSession;
        private readonly IDeviceInfo _deviceInfo;
        private readonly UserSettings _userSettings;
        private readonly DynamicConfig _config;

        public AboutPopup(UserSettings userSettings, DynamicConfig config, IBrowser browser, IContentManager sharedContentManager, GameSession gameSession, IDeviceInfo deviceInfo) : this(sharedContentManager)
        {
            _userSettings = userSettings;
            _config = config;
            _browser = browser;
            _gameSession = gameSession;
            _deviceInfo = deviceInfo;
		}

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // The close button gets no sound or click handler here. Only these four buttons do.
            _soundManager.Subscribe(_customerSupportBtn);
            _soundManager.Subscribe(_privacyPolicyBtn);
            _soundManager.Subscribe(_termsOfServiceBtn);
            _soundManager.Subscribe(_tRSBtn);

            _tRSBtn.Clicked += TrsBtnOnClicked;
            _customerSupportBtn.Clicked += CustomerSupportBtnOnClicked;
            _privacyPolicyBtn.Clicked += PrivacyPolicyOnClicked;
            _termsOfServiceBtn.Clicked += ServiceOfServiceBtnOnClicked;
        }

        private void TrsBtnOnClicked()
        {
            _browser.BrowseUri("http://www.loyalty-rules.example/rules.html");
                // url is not stored in server config because this rules web page url is not expected to change
        }

        /// <summary>
        /// Must be called after InitializeComponents, because it writes to _versionText and
        /// _str1Text. For version "2.1" the text reads "Version 2.1". The touch area starts at the
        /// text's own origin and is as large as its model, so the whole label opens the website
        /// URL.
        /// </summary>
        public AboutPopup WithOptions(string version)
        {
            _versionText.Text = "Version " + version;
            _str1Text.Text = _config.GetValueAsString("about:website_name");
            _str1Text.IsTouchable = true;
            _str1Text.Touch += SiteLinkOnTouch;
            _str1Text.TouchableArea = new Rectangle(0, 0, _str1Text.Model.Size.Width, _str1Text.Model.Size.Height);
            return this;
        }

        public AboutPopup WithTrs(bool enabled)
        {
            // Any value other than true posts "default", which switches the scene's state machine
            // back from "trs_on".
            _sceneObject.PostStateMachineEvent(enabled ? "trs_on" : "default");
            return this;
        }

        private void SiteLinkOnTouch(SceneObject sceneObject, Touch touch)
        {
            var uri = _config.GetValueAsString("about:website_url");
            _browser.BrowseUri(uri);
        }

        private void ServiceOfServiceBtnOnClicked()
        {
            var uri = _config.GetValueAsString("about:terms_url");
            _browser.BrowseUri(uri);
        }

        private void PrivacyPolicyOnClicked()
        {
            var uri = _config.GetValueAsString("about:privacy_policy_url");
            _browser.BrowseUri(uri);
        }

        private void CustomerSupportBtnOnClicked()
        {
            // The support address comes from config, and the query is built on it in a fixed
            // order. The user's name, social id and email are added only when social network user
            // info exists.
            var builder = new UriQueryBuilder(_config.GetValueAsString("servers:support_start_page"));
		    builder.AppendArgument("game_id", 4);

            // Standalone authentication picks the standalone client type, the "sa" app mode and
            // the extra user_id argument. Any other state picks the social network client type and
            // "sn".
            var isStandalone = _gameSession.AuthenticationState == AuthenticationState.Standalone;
            var user = _userSettings.SocialNetworkUserInfo;
            if (user != null) {
                builder.AppendArgument("name", user.FirstName + " " + user.LastName)
                    .AppendArgument("sn_id", user.Id)
                    .AppendArgument("email", user.Email);
            }
            builder.AppendArgument("lang", "en")
                .AppendArgument("app_version", _deviceInfo.ApplicationVersion)
                .AppendArgument("guid", _userSettings.Guid)
                .AppendArgument("client_type_id", (int)(isStandalone ? _deviceInfo.StandaloneClientType : _deviceInfo.SocialNetworkClientType))
                .AppendArgument("os_version", _deviceInfo.OsVersion) 
                .AppendArgument("platform_name", _deviceInfo.OsName)
                .AppendArgument("device_type", _deviceInfo.ResourcesDeviceType.ToString().ToLower())
                .AppendArgument("device_model", _deviceInfo.DeviceName)
                .AppendArgument("app_mode", isStandalone ? "sa" : "sn")
                .AppendArgumentIf(isStandalone, "user_id", _gameSession.SessionInfo.userDbId);

            var uri = builder.Build();

            _browser.BrowseUri(uri);

            // The analytics event is sent after BrowseUri returns, so it is not sent if building
            // the address or opening it throws.
            Analytics.Instance.SupportPageOpened();
        }

        /// <summary>
        /// The DI constructor goes through here, so both ways of creating the popup load the same
        /// scene file.
        /// </summary>
        public AboutPopup(IContentManager contentManager) : base(contentManager, "About.object") {}
        
        protected SceneObject _versionObj;
        protected TextSceneObject _str2Text;
        protected TextSceneObject _str1Text;
        protected TextSceneObject _str0Text;
        protected Button _tRSBtn;
        protected Button _privacyPolicyBtn;
        protected Button _termsOfServiceBtn;
        protected Button _customerSupportBtn;
        protected Button _closeBtn;
        protected TextSceneObject _versionText;
        protected TextSceneObject _tRSBtnBtnName;
        protected TextSceneObject _privacyPolicyBtnBtnName;
        protected TextSceneObject _termsOfServiceBtnBtnName;
        protected TextSceneObject _customerSupportBtnBtnName;
        
        /// <summary>
        /// Every field is assigned before base.InitializeComponents runs. VersionText is looked up
        /// inside VersionObj, and each BtnName inside its own button, because those ids are not
        /// unique across the scene.
        /// </summary>
        protected override void InitializeComponents()
        {
            _versionObj = _sceneObject.FindById<SceneObject>(@"VersionObj");
            _str2Text = _sceneObject.FindById<TextSceneObject>(@"Str2Text");
            _str1Text = _sceneObject.FindById<TextSceneObject>(@"Str1Text");
            _str0Text = _sceneObject.FindById<TextSceneObject>(@"Str0Text");
            _tRSBtn = _sceneObject.FindById<Button>(@"TRSBtn");
            _privacyPolicyBtn = _sceneObject.FindById<Button>(@"PrivacyPolicyBtn");
            _termsOfServiceBtn = _sceneObject.FindById<Button>(@"TermsOfServiceBtn");
            _customerSupportBtn = _sceneObject.FindById<Button>(@"CustomerSupportBtn");
            _closeBtn = _sceneObject.FindById<Button>(@"CloseBtn");
            _versionText = _versionObj.FindById<TextSceneObject>(@"VersionText");
            _tRSBtnBtnName = _tRSBtn.FindById<TextSceneObject>(@"BtnName");
            _privacyPolicyBtnBtnName = _privacyPolicyBtn.FindById<TextSceneObject>(@"BtnName");
            _termsOfServiceBtnBtnName = _termsOfServiceBtn.FindById<TextSceneObject>(@"BtnName");
            _customerSupportBtnBtnName = _customerSupportBtn.FindById<TextSceneObject>(@"BtnName");
            base.InitializeComponents();
        }
    }
}
