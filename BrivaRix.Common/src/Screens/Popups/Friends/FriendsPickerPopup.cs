/*
 * Shows a scrollable list of social-network friends, each with a checkbox, and closes with the
 * friends the user ticked. The caller passes the friends and texts through SetFriends before the
 * popup is shown. OnShow then builds the list in LoadFriends from those friends, with a loading
 * overlay in the list area until the list replaces it. OnInitialized reads the avatar size from
 * the item scene and wires the buttons. The select-all checkbox and the OK button both work on the
 * shared _friendsWithCheckboxes list. The result carries either Close or Selected with the chosen
 * friends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using BrivaRix.Common.Screens.Overlay;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.MVC;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using Slots.Common.Authentication.SocialNetwork;
using XLog;
using Size = Evtero.Size;

namespace BrivaRix.Common.Screens.Popups.Friends
{
    [SceneResource("Popups/Gift/sceneInviteFriends.object", ScreenConstructor.SharedCM)]
    public class FriendsPickerPopup : Popup<FriendsPickerPopupResult>
    {
        private readonly ScreenFactory _screenFactory;
        private TableView m_friendsUIList;
        /// <summary>
        /// One wrapper per friend from _friends, rebuilt on every show; m_model wraps this same
        /// list, so ticking items here is what the UI shows after Invalidate.
        /// </summary>
        private List<CheckboxItem<SocialNetworkFriend>> _friendsWithCheckboxes;
        private WrapSimpleListModel<CheckboxItem<SocialNetworkFriend>> m_model;
        private SocialNetworkFriend[] _friends;
        private bool _preselectAll;
        private bool _isInitialized = false;
        private FriendsPickerBinding _friendsBinding;
        /// <summary>
        /// Avatar size taken from the item scene in OnInitialized, 50×50 when it could not be read;
        /// exposed through ImageSize.
        /// </summary>
        private Size _imageSize;

        protected TextSceneObject _titleText;
        protected Button _okBtn;
        protected SceneObject _placeItem;
        protected TextSceneObject _chooseAllFriendsText;
        protected CheckBox _chooseAllFriends;
        protected Button _closeBtn;
        protected TextSceneObject _btnName;

        /// <summary>
        /// Chains to the content-manager constructor, which names the scene, and then keeps the
        /// factory used for the "no friends selected" popup.
        /// </summary>
        public FriendsPickerPopup(IContentManager popupContentManager, ScreenFactory screenFactory) : this(
            popupContentManager)
        {
            _screenFactory = screenFactory;
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            _titleText.Text = "SEND GIFTS TO FRIENDS";

            _soundManager.Subscribe(_okBtn);

            _okBtn.Clicked += OkBtnOnClicked;
            _chooseAllFriends.StateChanged += ChooseAllFriendsOnStateChanged;

            // This builder is created but not used further in this method.
            var newSceneBuilder = new SceneBuilder(Static.Game, ContentManager);
            var scene = ContentManager.Load<SceneResource>("scene.FriendsPicker.Item.object");
            if (scene != null)
            {
                // Scans the item scene for the object with Id "UserAva" and takes its TouchArea w
                // and h as the avatar size; the loop stops at the first match that has both keys.
                foreach (var resource in
                    scene.Objects)
                {
                    var properties = resource.Value.Properties;
                    if (properties.ContainsKey("Id") && properties["Id"].ToString() == "UserAva")
                    {
                        if (properties.ContainsKey("TouchArea"))
                        {
                            var touchArea = properties["TouchArea"] as Dictionary<string, object>;
                            if (touchArea != null && touchArea.ContainsKey("w") && touchArea.ContainsKey("h"))
                            {
                                // A value that does not parse leaves 0, so a TouchArea with w "64"
                                // and h "abc" gives a 64×0 size.
                                Int32.TryParse(touchArea["w"].ToString(), out var width);
                                Int32.TryParse(touchArea["h"].ToString(), out var height);
                                _imageSize = new Size(width, height);
                                break;
                            }
                        }
                    }
                }
            }

            // Covers a missing scene, a missing "UserAva" object or TouchArea, and a size equal to
            // Size.Empty.
            if (_imageSize.Equals(Size.Empty))
            {
                _imageSize = new Size(50, 50);
            }
        }

        private void ChooseAllFriendsOnStateChanged(bool flag)
        {
            // Ignores state changes until OnShow has built _friendsWithCheckboxes, including the
            // change SetFriends can cause by setting Down before the list exists.
            if (!_isInitialized)
                return;
            foreach (var friend in _friendsWithCheckboxes)
            {
                friend.IsChecked = flag;
            }

            // The items were changed in place, so the model is told to redraw; without this the
            // rows would keep their old checkmarks.
            m_model.Invalidate();
        }

        public override void OnShow()
        {
            // The flag stays false while LoadFriends builds the list, so the select-all handler
            // cannot run against a list that is half built or not built yet.
            _isInitialized = false;
            base.OnShow();
            LoadFriends();
            _isInitialized = true;
        }

        protected override void OnClosePopupCliked()
        {
            DoClose(new FriendsPickerPopupResult() {DialogResult = FriendsPickerResult.Close});
        }

        private async void OkBtnOnClicked()
        {
            // Null entries are skipped and only the Data of checked items is kept, in list order.
            var selectedFriends =
                _friendsWithCheckboxes.Where(x => x != null && x.IsChecked).Select(x => x.Data).ToList();
            if (selectedFriends.Count > 0)
            {
                DoClose(new FriendsPickerPopupResult()
                {
                    DialogResult = FriendsPickerResult.Selected,
                    SelectedFriends = selectedFriends
                });
            }
            else
            {
                // With nothing ticked the picker stays open; a generic modal explains why, and the
                // using block disposes that popup once the modal has been closed.
                var popup = await _screenFactory.GetGenericPopup();
                using (popup)
                {
                    popup.
                        WithTitle("No friends selected!").
                        WithText("Choose at least one friend.").
                        WithButtons("OK");

                    await ShowModal(popup, CancellationToken.None);
                }
            }
        }

        private async void LoadFriends()
        {
            // Reads the friends given to SetFriends, so SetFriends must come before the show; a
            // null array makes the Select below throw.
            var friends = _friends;
            LoadingOverlay loadingOverlay = null;
            try
            {
                var loadingOverlayFactory = GetService<ILoadingOverlayFactory>();
                loadingOverlay = loadingOverlayFactory.Create(OverlayPriority.Animation);
                // The loading overlay is centred in the list area, e.g. a 300×200 area puts it at
                // (150, 100).
                _placeItem.SetSingleChild(loadingOverlay.SceneObject, ComponentRemoveMode.Dispose,
                    new Vector2D(_placeItem.TouchableArea.Size.Width / 2,
                        _placeItem.TouchableArea.Size.Height / 2));

                _friendsWithCheckboxes =
                    new List<CheckboxItem<SocialNetworkFriend>>(friends.Select(x =>
                    {
                        // Every item starts in the same state, set by the preselectAll argument of
                        // SetFriends.
                        return new CheckboxItem<SocialNetworkFriend>(x) {IsChecked = _preselectAll};
                    }).ToList());

                m_model = new WrapSimpleListModel<CheckboxItem<SocialNetworkFriend>>(_friendsWithCheckboxes);
                _friendsBinding = new FriendsPickerBinding(Static.Game, ContentManager, _soundManager);
                // The binding and the list each take a reference here; both are released in
                // Dispose.
                _friendsBinding.AddReference();
                _friendsBinding.Model = m_model;
                _friendsBinding.IsLocked = false;
                _friendsBinding.IsVisible = true;
                m_friendsUIList = UIUtils.CreateList(_friendsBinding, _placeItem.TouchableArea.Size);
                // The overlay is detached before the list replaces it as the area's single child.
                loadingOverlay.SceneObject.RemoveFromParent();
                _placeItem.SetSingleChild(m_friendsUIList, ComponentRemoveMode.Dispose);
                m_friendsUIList.AddReference();
                UIUtils.CreateScrollBar(m_friendsUIList);
            }
            catch (HttpRequestException e)
            {
                this.Warn("Failed to load user scores data:\n" + e);
                if (loadingOverlay != null)
                {
                    // On a request failure the overlay is put back in the list area in place of a
                    // list.
                    _placeItem.SetSingleChild(loadingOverlay.SceneObject, ComponentRemoveMode.Dispose);
                }
            }
            finally
            {
                // Drops this method's reference to the overlay on every path; a null overlay is
                // passed when the factory step never ran.
                ReleaseReference(loadingOverlay);
            }
        }

        public Size ImageSize => _imageSize;

        /// <summary>
        /// Sets the data and texts for the next show. The select-all checkbox is set to
        /// preselectAll so it matches the initial item states.
        /// </summary>
        public void SetFriends(SocialNetworkFriend[] friends, string btnTitle, string title, bool preselectAll = false)
        {
            _friends = friends;
            _btnName.Text = btnTitle;
            _preselectAll = preselectAll;
            _chooseAllFriends.Down = preselectAll;
            _titleText.Text = title;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Both were created in LoadFriends, so a popup disposed before it was shown
                // has null fields, which are skipped.
                m_friendsUIList?.Release();
                _friendsBinding?.Release();
            }
        }

        /// <summary>
        /// Passes the scene file name to the base popup; the other constructor chains here.
        /// </summary>
        public FriendsPickerPopup(IContentManager contentManager) : base(contentManager, "sceneInviteFriends.object")
        {
        }

        protected override void InitializeComponents()
        {
            _titleText = _sceneObject.FindById<TextSceneObject>((FastString) "TitleText");
            _okBtn = _sceneObject.FindById<Button>((FastString) "OkBtn");
            _placeItem = _sceneObject.FindById<SceneObject>((FastString) "PlaceItem");
            _chooseAllFriendsText = _sceneObject.FindById<TextSceneObject>((FastString) "ChooseAllFriendsText");
            _chooseAllFriends = _sceneObject.FindById<CheckBox>((FastString) "ChooseAllFriends");
            _closeBtn = _sceneObject.FindById<Button>((FastString) "CloseBtn");
            // The button label is looked up inside the OK button, so _okBtn has to be found first.
            _btnName = _okBtn.FindById<TextSceneObject>((FastString) "BtnName");
            // All fields are filled before the base step runs.
            base.InitializeComponents();
        }
    }

    /// <summary>
    /// SelectedFriends is set only with DialogResult Selected and holds at least one friend; a
    /// Close result leaves it null.
    /// </summary>
    public class FriendsPickerPopupResult
    {
        public List<SocialNetworkFriend> SelectedFriends { get; set; }
        public FriendsPickerResult DialogResult { get; set; }
    }
}
