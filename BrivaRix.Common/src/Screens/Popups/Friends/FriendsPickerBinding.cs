/*
 * Binds checkbox-wrapped social network friends to picker rows, loading each avatar from the
 * friend's URI at the binding's ImageSize. On each bind the binding-wide IsLocked and IsVisible
 * flags are copied onto each of the row's views, so a change to either flag reaches a row only
 * when that row next receives data. CheckboxItem pairs any value with a mutable checked flag.
 */
using System;
using BrivaRix.Common.Stages.Lobby.Friends;
using Evtero;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.MVC;
using Slots.Common;
using Slots.Common.Authentication.SocialNetwork;

namespace BrivaRix.Common.Screens.Popups.Friends
{
    public class FriendsPickerBinding : SimpleDataViewBindingWithWebImage<FriendsPickerItem, CheckboxItem<SocialNetworkFriend>>
    {
        private readonly IContentManager _contentManager;

        public FriendsPickerBinding(SlotsGame game, IContentManager contentManager)
            :base(game, 4, 2)
        {
            IsAsync = true;
            _contentManager = contentManager;
        }

        /// <summary>
        /// The rows subscribe their own checkboxes to the sound manager.
        /// </summary>
        public FriendsPickerBinding(SlotsGame game, IContentManager contentManager, SoundManager soundManager)
            : this(game, contentManager)
        {
        }

        /// <summary>
        /// While locked, the rows take no touches.
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// While not visible, the rows are hidden.
        /// </summary>
        public bool IsVisible { get; set; } = true;

        protected override void SetDataOverride(FriendsPickerItem friendItem, CheckboxItem<SocialNetworkFriend> friendModel, Evtero.MVC.Index idx)
        {
            // The web image is fetched by the row's index and handed to the row along with the
            // model and index.
            SpriteFrameSheet frameSheet = GetWebImage(idx);
            friendItem.SetData(friendModel, frameSheet, idx);
            // Applied after SetData, so these two settings are the last ones written to every view
            // of the row on this bind.
            foreach (var view in friendItem.Views)
            {
                view.IsTouchable = !IsLocked;
                view.Visible = IsVisible;
            }
        }

        protected override FriendsPickerItem CreateSceneItem()
        {
            return new FriendsPickerItem(_contentManager);
        }

        protected override string GetUri(CheckboxItem<SocialNetworkFriend> model)
        {
            return model.Data.GetAvatarUri(ImageSize);
        }
    }

    /// <summary>
    /// IsChecked starts false; the constructor sets only Data.
    /// </summary>
    public class CheckboxItem<T>
    {
        public CheckboxItem(T item)
        {
            Data = item;
        }

        public bool IsChecked { get; set; }
        public T Data { get; set; }
    }
}
