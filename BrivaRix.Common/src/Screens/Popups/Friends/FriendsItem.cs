/*
 * Shows one friend's scoreboard entry as a scene-loaded row: name, level, place badge, avatar
 * sprite and two gift buttons. InitializeComponents finds the child objects by id before calling
 * the base, and OnInitialized uses those fields to wire the button clicks, attach the avatar
 * sprite under _userAva and set the button captions. SetData then drives the button and place
 * state machines from the entry's gift status and place and swaps in the avatar frame sheet.
 * Clicks are re-raised with the row itself as the argument, and the public helper methods post
 * single named events to let callers set one visual state directly.
 */
using System;
using BrivaRix.Common.Stages.Lobby.Friends;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace BrivaRix.Common.Screens.Popups.Friends
{
    [SceneResource("Popups/Gift/scene.Friends.Friends.Item.object", ScreenConstructor.SharedCM)]
    public class FriendsItem : ScrollSceneItem, IWebImageInfoProvider
    {
        /// <summary>
        /// Cached event names for the _place state machine, made once rather than on each SetData
        /// call.
        /// </summary>
        private static class PlaceState
        {
            public static readonly FastString First = FastString.Make("first");
            public static readonly FastString Second = FastString.Make("second");
            public static readonly FastString Third = FastString.Make("third");
            public static readonly FastString Other = FastString.Make("other");
        }

        private static class ButtonState
        {
            /// <summary>
            /// The constant names differ from the posted strings: Hidden posts "hide" and Normal
            /// posts "up".
            /// </summary>
            public static readonly FastString Hidden = FastString.Make("hide");
            public static readonly FastString Sent = FastString.Make("sent");
            public static readonly FastString Normal = FastString.Make("up");
        }

        public event Action<FriendsItem> SendCoinsClick = a => { };
        public event Action<FriendsItem> SendSpinsClick = a => { };

        /// <summary>
        /// Created in OnInitialized as a child of _userAva; SetData assigns its frame sheet, so
        /// SetData needs OnInitialized to have run first.
        /// </summary>
        private SpriteSceneObject _spriteSceneObject;

        #region Components
        protected TTFSceneObject _nameText;
        protected SceneObject _userAva;
        protected Button _freeCoinsBtn;
        protected Button _freeSpinsBtn;
        protected TextSceneObject _levelText;
        protected SceneObject _place;
        protected TextSceneObject _placeText;
        protected TextSceneObject _freeCoinsBtnMsgText;
        protected TextSceneObject _freeSpinsBtnMsgText;
        #endregion 

        /// <summary>
        /// Uses the avatar model's size unless that size is zero, then falls back to the touchable
        /// area; for example, a zero model size with a 120 by 120 touchable area yields 120 by 120.
        /// </summary>
        public Size ImageSize { get
        {
            return _userAva.Model.Size.IsZero
                 ? new Size(_userAva.TouchableArea.Width, _userAva.TouchableArea.Height)
                 : _userAva.Model.Size;
        } }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            _freeCoinsBtn.Clicked += FreeCoinsBtnOnClicked;
            _freeSpinsBtn.Clicked += FreeSpinsBtnOnClicked;

            _spriteSceneObject = new SpriteSceneObject(Static.Game, ContentManager);
            // The sprite takes the avatar's touchable area as its size, so the image fills the
            // avatar slot.
            _spriteSceneObject.Model.Size = _userAva.TouchableArea.Size;
            _spriteSceneObject.Sprite.DimensionSource = DimensionSource.Max;
            _userAva.AddChild(_spriteSceneObject);

            _freeCoinsBtnMsgText.Text = "Free coins were sent";
            _freeSpinsBtnMsgText.Text = "Free spins were sent";
            SoundManager.Subscribe(_freeCoinsBtn);
            SoundManager.Subscribe(_freeSpinsBtn);
        }

        private void FreeSpinsBtnOnClicked()
        {
            SendSpinsClick(this);
        }

        private void FreeCoinsBtnOnClicked()
        {
            SendCoinsClick(this);
        }

        public void SetData(ScoreboardEntryData score, SpriteFrameSheet spriteFrameSheet)
        {
            // Only None leaves the buttons touchable; in each sent state both buttons stop taking
            // touches, the sent one shows "sent" and the other is hidden, and SentGiftEarlier
            // hides both.
            switch (score.GiftStatus)
            {
                case ScoreboardEntryData.GiftState.None:
                    _freeCoinsBtn.IsTouchable = true;
                    _freeSpinsBtn.IsTouchable = true;
                    _freeCoinsBtn.PostStateMachineEvent(ButtonState.Normal);
                    _freeSpinsBtn.PostStateMachineEvent(ButtonState.Normal);
                    break;
                case ScoreboardEntryData.GiftState.SentCoins:
                    _freeCoinsBtn.IsTouchable = false;
                    _freeSpinsBtn.IsTouchable = false;
                    _freeSpinsBtn.PostStateMachineEvent(ButtonState.Hidden);
                    _freeCoinsBtn.PostStateMachineEvent(ButtonState.Sent);
                    break;
                case ScoreboardEntryData.GiftState.SentSpins:
                    _freeCoinsBtn.IsTouchable = false;
                    _freeSpinsBtn.IsTouchable = false;
                    _freeSpinsBtn.PostStateMachineEvent(ButtonState.Sent);
                    _freeCoinsBtn.PostStateMachineEvent(ButtonState.Hidden);
                    break;
                case ScoreboardEntryData.GiftState.SentGiftEarlier:
                    _freeCoinsBtn.IsTouchable = false;
                    _freeSpinsBtn.IsTouchable = false;
                    _freeSpinsBtn.PostStateMachineEvent(ButtonState.Hidden);
                    _freeCoinsBtn.PostStateMachineEvent(ButtonState.Hidden);
                    break;
                default:
                    // An unknown status throws before the name, level, avatar and place are
                    // updated, so the row keeps its previous values for those.
                    throw new NotSupportedException();
            }

            _nameText.SetTrimmedText(score.Name);
            // A level of 12 gives "Level 12".
            _levelText.Text = "Level " + score.Level;

            _spriteSceneObject.Sprite.SpriteFrameSheet = spriteFrameSheet;

            // Places 1 to 3 have their own badge states; any other value, including 0 or a
            // negative number, uses "other" and prints the number, so place 7 shows "7".
            // _placeText is written only in that branch.
            switch (score.Place)
            {
                case 1:
                    _place.PostStateMachineEvent(PlaceState.First);
                    break;
                case 2:
                    _place.PostStateMachineEvent(PlaceState.Second);
                    break;
                case 3:
                    _place.PostStateMachineEvent(PlaceState.Third);
                    break;
                default:
                    _place.PostStateMachineEvent(PlaceState.Other);
                    _placeText.Text = score.Place.ToString();
                    break;
            }
        }

        public FriendsItem(IContentManager contentManager)
            : base(contentManager, "scene.Friends.Friends.Item.object")
        {
        }

        /// <summary>
        /// These helpers post the same event names as the cached constants, but they build a new
        /// FastString on each call; the avatar's placeholder and systemholder states are reachable
        /// only through them.
        /// </summary>
        public void UserAva_Placeholder()
        {
            _userAva.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("placeholder")));
        }

        public void UserAva_Systemholder()
        {
            _userAva.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("systemholder")));
        }

        public void FreeCoinsBtn_Hide()
        {
            _freeCoinsBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("hide")));
        }

        public void FreeCoinsBtn_Up()
        {
            _freeCoinsBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up")));
        }

        public void FreeCoinsBtn_Sent()
        {
            _freeCoinsBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("sent")));
        }

        public void FreeSpinsBtn_Hide()
        {
            _freeSpinsBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("hide")));
        }

        public void FreeSpinsBtn_Up()
        {
            _freeSpinsBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up")));
        }

        public void FreeSpinsBtn_Sent()
        {
            _freeSpinsBtn.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("sent")));
        }

        public void Place_Second()
        {
            _place.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("second")));
        }

        public void Place_Other()
        {
            _place.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("other")));
        }

        public void Place_Third()
        {
            _place.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("third")));
        }

        public void Place_First()
        {
            _place.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("first")));
        }

        /// <summary>
        /// PlaceText is looked up inside _place, and each MsgText inside its own button, so the two
        /// buttons' identically named children resolve to separate objects.
        /// </summary>
        protected override void InitializeComponents()
        {
            _nameText = _sceneObject.FindById<TTFSceneObject>(FastString.Make("NameText"));
            _userAva = _sceneObject.FindById<SceneObject>(FastString.Make("UserAva"));
            _freeCoinsBtn = _sceneObject.FindById<Button>(FastString.Make("FreeCoinsBtn"));
            _freeSpinsBtn = _sceneObject.FindById<Button>(FastString.Make("FreeSpinsBtn"));
            _levelText = _sceneObject.FindById<TextSceneObject>(FastString.Make("LevelText"));
            _place = _sceneObject.FindById<SceneObject>(FastString.Make("Place"));
            _placeText = _place.FindById<TextSceneObject>(FastString.Make("PlaceText"));
            _freeCoinsBtnMsgText = _freeCoinsBtn.FindById<TextSceneObject>(FastString.Make("MsgText"));
            _freeSpinsBtnMsgText = _freeSpinsBtn.FindById<TextSceneObject>(FastString.Make("MsgText"));
            // Runs after the lookups, and OnInitialized relies on these fields being filled.
            base.InitializeComponents();
        }
    }
}
