/*
 * Shows the level-up popup's level, reward coins and status points, and closes it with a
 * LevelUpPopupResult. InitializeComponents finds the texts, the TRS holder, the share checkbox and
 * the collect button. OnInitialized wires the button, and Init writes the values. The result
 * depends on the checkbox at the moment of the click, not at Init.
 */
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common.Utils;

namespace BrivaRix.Common.Screens.Popups.LevelUp
{
    /// <summary>
    /// Level-up popup from the LevelUp package: the new level, the coins reward and the status
    /// points. Collect closes it, with CloseAndShare when the share box is ticked.
    /// </summary>
    [SceneResource("Popups/LevelUp/scene.object", ScreenConstructor.SharedCM)]
    public class NewLevelUpPopup : Popup<LevelUpPopupResult>
    {
        protected TextSceneObject _levelText;
        protected TextSceneObject _coinsText;
        protected TextSceneObject _statusPointsText;
        protected SceneObject _trsHolder;
        protected CheckBox _shareCheckbox;
        protected Button _collectBtn;
        protected TextSceneObject _collectBtnBtnName;

        public NewLevelUpPopup(IContentManager contentManager) : base(contentManager, "scene.object")
        {
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            _soundManager.Subscribe(_collectBtn);
            _collectBtnBtnName.Text = "COLLECT";
            // The share checkbox may be missing from the scene. In that case Collect always closes
            // with Close.
            _collectBtn.Clicked += () => DoClose(_shareCheckbox != null && _shareCheckbox.Down ? LevelUpPopupResult.CloseAndShare : LevelUpPopupResult.Close);
        }

        /// <summary>
        /// Status points of 0 or less hide the TRS panel; without sharing the share box is hidden.
        /// </summary>
        public void Init(long rewardCoins, int statusPoints, int level, bool isSharingEnabled)
        {
            _levelText.Text = level.ToCommaSeparatedString();
            _coinsText.Text = rewardCoins.ToCommaSeparatedString();
            // The holder and its text are both null-checked. With a holder but no text, the panel
            // is turned off even when points are positive.
            if (_trsHolder != null)
            {
                // For example, statusPoints 250 posts "trs_on" and shows "250", while 0 or -5
                // posts "trs_off".
                if (statusPoints > 0 && _statusPointsText != null)
                {
                    _trsHolder.PostStateMachineEvent("trs_on");
                    _statusPointsText.Text = statusPoints.ToCommaSeparatedString();
                }
                else
                {
                    _trsHolder.PostStateMachineEvent("trs_off");
                }
            }
            if (_shareCheckbox != null)
            {
                // When sharing is enabled, the box is both ticked and shown. When it is disabled,
                // the box is unticked and hidden, so Collect then closes with Close.
                _shareCheckbox.Down = isSharingEnabled;
                _shareCheckbox.Visible = isSharingEnabled;
            }
        }

        protected override void InitializeComponents()
        {
            _levelText = _sceneObject.FindById<TextSceneObject>("LevelText");
            _coinsText = _sceneObject.FindById<TextSceneObject>("CoinsText");
            _statusPointsText = _sceneObject.FindById<TextSceneObject>("StatusPointsText");
            _trsHolder = _sceneObject.FindById<SceneObject>("TRS");
            _shareCheckbox = _sceneObject.FindById<CheckBox>("shareCheckbox");
            _collectBtn = _sceneObject.FindById<Button>("CollectBtn");
            // The label is searched under the collect button, so it is that button's BtnName.
            _collectBtnBtnName = _collectBtn.FindById<TextSceneObject>("BtnName");
            base.InitializeComponents();
        }
    }
}
