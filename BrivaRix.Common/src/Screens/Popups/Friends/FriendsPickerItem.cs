/*
 * A single row of the friend picker that shows a friend's first name, avatar, a checkbox and a
 * striped background. SetData keeps the bound CheckboxItem and copies its name, avatar sheet and
 * checked flag onto the row's widgets. It then picks the background state from the row's grid
 * position. The checkbox handler set up in OnInitialized writes changes back into that stored
 * model, so the selection stays with the data. The other public methods post single named events
 * to the avatar, checkbox or background state machines.
 */
using System;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.MVC;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Screens.Popups.Friends
{
    [SceneResource("Popups/Gift/scene.FriendsPicker.Item.object", ScreenConstructor.SharedCM)]
    public class FriendsPickerItem : ScrollSceneItem, IWebImageInfoProvider
    {
        /// <summary>
        /// Null until the first SetData, and the checkbox handler dereferences it, so a row must be
        /// bound before its checkbox can change.
        /// </summary>
        private CheckboxItem<SocialNetworkFriend> _friendModel;
        private SpriteSceneObject _spriteSceneObject;

        #region Components
        protected TTFSceneObject _nameText;
        protected CheckBox _chooseFriend;
        protected SceneObject _bg;
        protected SceneObject _userAva;

        #endregion

        /// <summary>
        /// For example, a zero model size with an 80 by 80 touch area yields 80 by 80, so the
        /// avatar URI is never built for a zero size.
        /// </summary>
        public Size ImageSize {get{ return _userAva.Model.Size.IsZero 
            ? new Size(_userAva.TouchableArea.Width, _userAva.TouchableArea.Height) 
            :  _userAva.Model.Size; }}

        /// <summary>
        /// The checkbox handler writes into whichever model was bound last, so checking a recycled
        /// row changes the friend now shown.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            _chooseFriend.StateChanged += flag =>
            {
                _friendModel.IsChecked = flag;
            };

            _spriteSceneObject = new SpriteSceneObject(Static.Game, ContentManager);
            // Sized to the avatar's touch area, so a loaded image fills the placeholder.
            _spriteSceneObject.Model.Size = _userAva.TouchableArea.Size;
            _spriteSceneObject.Sprite.DimensionSource = DimensionSource.Max;
            // This sprite is initialized before being attached.
            _spriteSceneObject.Initialize();
            _userAva.AddChild(_spriteSceneObject);

            SoundManager.Subscribe(_chooseFriend);
        }

        /// <summary>
        /// Sets the checkbox from the model each time, since the reused row still shows the
        /// previous friend's check.
        /// </summary>
        public void SetData(CheckboxItem<SocialNetworkFriend> friendModel, SpriteFrameSheet spriteFrameSheet, Evtero.MVC.Index idx)
        {
            _friendModel = friendModel;
            _nameText.SetTrimmedText(friendModel.Data.GetFistName());

            // A null sheet while the web image is still loading leaves the placeholder showing.
            _spriteSceneObject.Sprite.SpriteFrameSheet = spriteFrameSheet;
            _chooseFriend.Down = friendModel.IsChecked;

            // Odd rows are transparent; even rows use left or right backgrounds by column, which
            // gives the alternating stripes.
            if (idx.Row%2 != 0)
            {
                _bg.PostStateMachineEvent("transparent");
            }
            else
            {
                // For example, row 1 is transparent, row 2 column 0 is left and row 0 column 1 is
                // right.
                _bg.PostStateMachineEvent(idx.Column > 0 ? "right" : "left");
            }
        }

        public FriendsPickerItem(IContentManager contentManager) 
            : base(contentManager, "scene.FriendsPicker.Item.object")
        {
        }

        /// <summary>
        /// Each of these methods posts one event name, which must match a state in the scene's
        /// state machine.
        /// </summary>
        public void ChooseFriend_Hide()
        {
            _chooseFriend.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("hide")));
        }

        public void ChooseFriend_Up()
        {
            _chooseFriend.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("up")));
        }

        public void Bg_Right()
        {
            _bg.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("right")));
        }

        public void Bg_Transparent()
        {
            _bg.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("transparent")));
        }

        public void Bg_Left()
        {
            _bg.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("left")));
        }

        public void UserAva_Placeholder()
        {
            _userAva.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("placeholder")));
        }

        public void UserAva_Systemholder()
        {
            _userAva.StateMachine.PostEvent(new ParamEvent<FastString>(FastString.Make("systemholder")));
        }

        protected override void InitializeComponents()
        {
            // These ids must match the ones in the scene resource, or the later calls on these
            // fields fail.
            _nameText = _sceneObject.FindById<TTFSceneObject>(FastString.Make("NameText"));
            _chooseFriend = _sceneObject.FindById<CheckBox>(FastString.Make("ChooseFriend"));
            _bg = _sceneObject.FindById<SceneObject>(FastString.Make("Bg"));
            _userAva = _sceneObject.FindById<SceneObject>(FastString.Make("UserAva"));
            base.InitializeComponents();
        }
    }
}
