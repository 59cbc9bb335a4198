/*
 * Shows a coin purchase popup with up to six price rows and reports the chosen row's
 * CoinsCurrencyInfo through BuyCoinsClicked. Each row has a radio button and amount, percent,
 * total and price texts, and CurrencyCostLine wraps those objects. OnInitialized relies on the
 * fields set by InitializeComponents. It detaches the default sprites from the scene, builds the
 * six row wrappers, fills them from the currency list and selects row 0. A single shared radio
 * sprite is moved between row buttons to mark the selection, and each selection change also
 * refreshes the status points label from the trs controller. LoadBackground and LoadRadioButton
 * can later replace the background and radio sprites with ones loaded through an
 * HttpContentManager, and after Dispose they return false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens.Popups.TotalRewardSocial;
using BrivaRix.Common.Utils;
using Evtero.Content;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.SceneV2.Widgets;
using Evtero;
using Evtero.States;
using Slots.Common.Cache;
using Slots.Common.Content;
using Slots.Common.Exceptions;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Utils;
using Evtero.Scene;

namespace BrivaRix.Common.Screens.Popups
{
    [SceneResource("Popups/sceneBuyCoins.object", ScreenConstructor.SharedCM)]
    [Obsolete("This popup is obsolete and will be removed after opening NewBuyCoinsPopup for all users")]
    public class BuyCoinsPopup : Popup<bool>, IBuyCoinsPopup
    {
        /// <summary>
        /// Groups the five scene objects of one price row so they can be filled and shown or hidden
        /// together, and re-raises the row button's click.
        /// </summary>
        private class CurrencyCostLine
        {
            private readonly Button _radioButton;
            private readonly TextSceneObject _amountTextObject;
            private readonly TextSceneObject _percentTextObject;
            private readonly TextSceneObject _totalTextObject;
            private readonly TextSceneObject _priceTextObject;

            public event Action RadioButtonClicked;

            public bool Visible
            {
                // Only the amount text is read, so the getter assumes all five objects were last
                // set together through the setter.
                get { return _amountTextObject.Visible; }
                set
                {
                    _radioButton.Visible = value;
                    _amountTextObject.Visible = value;
                    _percentTextObject.Visible = value;
                    _totalTextObject.Visible = value;
                    _priceTextObject.Visible = value;
                }
            }

            public void SetAmount(double amount)
            {
                _amountTextObject.Text = amount.ToCommaSeparatedString();
            }

            public void SetPercent(int percent)
            {
                _percentTextObject.Text = percent.ToCommaSeparatedString() + "%";
            }

            public void SetTotalAmount(double totalAmount)
            {
                _totalTextObject.Text = totalAmount.ToCommaSeparatedString();
            }

            public void SetPrice(double cost)
            {
                // Price uses the fractional formatter, unlike the three whole-number fields of the
                // row.
                _priceTextObject.Text = cost.ToCommaSeparatedStringWithFractional();
            }

            public CurrencyCostLine(Button radioButton, TextSceneObject amountTextObject, TextSceneObject percentTextObject, TextSceneObject totalTextObject, TextSceneObject priceTextObject)
            {
                // Each check names the missing object. OnInitialized looks rows up by generated
                // ids, so a scene that lacks any of those ids for rows 0 to 5 fails here with
                // AnalyticException.
                if (radioButton == null)
                {
                    throw new AnalyticException("radioButton is null");
                }

                if (amountTextObject == null)
                {
                    throw new AnalyticException("amountTextObject is null");
                }

                if (percentTextObject == null)
                {
                    throw new AnalyticException("percentTextObject is null");
                }

                if (priceTextObject == null)
                {
                    throw new AnalyticException("priceTextObject is null");
                }

                if (totalTextObject == null)
                {
                    throw new AnalyticException("totalTextObject is null");
                }

                _radioButton = radioButton;
                _amountTextObject = amountTextObject;
                _percentTextObject = percentTextObject;
                _totalTextObject = totalTextObject;
                _priceTextObject = priceTextObject;

                // The event is read when the click happens, so handlers attached after
                // construction are reached. OnInitialized attaches them only after all six rows
                // have been built.
                _radioButton.Clicked += () => { RadioButtonClicked.SafeInvoke(); };
            }

            /// <summary>
            /// Puts the shared selection sprite under this row's button. SetSelectedCurrency
            /// removes it from the previous row first.
            /// </summary>
            public void SetRadioButton(SpriteSceneObject radioButtonSprite)
            {
                if (radioButtonSprite == null)
                    throw new ArgumentNullException(nameof(radioButtonSprite));
                _radioButton.AddChild(radioButtonSprite);
            }
            public void RemoveRadioButton(SpriteSceneObject radioButtonSprite)
            {
                if (radioButtonSprite == null)
                    throw new ArgumentNullException(nameof(radioButtonSprite));
                // The sprite stays alive after removal because it is moved to another row or
                // disposed by the popup itself.
                _radioButton.RemoveChild(radioButtonSprite, ComponentRemoveMode.None);
            }
        }

        private const string SCENE_NAME = "sceneBuyCoins.object";
        /// <summary>
        /// These strings serve both as state-machine event names and as state ids for the indicator
        /// button.
        /// </summary>
        private const string SHOW_MGAP_BTN_HINT = "show";
        private const string INIT_MGAP_BTN_HINT = "init";
        /// <summary>
        /// Must match the number of RadioBtnN, AmountTextN, PercentTextN, TotalTextN and PriceTextN
        /// ids in the scene, with N running 0 to 5.
        /// </summary>
        private const int CURRENCY_COST_LINES_COUNT = 6;

        /// <summary>
        /// Created per popup and disposed in Dispose. CreateSprite uses it to load replacement
        /// sprites by name.
        /// </summary>
        private readonly HttpContentManager _httpContentManager;
        private readonly ITrsController _trsController;
        private readonly List<CoinsCurrencyInfo> _currencyInfos;
        private readonly int _userLevel;
        private readonly bool _mgapEnabled;
        private readonly double _trsMultiplier;

        /// <summary>
        /// Filled in OnInitialized, where index i corresponds to scene ids ending in i and to
        /// _currencyInfos[i].
        /// </summary>
        private readonly CurrencyCostLine[] _currencyCostLines = new CurrencyCostLine[CURRENCY_COST_LINES_COUNT];

        /// <summary>
        /// -1 means no row is selected. OnBuyCoinsBtnClicked ignores clicks in that state, and
        /// SetSelectedCurrency skips removing the sprite from a previous row.
        /// </summary>
        private int _selectedIndex = -1;
        /// <summary>
        /// These start as the default sprites taken out of the scene and are replaced by the Load
        /// methods. The popup disposes whichever sprite is current.
        /// </summary>
        private SpriteSceneObject _spriteBackground;
        private SpriteSceneObject _spriteRadioButton;

        /// <summary>
        /// Set in Dispose. Afterwards the Load methods return false and SetSelectedCurrency does
        /// nothing.
        /// </summary>
        private bool _disposed;

        protected Button _mgap_indicator_btn;
        protected TextSceneObject _currency5;
        protected TextSceneObject _currency4;
        protected TextSceneObject _currency3;
        protected TextSceneObject _currency2;
        protected TextSceneObject _currency1;
        protected TextSceneObject _currency0;
        protected TextSceneObject _priceText5;
        protected TextSceneObject _totalText5;
        protected TextSceneObject _amountText5;
        protected TextSceneObject _priceText4;
        protected TextSceneObject _totalText4;
        protected TextSceneObject _amountText4;
        protected TextSceneObject _priceText3;
        protected TextSceneObject _totalText3;
        protected TextSceneObject _amountText3;
        protected TextSceneObject _priceText2;
        protected TextSceneObject _totalText2;
        protected TextSceneObject _amountText2;
        protected TextSceneObject _priceText1;
        protected TextSceneObject _totalText1;
        protected TextSceneObject _amountText1;
        protected TextSceneObject _priceText0;
        protected TextSceneObject _totalText0;
        protected TextSceneObject _amountText0;
        protected TextSceneObject _levelText;
        protected SceneObject _level;
        protected TextSceneObject _percentText5;
        protected TextSceneObject _percentText4;
        protected TextSceneObject _percentText3;
        protected TextSceneObject _percentText2;
        protected TextSceneObject _percentText1;
        protected TextSceneObject _percentText0;
        protected SceneObject _test;
        protected Button _radioBtn5;
        protected Button _radioBtn4;
        protected Button _radioBtn3;
        protected Button _radioBtn2;
        protected Button _radioBtn1;
        protected Button _radioBtn0;
        protected Button _buyCoinsBtn;
        protected Button _closeBtn;
        protected SceneObject _itembg;
        protected SceneObject _tRLabel;
        protected SceneObject _background;
        protected SceneObject _backgroundDefault;
        protected SceneObject _radioBtnDefault;
        protected TextSceneObject _line2;
        protected TextSceneObject _line1;
        protected TextSceneObject _line0;
        protected TextSceneObject _statusPointsText;
        protected TextSceneObject _percentTrsText;

        public event Action<CoinsCurrencyInfo> BuyCoinsClicked;

        /// <summary>
        /// Only stores data here. Scene objects are not touched until OnInitialized, which reads
        /// every one of these fields.
        /// </summary>
        public BuyCoinsPopup(IContentManager sharedContentManager, CacheManager streamManager, ITrsController trsController, 
            List<CoinsCurrencyInfo> currencyInfos, int userLevel, double trsMultiplier, bool mgapEnabled)
            : base(sharedContentManager, SCENE_NAME)
        {
            _httpContentManager = new HttpContentManager(Static.Game, streamManager);
            _trsController = trsController;
            _currencyInfos = currencyInfos;
            _userLevel = userLevel;
            _trsMultiplier = trsMultiplier;
            _mgapEnabled = mgapEnabled;
        }

        /// <summary>
        /// Passes only the content manager, so the currency list, controller and HTTP manager keep
        /// their default values.
        /// </summary>
        public BuyCoinsPopup(IContentManager contentManager)
            : base(contentManager, SCENE_NAME)
        {
        }

        /// <summary>
        /// Order matters here. The default sprites must be detached first because the background
        /// attach and SetSelectedCurrency reattach them. Rows must exist before they are filled and
        /// selected. SetSelectedCurrency(0) throws IndexOutOfRangeException when the currency list
        /// is empty.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            //Default Sprites Init
            _spriteRadioButton = GetDefaultSprite("RadioBtnDefault");
            _spriteBackground = GetDefaultSprite("BackgroundDefault");

            //CurrencyLines Init
            for (var i = 0; i < _currencyCostLines.Length; ++i)
            {
                // Ids are built from the index. For example, i = 2 gives "RadioBtn2",
                // "AmountText2", "PercentText2", "TotalText2" and "PriceText2".
                var radioButton = _sceneObject.FindById<Button>(FastString.Make("RadioBtn" + i));
                var amountTextObject = _sceneObject.FindById<TextSceneObject>(FastString.Make("AmountText" + i));
                var percentTextObject = _sceneObject.FindById<TextSceneObject>(FastString.Make("PercentText" + i));
                var totalTextObject = _sceneObject.FindById<TextSceneObject>(FastString.Make("TotalText" + i));
                var priceTextObject = _sceneObject.FindById<TextSceneObject>(FastString.Make("PriceText" + i));
                var currencyLine = new CurrencyCostLine(radioButton, amountTextObject, percentTextObject, totalTextObject, priceTextObject);
                _currencyCostLines[i] = currencyLine;
            }

            // Reattaches the default background sprite, which GetDefaultSprite detached from its
            // container, under _background.
            Static.Game.Marshal(() => _background.AddChild(_spriteBackground));
            for (var i = 0; i < CURRENCY_COST_LINES_COUNT; ++i)
            {
                // A C# for loop shares one variable across iterations. Without this copy, every
                // handler would read the final value 6 and index past the rows.
                var curI = i;
                _currencyCostLines[curI].RadioButtonClicked += () => RadioButtonClicked(curI);
            }

            _soundManager.Subscribe(_buyCoinsBtn);
            _buyCoinsBtn.Clicked += OnBuyCoinsBtnClicked;
            _mgap_indicator_btn.Clicked += OnMGAPIndicatorBtnClicked;
            InitCurrencyCostLines(_currencyInfos);
            SetUserLevel(_userLevel);
            SetTrsMultiplier(_trsMultiplier);
            // Succeeds because _selectedIndex is still -1, which puts the radio sprite on row 0
            // and computes its status points.
            SetSelectedCurrency(0);
            SetMgapVisiblity(_mgapEnabled);
        }

        /// <summary>
        /// Finds the container by id and takes its first component as the sprite. It then detaches
        /// the sprite, removes the container from the scene and disposes the container, so only the
        /// sprite survives. A missing container, or one without components, throws
        /// AnalyticException.
        /// </summary>
        private SpriteSceneObject GetDefaultSprite(string id)
        {
            var spriteContainer = _sceneObject.FindById<SceneObject>(FastString.Make(id));
            if (spriteContainer == null || spriteContainer.Components.All.Count <= 0)
            {
                throw new AnalyticException($"{SCENE_NAME} doesn't contain {id} with sprite!!");
            }
            var sprite = spriteContainer.Components.All[0] as SpriteSceneObject;
            Static.Game.Marshal(() => spriteContainer.RemoveChild(sprite, ComponentRemoveMode.None));
            Static.Game.Marshal(() => _sceneObject.RemoveChild(spriteContainer, ComponentRemoveMode.None));
            spriteContainer.DisposeIfNotNull();
            return sprite;
        }

        /// <summary>
        /// Fills min(list count, 6) rows and hides the rest. With 4 infos, rows 0 to 3 are filled
        /// and rows 4 and 5 are hidden. With 9 infos, only the first 6 are shown. A null list
        /// throws NullReferenceException at Count.
        /// </summary>
        private void InitCurrencyCostLines(IList<CoinsCurrencyInfo> currencyInfos)
        {
            var linesCount = Math.Min(currencyInfos.Count, _currencyCostLines.Length);
            for (var i = 0; i < linesCount; ++i)
            {
                var currencyCostLine = _currencyCostLines[i];
                var currencyInfo = currencyInfos[i];

                currencyCostLine.SetAmount(currencyInfo.quantity);
                currencyCostLine.SetPercent(currencyInfo.discount);
                currencyCostLine.SetTotalAmount(currencyInfo.quantityWithDiscount);
                currencyCostLine.SetPrice(currencyInfo.cost);
            }
            for (var i = linesCount; i < _currencyCostLines.Length; ++i)
            {
                _currencyCostLines[i].Visible = false;
            }
        }

        private void SetUserLevel(int userLevel)
        {
            // For example, level 12 shows "LEVEL 12".
            _levelText.Text = $"LEVEL {userLevel}";
        }

        private void SetTrsMultiplier(double trsMultiplier)
        {
            // The multiplier becomes a whole percent bonus, truncated toward zero by the cast. For
            // example, 1.25 gives 25 and shows "+25%", while any value at or below 1.0 gives 0 or
            // less and leaves the text empty.
            var number = (int)((trsMultiplier - 1.0) * 100.0);
            _percentTrsText.Text = number > 0
                ? $"+{number}%"
                : string.Empty;
        }

        private void SetMgapVisiblity(bool mgapEnabled)
        {
            _mgap_indicator_btn.Visible = mgapEnabled;
        }

        /// <summary>
        /// The caller chooses the size. The background uses the _background model size and the
        /// radio sprite uses the _radioBtn0 model size for every row.
        /// </summary>
        private SpriteSceneObject CreateSprite(string spriteName, Size spriteSize)
        {
            return new SpriteSceneObject(SceneObject.Game, _httpContentManager, spriteName)
            {
                NormalSprite = {DimensionSource = DimensionSource.Model},
                Model = {Size = spriteSize}
            };
        }

        /// <summary>
        /// Loads the replacement first. A load without a frame sheet counts as a failure: the new
        /// sprite is disposed and the current one is kept. Otherwise the old sprite is detached and
        /// disposed and the new one is attached.
        /// </summary>
        public async Task<bool> LoadBackground(string backgroundUrl)
        {
            if (_disposed)
                return false;

            var spriteBackground = CreateSprite(backgroundUrl, _background.Model.Size);
            await spriteBackground.LoadAsync();

            if (spriteBackground.Sprite.SpriteFrameSheet == null)
            {
                spriteBackground.DisposeIfNotNull();
                return false;
            }

            // The old sprite must be detached before it is disposed, and only then is the new one
            // stored and attached.
            Static.Game.Marshal(() => _background.RemoveChild(_spriteBackground, ComponentRemoveMode.None));

            _spriteBackground.DisposeIfNotNull();
            _spriteBackground = spriteBackground;

            Static.Game.Marshal(() => _background.AddChild(_spriteBackground));
            return true;
        }

        /// <summary>
        /// Works the same way as LoadBackground, but the shared sprite hangs only on the selected
        /// row, so the swap touches only _currencyCostLines[_selectedIndex].
        /// </summary>
        public async Task<bool> LoadRadioButton(string radioUrl)
        {
            if (_disposed)
                return false;

            var spriteRadioButton = CreateSprite(radioUrl, _radioBtn0.Model.Size);
            await spriteRadioButton.LoadAsync();

            if (spriteRadioButton.Sprite.SpriteFrameSheet == null)
            {
                spriteRadioButton.DisposeIfNotNull();
                return false;
            }

            Static.Game.Marshal(() => _currencyCostLines[_selectedIndex].RemoveRadioButton(_spriteRadioButton));

            _spriteRadioButton.DisposeIfNotNull();
            _spriteRadioButton = spriteRadioButton;

            Static.Game.Marshal(() => _currencyCostLines[_selectedIndex].SetRadioButton(_spriteRadioButton));
            return true;
        }

        /// <summary>
        /// Selecting the current index, or any index after disposal, does nothing. The range check
        /// uses the currency list count. The move of the shared sprite and the status points
        /// refresh run together inside Static.Game.Marshal.
        /// </summary>
        public void SetSelectedCurrency(int index)
        {
            if (index == _selectedIndex || _disposed)
            {
                return;
            }

            if (index < 0 || index >= _currencyInfos.Count)
            {
                throw new IndexOutOfRangeException();
            }

            Static.Game.Marshal(() =>
            {
                // Skipped on the first selection, when no row holds the sprite yet.
                if (_selectedIndex != -1)
                {
                    _currencyCostLines[_selectedIndex].RemoveRadioButton(_spriteRadioButton);
                }
                _selectedIndex = index;
                _currencyCostLines[_selectedIndex].SetRadioButton(_spriteRadioButton);

                ChangeStatusPoints(_currencyInfos[_selectedIndex].cost);
            });
        }

        /// <summary>
        /// When the controller is disabled, the label returns to "default" and the points text is
        /// left as it was. Otherwise a positive point count for this cost switches the label to the
        /// state converted from the current status and shows the count followed by " Status
        /// Points". A count of zero or less resets the label and clears the text.
        /// </summary>
        private void ChangeStatusPoints(double cost)
        {
            if (!_trsController.IsEnabled)
            {
                _tRLabel.PostStateMachineEvent("default");
                return;
            }
            var statusPointsCount = _trsController.GetStatusPointsAmountForPurchase(cost);
            if (statusPointsCount > 0)
            {
                _tRLabel.PostStateMachineEvent(TrsStatusToStateConverter.ToStateString(_trsController.CurrentStatus));
                _statusPointsText.Text = statusPointsCount.ToCommaSeparatedString() + " Status Points";
            }
            else
            {
                _tRLabel.PostStateMachineEvent("default");
                _statusPointsText.Text = string.Empty;
            }
        }
        

        /// <summary>
        /// Posts "show" and hooks a one-shot handler on the show state's exit that posts "init".
        /// The handler is declared as null first so that it can unsubscribe itself.
        /// </summary>
        private void OnMGAPIndicatorBtnClicked()
        {
            _mgap_indicator_btn.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) SHOW_MGAP_BTN_HINT));
            var show = _mgap_indicator_btn.StateMachine.FindStateById((FastString) SHOW_MGAP_BTN_HINT);
            Action end = null;
            end = () =>
            {
                show.Exited -= end;
                _mgap_indicator_btn.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) INIT_MGAP_BTN_HINT));
            };
            show.Exited += end;
        }

        protected override void OnClosePopupCliked()
        {
            DoClose(false);
        }

        /// <summary>
        /// The click sound plays even when the row is already selected, because SetSelectedCurrency
        /// returns early only after the sound.
        /// </summary>
        private void RadioButtonClicked(int index)
        {
            _soundManager.PlayButtonClick();
            SetSelectedCurrency(index);
        }
        /// <summary>
        /// Passes the selected row's info object from _currencyInfos to subscribers.
        /// </summary>
        private void OnBuyCoinsBtnClicked()
        {
            if (_selectedIndex == -1)
            {
                return;
            }
            BuyCoinsClicked.SafeInvoke(_currencyInfos[_selectedIndex]);
        }

        /// <summary>
        /// Owned sprites and the HTTP manager are disposed only when disposing is true. Clearing
        /// the event and setting _disposed always happen, before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _spriteBackground.DisposeIfNotNull();
                _spriteRadioButton.DisposeIfNotNull();
                _httpContentManager.DisposeIfNotNull();
            }

            BuyCoinsClicked = null;

            _disposed = true;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Lets callers drive the indicator's state machine directly. "init" and "show" come from
        /// the constants, while "hide" and "up" are literals.
        /// </summary>
        public void Mgap_indicator_btn_Init()
        {
            _mgap_indicator_btn.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) INIT_MGAP_BTN_HINT));
        }

        public void Mgap_indicator_btn_Hide()
        {
            _mgap_indicator_btn.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "hide"));
        }

        public void Mgap_indicator_btn_Up()
        {
            _mgap_indicator_btn.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "up"));
        }

        public void Mgap_indicator_btn_Show()
        {
            _mgap_indicator_btn.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) SHOW_MGAP_BTN_HINT));
        }

        /// <summary>
        /// These methods post status events straight to the label's state machine, while
        /// ChangeStatusPoints goes through PostStateMachineEvent.
        /// </summary>
        public void TRLabel_Platinum()
        {
            _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "platinum"));
        }

        public void TRLabel_Diamond()
        {
            _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "diamond"));
        }

        public void TRLabel_Gold()
        {
            _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "gold"));
        }

        public void TRLabel_Default()
        {
            _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "default"));
        }

        public void TRLabel_BlackDiamond()
        {
            _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "black_diamond"));
        }

        public void TRLabel_RoyalDiamond()
        {
            _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "royal_diamond"));
        }

        public void TRLabel_Silver()
        {
            _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "silver"));
        }

        public void TRLabel_Bronze()
        {
            _tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "bronze"));
        }

        /// <summary>
        /// Assigns every field by scene id. Nested texts are looked up under _mgap_indicator_btn
        /// and _tRLabel, so those two must be found first. The base call comes last.
        /// </summary>
        protected override void InitializeComponents()
        {
            _mgap_indicator_btn = _sceneObject.FindById<Button>((FastString) "mgap_indicator_btn");
            _currency5 = _sceneObject.FindById<TextSceneObject>((FastString) "currency5");
            _currency4 = _sceneObject.FindById<TextSceneObject>((FastString) "currency4");
            _currency3 = _sceneObject.FindById<TextSceneObject>((FastString) "currency3");
            _currency2 = _sceneObject.FindById<TextSceneObject>((FastString) "currency2");
            _currency1 = _sceneObject.FindById<TextSceneObject>((FastString) "currency1");
            _currency0 = _sceneObject.FindById<TextSceneObject>((FastString) "currency0");
            _priceText5 = _sceneObject.FindById<TextSceneObject>((FastString) "PriceText5");
            _totalText5 = _sceneObject.FindById<TextSceneObject>((FastString) "TotalText5");
            _amountText5 = _sceneObject.FindById<TextSceneObject>((FastString) "AmountText5");
            _priceText4 = _sceneObject.FindById<TextSceneObject>((FastString) "PriceText4");
            _totalText4 = _sceneObject.FindById<TextSceneObject>((FastString) "TotalText4");
            _amountText4 = _sceneObject.FindById<TextSceneObject>((FastString) "AmountText4");
            _priceText3 = _sceneObject.FindById<TextSceneObject>((FastString) "PriceText3");
            _totalText3 = _sceneObject.FindById<TextSceneObject>((FastString) "TotalText3");
            _amountText3 = _sceneObject.FindById<TextSceneObject>((FastString) "AmountText3");
            _priceText2 = _sceneObject.FindById<TextSceneObject>((FastString) "PriceText2");
            _totalText2 = _sceneObject.FindById<TextSceneObject>((FastString) "TotalText2");
            _amountText2 = _sceneObject.FindById<TextSceneObject>((FastString) "AmountText2");
            _priceText1 = _sceneObject.FindById<TextSceneObject>((FastString) "PriceText1");
            _totalText1 = _sceneObject.FindById<TextSceneObject>((FastString) "TotalText1");
            _amountText1 = _sceneObject.FindById<TextSceneObject>((FastString) "AmountText1");
            _priceText0 = _sceneObject.FindById<TextSceneObject>((FastString) "PriceText0");
            _totalText0 = _sceneObject.FindById<TextSceneObject>((FastString) "TotalText0");
            _amountText0 = _sceneObject.FindById<TextSceneObject>((FastString) "AmountText0");
            _levelText = _sceneObject.FindById<TextSceneObject>((FastString) "LevelText");
            _level = _sceneObject.FindById<SceneObject>((FastString) "Level");
            _percentText5 = _sceneObject.FindById<TextSceneObject>((FastString) "PercentText5");
            _percentText4 = _sceneObject.FindById<TextSceneObject>((FastString) "PercentText4");
            _percentText3 = _sceneObject.FindById<TextSceneObject>((FastString) "PercentText3");
            _percentText2 = _sceneObject.FindById<TextSceneObject>((FastString) "PercentText2");
            _percentText1 = _sceneObject.FindById<TextSceneObject>((FastString) "PercentText1");
            _percentText0 = _sceneObject.FindById<TextSceneObject>((FastString) "PercentText0");
            _test = _sceneObject.FindById<SceneObject>((FastString) "Test");
            _radioBtn5 = _sceneObject.FindById<Button>((FastString) "RadioBtn5");
            _radioBtn4 = _sceneObject.FindById<Button>((FastString) "RadioBtn4");
            _radioBtn3 = _sceneObject.FindById<Button>((FastString) "RadioBtn3");
            _radioBtn2 = _sceneObject.FindById<Button>((FastString) "RadioBtn2");
            _radioBtn1 = _sceneObject.FindById<Button>((FastString) "RadioBtn1");
            _radioBtn0 = _sceneObject.FindById<Button>((FastString) "RadioBtn0");
            _buyCoinsBtn = _sceneObject.FindById<Button>((FastString) "BuyCoinsBtn");
            _closeBtn = _sceneObject.FindById<Button>((FastString) "CloseBtn");
            _itembg = _sceneObject.FindById<SceneObject>((FastString) "Itembg");
            _tRLabel = _sceneObject.FindById<SceneObject>((FastString) "TRLabel");
            _background = _sceneObject.FindById<SceneObject>((FastString) "Background");
            _backgroundDefault = _sceneObject.FindById<SceneObject>((FastString) "BackgroundDefault");
            _radioBtnDefault = _sceneObject.FindById<SceneObject>((FastString) "RadioBtnDefault");
            // These ids are searched inside the indicator button, not across the whole scene.
            _line2 = _mgap_indicator_btn.FindById<TextSceneObject>((FastString) "line2");
            _line1 = _mgap_indicator_btn.FindById<TextSceneObject>((FastString) "line1");
            _line0 = _mgap_indicator_btn.FindById<TextSceneObject>((FastString) "line0");
            // Both texts are children of the TRLabel object, whose states ChangeStatusPoints
            // switches.
            _statusPointsText = _tRLabel.FindById<TextSceneObject>((FastString) "StatusPointsText");
            _percentTrsText = _tRLabel.FindById<TextSceneObject>((FastString) "PercentTrsText");
            base.InitializeComponents();
        }
    }
}
