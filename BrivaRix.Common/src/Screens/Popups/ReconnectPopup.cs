/*
 * Shows a popup whose only action is the reconnect button, which closes it with
 * ReconnectPopupResult.Reconnect for the caller to await. The close button is hidden when the
 * popup initializes. InitializeComponents must fill the button fields before OnInitialized uses
 * them.
 */
using System;
using BrivaRix.Common.Screens.Popups;
using Evtero;
using Evtero.Scene;
using BrivaRix.Common.Utils;
using Evtero.SceneV2.Widgets;
using Evtero.Content;

namespace BrivaRix.Common.Screens.Popups
{
    /// <summary>
    /// Reconnect popup exmamle
    /// Reconnect - it just get result and return it back to calling code
    /// CloseBtn will not be allowed to click
    /// </summary>
    [SceneResource("Popups/sceneReconnect.object", ScreenConstructor.SharedCM)]
    public class ReconnectPopup : Popup<ReconnectPopupResult>
    {
#region Generated Code
        protected TextSceneObject _line1;
        protected TextSceneObject _line0;
        protected Button _reconnectBtn;
        protected Button _closeBtn;
        protected TextSceneObject _btnName;
#endregion
        protected override void OnInitialized()
        {
            base.OnInitialized ();
            // Registers the reconnect button with the shared sound manager so that clicks play the
            // popup's standard sound.
            _soundManager.Subscribe(_reconnectBtn);

            _reconnectBtn.Clicked += ReconnectBtnOnClicked;
            // Both Hidden and Visible are set, so the button is removed from both the hidden and
            // visible flags that the widget system checks.
            _closeBtn.Hidden = true;
            _closeBtn.Visible = false;
        }

        private void ReconnectBtnOnClicked()
        {
            // Reconnect is the only result this popup produces, because no other close path is
            // wired up.
            DoClose(ReconnectPopupResult.Reconnect);
        }

        public ReconnectPopup(IContentManager contentManager)
            : base(contentManager, "sceneReconnect.object")
        {
        }

#region Generated Code
        protected override void InitializeComponents()
        {
            _line1 = _sceneObject.FindById<TextSceneObject>("line1");
            _line0 = _sceneObject.FindById<TextSceneObject>("line0");
            _reconnectBtn = _sceneObject.FindById<Button>("ReconnectBtn");
            _closeBtn = _sceneObject.FindById<Button>("CloseBtn");
            // BtnName is the label nested inside the reconnect button, so _reconnectBtn must be
            // assigned first.
            _btnName = _reconnectBtn.FindById<TextSceneObject>("BtnName");
            base.InitializeComponents();
        }
#endregion
    }
}
