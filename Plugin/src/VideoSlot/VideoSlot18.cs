/*
 * Runs a slot variant whose free spins open with a popup in which the player picks one of three
 * items, and the server answers with a free spins count and multiplier for each item.
 * OnFreeSpinsStarted or OnFreeSpin loads the popup scene on a background task and posts it back to
 * the game thread, where AddFreeSpinsScene wires its parts. A touch on an item sends the pick to
 * the server, the reply is animated, and ProceedToFreeSpins lets the base class start spinning; a
 * recovery pass skips the pick and uses the last stored choice. While the popup is pending,
 * m_awaitingFreeSpinsIntro holds back spins and free spin text updates. m_isFreeSpinsSceneValid
 * marks the popup's cached parts as usable for the per-spin win flip and the final summary, which
 * closes through RemoveFreeSpinsScene.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using Evtero.States;
using Plugin.Common;
using Plugin.Common.VideoSlot;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace Plugin.VideoSlot
{
    public class VideoSlot18 : VideoSlotPlugin
    {
        // Constants
        private const int FREESPINS_ITEMS_COUNT = 3;

        // Present-state data
        private bool m_awaitingFreeSpinsIntro;
        /// <summary>
        /// Set by the first pick and cleared only in OnFreeSpinsFinished, so a second pick in the
        /// same round is ignored.
        /// </summary>
        private bool m_madeFreeSpinsSelection;
        /// <summary>
        /// True from the end of AddFreeSpinsScene until RemoveFreeSpinsScene; delayed callbacks
        /// check it before touching the cached popup objects.
        /// </summary>
        private bool m_isFreeSpinsSceneValid;
        /// <summary>
        /// Draw order the contests object had before it was lifted above the popup, restored when
        /// the popup is removed.
        /// </summary>
        private int m_contestsDrawOrder;

        // Freespins combos data
        private IContentManager m_freeSpinsContentManager;
        /// <summary>
        /// Popup parts cached by AddFreeSpinsScene and set back to null by RemoveFreeSpinsScene;
        /// they are null while no popup is shown.
        /// </summary>
        private SceneObject m_freeSpinsScene;
        private StateMachine m_freeSpinsStateMachine;
        private SceneObject m_freeSpinsInfoPanel;
        private TextSceneObject m_freeSpinsBalance;
        private TextSceneObject m_freeSpinsTotalWinText;
        private TextSceneObject m_freeSpinsWin;
        private StateMachine m_freeSpinsMultiplierStMachine;
        private State m_freeSpinsMultiplierState;

        /// <summary>
        /// Id of the popup state that was active at Unload, reposted once by Start so the popup
        /// resumes in the same state.
        /// </summary>
        private FastString m_lastFreeSpinsStateId;


        /// <summary>
        /// The reusable descriptor is replaced with FreeSpinsArgs18 because the casts to that type
        /// further down depend on it.
        /// </summary>
        public VideoSlot18(GameService gameService, UserSettings userSettings, GameSession gameSession)
            : base(18, gameService, userSettings, gameSession, false)
        {
            m_freeSpinsDescrReusable = new FreeSpinsArgs18();
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            // Forces the footer out of free spin mode after the base setup.
            m_footer.SetFreeSpinMode(false);
        }

        /// <summary>
        /// Moves the slot scene 3 units further along Y, keeping X; a slot without a scene is left
        /// untouched.
        /// </summary>
        protected override void FixSlotPositionForIpad(Slot slot)
        {
            if (slot.Scene != null)
            {
                slot.Scene.Model.Position = new Vector2D(slot.Scene.Model.Position.X,
                    slot.Scene.Model.Position.Y + 3.0f);
            }
        }

        /// <summary>
        /// A spin result with a scatter marks the descriptor as choosing, which makes HasFreeSpins
        /// true so the free spin flow starts and a pick can be made.
        /// </summary>
        protected override FreeSpinsDescr GetFreeSpinsDescr(SpinResult spinResult)
        {
            var descr = (FreeSpinsArgs18)base.GetFreeSpinsDescr(spinResult);
            descr.choosing = spinResult.scatter;
            return descr;
        }

        /// <summary>
        /// If choosing is false, free spins began without a fresh scatter, so the popup opens in
        /// recovery mode and skips the pick. The popup load is asynchronous, so
        /// base.OnFreeSpinsStarted runs before the popup exists.
        /// </summary>
        protected override void OnFreeSpinsStarted()
        {
            bool recovery = !((FreeSpinsArgs18)m_freeSpinsDescrReusable).choosing;
            ShowFreespinsSelectionScreen(recovery);
            base.OnFreeSpinsStarted();
        }

        /// <summary>
        /// Drops any earlier popup and sets the waiting flag so OnFreeSpin and UpdateFreeSpinText
        /// hold back. It then builds the scene off the game thread and hands it back through the
        /// game thread's SynchronizationContext.
        /// </summary>
        private void ShowFreespinsSelectionScreen(bool recovering)
        {
            if (m_freeSpinsContentManager != null)
            {
                RemoveFreeSpinsScene();
            }
            m_awaitingFreeSpinsIntro = true;

            // A new content manager is built for each popup. It passes to
            // m_freeSpinsContentManager only when the scene is added; every other outcome disposes
            // it here.
            IContentManager freeSpinsContetManager = CompositeContentManager.Build(
                    m_game, m_contentManager, this.GetPackageName());
            Task.Run(() =>
            {
                var builder = new SceneBuilder(m_game, freeSpinsContetManager);
                SceneResource sceneResource = freeSpinsContetManager.Load<SceneResource>("slot/popups/freespins/scene.object");
                return builder.BuildSceneObject<SceneObject>("root", sceneResource);
            }).ContinueWith(t =>
            {
                // The built scene travels as the post state. A faulted or cancelled task passes
                // null, and t.Result is read only after RanToCompletion, so the failure branch
                // runs instead of rethrowing.
                m_game.Platform.GameThreadEnvironment.SynchronizationContext.Post(state =>
                {
                    // A failed load leaves no popup; its content manager is released and the held
                    // back free spins go on without it.
                    if (state == null)
                    {
                        Log.Debug("Free spins popup load failed: " + t.Exception);
                        freeSpinsContetManager.Dispose();
                        m_awaitingFreeSpinsIntro = false;
                        // Calls base.OnFreeSpin directly: this class's override would, for a
                        // MINI_GAME result with no valid popup, start another load instead of
                        // spinning.
                        if (!this.CancellationToken.IsCancellationRequested && !this.IsDisposed)
                        {
                            base.OnFreeSpin();
                        }
                        return;
                    }
                    // When not cancelled, the content manager is taken over and the scene added.
                    // AddFreeSpinsScene itself returns early if the plugin is already disposed.
                    if (!this.CancellationToken.IsCancellationRequested)
                    {
                        m_freeSpinsContentManager = freeSpinsContetManager;
                        AddFreeSpinsScene((SceneObject)state, recovering);
                    }
                    else
                    {
                        // this.Cancellationtoken must be manually checked as Task.Run method does not support any passing cancellation tokken to continuations.
                        freeSpinsContetManager.Dispose();
                        ((SceneObject)state).Dispose();
                    }
                }, t.Status == TaskStatus.RanToCompletion ? t.Result : null);
            });
        }

        /// <summary>
        /// While a popup is loading or animating, the call is swallowed; ProceedToFreeSpins later
        /// calls base.OnFreeSpin itself. For example, scatterType "MINI_GAME" with giftFreeSpins 5
        /// and no valid popup opens the pick popup, while giftFreeSpins 0 spins normally.
        /// </summary>
        protected override void OnFreeSpin()
        {
            if (m_awaitingFreeSpinsIntro)
            {
                return;
            }
            if (m_spinResult.scatterType == "MINI_GAME" && m_spinResult.giftFreeSpins > 0 && !m_isFreeSpinsSceneValid)
            {
                ShowFreespinsSelectionScreen(false);
            }
            else
            {
                base.OnFreeSpin();
            }
        }

        /// <summary>
        /// Caches the named parts of the popup, places it, lifts contests above it and fills the
        /// balance and win texts. Then it either waits for a pick or, when recovering, goes
        /// straight on.
        /// </summary>
        private void AddFreeSpinsScene(SceneObject freeSpinsScene, bool recovering)
        {
            if (IsDisposed)
            {
                return;
            }

            m_freeSpinsScene = freeSpinsScene;
            m_freeSpinsStateMachine = freeSpinsScene.FindById<SceneObject>("safe_states").StateMachine;
            m_freeSpinsInfoPanel = freeSpinsScene.FindById<SceneObject>("slot_area");
            m_freeSpinsBalance = m_freeSpinsInfoPanel.FindById<TextSceneObject>("balance_text");
            m_freeSpinsTotalWinText = m_freeSpinsInfoPanel.FindById<TextSceneObject>("totalwin_text");
            m_freeSpinsWin = m_freeSpinsInfoPanel.FindById<TextSceneObject>("win_text");
            m_freeSpinsMultiplierStMachine = m_freeSpinsInfoPanel.FindById<SceneObject>("field").StateMachine;
            m_freeSpinsMultiplierState = m_freeSpinsMultiplierStMachine.FindStateById<State>("anim");

            // Set scene object in center of screen.
            Utils.CenterScene(freeSpinsScene, m_game);
            // After centering, Y is reset to center vertically in the slot coordinate system:
            // (Height - size height) * 0.5 + Top, e.g. (768 - 600) * 0.5 + 0 = 84.
            Utils.FixSlotCoordinateSystemPosition(freeSpinsScene);
            freeSpinsScene.Model.Position = new Vector2D(
                freeSpinsScene.Model.Position.X,
                (Utils.CoordinateSystem.Height - freeSpinsScene.Model.Size.Height) * 0.5f + Utils.CoordinateSystem.Top);
            Scene.AddChild(freeSpinsScene);

            // Fix the drawOrder of both popup and contests items.
            SceneObject contestsSceneObject = this.ContestSceneObject;
            // The old order is saved for RemoveFreeSpinsScene; popup order + 1 draws contests
            // above the popup.
            m_contestsDrawOrder = contestsSceneObject.DrawOrder;
            contestsSceneObject.DrawOrder = freeSpinsScene.DrawOrder + 1;
            // Fix the balance
            SetFreespinsBalance();
            // Fix the win text
            m_freeSpinsWin.TextLineRenderer.Text = "0";
            SetFreepinsTotalWinText();

            // Without recovery the popup waits for a touch on an item, and the intro sound plays
            // once the "safe_down" enter action is done. Recovery proceeds with the stored choice
            // at once.
            if (!recovering)
            {
                SubscribeForSelectionBtns(freeSpinsScene);

                // Subscribe button on intro sound.
                State state = m_freeSpinsStateMachine.StateMachine.FindStateById<State>("safe_down");
                Utils.SubscribeFireOnceEvent(
                    a => state.EnterAction.Done += a,
                    a => state.EnterAction.Done -= a,
                    () =>
                {
                    if (this.IsDisposed)
                    {
                        return;
                    }
                    m_soundManager.PlaySound("free_spin_start");
                });
            }
            else
            {
                // Proceed to freespins.
                this.ProceedToFreeSpins(true);
            }

            // Marked valid only after all cached parts are set.
            m_isFreeSpinsSceneValid = true;
        }

        /// <summary>
        /// Subscribe popup buttons for item selection.
        /// </summary>
        /// <param name="freeSpinsScene">Free spin scene.</param>
        private void SubscribeForSelectionBtns(SceneObject freeSpinsScene)
        {
            // The arrays are shared by all three handlers, so any touch removes every handler and
            // only one pick per popup reaches OnFreeSpinsItemSelected.
            var delegates = new Action<SceneObject, Touch, Touch>[FREESPINS_ITEMS_COUNT];
            var btns = new SceneObject[FREESPINS_ITEMS_COUNT];
            for (int i = 0; i < FREESPINS_ITEMS_COUNT; ++i)
            {
                SceneObject btn = freeSpinsScene.FindById<SceneObject>("item_" + i);
                // Copies the loop index so each handler keeps its own item number instead of
                // sharing the loop variable.
                int item = i;
                Action<SceneObject, Touch, Touch> del = (a, b, c) =>
                {
                    for (int j = 0; j < FREESPINS_ITEMS_COUNT; ++j)
                    {
                        btns[j].TouchUp -= delegates[j];
                    }
                    // Press sound.
                    m_soundManager.PlaySound("free_spin_click");
                    OnFreeSpinsItemSelected(item);
                };
                btns[i] = btn;
                delegates[i] = del;
                btn.TouchUp += del;
            }
        }

        /// <summary>
        /// Clears both flags and disposes the popup's content manager even when the plugin is
        /// disposed. Scene removal, draw order restore and field reset run only on a live plugin.
        /// Callers include a new popup load, the back button on the summary and OnNavigateBack.
        /// </summary>
        private void RemoveFreeSpinsScene()
        {
            m_awaitingFreeSpinsIntro = false;
            m_isFreeSpinsSceneValid = false;

            if (m_freeSpinsContentManager != null)
            {
                m_freeSpinsContentManager.Dispose();
                m_freeSpinsContentManager = null;
            }

            if (IsDisposed)
            {
                return;
            }
            m_scene.RemoveChild(m_freeSpinsScene, ComponentRemoveMode.Dispose);
            ContestSceneObject.DrawOrder = m_contestsDrawOrder;
            m_freeSpinsScene = null;
            m_freeSpinsStateMachine = null;
            m_freeSpinsInfoPanel = null;
            m_freeSpinsBalance = null;
            m_freeSpinsTotalWinText = null;
            m_freeSpinsWin = null;
            m_freeSpinsMultiplierStMachine = null;
            m_freeSpinsMultiplierState = null;
            // Calls the override, which also returns early on a disposed plugin.
            this.OnFreeSpinsPopupClosed();
        }

        /// <summary>
        /// async void handler for a pick. The flag is set before the await, so touches during the
        /// request cannot send a second pick.
        /// </summary>
        private async void OnFreeSpinsItemSelected(int item)
        {
            if (m_madeFreeSpinsSelection)
            {
                return;
            }
            m_madeFreeSpinsSelection = true;

            Log.Debug("CreateScatterRequest: " + item);
            // The feature manager is read once before the request, so the bet data sent matches
            // the state at pick time.
            GameFeatureManager featureManager = this.GameFeatureManager;
            try
            {
                // Sends the item index as a PICK_OBJECT bonus action with the current lines, bet
                // id and feature value, tied to the plugin's CancellationToken.
                ScatterMiniGameMessage selectionResult = await _requestFacade.CallAndRepeatWhileFails(
                                () => _gameService.BonusActionAsync<ScatterMiniGameMessage>(item,
                                    featureManager.LinesCount, featureManager.BetId,
                                    featureManager.FeatureValue, GameId,
                                    m_subGameId, Slots.Common.Plugin.Model.BonusAction.PICK_OBJECT), CancellationToken);
                this.OnFreeSpinsSelectionResult(item, selectionResult);
            }
            catch (OperationCanceledException)
            {
                // Do nothing.
            }
        }

        /// <summary>
        /// Writes every item's free spins and "X" multiplier from the server list at the same
        /// index, so the list needs at least three entries. For the picked item, the footer counter
        /// gets its spins plus m_spinResult.freeSpins, e.g. 10 + 0 shows "10", and the info panel
        /// shows its multiplier.
        /// </summary>
        private void OnFreeSpinsSelectionResult(int selection, ScatterMiniGameMessage scatterResp)
        {
            // Fix info panel according to server selection result.
            SceneObject freeSpinsScene = m_freeSpinsScene;
            SceneObject[] btns = new SceneObject[FREESPINS_ITEMS_COUNT];
            List<ScatterMiniGameFeatures> serverItems = scatterResp.fatures;
            for (int i = 0; i < FREESPINS_ITEMS_COUNT; ++i)
            {
                SceneObject item = freeSpinsScene.FindById<SceneObject>("item_" + i);
                TextSceneObject itemFreespins = item.FindById<TextSceneObject>("freespins");
                TextSceneObject itemMultiplier = item.FindById<TextSceneObject>("multiplier");
                string multiplier = "X" + serverItems[i].freeSpinsMultiplier;
                int freespins = serverItems[i].freeSpins;
                itemFreespins.Text = freespins + "";
                itemMultiplier.Text = multiplier;

                btns[i] = item;

                if (i == selection)
                {
                    m_footer.SetFreeSpinsCounter((freespins + m_spinResult.freeSpins) + "");
                    this.SetFreespinsInfoPanelMultiplier(multiplier);
                }
            }
            SetFreespinsSelection(selection);

            // Play win animation on pressed button.
            SceneObject itemToPress = btns[selection];
            State winState = itemToPress.StateMachine.FindStateById<State>("win");
            // The handler is hooked before "win" is posted, so a quickly finished enter action is
            // not missed.
            Utils.SubscribeFireOnceEvent(
                a => winState.EnterAction.Done += a,
                a => winState.EnterAction.Done -= a,
                () =>
                {
                    // Play win sound, and show dims animation on other buttons, if not dimmed yet.
                    Utils.BuildDelayedAction(() =>
                        {
                            bool alreadyDimmed = false;
                            for (int j = 0; j < FREESPINS_ITEMS_COUNT; ++j)
                            {
                                if (j != selection)
                                {
                                    SceneObject unselected = btns[j];
                                    // Only the first unselected item's "dim" state is hooked, so
                                    // ProceedToFreeSpins runs once, 2000 ms after that dim ends.
                                    if (!alreadyDimmed)
                                    {
                                        State st = unselected.StateMachine.FindStateById<State>("dim");
                                        Utils.SubscribeFireOnceEvent(
                                            a => st.EnterAction.Done += a,
                                            a => st.EnterAction.Done -= a,
                                                () =>
                                            {
                                                Utils.BuildDelayedAction(() =>
                                                    {
                                                        ProceedToFreeSpins(false);
                                                    }, 2000, m_game.Platform.GameThreadEnvironment.SynchronizationContext, this);
                                            });
                                        alreadyDimmed = true;
                                    }
                                    unselected.StateMachine.PostEvent(new ParamEvent<FastString>("dim"));
                                }
                            }
                        }, 1200, m_game.Platform.GameThreadEnvironment.SynchronizationContext, this);
                });
            itemToPress.StateMachine.PostEvent(new ParamEvent<FastString>("win"));
        }

        /// <summary>
        /// Recovery applies the stored choice and multiplier, jumps the safe to its open state and
        /// starts spinning. Otherwise the "safe_open" animation plays first, and spinning starts
        /// when its enter action is done.
        /// </summary>
        private void ProceedToFreeSpins(bool recovering)
        {
            if (this.IsDisposed)
            {
                return;
            }

            if (recovering)
            {
                // Set selection directly.
                this.SetFreespinsSelection(m_spinResult.lastScatterChoose);
                // A stored multiplier of 0 or less becomes 1 before it is shown.
                FixFreespinsMultiplier(m_spinResult);
                this.SetFreespinsInfoPanelMultiplier("X" + m_spinResult.freeSpinsMultiplier);
                m_freeSpinsStateMachine.PostEvent(new ParamEvent<FastString>("safe_open_static"));
                // Cleared before base.OnFreeSpin so later free spins are not swallowed by the
                // override.
                m_awaitingFreeSpinsIntro = false;
                base.OnFreeSpin();
            }
            else
            {
                // Post safe open event and wait until popup animation finishes.
                State state = m_freeSpinsStateMachine.StateMachine.FindStateById<State>("safe_open");
                // Hooked before the event is posted so the enter action's Done is not missed.
                Utils.SubscribeFireOnceEvent(
                    a => state.EnterAction.Done += a,
                    a => state.EnterAction.Done -= a,
                    () =>
                    {
                        base.OnFreeSpin();
                        m_awaitingFreeSpinsIntro = false;
                    });
                m_freeSpinsStateMachine.PostEvent(new ParamEvent<FastString>("safe_open"));
            }
        }

        public override void Start()
        {
            base.Start();
            // Reposts the state saved by Unload only when a popup state machine still exists, then
            // forgets it so it is not replayed again.
            if (m_lastFreeSpinsStateId != null && m_freeSpinsStateMachine != null)
            {
                m_freeSpinsStateMachine.PostEvent(new ParamEvent<FastString>(m_lastFreeSpinsStateId));
                m_lastFreeSpinsStateId = null;
            }
        }

        public override void Unload()
        {
            // Saves only the first active state's id.
            if (m_freeSpinsStateMachine != null && m_freeSpinsStateMachine.ActiveStates != null &&
                m_freeSpinsStateMachine.ActiveStates.Count > 0)
            {
                m_lastFreeSpinsStateId = m_freeSpinsStateMachine.ActiveStates[0].Id;
            }
            base.Unload();
        }

        /// <summary>
        /// While the popup is pending, the base free spin text is not updated.
        /// </summary>
        protected override void UpdateFreeSpinText(FreeSpinsDescr descr)
        {
            if (m_awaitingFreeSpinsIntro)
            {
                return;
            }
            base.UpdateFreeSpinText(descr);
        }

        /// <summary>
        /// Both character state machines receive "item_N" for the chosen index, e.g. 2 posts
        /// "item_2".
        /// </summary>
        private void SetFreespinsSelection(int selection)
        {
            m_freeSpinsInfoPanel.FindById<SceneObject>("characters").StateMachine.PostEvent(
                new ParamEvent<FastString>("item_" + selection));
            m_freeSpinsScene.FindById<SceneObject>("characters_final").StateMachine.PostEvent(
                new ParamEvent<FastString>("item_" + selection));
        }

        /// <summary>
        /// During free spins with a valid popup, each line animation flips the multiplier field.
        /// Until then the win text shows the pre-multiplier win set in OnSlotStopped; after 1400 ms
        /// it shows the full winAmount. When the "anim" state's enter action is done, the win
        /// resets to "0" and points, balance and total win refresh.
        /// </summary>
        protected override void OnLinesAnimationsStarted()
        {
            base.OnLinesAnimationsStarted();
            if (this.AreFreeSpinsRunning() && m_isFreeSpinsSceneValid)
            {
                Utils.SubscribeFireOnceEvent(
                a => m_freeSpinsMultiplierState.EnterAction.Done += a,
                a => m_freeSpinsMultiplierState.EnterAction.Done -= a,
                () =>
                {
                    if (this.IsDisposed || !m_isFreeSpinsSceneValid)
                    {
                        return;
                    }
                    SetFreespinsWin("0");
                    // Calls the base directly because this class's FirePointsChanged drops updates
                    // while free spins run.
                    base.FirePointsChanged((int)m_spinResult.winAmount);
                    SetFreespinsBalance();
                    SetFreepinsTotalWinText();
                    m_freeSpinsMultiplierStMachine.StateMachine.PostEvent(new ParamEvent<FastString>("default"));
                });

                // Post event for flipping
                m_freeSpinsMultiplierStMachine.StateMachine.PostEvent(new ParamEvent<FastString>("anim"));
                // The delayed step rechecks validity because the popup may be removed within the
                // 1400 ms.
                Utils.BuildDelayedAction(() =>
                {
                    if (!m_isFreeSpinsSceneValid)
                    {
                        return;
                    }
                    SetFreespinsWin(StringFormater.StringSeparatedByCommaFromNumber(m_spinResult.winAmount));
                }, 1400, m_game.Platform.GameThreadEnvironment.SynchronizationContext, this);
            }
        }

        /// <summary>
        /// Resets the pick flags for the next round. With no valid popup it only re-enables the
        /// lines and controls; otherwise it closes the safe and fills the summary win or lose
        /// popup.
        /// </summary>
        protected override void OnFreeSpinsFinished()
        {
            ((FreeSpinsArgs18)m_freeSpinsDescrReusable).choosing = true;
            m_madeFreeSpinsSelection = false;

            if (!m_isFreeSpinsSceneValid && !this.IsDisposed)
            {
                m_slot.ActivateLinesAction(true);
                EnableContrlsAfterClosePopup();
            }
            else
            {
                // Next scene
                m_freeSpinsStateMachine.PostEvent(new ParamEvent<FastString>("safe_close"));

                this.StopSoundManager();
                m_soundManager.PlaySound("free_spins_result_bg"); // Start sound for summary win popup.
                if (m_slot != null)
                {
                    m_slot.ActivateLinesAction(false);
                }

                // Show summary win popup

                long winAmount = GetFreeSpinsWinAmount();
                // Zero win selects the "lose" state and lose text objects.
                bool winned = winAmount > 0;
                SceneObject popupScene = m_scene.FindById<SceneObject>("result");
                popupScene.StateMachine.PostEvent(new ParamEvent<FastString>(winned ? "win" : "lose"));
                // Checkbox:
                // Twitter & FB checkbox
                AbstractButton checkbox = m_scene.FindById<AbstractButton>("checkbox_button");
                checkbox.Down = _socialService.IsSharingEnabled();
                Utils.SetVisibility(checkbox, _socialService.IsSharingActive);
                // Sum text
                TextSceneObject findSceneTextFormat = popupScene.FindById<TextSceneObject>(winned ? "totalwin_text_popup" : "freespinsLose_text_popup");
                findSceneTextFormat.Text = StringFormater.StringSeparatedByCommaFromNumber(winAmount);
                Utils.FixTextScale(findSceneTextFormat);
                // Single free spins text
                TextSceneObject findSceneTextFormat1 = popupScene.FindById<TextSceneObject>(winned ? "freespinsWin_text_popup" : "freespinsLose_text_popup");
                findSceneTextFormat1.Text = m_spinResult.totalFreeSpins + "";
                Utils.FixTextScale(findSceneTextFormat1);
                // Fix free spins multiplier
                FixFreespinsMultiplier(m_spinResult);
                // Fit multiplier text ending with '!'
                m_scene.FindById<TextSceneObject>("all_wins").Text = m_spinResult.freeSpinsMultiplier + "!";

                // Find back button and subscribe it to change popup to next scene
                SceneObject backBtn = m_freeSpinsScene.FindById<SceneObject>("backtogame_button");
                // checkbox is read when the back button is pressed, so the player's toggle on the
                // summary is what is reported.
                Utils.SubscribeFireOnceEvent<SceneObject, Touch, Touch>(a => backBtn.TouchUp += a, a => backBtn.TouchUp -= a,
                    () =>
                    {
                        // Pressing back posts "safe_up"; when its enter action is done the close
                        // event fires, the popup is removed and, on a live plugin, the lines and
                        // controls return.
                        State state = m_freeSpinsStateMachine.StateMachine.FindStateById<State>("safe_up");
                        Utils.SubscribeFireOnceEvent(
                            a => state.EnterAction.Done += a,
                            a => state.EnterAction.Done -= a,
                            () =>
                            {
                                // Next popup
                                // Remove scene.
                                FireFreeSpinsPopupClosed(new FreeSpinsEventArgs(checkbox.Down, m_subGameId, winAmount, this.m_currentRateStatus));
                                RemoveFreeSpinsScene();

                                // Fix gui.
                                if (!this.IsDisposed)
                                {
                                    m_slot.ActivateLinesAction(true);
                                    EnableContrlsAfterClosePopup();
                                }
                            });

                        // Post event for changing popup to next scene
                        m_freeSpinsStateMachine.PostEvent(new ParamEvent<FastString>("safe_up"));
                    });
            }
        }

        /// <summary>
        /// Back with a popup shown and no free spins running closes the popup and reports the press
        /// as handled; otherwise the base decides.
        /// </summary>
        public override bool OnNavigateBack()
        {
            // On back press, give focus to slot interface.
            if (!this.IsDisposed && m_freeSpinsScene != null && !this.AreFreeSpinsRunning())
            {
                RemoveFreeSpinsScene();
                m_slot.ActivateLinesAction(true);
                EnableContrlsAfterClosePopup();
                return true;
            }
            return base.OnNavigateBack();
        }

        protected override void OnFreeSpinsPopupClosed()
        {
            if(this.IsDisposed)
            {
                return;
            }
            base.OnFreeSpinsPopupClosed();
        }

        /// <summary>
        /// Point changes are held back during free spins; the multiplier flip in
        /// OnLinesAnimationsStarted calls the base directly.
        /// </summary>
        protected override void FirePointsChanged(long totalWin)
        {
            if (AreFreeSpinsRunning())
            {
                return;
            }
            base.FirePointsChanged(totalWin);
        }

        private void SetFreespinsBalance()
        {
            // The balance comes from the session's current coins, formatted with comma separators.
            long currentCoins = _gameSession.CurrentCoins;
            m_freeSpinsBalance.Text = StringFormater.StringSeparatedByCommaFromNumber(currentCoins);
            Utils.FixTextScale(m_freeSpinsBalance);
        }

        private void SetFreespinsInfoPanelMultiplier(string multiplier)
        {
            (m_freeSpinsInfoPanel.FindById<TextSceneObject>("multiplier_text")).Text = multiplier;
        }

        private void SetFreepinsTotalWinText()
        {
            // The total shows the spin result's free spins amount, not the current spin's win.
            m_freeSpinsTotalWinText.Text = StringFormater.StringSeparatedByCommaFromNumber(m_spinResult.freeSpinsAmount);
            Utils.FixTextScale(m_freeSpinsTotalWinText);
        }

        /// <summary>
        /// During free spins with a valid popup, shows the win before the multiplier so the later
        /// flip can reveal the full amount, then disables the controls.
        /// </summary>
        protected override void OnSlotStopped()
        {
            base.OnSlotStopped();

            if (AreFreeSpinsRunning() && m_isFreeSpinsSceneValid)
            {
                // Guard multiplier value
                FixFreespinsMultiplier(m_spinResult);
                // Set win , to be flipped on the plugin - we must set the pure win without multiplier.
                double win = m_spinResult.freeSpinsMultiplier;
                // Math.Round on the double quotient rounds halves to even, e.g. 250 / 4 = 62.5
                // shows 62 and 450 / 3 shows 150.
                if (System.Math.Abs(win) > 0)
                {
                    SetFreespinsWin(StringFormater.StringSeparatedByCommaFromNumber(System.Math.Round(m_spinResult.winAmount / win)));
                }
                else
                {
                    SetFreespinsWin(StringFormater.StringSeparatedByCommaFromNumber(m_spinResult.winAmount));
                }
                EnableControls(false);
            }
        }

        private void SetFreespinsWin(string win)
        {
            m_freeSpinsWin.Text = win;
            Utils.FixTextScale(m_freeSpinsWin);
        }

        /// <summary>
        /// Called when the plugin is being updated.
        /// </summary>
        /// <param name="time">Time elapsed since the previous frame or update cycle, or custom time information.</param>
        protected override void OnUpdate(GameTime time)
        {
            // Hides the footer stop button on every update while free spins run with a valid
            // popup.
            base.OnUpdate(time);
            if (AreFreeSpinsRunning() && m_isFreeSpinsSceneValid)
            {
                m_footer.ShowStop(false, false);
            }
        }

        /// <summary>
        /// Mutates the spin result so a multiplier of 0 or below becomes 1 for every later reader;
        /// a null result is ignored.
        /// </summary>
        private void FixFreespinsMultiplier(SpinResult res)
        {
            if (res != null && res.freeSpinsMultiplier <= 0)
            {
                res.freeSpinsMultiplier = 1;
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            // Disposes the popup content manager still held after the base tears down.
            if (m_freeSpinsContentManager != null)
            {
                m_freeSpinsContentManager.Dispose();
                m_freeSpinsContentManager = null;
            }
        }

        #region Subclasses

        /// <summary>
        /// Free spins descriptor with a choosing flag; while it is set, HasFreeSpins reports true
        /// even when the base descriptor counts none.
        /// </summary>
        private class FreeSpinsArgs18 : FreeSpinsDescr
        {
            public bool choosing;

            public override bool HasFreeSpins()
            {
                return choosing || base.HasFreeSpins();
            }
        }
        #endregion
    }
}
