/*
 * Shows coin packages in up to six rows, each with its amount, discount, total, status points and
 * price, and raises BuyCoinsClicked with a row's package when its buy button is clicked. The
 * constructor stores the packages, level, TRS data and flags. OnInitialized fills the rows, the
 * level text, the TRS label and the indicator button from them. LoadBackground can later add a
 * background image fetched through a private HttpContentManager. Dispose releases that manager and
 * the loaded sprite, and sets a flag that makes later LoadBackground calls return false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens.Popups.TotalRewardSocial;
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common.Cache;
using Slots.Common.Content;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Utils;

namespace BrivaRix.Common.Screens.Popups
{
    /// <summary>
    /// The payment page for the new layout: one row per package, each with its own price button
    /// that buys that package at once. The background art comes from the payment page.
    /// </summary>
    [SceneResource("Popups/sceneNewBuyCoins.object", ScreenConstructor.SharedCM)]
    public class NewBuyCoinsPopup : Popup<bool>, IBuyCoinsPopup
    {
        private const string SCENE_NAME = "sceneNewBuyCoins.object";
        /// <summary>
        /// This is the number of rows looked up in the scene, Item0 to Item5.
        /// </summary>
        private const int CURRENCY_LINES_COUNT = 6;

        /// <summary>
        /// This manager is created in the constructor and disposed in Dispose.
        /// </summary>
        private readonly HttpContentManager _httpContentManager;
        private readonly ITrsController _trsController;
        private readonly IList<CoinsCurrencyInfo> _currencyInfos;
        private readonly int _userLevel;
        /// <summary>
        /// This multiplier is shown as its percent above 1.0.
        /// </summary>
        private readonly double _trsMultiplier;
        private readonly bool _mgapEnabled;
        private readonly bool _newTrsView;

        /// <summary>
        /// This is the loaded sprite added under _background, or null until a LoadBackground call
        /// succeeds.
        /// </summary>
        private SpriteSceneObject _spriteBackground;
        /// <summary>
        /// Dispose sets this flag, and LoadBackground checks it before creating a sprite.
        /// </summary>
        private bool _disposed;

        protected SceneObject _background;
        protected TextSceneObject _levelText;
        protected SceneObject _tRLabel;
        protected TextSceneObject _percentTrsText;
        protected Button _mgapIndicatorBtn;

        /// <summary>
        /// The event is raised with the clicked row's package. Dispose sets it to null, dropping
        /// every subscriber.
        /// </summary>
        public event Action<CoinsCurrencyInfo> BuyCoinsClicked;

        public NewBuyCoinsPopup(IContentManager sharedContentManager, CacheManager streamManager, ITrsController trsController,
            IList<CoinsCurrencyInfo> currencyInfos, int userLevel, double trsMultiplier, bool mgapEnabled, bool newTrsView)
            : base(sharedContentManager, SCENE_NAME)
        {
            _httpContentManager = new HttpContentManager(Static.Game, streamManager);
            _trsController = trsController;
            _currencyInfos = currencyInfos;
            _userLevel = userLevel;
            _trsMultiplier = trsMultiplier;
            _mgapEnabled = mgapEnabled;
            _newTrsView = newTrsView;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Rows without a package are hidden; packages beyond the rows are not shown.
            for (var i = 0; i < CURRENCY_LINES_COUNT; ++i)
            {
                var row = _sceneObject.FindById<SceneObject>(FastString.Make("Item" + i));
                // A row missing from the scene is skipped, so its package is not shown.
                if (row == null)
                {
                    continue;
                }
                // For example, with four packages Item4 and Item5 are hidden, and with eight
                // packages the last two have no row.
                if (i >= _currencyInfos.Count)
                {
                    row.Visible = false;
                    continue;
                }
                InitCurrencyLine(row, _currencyInfos[i]);
            }

            _levelText.Text = string.Format("LEVEL {0}", _userLevel);
            // For example, 1.25 gives 25 and "+25%". A multiplier of 1.0 or less gives 0 or below
            // and an empty label. The cast drops any fraction.
            var percent = (int)((_trsMultiplier - 1.0) * 100.0);
            _percentTrsText.Text = percent > 0 ? string.Format("+{0}%", percent) : string.Empty;
            // The rebranded loyalty label has its own state.
            if (_trsController.IsEnabled)
            {
                var state = TrsStatusToStateConverter.ToStateString(_trsController.CurrentStatus);
                // With the new view, "_new" is appended to the converter's state name. When TRS is
                // disabled, the label goes to "default" instead.
                _tRLabel.PostStateMachineEvent(_newTrsView ? state + "_new" : state);
            }
            else
            {
                _tRLabel.PostStateMachineEvent("default");
            }
            _mgapIndicatorBtn.Visible = _mgapEnabled;
        }

        private void InitCurrencyLine(SceneObject row, CoinsCurrencyInfo currencyInfo)
        {
            row.FindById<TextSceneObject>("AmountText").Text = currencyInfo.quantity.ToCommaSeparatedString();
            row.FindById<TextSceneObject>("PercentText").Text = currencyInfo.discount.ToCommaSeparatedString() + "%";
            row.FindById<TextSceneObject>("TotalText").Text = currencyInfo.quantityWithDiscount.ToCommaSeparatedString();
            // Status points are requested only when TRS is enabled. A result of 0 or less leaves
            // the text empty.
            var statusPoints = _trsController.IsEnabled ? _trsController.GetStatusPointsAmountForPurchase(currencyInfo.cost) : 0;
            row.FindById<TextSceneObject>("StatusPointsText").Text = statusPoints > 0 ? statusPoints.ToCommaSeparatedString() + " Status Points" : string.Empty;
            var buyBtn = row.FindById<Button>("BuyBtn");
            buyBtn.FindById<TextSceneObject>("BtnName").Text = "$" + currencyInfo.cost.ToCommaSeparatedStringWithFractional();
            _soundManager.Subscribe(buyBtn);
            // The lambda captures this row's currencyInfo, so each button raises its own package.
            buyBtn.Clicked += () => BuyCoinsClicked.SafeInvoke(currencyInfo);
        }

        /// <summary>
        /// Replaces the background with art loaded from backgroundUrl. Returns false, keeping the
        /// scene's background, when the popup is disposed or the image yields no frame sheet.
        /// </summary>
        public async Task<bool> LoadBackground(string backgroundUrl)
        {
            if (_disposed)
                return false;

            // The new sprite takes the scene background's model size and draws at model size, so
            // the image covers the same area.
            var spriteBackground = new SpriteSceneObject(SceneObject.Game, _httpContentManager, backgroundUrl)
            {
                NormalSprite = {DimensionSource = DimensionSource.Model},
                Model = {Size = _background.Model.Size}
            };
            await spriteBackground.LoadAsync();

            // No frame sheet after loading means there is no image to show. The new sprite is
            // disposed, and any earlier loaded background stays.
            if (spriteBackground.Sprite.SpriteFrameSheet == null)
            {
                spriteBackground.DisposeIfNotNull();
                return false;
            }

            // The old loaded sprite is removed from _background in the same marshalled callback
            // that adds the new one, so only one loaded background is a child at a time.
            Static.Game.Marshal(() =>
            {
                if (_spriteBackground != null)
                {
                    _background.RemoveChild(_spriteBackground, ComponentRemoveMode.None);
                }
                _background.AddChild(spriteBackground);
            });
            _spriteBackground.DisposeIfNotNull();
            // The field now tracks the new sprite, which Dispose will release.
            _spriteBackground = spriteBackground;
            return true;
        }

        /// <summary>
        /// The close button closes with false. Nothing in this class closes with true, and
        /// purchases are reported through BuyCoinsClicked.
        /// </summary>
        protected override void OnClosePopupCliked()
        {
            DoClose(false);
        }

        protected override void Dispose(bool disposing)
        {
            // Owned resources are released only when disposing is true. The event is cleared and
            // the flag is set in both cases.
            if (disposing)
            {
                _spriteBackground.DisposeIfNotNull();
                _httpContentManager.DisposeIfNotNull();
            }

            BuyCoinsClicked = null;
            _disposed = true;

            base.Dispose(disposing);
        }

        protected override void InitializeComponents()
        {
            _background = _sceneObject.FindById<SceneObject>("Background");
            _levelText = _sceneObject.FindById<TextSceneObject>("LevelText");
            _tRLabel = _sceneObject.FindById<SceneObject>("TRLabel");
            // The percent text lives inside the TRS label, so it is searched there.
            _percentTrsText = _tRLabel.FindById<TextSceneObject>("PercentTrsText");
            _mgapIndicatorBtn = _sceneObject.FindById<Button>("mgap_indicator_btn");
            base.InitializeComponents();
        }
    }
}
