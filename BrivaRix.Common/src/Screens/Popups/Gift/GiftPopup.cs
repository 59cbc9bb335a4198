/*
 * Runs the gifts popup. It lists received gifts, switches between the collect and send tabs, and
 * turns its buttons into events for a controller to handle. UpdateGifts awaits a gift-loading task
 * and shows a loading overlay while needed. It then posts a collect state (normal, no gifts or
 * failed) and hands non-empty results to ShowCouponsList, which builds the model, binding and
 * scrolling table once and refreshes them on later calls. The shared _model then backs RemoveItem,
 * RegisterSentCouponTo, Repaint and PlayCoinsAnimation, so these need a list shown first. Many
 * visual changes are made by posting named events to the state machines of scene objects that
 * InitializeComponents finds by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens.Overlay;
using BrivaRix.Common.Screens.Popups.TotalRewardSocial;
using BrivaRix.Common.Stages.Lobby;
using BrivaRix.Common.Stages.Lobby.Gift;
using BrivaRix.Common.Utils;

using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using Slots.Common.Lobby.Model.Gifts;
using Slots.Common.Utils;
using Evtero.SceneV2.Widgets;
using ButtonState = Evtero.SceneV2.Widgets.AbstractButton.State;
using Evtero.MVC;
using Index = Evtero.MVC.Index;

namespace BrivaRix.Common.Screens.Popups.Gift
{
    [SceneResource("Popups/Gift/sceneGifts.object", ScreenConstructor.SharedCM)]
    public partial class GiftPopup : Popup<Unit>
    {
        /// <summary>
        /// Reused buffer for the latest gift results. It is cleared and refilled on every
        /// ShowCouponsList call, and the model is built from it.
        /// </summary>
        private readonly List<GiftData> _currentCoupons = new List<GiftData>();

        private TableView _giftList;
        /// <summary>
        /// The most recent load task passed to UpdateGifts. Its completion status decides whether
        /// the next load shows the loading overlay.
        /// </summary>
        private Task<List<GiftData>> _dataLoadTask;
        private SimpleListModel<GiftData> _model;

        private GiftsBinding _binding;
        /// <summary>
        /// Sprite taken out of slider.scene and used as the scroll bar image of the gift list. It
        /// is disposed in Dispose.
        /// </summary>
        private SpriteSceneObject _slider;

        /// <summary>
        /// Prepares the scroll bar sprite, registers button sounds and forwards every button click
        /// to the matching public event.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // The slider scene is built only to pull out its first sprite; the temporary root is
            // disposed when the using block ends.
            SceneResource resourceSlider = _contentManager.Load<SceneResource>("slider.scene");
            using (SceneObject root = _sceneBuilder.BuildSceneObject<SceneObject>("root", resourceSlider))
            {
                _slider = root
                    .FindByType<SpriteSceneObject>()
                    .First();
                // Detaching with KEEP takes the sprite out of the root without disposing it.
                // Without this, disposing the root at the end of the using block could also take
                // the sprite that _slider keeps.
                _slider.SceneParent.RemoveChild(_slider, ComponentRemoveMode.KEEP);
                _slider.Initialize();
            }

            // Buttons are given to the sound manager so it can handle their click sounds;
            // _closeBtn is not in this call.
            _soundManager.Subscribe(_inviteFriendsBtn, _sendGiftsBtn, _sendFreeCoinsBtn, _sendFreeSpinsBtn, _inviteFriendsBtn, _collectGiftsInsetBtn, _sendGiftsInsetBtn, _okBtn);

            // Both the main send button and the inset send button raise SendTabClicked. Free coins
            // map to CouponType.Free and free spins to CouponType.Granted.
            _sendGiftsBtn.Clicked += () => SendTabClicked.Invoke();
            _sendFreeCoinsBtn.Clicked += () => SendGiftClicked.Invoke(CouponType.Free);
            _sendFreeSpinsBtn.Clicked += () => SendGiftClicked.Invoke(CouponType.Granted);
            _inviteFriendsBtn.Clicked += () => InviteFriendsClicked.Invoke();
            _collectGiftsInsetBtn.Clicked += () => CollectTabClicked.Invoke();
            _sendGiftsInsetBtn.Clicked += () => SendTabClicked.Invoke();
            _okBtn.Clicked += () => JoinFriendsClicked.Invoke();            
        }
        #region UI methods

        /// <summary>
        /// Plays the coin burst at a height band that matches the gift's row on screen, then resets
        /// the animation. Rows that cannot be found or are scrolled out of view play nothing. It is
        /// async void, so callers cannot await it or catch its errors.
        /// </summary>
        public async void PlayCoinsAnimation(GiftData giftData)
        {           
            // A null index means the gift is no longer in the model, for example after RemoveItem.
            Index index = _model.GetIndexByData(giftData);
            if (index == null) return;
            
            // Subtracting the scroll offset turns the row's content position into a position
            // inside the visible list area.
            float y = _giftList.VisualRect(index).Y;
            y -= _giftList.ContentOffset.Y;

            // Rows above the top (negative y) or past the size height are off screen, so no
            // animation is posted.
            if (y < 0 || y > _giftList.Model.Size.Height)
            {           
                return;
            }
            
            var stateName = CoinsAnimationState.None;
            // The list slot is split into six equal bands, one per level0..level5 state. Example:
            // slot height 600 gives bands of 100, so y = 250 passes limits 100 and 200 and stops
            // at 300, giving i = 2 and state level2.
            var bandHeight = _placeItem.TouchableArea.Height / 6;
             double limit = 0f;
             // If y is at or beyond the sixth limit, no band matches and stateName stays None
             // ("default").
             for (var i=0; i< 6; ++i)
             {             
             limit += bandHeight;
             if(y < limit)
             {
                 stateName = CoinsAnimationState.GetState(i);                  
                 break;
             }
             }
            
            // Waits for the band state to be handled before posting "default", so the coins go
            // back to rest after each play.
            await _coinsAnimation.PostStateMachineEventAsync(stateName);
            _coinsAnimation.PostStateMachineEvent(CoinsAnimationState.None);
        }

        /// <summary>
        /// Marks every listed gift from senderId as no longer giftable back, then repaints the
        /// list. Requires the model to exist.
        /// </summary>
        public void RegisterSentCouponTo(string senderId)
        {
            foreach (GiftData gift in _model.Where(g => g.SenderId == senderId))
            {
                // Clears only the CanGiftBack flag and leaves other state bits such as CanCollect
                // unchanged; every gift from that sender is updated, not just the first.
                gift.State &= ~GiftState.CanGiftBack;
            }

            // The flag change lives only in the data objects, so the model is invalidated to
            // redraw the rows.
            Repaint();
        }

        /// <summary>
        /// The first call builds the model, binding and list in the list slot; later calls show
        /// the new gifts in them.
        /// </summary>
        private void ShowCouponsList(List<GiftData> coupons)
        {
            // The list is replaced, not appended to: the new results fully replace the previous
            // ones.
            _currentCoupons.Clear();
            _currentCoupons.AddRange(coupons);
            // The first call creates everything; _model then stays non-null for the rest of the
            // popup's life.
            if (_model == null)
            {
                _model = new SimpleListModel<GiftData>(_currentCoupons);
                _binding = new GiftsBinding(_contentManager);
                // The reference taken here on the binding, and the one on the list below, are
                // released in Dispose.
                _binding.AddReference();
                _binding.Model = _model;
                // A collect tap on a row is passed on through the popup's own CollectClicked
                // event, so listeners subscribe once on the popup.
                _binding.CollectClicked += (gift, state) => CollectClicked.Invoke(gift, state);
                _giftList = UIUtils.CreateList(_binding, _placeItem.TouchableArea.Size);
                _giftList.AddReference();
                // The scroll bar uses the sprite prepared in OnInitialized, so OnInitialized must
                // run before the first list is shown.
                UIUtils.CreateScrollBar(_giftList, _slider.Sprite);
            }
            else
            {
                // Later loads feed the refilled buffer to the existing model and reset the
                // binding, so the same table is reused.
                _model.Update(_currentCoupons);
                _binding.Reset();
            }
            // Replaces whatever the slot holds, such as the loading overlay, with the list. KEEP
            // keeps a replaced child alive rather than disposing it.
            _placeItem.SetSingleChild(_giftList, ComponentRemoveMode.KEEP);
        }

        /// <summary>
        /// Redraws the gift rows. It needs _model, so it only works after a list has been shown.
        /// </summary>
        public void Repaint()
        {
            _model.Invalidate(0);
        }

        /// <summary>
        /// Shows two error lines in the options area and switches it to the failed state.
        /// UpdateGifts calls this when the load returns null.
        /// </summary>
        public void DisplayError(string errorLine1, string errorLine2)
        {
            _line2.Text = errorLine1;
            _line3.Text = errorLine2;

            _options.PostStateMachineEvent(CollectState.Failed);
        }

        public void UpdateTipCounter()
        {
            // Counts only gifts with the CanCollect flag, so gifts already collected do not add to
            // the badge. With no model yet, the count is 0.
            int couponsCount = _model?.Count(gift => gift.State.HasFlag(GiftState.CanCollect)) ?? 0;
            _tipGifts.SetTipCount(_numberGifts, couponsCount);
        }

        /// <summary>
        /// Removes one gift's row after it is handled. It switches to the no-gifts view when the
        /// last row goes and keeps the badge count in step. An unknown gift changes nothing.
        /// </summary>
        public void RemoveItem(GiftData giftData)
        {
            Index index = _model.GetIndexByData(giftData);
            if (index == null)
            {
                return;
            }

            int row = index.Row;
            // The row is removed before the empty check, so removing the final gift makes
            // RowsCount 0 and posts NoGifts.
            _model.RemoveRow(row);
            _model.Invalidate(0);
            
            if (_model.RowsCount == 0)
            {
                _options.PostStateMachineEvent(CollectState.NoGifts);
            }

            // Recounting after removal lowers the badge. For example, 3 collectable gifts minus
            // one removed shows 2.
            UpdateTipCounter();
            _binding.Reset();
        }

        /// <summary>
        /// Each event starts with an empty handler, so Invoke calls can run with no subscribers.
        /// Dispose sets them all to null.
        /// </summary>
        public event Action<GiftData, GiftItem.GiftCollectState> CollectClicked = (a, b) => { };
        public event Action InviteFriendsClicked = () => { };
        public event Action JoinFriendsClicked = () => { };
        public event Action<CouponType> SendGiftClicked = (a) => { };
        public event Action SendTabClicked = () => { };
        public event Action CollectTabClicked = () => { };

        public void ToggleSendTab()
        {
            _page.PostStateMachineEvent(TabState.SendGifts);
        }

        /// <summary>
        /// true shows the choose-gift view (choose_gift); false shows the popup_gift view.
        /// </summary>
        public void SetSendTabView(bool chooseOrJoinFriends)
        {
            if (chooseOrJoinFriends) _switchSend.PostStateMachineEvent(SendTabState.Send);
            else _switchSend.PostStateMachineEvent(SendTabState.Popup);
        }
        public void ToggleCollectTab()
        {
            _page.PostStateMachineEvent(TabState.CollectGifts);
        }

        /// <summary>
        /// Loads and shows gifts from the given task and returns how many arrived. Both null and
        /// empty results return 0, but only null shows the error. Example: a first call receiving 3
        /// gifts posts normal, builds the list and returns 3.
        /// </summary>
        public async Task<int> UpdateGifts(Task<List<GiftData>> couponLoadingTask)
        {
            var overlay = Static.OverlayManager.CreateNew();
            // The overlay is shown only when no earlier load has finished successfully. On a
            // reload after a good load, the old list stays visible while the new task runs.
            if (_dataLoadTask == null || _dataLoadTask.Status != TaskStatus.RanToCompletion)
            {
                _options.PostStateMachineEvent(CollectState.Normal);
                // The overlay is centred in the list slot.
                _placeItem.SetSingleChild(overlay, ComponentRemoveMode.DISPOSE, _placeItem.TouchableArea.Size.GetMiddle());
            }

            // The task is stored before awaiting, so a call made while it is still running sees an
            // unfinished task and shows the overlay again.
            _dataLoadTask = couponLoadingTask;

            List<GiftData> result = await _dataLoadTask;

            // KEEP empties the slot without disposing the gift list, so ShowCouponsList can attach
            // it again. The overlay, also kept by this removal, is disposed explicitly on the next
            // line.
            _placeItem.RemoveAllChildren(ComponentRemoveMode.KEEP);
            overlay.Dispose();

            // Null from the task means the load failed, while an empty list means there are simply
            // no gifts; each gets a different collect state.
            if (result != null)
            {
                if (result.Any())
                {
                    _options.PostStateMachineEvent(CollectState.Normal);
                    ShowCouponsList(result);
                }
                else
                {
                    _options.PostStateMachineEvent(CollectState.NoGifts);
                }

                UpdateTipCounter();
            }
            else
            {
                DisplayError("Temporarily we are unable ", "to check your gifts availability.");
            }

            // Null results count as 0.
            return result?.Count ?? 0;
        }

        #endregion
        #region Extra controllers

        /// <summary>
        /// A null text posts the "default" label state. Otherwise the label state comes from
        /// currentStatus through TrsStatusToStateConverter.
        /// </summary>
        public void SetTrsMultiplier(TrsStatusType currentStatus, string text)
        {
            if(text == null)
            {
                _tRLabel.PostStateMachineEvent("default");
                return;
            }

            var stateName = TrsStatusToStateConverter.ToStateString(currentStatus);
            _tRLabel.PostStateMachineEvent(stateName);
        }

        #endregion

        #region State classes

        /// <summary>
        /// State names for the coin animation's six height levels plus "default".
        /// PlayCoinsAnimation picks one by band index.
        /// </summary>
        private static class CoinsAnimationState
        {
            /// <summary>
            /// Indexes 0..5 map to level0..level5, 6 maps to None, and any other index throws.
            /// PlayCoinsAnimation only passes 0..5.
            /// </summary>
            public static FastString GetState(int index)
            {
                switch(index)
                {
                    case 0:
                        return Low;
                    case 1:
                        return LowMiddle;
                    case 2:
                        return Middle;
                    case 3:
                        return HighMiddle;
                    case 4:
                        return High;
                    case 5:
                        return Highest;
                    case 6:
                        return None;
                    default:
                        throw new IndexOutOfRangeException();
                }
            }

            public static readonly FastString Low = FastString.Make("level0");
            public static readonly FastString LowMiddle = FastString.Make("level1");
            public static readonly FastString Middle = FastString.Make("level2");
            public static readonly FastString HighMiddle = FastString.Make("level3");
            public static readonly FastString High = FastString.Make("level4");
            public static readonly FastString Highest = FastString.Make("level5");
            public static readonly FastString None = FastString.Make("default");
        }

        /// <summary>
        /// Events for _page that choose the visible tab.
        /// </summary>
        private static class TabState
        {
            public static readonly FastString CollectGifts = FastString.Make("collect_tab");
            public static readonly FastString SendGifts = FastString.Make("send_tab");
        }

        /// <summary>
        /// Events for _switchSend that choose its send-tab view.
        /// </summary>
        private static class SendTabState
        {
            public static readonly FastString Popup = FastString.Make("popup_gift");
            public static readonly FastString Send = FastString.Make("choose_gift");
        }

        /// <summary>
        /// Events for _options that choose which collect view shows: normal, no_gifts or failed.
        /// </summary>
        private static class CollectState
        {
            public static readonly FastString NoGifts = FastString.Make("no_gifts");
            public static readonly FastString Normal = FastString.Make("normal");
            public static readonly FastString Failed = FastString.Make("failed");
        }

        #endregion

        #region Skip methods

        /// <summary>
        /// Binds the popup to the sceneGifts.object scene from the class attribute.
        /// </summary>
        public GiftPopup(IContentManager contentManager) : base(contentManager, "sceneGifts.object")
        {
        }

        /// <summary>
        /// These parameterless methods each post one fixed named event to a single scene object's
        /// state machine. Several repeat the names held in the state classes above, such as
        /// collect_tab and normal.
        /// </summary>
        public void Page_CollectTab()
        {
            this._page.StateMachine.PostEvent(new ParamEvent<FastString>("collect_tab"));
        }

        public void Page_SendTab()
        {
            this._page.StateMachine.PostEvent(new ParamEvent<FastString>("send_tab"));
        }

        public void SwitchSend_PopupGift()
        {
            this._switchSend.StateMachine.PostEvent(new ParamEvent<FastString>("popup_gift"));
        }

        public void SwitchSend_ChooseGift()
        {
            this._switchSend.StateMachine.PostEvent(new ParamEvent<FastString>("choose_gift"));
        }

        public void SwitchSendTipGifts_Little()
        {
            this._switchSendTipGifts.StateMachine.PostEvent(new ParamEvent<FastString>("little"));
        }

        public void SwitchSendTipGifts_Medium()
        {
            this._switchSendTipGifts.StateMachine.PostEvent(new ParamEvent<FastString>("medium"));
        }

        public void SwitchSendTipGifts_Hide()
        {
            this._switchSendTipGifts.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
        }

        public void SwitchSendTipGifts_Long()
        {
            this._switchSendTipGifts.StateMachine.PostEvent(new ParamEvent<FastString>("long"));
        }

        public void GiftsTitleGift_CollectTab()
        {
            this._giftsTitleGift.StateMachine.PostEvent(new ParamEvent<FastString>("collect_tab"));
        }

        public void GiftsTitleGift_SendTab()
        {
            this._giftsTitleGift.StateMachine.PostEvent(new ParamEvent<FastString>("send_tab"));
        }

        public void Options_Failed()
        {
            this._options.StateMachine.PostEvent(new ParamEvent<FastString>("failed"));
        }

        public void Options_NoGifts()
        {
            this._options.StateMachine.PostEvent(new ParamEvent<FastString>("no_gifts"));
        }

        public void Options_Normal()
        {
            this._options.StateMachine.PostEvent(new ParamEvent<FastString>("normal"));
        }

        public void CoinsAnimation_Default()
        {
            this._coinsAnimation.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
        }

        /// <summary>
        /// "universal" is reachable only through this method; CoinsAnimationState.GetState never
        /// returns it.
        /// </summary>
        public void CoinsAnimation_Universal()
        {
            this._coinsAnimation.StateMachine.PostEvent(new ParamEvent<FastString>("universal"));
        }

        public void CoinsAnimation_Level0()
        {
            this._coinsAnimation.StateMachine.PostEvent(new ParamEvent<FastString>("level0"));
        }

        public void CoinsAnimation_Level1()
        {
            this._coinsAnimation.StateMachine.PostEvent(new ParamEvent<FastString>("level1"));
        }

        public void CoinsAnimation_Level2()
        {
            this._coinsAnimation.StateMachine.PostEvent(new ParamEvent<FastString>("level2"));
        }

        public void CoinsAnimation_Level3()
        {
            this._coinsAnimation.StateMachine.PostEvent(new ParamEvent<FastString>("level3"));
        }

        public void CoinsAnimation_Level4()
        {
            this._coinsAnimation.StateMachine.PostEvent(new ParamEvent<FastString>("level4"));
        }

        public void CoinsAnimation_Level5()
        {
            this._coinsAnimation.StateMachine.PostEvent(new ParamEvent<FastString>("level5"));
        }

        public void Coin0_ShowCoin()
        {
            this._coin0.StateMachine.PostEvent(new ParamEvent<FastString>("show_coin"));
        }

        public void Coin0_HideCoin()
        {
            this._coin0.StateMachine.PostEvent(new ParamEvent<FastString>("hide_coin"));
        }

        public void Coin1_ShowCoin()
        {
            this._coin1.StateMachine.PostEvent(new ParamEvent<FastString>("show_coin"));
        }

        public void Coin1_HideCoin()
        {
            this._coin1.StateMachine.PostEvent(new ParamEvent<FastString>("hide_coin"));
        }

        public void Coin2_ShowCoin()
        {
            this._coin2.StateMachine.PostEvent(new ParamEvent<FastString>("show_coin"));
        }

        public void Coin2_HideCoin()
        {
            this._coin2.StateMachine.PostEvent(new ParamEvent<FastString>("hide_coin"));
        }

        public void Coin3_ShowCoin()
        {
            this._coin3.StateMachine.PostEvent(new ParamEvent<FastString>("show_coin"));
        }

        public void Coin3_HideCoin()
        {
            this._coin3.StateMachine.PostEvent(new ParamEvent<FastString>("hide_coin"));
        }

        public void Coin4_ShowCoin()
        {
            this._coin4.StateMachine.PostEvent(new ParamEvent<FastString>("show_coin"));
        }

        public void Coin4_HideCoin()
        {
            this._coin4.StateMachine.PostEvent(new ParamEvent<FastString>("hide_coin"));
        }

        public void Coin5_ShowCoin()
        {
            this._coin5.StateMachine.PostEvent(new ParamEvent<FastString>("show_coin"));
        }

        public void Coin5_HideCoin()
        {
            this._coin5.StateMachine.PostEvent(new ParamEvent<FastString>("hide_coin"));
        }

        public void Coin6_ShowCoin()
        {
            this._coin6.StateMachine.PostEvent(new ParamEvent<FastString>("show_coin"));
        }

        public void Coin6_HideCoin()
        {
            this._coin6.StateMachine.PostEvent(new ParamEvent<FastString>("hide_coin"));
        }

        public void Coin7_ShowCoin()
        {
            this._coin7.StateMachine.PostEvent(new ParamEvent<FastString>("show_coin"));
        }

        public void Coin7_HideCoin()
        {
            this._coin7.StateMachine.PostEvent(new ParamEvent<FastString>("hide_coin"));
        }

        public void Coin8_ShowCoin()
        {
            this._coin8.StateMachine.PostEvent(new ParamEvent<FastString>("show_coin"));
        }

        public void Coin8_HideCoin()
        {
            this._coin8.StateMachine.PostEvent(new ParamEvent<FastString>("hide_coin"));
        }

        public void Coin9_ShowCoin()
        {
            this._coin9.StateMachine.PostEvent(new ParamEvent<FastString>("show_coin"));
        }

        public void Coin9_HideCoin()
        {
            this._coin9.StateMachine.PostEvent(new ParamEvent<FastString>("hide_coin"));
        }

        public void Coin10_ShowCoin()
        {
            this._coin10.StateMachine.PostEvent(new ParamEvent<FastString>("show_coin"));
        }

        public void Coin10_HideCoin()
        {
            this._coin10.StateMachine.PostEvent(new ParamEvent<FastString>("hide_coin"));
        }

        public void TipGifts_Little()
        {
            this._tipGifts.StateMachine.PostEvent(new ParamEvent<FastString>("little"));
        }

        public void TipGifts_Medium()
        {
            this._tipGifts.StateMachine.PostEvent(new ParamEvent<FastString>("medium"));
        }

        public void TipGifts_Hide()
        {
            this._tipGifts.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
        }

        public void TipGifts_Long()
        {
            this._tipGifts.StateMachine.PostEvent(new ParamEvent<FastString>("long"));
        }

        public void TitleGift_CollectTab()
        {
            this._titleGift.StateMachine.PostEvent(new ParamEvent<FastString>("collect_tab"));
        }

        public void TitleGift_SendTab()
        {
            this._titleGift.StateMachine.PostEvent(new ParamEvent<FastString>("send_tab"));
        }

        public void TRLabel_Platinum()
        {
            this._tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>("platinum"));
        }

        public void TRLabel_Diamond()
        {
            this._tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>("diamond"));
        }

        public void TRLabel_Gold()
        {
            this._tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>("gold"));
        }

        public void TRLabel_Default()
        {
            this._tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
        }

        public void TRLabel_BlackDiamond()
        {
            this._tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>("black_diamond"));
        }

        public void TRLabel_RoyalDiamond()
        {
            this._tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>("royal_diamond"));
        }

        public void TRLabel_Silver()
        {
            this._tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>("silver"));
        }

        public void TRLabel_Bronze()
        {
            this._tRLabel.StateMachine.PostEvent(new ParamEvent<FastString>("bronze"));
        }

        /// <summary>
        /// Looks up each named child under its parent and stores it in a field. Parents are found
        /// first because later lookups search inside them. The same id, such as InfoText, TipGifts
        /// or NumberGifts, can therefore give different objects under different parents.
        /// </summary>
        protected override void InitializeComponents()
        {
            // Page, CloseBtn and their siblings are searched from the scene root, and most other
            // parts are found under Page.
            this._page = this._sceneObject.FindById<SceneObject>("Page");
            this._closeBtn = this._sceneObject.FindById<Button>("CloseBtn");
            this._switchSend = this._page.FindById<SceneObject>("SwitchSend");
            this._options = this._page.FindById<SceneObject>("Options");
            this._sendGiftsInsetBtn = this._page.FindById<Button>("SendGiftsInsetBtn");
            this._coinsAnimation = this._page.FindById<SceneObject>("CoinsAnimation");
            this._tipGifts = this._page.FindById<SceneObject>("TipGifts");
            this._infoText = this._page.FindById<TextSceneObject>("InfoText");
            this._tRLabel = this._page.FindById<SceneObject>("TRLabel");
            this._sendFreeSpinsBtn = this._switchSend.FindById<Button>("SendFreeSpinsBtn");
            this._okBtn = this._switchSend.FindById<Button>("OkBtn");
            this._sendFreeCoinsBtn = this._switchSend.FindById<Button>("SendFreeCoinsBtn");
            this._switchSendInfoText = this._switchSend.FindById<TextSceneObject>("InfoText");
            this._line1 = this._switchSend.FindById<TextSceneObject>("line1");
            this._line0 = this._switchSend.FindById<TextSceneObject>("line0");
            this._collectGiftsInsetBtn = this._switchSend.FindById<Button>("CollectGiftsInsetBtn");
            this._switchSendTipGifts = this._switchSend.FindById<SceneObject>("TipGifts");
            this._title2 = this._options.FindById<TextSceneObject>("Title2");
            this._optionsLine1 = this._options.FindById<TextSceneObject>("Line1"); 
            this._line4 = this._options.FindById<TextSceneObject>("Line4");
            this._optionsLine0 = this._options.FindById<TextSceneObject>("Line0");
            this._line3 = this._options.FindById<TextSceneObject>("Line3");
            this._inviteFriendsBtn = this._options.FindById<Button>("InviteFriendsBtn");
            this._line2 = this._options.FindById<TextSceneObject>("Line2");
            this._list = this._options.FindById<SceneObject>("List");
            this._sendGiftsBtn = this._options.FindById<Button>("SendGiftsBtn");
            this._coin0 = this._coinsAnimation.FindById<SceneObject>("coin0");
            this._coin1 = this._coinsAnimation.FindById<SceneObject>("coin1");
            this._coin2 = this._coinsAnimation.FindById<SceneObject>("coin2");
            this._coin3 = this._coinsAnimation.FindById<SceneObject>("coin3");
            this._coin4 = this._coinsAnimation.FindById<SceneObject>("coin4");
            this._coin5 = this._coinsAnimation.FindById<SceneObject>("coin5");
            this._coin6 = this._coinsAnimation.FindById<SceneObject>("coin6");
            this._coin7 = this._coinsAnimation.FindById<SceneObject>("coin7");
            this._coin8 = this._coinsAnimation.FindById<SceneObject>("coin8");
            this._coin9 = this._coinsAnimation.FindById<SceneObject>("coin9");
            this._coin10 = this._coinsAnimation.FindById<SceneObject>("coin10");
            this._coin11 = this._coinsAnimation.FindById<SceneObject>("coin11");
            this._gifts = this._tipGifts.FindById<SceneObject>("Gifts");
            this._switchSendTitle = this._switchSend.FindById<TextSceneObject>("Title");
            this._optionsTitle = this._options.FindById<TextSceneObject>("Title");
            // StatusText can match several objects under the label, so all matches are kept as a
            // collection.
            this._tRLabelStatusText = this._tRLabel.FindAllById<TextSceneObject>("StatusText");
            this._tipGiftsGifts = this._switchSendTipGifts.FindById<SceneObject>("Gifts");
            this._placeItem = this._list.FindById<SceneObject>("PlaceItem");
            this._numberGifts = this._gifts.FindById<TextSceneObject>("NumberGifts");
            this._titleGift = this._gifts.FindById<SceneObject>("TitleGift");
            this._sendFreeSpinsBtnBtnName = this._sendFreeSpinsBtn.FindById<TextSceneObject>("BtnName");
            this._okBtnBtnName = this._okBtn.FindById<TextSceneObject>("BtnName");
            this._sendFreeCoinsBtnBtnName = this._sendFreeCoinsBtn.FindById<TextSceneObject>("BtnName");
            this._inviteFriendsBtnBtnName = this._inviteFriendsBtn.FindById<TextSceneObject>("BtnName");
            this._sendGiftsBtnBtnName = this._sendGiftsBtn.FindById<TextSceneObject>("BtnName");
            this._giftsNumberGifts = this._tipGiftsGifts.FindById<TextSceneObject>("NumberGifts");
            this._giftsTitleGift = this._tipGiftsGifts.FindById<SceneObject>("TitleGift");
            // The base call runs only after every field is set.
            base.InitializeComponents();
        }
        /// <summary>
        /// Scene parts set in InitializeComponents. They are null until then, so OnInitialized and
        /// every UI method rely on that lookup having run.
        /// </summary>
        protected SceneObject _page;
        protected SceneObject _coinsAnimation;
        protected SceneObject _tipGifts;
        protected SceneObject _switchSend;
        protected SceneObject _options;
        protected SceneObject _tRLabel;
        protected SceneObject _tipGiftsGifts;
        protected SceneObject _placeItem;
        protected SceneObject _titleGift;
        protected Button _closeBtn;
        protected Button _inviteFriendsBtn;
        protected Button _collectGiftsInsetBtn;
        protected Button _sendGiftsBtn;
        protected Button _sendGiftsInsetBtn;
        protected Button _okBtn;
        protected Button _sendFreeCoinsBtn;
        protected Button _sendFreeSpinsBtn;
        protected TextSceneObject _infoText;
        protected TextSceneObject _switchSendInfoText;
        protected TextSceneObject _numberGifts;
        protected TextSceneObject _switchSendTitle;
        protected TextSceneObject _optionsTitle;
        protected TextSceneObject _sendFreeSpinsBtnBtnName;
        protected TextSceneObject _okBtnBtnName;
        protected TextSceneObject _sendFreeCoinsBtnBtnName;
        protected TextSceneObject _inviteFriendsBtnBtnName;
        protected TextSceneObject _sendGiftsBtnBtnName;
        protected TextSceneObject _giftsNumberGifts;
        protected SceneObject _giftsTitleGift;
        protected TextSceneObject _line1;
        protected TextSceneObject _title2;
        protected TextSceneObject _line4;
        protected TextSceneObject _line3;
        protected TextSceneObject _line2;
        protected TextSceneObject _line0;
        protected TextSceneObject _optionsLine1;
        protected TextSceneObject _optionsLine0;
        protected SceneObject _coin0;
        protected SceneObject _coin1;
        protected SceneObject _coin2;
        protected SceneObject _coin3;
        protected SceneObject _coin4;
        protected SceneObject _coin5;
        protected SceneObject _coin6;
        protected SceneObject _coin7;
        protected SceneObject _coin8;
        protected SceneObject _coin9;
        protected SceneObject _coin10;
        protected SceneObject _coin11;        
        protected SceneObject _list;      
        protected SceneObject _switchSendTipGifts;
        protected SceneObject _gifts;
        
        /// <summary>
        /// Every StatusText object found under _tRLabel.
        /// </summary>
        protected IReadOnlyCollection<TextSceneObject> _tRLabelStatusText;

        #endregion

        /// <summary>
        /// Frees what the popup created and drops event subscribers. The base dispose runs first,
        /// then the popup's own parts are freed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // The slider was detached from its scene in OnInitialized, so it is disposed here
                // directly.
                _slider.DisposeIfNotNull();
                _binding.Release();
                _giftList.Release();

                // Clearing the events drops subscriber references held by the popup. After this,
                // any Invoke call in a click handler would find null rather than the empty
                // default.
                CollectClicked = null;
                InviteFriendsClicked = null;
                JoinFriendsClicked = null;
                SendGiftClicked = null;
                SendTabClicked = null;
                CollectTabClicked = null;
            }
        }
    }
}
