/*
 * Shows a two-tab popup with a friends list and a leaderboard, each in its own area of the scene,
 * and forwards button actions to subscribers as events. OnInitialized builds a shared scroll-bar
 * sprite, wires the tab, invite and send buttons, and creates a first binding and list for each
 * tab. The owner then calls FillFriendsAsync and FillLeaderboardAsync with scoreboard entries.
 * Each of these puts a loading overlay in the area and then swaps it for a new list. Tabs and the
 * states of the areas are switched by posting named events to the scene's state machines, either
 * through the toggle methods or the event methods. Dispose clears the events and releases the
 * lists, bindings and sprite.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BrivaRix.Common.Screens.Overlay;
using BrivaRix.Common.Stages.Lobby.Friends;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.MVC;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using XLog;

namespace BrivaRix.Common.Screens.Popups.Friends
{
    [SceneResource("Popups/Gift/sceneFriends.object", ScreenConstructor.SharedCM)]
    public class FriendsPopup : Popup<Unit>
    {
        /// <summary>
        /// The friends list shown now; FillFriendsAsync replaces it, and InvalidateFriends and
        /// Dispose act on the current one.
        /// </summary>
        private TableView _friendsList;

        private TableView _leadersList;
        private LeadersBinding _leadersBinding;

        /// <summary>
        /// Raised with the row's entry when that row's send-coins button is clicked, after the
        /// click sound.
        /// </summary>
        public event Action<ScoreboardEntryData> SendFreeCoins;
        public event Action<ScoreboardEntryData> SendFreeSpins;
        public event Action InviteFriendsClicked;
        public event Action FriendsTabClicked;
        public event Action LeaderboardTabClicked;

        /// <summary>
        /// Sprite taken from "slider.scene" and used as the scroll-bar graphic for every list this
        /// popup makes.
        /// </summary>
        private SpriteSceneObject _slider;

        private FriendsBinding _friendsBinding;

        protected SceneObject _page;
        protected Button _closeBtn;
        protected Button _inviteFriendsBtn;
        protected SceneObject _options;
        protected SceneObject _optionsLeaderBoard;
        protected Button _friendsInsetBtn;
        protected Button _leaderBoardInsetBtn;
        protected TextSceneObject _btnName;
        protected TextSceneObject _line4;
        protected TextSceneObject _title2;
        protected TextSceneObject _title1;
        protected TextSceneObject _line3;
        protected TextSceneObject _title0;
        protected TextSceneObject _line2;
        protected SceneObject _placeItem;
        protected TextSceneObject _line0;
        protected SceneObject _listLeaderBoard;
        protected TextSceneObject _listLeaderBoardLine4;
        protected TextSceneObject _listLeaderBoardTitle2;
        protected TextSceneObject _listLeaderBoardLine3;
        protected TextSceneObject _listLeaderBoardLine2;
        protected SceneObject _listLeaderBoardPlaceItem;

        /// <summary>
        /// Event names for the Page state machine, used by the toggle methods; the Page_ methods
        /// post the same strings.
        /// </summary>
        private static class TabState
        {
            internal static readonly FastString Friends = FastString.Make("friends_tab");
            internal static readonly FastString LeaderBoard = FastString.Make("leader_board_tab");
        }

        /// <summary>
        /// Event names for the leaderboard area, with the same strings that the OptionsLeaderBoard_
        /// methods post.
        /// </summary>
        private static class LeaderboardStage
        {
            internal static readonly FastString Normal = FastString.Make("show");
            internal static readonly FastString Failed = FastString.Make("failed");
        }

        /// <summary>
        /// Event names for the friends area, with the same strings that the Options_ methods post.
        /// </summary>
        private static class FriendsState
        {
            internal static readonly FastString Normal = FastString.Make("normal");
            internal static readonly FastString Failed = FastString.Make("failed");
            internal static readonly FastString NoFriends = FastString.Make("no_friends");
        }

        public FriendsPopup(IContentManager contentManager) : base(contentManager, "sceneFriends.object")
        {
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            var baseScene = _contentManager.Load<SceneResource>("slider.scene");

            // Builds the slider scene's "root" only to take its first sprite; First throws if that
            // scene has none.
            using (var slider = _sceneBuilder.BuildSceneObject<SceneObject>(
                FastString
                    .Make(
                        "root"),
                baseScene))
            {
                _slider = slider.FindByType<SpriteSceneObject>().First();
                // The sprite is detached so it can outlive the temporary tree that the using block
                // disposes; _slider is disposed in Dispose.
                _slider.SceneParent.RemoveChild(_slider);
                _slider.Initialize();
            }

            _soundManager.Subscribe(_friendsInsetBtn);
            _soundManager.Subscribe(_leaderBoardInsetBtn);
            _soundManager.Subscribe(_inviteFriendsBtn);

            // Tab and invite clicks carry no data and only raise the matching event; the owner
            // decides what to do, e.g. call a toggle method.
            _friendsInsetBtn.Clicked += () => FriendsTabClicked.SafeInvoke();
            _leaderBoardInsetBtn.Clicked += () => LeaderboardTabClicked.SafeInvoke();
            _inviteFriendsBtn.Clicked += () => InviteFriendsClicked.SafeInvoke();

            _leadersBinding = new LeadersBinding(Static.Game, _contentManager);
            _leadersBinding.AddReference();

            // The first leaderboard list is sized to its area; FillLeaderboardAsync later sets new
            // lists into the same area.
            _leadersList = UIUtils.CreateList(_leadersBinding,
                _listLeaderBoardPlaceItem.TouchableArea.Size);
            _leadersList.AddReference();

            UIUtils.CreateScrollBar(_leadersList, _slider.Sprite);

            _friendsBinding = new FriendsBinding(Static.Game, _contentManager);
            _friendsBinding.AddReference();

            // Row buttons play the click sound and then raise the event with that row's entry.
            _friendsBinding.SendCoinsClick += (entry) =>
            {
                _soundManager.PlayButtonClick();
                SendFreeCoins.SafeInvoke(entry);
            };
            _friendsBinding.SendSpinsClick += (entry) =>
            {
                _soundManager.PlayButtonClick();
                SendFreeSpins.SafeInvoke(entry);
            };

            _friendsList = UIUtils.CreateList(_friendsBinding, _placeItem.TouchableArea.Size);
            _friendsList.AddReference();

            UIUtils.CreateScrollBar(_friendsList, _slider.Sprite);
        }

        /// <summary>
        /// true targets the friends area and false the leaderboard area; the overlay is centred
        /// there and replaces whatever the area held.
        /// </summary>
        public void SetWaitingCircle(bool friendsOrLeaderboard, LoadingOverlay overlay)
        {
            SceneObject sceneObject;
            if (friendsOrLeaderboard)
                sceneObject = _placeItem;
            else
                sceneObject = _listLeaderBoardPlaceItem;
            // This path uses SoftRemoveDispose for the replaced child, while the fill methods use
            // Dispose.
            sceneObject.SetSingleChild(overlay.SceneObject,
                ComponentRemoveMode.SoftRemoveDispose,
                new Vector2D(sceneObject.TouchableArea.Size.Width / 2, sceneObject.TouchableArea.Size.Height / 2));
        }

        /// <summary>
        /// async void with no await: it runs to completion synchronously. It builds a new binding
        /// and list each call instead of reusing _friendsBinding; the new list replaces
        /// _friendsList, which is released in Dispose.
        /// </summary>
        public async void FillFriendsAsync(ScoreboardEntryData[] scores)
        {
            LoadingOverlay loadingOverlay = null;
            try
            {
                var loadingOverlayFactory = GetService<ILoadingOverlayFactory>();
                loadingOverlay = loadingOverlayFactory.Create(OverlayPriority.Animation);
                // The overlay stands in for the list while the new list is built, centred as in
                // SetWaitingCircle.
                _placeItem.SetSingleChild(loadingOverlay.SceneObject,
                    ComponentRemoveMode.Dispose,
                    new Vector2D(_placeItem.TouchableArea.Size.Width / 2, _placeItem.TouchableArea.Size.Height / 2));

                var friendsBinding = new FriendsBinding(Static.Game, _contentManager);
                friendsBinding.AddReference();
                // Each call shows exactly the given scores; any earlier rows are not merged in.
                friendsBinding.Model = new SimpleListModel<ScoreboardEntryData>(scores);
                // These handlers match the ones set in OnInitialized, so the rows of the new list
                // raise the same events.
                friendsBinding.SendCoinsClick += (entry) => { _soundManager.PlayButtonClick(); SendFreeCoins.SafeInvoke(entry); };
                friendsBinding.SendSpinsClick += (entry) => { _soundManager.PlayButtonClick(); SendFreeSpins.SafeInvoke(entry); };

                var list = UIUtils.CreateList(friendsBinding,
                    _placeItem.TouchableArea.Size);
                // The overlay is detached before the list takes its place as the area's single
                // child.
                loadingOverlay.SceneObject.RemoveFromParent();
                _placeItem.SetSingleChild(list, ComponentRemoveMode.Dispose);
                list.AddReference();
                // The previous list is released only after the new one holds its own reference,
                // and then the field points at the new list.
                _friendsList.Release();
                _friendsList = list;

                UIUtils.CreateScrollBar(list, _slider.Sprite);
            }
            catch (HttpRequestException e)
            {
                this.Warn("Failed to load user scores data:\n" + e);
                if (loadingOverlay != null)
                {
                    // On failure the overlay goes back into the area and the area is moved to its
                    // "failed" state.
                    _placeItem.SetSingleChild(loadingOverlay.SceneObject, ComponentRemoveMode.Dispose);
                    _placeItem.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "failed"));
                }
            }
            finally
            {
                // Drops this method's reference to the overlay on every path, including when
                // creating it failed and it is still null.
                ReleaseReference(loadingOverlay);
            }
        }

        /// <summary>
        /// Unlike FillFriendsAsync this really awaits, so it can return to the caller before the
        /// new leaderboard list appears. It does not replace or release _leadersList.
        /// </summary>
        public async void FillLeaderboardAsync(ScoreboardEntryData[] scores)
        {
            LoadingOverlay loadingOverlay = null;
            try
            {
                var loadingOverlayFactory = GetService<ILoadingOverlayFactory>();
                loadingOverlay = loadingOverlayFactory.Create(OverlayPriority.Animation);
                _listLeaderBoardPlaceItem.SetSingleChild(loadingOverlay.SceneObject,
                    ComponentRemoveMode.Dispose,
                    new Vector2D(_listLeaderBoardPlaceItem.TouchableArea.Size.Width / 2,
                        _listLeaderBoardPlaceItem.TouchableArea.Size.Height / 2));
                // The scores are copied into an ObservableCollection as a task started with
                // Task.Factory.StartNew; the TaskCompletionSource hands that collection back to
                // the awaiting code.
                var tcs = new TaskCompletionSource<ObservableCollection<ScoreboardEntryData>>();

                Task.Factory.StartNew(() =>
                {
                    var collection = new ObservableCollection<ScoreboardEntryData>(scores);
                    tcs.SetResult(collection);
                });
                var collection = await tcs.Task;

                var leadersBinding = new LeadersBinding(Static.Game, _contentManager);
                leadersBinding.AddReference();
                leadersBinding.Model = new SimpleListModel<ScoreboardEntryData>(collection);

                var list = UIUtils.CreateList(leadersBinding,
                    _listLeaderBoardPlaceItem.TouchableArea.Size);
                loadingOverlay.SceneObject.RemoveFromParent();
                // The new list becomes the leaderboard area's single child, which removes the
                // overlay slot and whatever was there.
                _listLeaderBoardPlaceItem.SetSingleChild(list, ComponentRemoveMode.Dispose);
                list.AddReference();

                UIUtils.CreateScrollBar(list, _slider.Sprite);
            }
            catch (HttpRequestException e)
            {
                this.Warn("Failed to load user scores data:\n" + e);
                if (loadingOverlay != null)
                {
                    // On failure the overlay is restored and the leaderboard area goes to its
                    // "failed" state.
                    _listLeaderBoardPlaceItem.SetSingleChild(loadingOverlay.SceneObject, ComponentRemoveMode.Dispose);
                    _listLeaderBoardPlaceItem.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "failed"));
                }
            }
            finally
            {
                ReleaseReference(loadingOverlay);
            }
        }

        /// <summary>
        /// Switches the page to the leaderboard tab; the same event is posted by
        /// Page_LeaderBoardTab.
        /// </summary>
        public void ToggleLeaderboardTab()
        {
            _page.PostStateMachineEvent(TabState.LeaderBoard);
        }

        public void ToggleFriendsTab()
        {
            _page.PostStateMachineEvent(TabState.Friends);
        }

        public void InvalidateFriends()
        {
            // The cast yields null when the list's model is not a SimpleListModel, and then
            // nothing is invalidated. The list looked at is the one most recently shown by
            // FillFriendsAsync, or the one created in OnInitialized before any fill.
            var collection = _friendsList.DataModel as SimpleListModel<ScoreboardEntryData>;
            collection?.Invalidate();
        }

        /// <summary>
        /// The base disposal runs first. With disposing true, all event subscribers are dropped so
        /// the popup no longer holds their handlers. The references taken in OnInitialized and
        /// FillFriendsAsync are then given back.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                _slider.DisposeIfNotNull();
                SendFreeCoins = null;
                SendFreeSpins = null;
                InviteFriendsClicked = null;
                FriendsTabClicked = null;
                LeaderboardTabClicked = null;
                _leadersList.Release();
                _friendsList.Release();
                _friendsBinding.Release();
                _leadersBinding.Release();
            }
        }

        #region stateMachineEvents

        /// <summary>
        /// Posts the raw "friends_tab" event, the same value as TabState.Friends.
        /// </summary>
        public void Page_FriendsTab()
        {
            _page.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "friends_tab"));
        }

        public void Page_LeaderBoardTab()
        {
            _page.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "leader_board_tab"));
        }

        /// <summary>
        /// Puts the friends area into its "no_friends" state; Options_Failed and Options_Normal
        /// post "failed" and "normal" to the same machine.
        /// </summary>
        public void Options_NoFriends()
        {
            _options.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "no_friends"));
        }

        public void Options_Failed()
        {
            _options.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "failed"));
        }

        public void Options_Normal()
        {
            _options.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "normal"));
        }

        /// <summary>
        /// Leaderboard area state events; "show" and "failed" match LeaderboardStage.Normal and
        /// LeaderboardStage.Failed.
        /// </summary>
        public void OptionsLeaderBoard_Failed()
        {
            _optionsLeaderBoard.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "failed"));
        }

        public void OptionsLeaderBoard_Show()
        {
            _optionsLeaderBoard.StateMachine.PostEvent(new ParamEvent<FastString>((FastString) "show"));
        }

        #endregion

        /// <summary>
        /// Lookups follow the scene tree: CloseBtn and Page from the root, the tab controls under
        /// Page, the friends texts and area under Options, the leaderboard ones under
        /// ListLeaderBoard. Each parent must be found before its children.
        /// </summary>
        protected override void InitializeComponents()
        {
            _page = _sceneObject.FindById<SceneObject>((FastString) "Page");
            _closeBtn = _sceneObject.FindById<Button>((FastString) "CloseBtn");
            _inviteFriendsBtn = _page.FindById<Button>((FastString) "InviteFriendsBtn");
            _options = _page.FindById<SceneObject>((FastString) "Options");
            _optionsLeaderBoard = _page.FindById<SceneObject>((FastString) "OptionsLeaderBoard");
            _friendsInsetBtn = _page.FindById<Button>((FastString) "FriendsInsetBtn");
            _leaderBoardInsetBtn = _page.FindById<Button>((FastString) "LeaderBoardInsetBtn");
            _btnName = _inviteFriendsBtn.FindById<TextSceneObject>((FastString) "BtnName");
            _line4 = _options.FindById<TextSceneObject>((FastString) "Line4");
            _title2 = _options.FindById<TextSceneObject>((FastString) "Title2");
            _title1 = _options.FindById<TextSceneObject>((FastString) "Title1");
            _line3 = _options.FindById<TextSceneObject>((FastString) "Line3");
            _title0 = _options.FindById<TextSceneObject>((FastString) "Title0");
            _line2 = _options.FindById<TextSceneObject>((FastString) "Line2");
            _placeItem = _options.FindById<SceneObject>((FastString) "PlaceItem");
            _line0 = _options.FindById<TextSceneObject>((FastString) "Line0");
            _listLeaderBoard = _optionsLeaderBoard.FindById<SceneObject>((FastString) "ListLeaderBoard");
            _listLeaderBoardLine4 = _listLeaderBoard.FindById<TextSceneObject>((FastString) "Line4");
            _listLeaderBoardTitle2 = _listLeaderBoard.FindById<TextSceneObject>((FastString) "Title2");
            _listLeaderBoardLine3 = _listLeaderBoard.FindById<TextSceneObject>((FastString) "Line3");
            _listLeaderBoardLine2 = _listLeaderBoard.FindById<TextSceneObject>((FastString) "Line2");
            _listLeaderBoardPlaceItem = _listLeaderBoard.FindById<SceneObject>((FastString) "PlaceItem");
            // The base step runs only after all fields are set.
            base.InitializeComponents();
        }
    }
}
