/*
 * Shows one gift row and turns its two button clicks into CollectClicked calls carrying
 * GiftCollectState flags. InitializeComponents finds the scene parts by id, and OnInitialized then
 * uses those fields to wire the buttons and put a sprite child under the avatar. SetData fills the
 * row from a GiftData and a frame sheet that is already loaded, and it can run again on the same
 * row. ImageSize reports the avatar's model size, or its touch area when the model size is zero.
 */
using System;
using BrivaRix.Common.Stages.Lobby.Gift;
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common.Lobby.Model.Gifts;
using Slots.Common.Utils;

namespace BrivaRix.Common.Screens.Popups.Gift
{
    /// <summary>
    /// One row of the gift list: sender avatar and name, what was sent, and the collect and
    /// collect-and-send-back buttons.
    /// </summary>
    [SceneResource("Popups/Gift/scene.Gifts.Item.object", ScreenConstructor.SharedCM)]
    public class GiftItem : ScrollSceneItem, IWebImageInfoProvider
    {
        /// <summary>
        /// What a click asks for; both flags together collect the gift and send one back.
        /// </summary>
        [Flags]
        public enum GiftCollectState
        {
            /// <summary>
            /// The values are distinct bits so they can be combined with |. For example, 1 | 2
            /// gives 3, which is the value the collect-and-send button raises.
            /// </summary>
            Collect = 1,
            GiftBack = 2
        }

        /// <summary>
        /// These are state machine events posted to the row's buttons: SetButton posts "hide" for a
        /// button that should not show and "up" for one that should.
        /// </summary>
        private static class ButtonState
        {
            public static readonly FastString Hidden = FastString.Make("hide");
            public static readonly FastString Normal = FastString.Make("up");
        }

        /// <summary>
        /// The event starts with an empty handler, so raising it with no subscriber does nothing
        /// instead of failing on null.
        /// </summary>
        public event Action<GiftCollectState> CollectClicked = a => { };

        private SpriteSceneObject _spriteSceneObject;

        #region Components
        protected TTFSceneObject _nameText;
        protected TextSceneObject _giftText;
        protected SceneObject _userAva;
        protected Button _collectBtn;
        protected Button _collectAndSendBtn;
        #endregion

        /// <summary>
        /// When the avatar's model has zero size, this falls back to the touch area. For example, a
        /// 0x0 model with a 120x120 touch area reports 120x120.
        /// </summary>
        public Size ImageSize { get
        {
            return _userAva.Model.Size.IsZero
                 ? new Size(_userAva.TouchableArea.Width, _userAva.TouchableArea.Height)
                 : _userAva.Model.Size;
        } }

        public GiftItem(IContentManager contentManager)
            : base(contentManager, "scene.Gifts.Item.object")
        {
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            _collectBtn.Clicked += () => CollectClicked(GiftCollectState.Collect);
            _collectAndSendBtn.Clicked += () => CollectClicked(GiftCollectState.Collect | GiftCollectState.GiftBack);

            // The sprite takes the avatar's touch-area size and is added under the avatar once.
            // SetData later only swaps its frame sheet.
            _spriteSceneObject = new SpriteSceneObject(Static.Game, ContentManager);
            _spriteSceneObject.Model.Size = _userAva.TouchableArea.Size;
            _spriteSceneObject.Sprite.DimensionSource = DimensionSource.Max;
            _userAva.AddChild(_spriteSceneObject);

            // The sound subscription happens once here, not in SetData, which can run many times
            // on the same row.
            SoundManager.Subscribe(_collectBtn);
            SoundManager.Subscribe(_collectAndSendBtn);
        }

        /// <summary>
        /// Every call sets both buttons, because a recycled row still carries the previous gift's
        /// button states.
        /// </summary>
        public void SetData(GiftData gift, SpriteFrameSheet spriteFrameSheet, Evtero.MVC.Index idx)
        {
            _nameText.Text = gift.Name;
            _giftText.Text = GetGiftText(gift);

            var canCollect = gift.State.HasFlag(GiftState.CanCollect);
            // Send-back needs both flags. A gift marked CanGiftBack but not CanCollect shows
            // neither button.
            var canGiftBack = canCollect && gift.State.HasFlag(GiftState.CanGiftBack);
            SetButton(_collectBtn, canCollect);
            SetButton(_collectAndSendBtn, canGiftBack);

            _spriteSceneObject.Sprite.SpriteFrameSheet = spriteFrameSheet;
        }

        private static void SetButton(Button button, bool visible)
        {
            // Touch is switched together with the state, so a hidden button also ignores taps.
            button.IsTouchable = visible;
            button.PostStateMachineEvent(visible ? ButtonState.Normal : ButtonState.Hidden);
        }

        /// <summary>
        /// House bonuses carry their own value; a friend's cash gift is the level's gift amount.
        /// </summary>
        private static string GetGiftText(GiftData gift)
        {
            switch (gift.CouponType)
            {
                case CouponType.Cash:
                    // A bonus-service cash gift shows its own BonusValue regardless of the level
                    // amount. For example, a BonusValue of 5000 reads "5,000 coins".
                    var amount = gift.BonusServiceManaged ? gift.BonusValue : gift.UserLevelInfo.coinsGiftTotalAmount;
                    return amount.ToCommaSeparatedString() + " coins";
                case CouponType.FreeSpins:
                    return "Free spins";
                case CouponType.MysteryGift:
                    return "Mystery gift";
                default:
                    return "Gift";
            }
        }

        /// <summary>
        /// The fields are filled before base.InitializeComponents runs, and OnInitialized uses them
        /// without null checks.
        /// </summary>
        protected override void InitializeComponents()
        {
            _nameText = _sceneObject.FindById<TTFSceneObject>(FastString.Make("NameText"));
            _giftText = _sceneObject.FindById<TextSceneObject>(FastString.Make("GiftText"));
            _userAva = _sceneObject.FindById<SceneObject>(FastString.Make("UserAva"));
            _collectBtn = _sceneObject.FindById<Button>(FastString.Make("CollectBtn"));
            _collectAndSendBtn = _sceneObject.FindById<Button>(FastString.Make("CollectAndSendBtn"));
            base.InitializeComponents();
        }
    }
}
