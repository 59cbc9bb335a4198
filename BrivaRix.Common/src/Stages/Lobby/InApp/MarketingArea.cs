/*
 * Fills a lobby marketing slot with an in-app message. InitScene must run first: it finds the
 * button for the message's formation, its frame and text fields, and places a loading overlay at
 * the frame's centre. LoadAsync then loads the image and, depending on the action, fills coin and
 * price text from the awaited payment page or looks up a linked message. It then removes the
 * overlay and puts the sprite in the frame. Status points come from LoadAsync if the rewards
 * controller is already enabled, or later from its Initialized event once currency info exists.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Utils;
using Slots.Common.Cache;
using Slots.Common.Exceptions;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.InApp;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Stages.Lobby.InApp
{
    public class MarketingArea : InAppMessage
    {
        /// <summary>
        /// Payment page request supplied by the caller; it is awaited only for payment-page
        /// messages.
        /// </summary>
        private Task<PaymentPage> _paymentPageTask;
        private Button _marketingAreaBtn;
        private SceneObject _frame;
        private TextSceneObject _coins;
        private TextSceneObject _price;
        private SceneObject _trsPoints;
        private CurrencyInfoBase _currencyInfo;
        private SceneObject _overlay;
        private ITrsController _totalRewardController;
        private LobbyService _lobbyService;
        private MessageItem _linkedMessage;

        public event Action OnClicked;

        public CurrencyInfoBase CurrencyInfo { get { return _currencyInfo; } }

        public MarketingArea(MessageItem message, CacheManager httpStorage, Task<PaymentPage> paymentPageTask,
                             ITrsController totalRewardController, LobbyService lobbyService) : base(message, httpStorage)
        {
            _paymentPageTask = paymentPageTask;
            _totalRewardController = totalRewardController;
            _totalRewardController.Initialized += TrsManagerInitialized;
            _lobbyService = lobbyService;
        }

        public MessageItem LinkedMessage { get { return _linkedMessage; } }

        public void InitScene(SceneObject marketingAreaHolder)
        {
            if (marketingAreaHolder == null)
            {
                throw new ResourceException(string.Format("Resource '{0}' couldn't be loaded", "marketingArea"));
            }

            // The child whose id is the formation's name is used as the clickable button.
            var marketingArea = marketingAreaHolder.FindById<SceneObject>(Message.Formation.ToString());
            _marketingAreaBtn = marketingArea as Button;

            _frame = _marketingAreaBtn.FindById<SceneObject>("Frame");
            if (_frame == null)
            {
                throw new ResourceException(string.Format("Resource '{0}' couldn't be loaded", "_frame"));
            }

            // OnClicked is read when the click happens, so handlers added after InitScene still
            // run, and none run once Dispose has cleared it.
            _marketingAreaBtn.Clicked += () =>
            {
                if (OnClicked != null)
                {
                    OnClicked();
                }
            };

            _coins = _marketingAreaBtn.FindById<TextSceneObject>("Coins");
            _price = _marketingAreaBtn.FindById<TextSceneObject>("Price");
            _trsPoints = _marketingAreaBtn.FindById<SceneObject>("TRSPoints");

            _overlay = Static.OverlayManager.CreateNew();
            // Starts at the frame's scaled centre; the loop then adds the positions of the frame
            // and each parent up to, but not including, the button. For example, a 200x100 frame
            // at scale 1 and position (10,20) inside a container at (5,5) gives (115,75).
            _overlay.Model.Position = new Vector2D(_frame.Model.Size.Width * _frame.Model.Scale.X * 0.5f,
                                                   _frame.Model.Size.Height * _frame.Model.Scale.Y * 0.5f);
            for (ComplexGameComponent component = _frame; component != null && component != _marketingAreaBtn; component = component.Parent)
            {
                SceneObject sceneObject = component as SceneObject;
                if (sceneObject != null)
                {
                    _overlay.Model.Position += sceneObject.Model.Position;
                }
            }

            // Drawn just above the frame while loading.
            _overlay.DrawOrder = _frame.DrawOrder + 1;
            _marketingAreaBtn.AddChild(_overlay);
            _overlay.Model.CalculateWorldParams(_marketingAreaBtn.Model);

            // The text fields stay hidden until LoadAsync fills them.
            _trsPoints.Visible = _price.Visible = _coins.Visible = false;
        }

        public async Task LoadAsync()
        {
            await _sprite.LoadAsync();

            // actionData holds a 1-based index into the page's coin offers; for example, "2"
            // selects the second offer. A non-numeric value or an index beyond the list throws.
            if (Message.Action == MessageItem.MessageAction.OpenPaymentPage && !string.IsNullOrEmpty(Message.actionData))
            {
                PaymentPage response = await _paymentPageTask;

                int coinsActionData = Convert.ToInt32(Message.actionData);
                CoinsCurrencyInfo currencyInfo = response.GetCurrencyInfos<CoinsCurrencyInfo>().ElementAt(coinsActionData - 1);
                _currencyInfo = currencyInfo;

                if (_totalRewardController.IsEnabled)
                {
                    SetTrsStatusPoints();
                }

                // With a dot-decimal culture, a cost of 4.99 reads "For only $4.99" for TypeD and
                // "FOR $4.99" for other formations.
                string valueInfo = Message.Formation == MessageItem.MessageFormation.TypeD ? "For only $" : "FOR $";

                _price.Text = valueInfo + currencyInfo.cost.ToString(CultureInfo.CurrentCulture);
                _coins.Text = currencyInfo.quantityWithDiscount.ToCommaSeparatedString();
                _price.Visible = _coins.Visible = true;
            }
            else if (Message.Action == MessageItem.MessageAction.SecondMessage && !string.IsNullOrEmpty(Message.actionData))
            {
                // Here actionData is another message's id; LinkedMessage stays null when the lobby
                // service returns no message with that id.
                int messageId = Convert.ToInt32(Message.actionData);
                var messages = await _lobbyService.GetInAppMessagesAsync();
                _linkedMessage = messages.messages.Find(it => it.messageId == messageId);
            }

            // Runs for every action once loading ends: the overlay is removed, then the sprite is
            // sized to the frame and added to it.
            _marketingAreaBtn.RemoveChild(_overlay, ComponentRemoveMode.Recursing);
            _sprite.Model.Size = _frame.Model.Size;
            _sprite.Sprite.DimensionSource = DimensionSource.Local;
            _frame.AddChild(_sprite);
        }

        /// <summary>
        /// Clears OnClicked and unsubscribes from the controller so the controller stops referring
        /// to this object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            OnClicked = null;
            _totalRewardController.Initialized -= TrsManagerInitialized;
            _overlay.DisposeIfNotNull();
        }

        /// <summary>
        /// Covers the controller initialising after LoadAsync has already set the currency info.
        /// </summary>
        protected void TrsManagerInitialized()
        {
            if (_currencyInfo != null)
            {
                SetTrsStatusPoints();
            }
        }

        private void SetTrsStatusPoints()
        {
            if (_currencyInfo == null)
            {
                return;
            }

            // Points come from the offer's cost; zero or less leaves the field hidden. The wording
            // depends on whether the field is multiline or single-line text.
            var trsPoints = _totalRewardController.GetStatusPointsAmountForPurchase(_currencyInfo.cost);
            if (trsPoints > 0)
            {
                if (_trsPoints is MultilineTextSceneObject)
                {
                    ((MultilineTextSceneObject) _trsPoints).Text = string.Format(" PURCHASE BONUS:\r\n" + trsPoints.ToCommaSeparatedString() + " Status Points");
                }
                else if (_trsPoints is TextSceneObject)
                {
                    ((TextSceneObject) _trsPoints).Text = "Purchase Bonus: " + trsPoints.ToCommaSeparatedString() + " Status Points";
                }
                _trsPoints.Visible = true;
            }
        }
    }
}
