/*
 * Drives slot game 3 on top of VideoSlotPlugin and builds a Slot3. On a scatter it does one of
 * three things: requests a pick-scatter bonus result from the game service, shows a timed respin
 * background, or hands off to the base behaviour. A bonus result goes from OnStartScatter through
 * OnScatterResult to Slot3.ShowScatterResult, whose ScatterFinishedEvent opens a popup showing the
 * summed win. Closing that popup, by the back button or back navigation, goes through
 * RemovePopupScene, which finishes the stored scatter action and returns to Idle. m_scatter,
 * m_scatterResult, m_popupScene and _eventFilter carry the state shared across these steps.
 */
using Evtero;
using Evtero.Scene;
using Plugin.Common;
using Plugin.Common.VideoSlot;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using System;
using System.Collections.Generic;

namespace Plugin.VideoSlot
{
	public class VideoSlot3 : VideoSlotPlugin
	{
        /// <summary>
        /// Free-spins description that also records whether the current free spins are respins;
        /// GetFreeSpinsDescr fills the flag in.
        /// </summary>
        private class FreeSpinsDescr3 : FreeSpinsDescr
        {
            public bool respins;
        }

		private const int ICON_ID_SCATTER = 1;
        /// <summary>
        /// Bonus reply kept from OnScatterResult so ScatterFinished can sum its possible wins.
        /// </summary>
        private ScatterMiniGameMessage m_scatterResult;
        /// <summary>
        /// Scatter action waiting to be finished; set in OnStartScatter and finished in
        /// RemovePopupScene.
        /// </summary>
        private IScattterAction m_scatter;
        /// <summary>
        /// Win popup scene; null while no popup is shown, which OnNavigateBack and the back-button
        /// handler test before closing.
        /// </summary>
        private SceneObject m_popupScene;
        /// <summary>
        /// Filter that keeps input on the popup while it is open; RemovePopupScene removes and
        /// clears it.
        /// </summary>
        private Evtero.Events.IEventFilter _eventFilter;

	    public VideoSlot3(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession)
            : base(3, gameService, userSettings, gameSession,false)
	    {
           // Swaps in the subclass so the cast in GetFreeSpinsDescr can succeed.
           m_freeSpinsDescrReusable = new FreeSpinsDescr3();
	    }

		protected override Slot CreateSlot(SlotsGame game, Evtero.Content.IContentManager commonContentManager)
		{
			return new Slot3(game, commonContentManager);
		}
        /// <summary>
        /// Shows the respin and free-spins backgrounds and plays the welcome sound. After 2500 ms
        /// the action is finished on the game thread's synchronization context, and the respin
        /// background is hidden only if m_slot is still set.
        /// </summary>
        private void StartRespins(IScattterAction action)
        {
            ((Slot3)m_slot).RespinBg.Visible = true;
            m_slot.FreeSpinsBgVisibility(true);
            Utils.BuildDelayedAction( () =>
                {
                   if(m_slot!=null)
                       ((Slot3)m_slot).RespinBg.Visible = false;
                   action.Finish(); 
                }, 2500, m_game.Platform.GameThreadEnvironment.SynchronizationContext, null );
            m_soundManager.PlayStreamedSound("free_spins_welcome_screen", false);
        }

        /// <summary>
        /// When FreeSpin is left during random free spins, only the respin background is hidden and
        /// the base leave handling is skipped.
        /// </summary>
        protected override void OnLeaveState(VideoSlotPluginState videoSlotPluginState)
        {
            if (videoSlotPluginState == VideoSlotPluginState.FreeSpin 
                && m_spinResult.randomFreeSpins)
            {
                ((Slot3)m_slot).RespinBg.Visible = false;
                return;
            }

            base.OnLeaveState(videoSlotPluginState);
        }

        /// <summary>
        /// Respins show "?" instead of a count: giftFreeSpins 0 makes respins true, so the footer
        /// reads "?". In both cases the background is visible whenever count is above zero.
        /// </summary>
        protected override void UpdateFreeSpins()
        {
            var freeSpionsDescr = GetFreeSpinsDescr(m_spinResult);
            FreeSpinsDescr3 freeSpionsDescr3 = (freeSpionsDescr as FreeSpinsDescr3);
            if (freeSpionsDescr3!=null && freeSpionsDescr3.respins)
                m_footer.SetFreeSpinsCounter("?");
            else
            m_footer.SetFreeSpinsCounter(freeSpionsDescr.count.ToString());
            m_slot.FreeSpinsBgVisibility(freeSpionsDescr.count > 0);
        }

        public override void Pause(bool pause)
        {
            base.Pause(pause);
            // Forwards the pause state to the Slot3 as well when a slot exists.
            if (m_slot != null)
            {
                ((Slot3)m_slot).Pause(pause);
            }
        }

        public override void Destroy()
        {
            // A popup still open at teardown is detached and disposed before the base cleanup.
            if(m_popupScene!=null)
            {
                Scene.RemoveChild(m_popupScene);
                m_popupScene.Dispose();
            }            
            
            base.Destroy();
        }

        protected override void OnReelTouched(int index)
        {
            // Touching reel index 3 sets a cheat value for the next spin request instead of
            // running the base touch handling.
            if (index == 3)
                m_cheatOnNextSpin = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.JacksonWildNowhereToBeFound;
            else
                base.OnReelTouched(index);
        }

        /// <summary>
        /// A real scatter outside random free spins requests the pick-scatter bonus, random free
        /// spins start respins, and anything else goes to the base. The request repeats while it
        /// fails until CancellationToken cancels; cancellation is caught and nothing further
        /// happens for this scatter.
        /// </summary>
        protected async override void OnStartScatter(IScattterAction action)
        {
            ((Slot3)m_slot).OnStartScatter();
            var spinResult = m_spinResult;           
            if (!spinResult.randomFreeSpins && spinResult.scatter)
            {
                // Stored so RemovePopupScene can finish it once the popup closes.
                m_scatter = action;
                if (m_scatter.Line != null)
                {
                    m_scatter.Line.SetDrawMode(WinLine.DrawMode.Videos);
                }

                var betManager = GameFeatureManager;
                try
                {
                     var res = await _requestFacade.CallAndRepeatWhileFails(()=>
                     _gameService.BonusActionAsync<ScatterMiniGameMessage>(
                        0,
                        betManager.LinesCount,
                        betManager.BetId,
                        betManager.FeatureValue,
                        GameId,
                        m_subGameId,
                        Slots.Common.Plugin.Model.BonusAction.PickScatter,
                        Slots.Common.Network.ApiRequests.ApiRequest.Cheat.None),
                         CancellationToken);
                     OnScatterResult(res, action);                                      
                }
                catch (OperationCanceledException)
                {
                }
            }
            else if (m_spinResult.randomFreeSpins)
            {                
                StartRespins(action);
            }
            else 
            {
                base.OnStartScatter(action);
            }
        }
        private void OnScatterResult(ScatterMiniGameMessage response, IScattterAction action)
        {
            var spinResult = m_spinResult;
            var scatterResult = response;
            // Without win lines the plugin goes straight back to Idle, and the slot never shows
            // the result, so ScatterFinished and the popup do not run.
            if (spinResult.winLines == null)
            {
                SwitchToStatePending(VideoSlotPluginState.Idle);
                return;
            }

            m_scatterResult = scatterResult;

            Slot3 slot = (Slot3)m_slot;
            // Subscribed before the show call; ScatterFinished unsubscribes itself so handlers do
            // not pile up across scatters.
            slot.ScatterFinishedEvent += ScatterFinished;
            slot.ShowScatterResult(scatterResult, spinResult, action);
        }

        /// <summary>
        /// Runs when Slot3 finishes showing the scatter result: builds and centers the popup scene,
        /// reports the summed win, and wires the back button.
        /// </summary>
        private void ScatterFinished()
        {
            if (IsDisposed)
                return;
            ((Slot3)m_slot).ScatterFinishedEvent -= ScatterFinished;
            m_popupScene = new Evtero.Scene.SceneBuilder().BuildScene(m_game, m_contentManager,
                m_contentManager.Load<Evtero.Scene.Resource.SceneResource>("slot/scatter/scene.object"));
            Utils.CenterScene(m_popupScene, m_game);
            Utils.FixSlotCoordinateSystemPosition(m_popupScene);

            // Total win is the sum of all possible wins, e.g. 100, 250 and 50 give 400, shown as
            // "$" followed by the comma-separated number.
            long totalWin = 0;
            foreach (var pw in m_scatterResult.possibleWins)
            {
                totalWin += pw;
            }
            FirePointsChanged(totalWin);

            m_popupScene.FindById<TextSceneObject>("won.text").TextLineRenderer.Text = "$" + StringFormater.StringSeparatedByCommaFromNumber(totalWin);

            var btnBack = m_popupScene.FindById<Evtero.Scene.Widgets.Button>("back.button");
            var btnCheck = m_popupScene.FindById<Evtero.Scene.Widgets.CheckBox>("share.checkbox");
            // The share checkbox starts checked according to the sharing setting and is visible
            // only while sharing is active.
            btnCheck.Down = _socialService.IsSharingEnabled();
            Utils.SetVisibility(btnCheck, _socialService.IsSharingActive);
            btnBack.Up += (b, t1, t2) =>
            {
                // Marshaled to the game thread; the null check ignores a press after the popup has
                // already been removed, for example by back navigation.
                m_game.MarshalAsync(() =>
                {
                    if (m_popupScene == null)
                        return;
                    RemovePopupScene();
                    // Reports the share choice, sub-game and total win after the popup is gone.
                    FireScatterPopupClosed(new ScatterEventArgs(btnCheck.Down, SubGameId, totalWin, 1));
                });
            };

            // Dims the scene behind, installs the input filter, then attaches the popup on top.
            DimScene(m_popupScene);
            _eventFilter = new PopupEventFilter(m_popupScene);
            m_scene.EventFilters.Add(_eventFilter);
            Scene.AddChild(m_popupScene);
        }

        /// <summary>
        /// Undoes ScatterFinished. It drops the input filter, restores full line drawing unless
        /// free spins remain, finishes the stored scatter action, removes the dim and disposes the
        /// popup, then queues Idle and disposes the slot's scatter sound manager. It uses
        /// m_popupScene and m_scatter without null checks, so both callers test m_popupScene first.
        /// </summary>
        private void RemovePopupScene()
        {
            if (IsDisposed)
                return;

            if (_eventFilter != null)
            {
                m_scene.EventFilters.Remove(_eventFilter);
                _eventFilter = null;
            }

            if (m_scatter.Line != null && m_spinResult.freeSpins <= 0)
                m_scatter.Line.SetDrawMode(WinLine.DrawMode.All);
            m_scatter.Finish();
            RemoveDimSprite();
            Scene.RemoveChild(m_popupScene);
            m_popupScene.Dispose();
            m_popupScene = null;
            SwitchToStatePending(VideoSlotPluginState.Idle);
            ((Slot3)m_slot).DisposeScatterSoundManager();
        }

        public override bool OnNavigateBack()
        {
            // Back navigation closes an open popup and reports the event as handled instead of
            // passing it on.
            if (m_popupScene != null)
            {
                RemovePopupScene();
                return true;
            }

            return base.OnNavigateBack();
        }

        protected override FreeSpinsDescr GetFreeSpinsDescr(SpinResult spinResult)
        {
            // Respins means the spin result has no gift free spins. The cast succeeds only when
            // the base returns a FreeSpinsDescr3; the constructor stores one in
            // m_freeSpinsDescrReusable.
            var fsdescr3 = (FreeSpinsDescr3)base.GetFreeSpinsDescr(spinResult);
            fsdescr3.respins = spinResult.giftFreeSpins == 0;
            return fsdescr3;
        }
	}
}
