/*
 * Shows a limited-time coin offer and reports purchase clicks through AcceptOfferClicked. The
 * caller fills it in through the Set methods: coin amount, price, optional status points, end time
 * and whether the indicator button is visible. It can also swap in a background image downloaded
 * over HTTP with LoadCustomBackground. A Countdown built in the constructor turns the time left
 * until the end time into the timer text, but it advances only when Update is called. Clicking the
 * indicator button plays its "show" state and returns it to "init" once that state is left.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.Graphics;
using Evtero.SceneV2.Widgets;
using Slots.Common.Content;
using Slots.Common.Utils;
using BrivaRix.Common.Utils;


namespace BrivaRix.Common.Screens.Popups
{
    [SceneResource("Popups/scenePersonalOffer.object", ScreenConstructor.SharedCM)]
    public class PersonalOfferPopup : Popup<bool>
    {
        public event Action AcceptOfferClicked;

        public void SetTrsPoints(int trsPoints)
        {
            if (trsPoints > 0)
            {
                _mod.PostStateMachineEvent("trs");
                // Above zero, the Mod group switches to its "trs" look and shows the
                // comma-formatted points. Zero or less switches to "default" and leaves the text
                // untouched.
                _statusPointText.Text = string.Format("+{0} Status Points", trsPoints.ToCommaSeparatedString());
            }
            else
            {
                _mod.PostStateMachineEvent("default");
            }
        }

        public void SetAmountOfCoins(ulong amountOfCoins)
        {
            _coinsText.Text = amountOfCoins.ToCommaSeparatedString();
        }

        public void SetCost(double cost)
        {
            // Invariant culture keeps the decimal point a dot whatever the device locale, so 4.99
            // becomes "$4.99".
            _priceText.Text = "$" + cost.ToString(CultureInfo.InvariantCulture);
        }

        public void SetEndTime(DateTime endTime)
        {
            _endTime = endTime;
        }

        public void SetMgapEnabled(bool mgapEnabled)
        {
            _mgap_indicator_btn.Visible = mgapEnabled;
        }

        public PersonalOfferPopup(IContentManager sharedContentManager, HttpContentManager httpContentManager)
            : base(sharedContentManager, "scenePersonalOffer.object")
        {
            _httpContentManager = httpContentManager;
            // Any failed load from this content manager sets _loadingFailed, whichever URL it was
            // for.
            _httpContentManager.ResourceLoadFailed += OnHttpContentManagerResourceLoadFailed;

            // Time left is the end time minus now. With no end time set, the nullable subtraction
            // yields null, which counts as zero.
            _saleCountdown = new Countdown(
                () => _endTime - DateTime.Now ?? TimeSpan.Zero,
                time =>
                    {
                        // The hh part is the hours component only, so days are dropped: 1 day 2 h
                        // 5 min 9 s shows "02:05:09".
                        _timerText.Text = string.Format(@"{0:hh\:mm\:ss}", time);
                    },
                () =>
                    {
                        // The third callback empties the timer text instead of showing a time.
                        _timerText.Text = string.Empty;
                    }
                );
        }

        private void OnHttpContentManagerResourceLoadFailed(string uri)
        {
            _loadingFailed = true;
        }

        public async Task<bool> LoadCustomBackground(string backgroundUrl)
        {
            try
            {
                // A blank or whitespace URL returns false and keeps the current background.
                if (string.IsNullOrWhiteSpace(backgroundUrl))
                {
                    return false;
                }

                // The previous sprite is removed and disposed only while no failure is recorded.
                // _loadingFailed is never cleared in this class, so after one failure every later
                // call disposes its new sprite and returns false.
                if (_spriteBackground != null && !_loadingFailed)
                {
                    _background.RemoveChild(_spriteBackground, ComponentRemoveMode.RemoveAndDispose);
                    _spriteBackground = null;
                }

                // The sprite loads through the HTTP content manager and is sized to the background
                // area before loading.
                _spriteBackground = new SpriteSceneObject(SceneObject.Game, _httpContentManager, backgroundUrl);
                _spriteBackground.NormalSprite.DimensionSource = DimensionSource.Source;
                _spriteBackground.Model.Size = _background.Model.Size;
                await _spriteBackground.LoadAsync();

                // The flag is read after the await because the failure event may arrive during
                // loading. On success the sprite becomes the background's only child; on failure
                // it is disposed and never shown.
                if (!_loadingFailed)
                {
                    _background.SetSingleChild(_spriteBackground);
                }
                else
                {
                    _spriteBackground.Dispose();
                }

                return !_loadingFailed;
            }
            catch (Exception)
            {
                // Any exception during setup or loading gives false instead of reaching the
                // awaiting caller.
                return false;
            }
        }

        public void Update(GameTime time)
        {
            // Drives the offer timer; without these calls the timer text does not change.
            _saleCountdown.Update();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // The buy button only raises AcceptOfferClicked and does not close the popup itself.
            _buyCoinsBtn.Clicked += OnBuyBtnClicked;

		    _mgap_indicator_btn.Clicked += OnMgapIndicatorBtnClicked;
        }
        
        private void OnMgapIndicatorBtnClicked()
        {
            _mgap_indicator_btn.StateMachine.PostEvent(new ParamEvent<FastString>(SHOW_MGAP_BTN_HINT));
            
            var show = _mgap_indicator_btn.StateMachine.FindStateById(FastString.Make(SHOW_MGAP_BTN_HINT));
            // end is declared before it is assigned so the lambda can refer to itself. It
            // unsubscribes after its first run, leaving no handler behind between clicks.
            Action end = null;
            end = () =>
                                {
                                    show.Exited -= end;
                                    _mgap_indicator_btn.StateMachine.PostEvent(new ParamEvent<FastString>(INIT_MGAP_BTN_HINT));
                                };
            show.Exited += end;            
        }
        
        private void OnBuyBtnClicked()
        { 
            // Copying the delegate first means a listener removed between the check and the call
            // can't leave a null to invoke.
            var handler = AcceptOfferClicked;
            if (handler != null)
            {
                handler();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Both are released only when disposing is true, after the base cleanup has run.
                _httpContentManager.DisposeIfNotNull();
                _spriteBackground.DisposeIfNotNull();
            }
        }

        private readonly HttpContentManager _httpContentManager;
        private SpriteSceneObject _spriteBackground;
        private bool _loadingFailed;
        private readonly Countdown _saleCountdown;
        private DateTime? _endTime;
        private const string SHOW_MGAP_BTN_HINT = "show";
        private const string INIT_MGAP_BTN_HINT = "init";
        


        protected Button _buyCoinsBtn;
        protected Button _closeBtn;
        protected SceneObject _mod;
        protected Button _mgap_indicator_btn;
        protected TextSceneObject _statusPointText;
        protected TextSceneObject _priceText;
        protected TextSceneObject _timerText;
        protected TextSceneObject _coinsText;
        protected SceneObject _background;
        protected TextSceneObject _line2;
        protected TextSceneObject _line1;
        
        
        
        /// <summary>
        /// This constructor sets up neither the HTTP content manager nor the countdown, and does
        /// not subscribe to load failures.
        /// </summary>
        public PersonalOfferPopup(IContentManager contentManager)
            : base(contentManager, "scenePersonalOffer.object")
        { 
        }
        
        /// <summary>
        /// These helpers post each Mod and indicator state event by name; "show" and "init" match
        /// the constants used by the click handler.
        /// </summary>
        public void Mod_Default()
        { 
            _mod.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
        }
        
        public void Mod_Trs()
        { 
            _mod.StateMachine.PostEvent(new ParamEvent<FastString>("trs"));
        }
        
        public void Mgap_indicator_btn_Init()
        { 
            _mgap_indicator_btn.StateMachine.PostEvent(new ParamEvent<FastString>("init"));
        }
        
        public void Mgap_indicator_btn_Hide()
        { 
            _mgap_indicator_btn.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
        }
        
        public void Mgap_indicator_btn_Up()
        { 
            _mgap_indicator_btn.StateMachine.PostEvent(new ParamEvent<FastString>("up"));
        }
        
        public void Mgap_indicator_btn_Show()
        { 
            _mgap_indicator_btn.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
        }
        

  	    protected override void InitializeComponents()
        {
            _buyCoinsBtn = _sceneObject.FindById<Button>("BuyCoinsBtn");
            _closeBtn = _sceneObject.FindById<Button>("CloseBtn");
            _mod = _sceneObject.FindById<SceneObject>("Mod");
            // Most widgets are looked up under the Mod group and the two text lines under the
            // indicator button, so the scene hierarchy must match these paths.
            _mgap_indicator_btn = _mod.FindById<Button>("mgap_indicator_btn");
            _statusPointText = _mod.FindById<TextSceneObject>("StatusPointText");
            _priceText = _mod.FindById<TextSceneObject>("PriceText");
            _timerText = _mod.FindById<TextSceneObject>("TimerText");
            _coinsText = _mod.FindById<TextSceneObject>("CoinsText");
            _background = _mod.FindById<SceneObject>("Background");
            _line2 = _mgap_indicator_btn.FindById<TextSceneObject>("line2");
            _line1 = _mgap_indicator_btn.FindById<TextSceneObject>("line1");

            base.InitializeComponents();
        }
    }
}
