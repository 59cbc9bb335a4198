/*
 * Adds a pick-a-scatter feature on top of VideoSlotPlugin. OnStartScatter decides whether the
 * spin's scatter is a pick game. If it is, an action subscribes to the touchable slot's selection
 * and choose-animation events and starts the scatter animation; otherwise the base handling runs.
 * A selection sends a bonus request, and its response is shown by the slot, which then raises
 * OnScatterFinished. That leads either to a win popup or to the bonus game. Closing the popup
 * tears it down and fires ScatterPopupClosed, which can chain into free spins when a free-spin win
 * line was hit. Handlers are added and removed in pairs, and the slot must be a TouchableSlot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Evtero.Scene.Widgets;
using Plugin.Common;
using Plugin.Common.VideoSlot;
using Plugin.Windows.Plugins.Plugin;
using NewReelsEngine.Config;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.VideoSlot
{
    public abstract class SelectableVideoSlot : VideoSlotPlugin
    {
        /// <summary>
        /// Action stored when the pick begins; RemoveScatterPopup finishes it.
        /// </summary>
        private IScattterAction m_scatter;
        protected ISoundManager m_scatterSoundManager;

        /// <summary>
        /// Runs the scatter/no-scatter sequence built in OnStartScatter.
        /// </summary>
        private ActionActivator m_scatterActionActivator;

        protected const int DefaultScatterIconId = 1;

        protected bool m_isBigBorder;

        protected SceneObject m_popupScene;
        /// <summary>
        /// Added to the scene's filters while the popup is shown; RemoveScatterPopup and Destroy
        /// take it out.
        /// </summary>
        private PopupEventFilter _popupEventFilter;

        protected SceneObject m_scatterObj;
        private SceneObject m_logoObj;
        private bool _isAfterScatterGame;
        /// <summary>
        /// Share checkbox from the classic popup scene; _btnCheckV2 is the one from the 2.0 scene.
        /// CreateScatterPopup sets the field that matches the format it builds.
        /// </summary>
        private AbstractButton _btnCheck;
        private Evtero.SceneV2.Widgets.AbstractButton _btnCheckV2;

        /// <summary>
        /// A direct cast: a null m_slot gives null, and a slot that does not implement
        /// ITouchableSlot throws InvalidCastException.
        /// </summary>
        protected ITouchableSlot TouchableSlot
        {
            get { return (ITouchableSlot) m_slot; }
        }

        /// <summary>
        /// Icon id looked for on each stopped reel and reported in ScatterEventArgs.
        /// </summary>
        protected abstract int ScatterIconId { get; }

        protected SelectableVideoSlot(int subGameId, GameService gameService, UserSettings userSettings, GameSession gameSession, bool isLoadingSceneV2 = true)
            : base(subGameId, gameService, userSettings, gameSession, isLoadingSceneV2)
        {
        }

        /// <summary>
        /// The touchable slot supplies the scatter events that the rest of this class depends on.
        /// </summary>
        protected override Slot CreateSlot(SlotsGame game, IContentManager commonContentManager)
        {
            return new TouchableSlot(game, commonContentManager);
        }

        protected abstract void OnSelectScatterSlot(int selected);

        /// <summary>
        /// m_scatterSoundManager must be non-null here, because it is used without a check.
        /// </summary>
        protected virtual void OnStartScatterProcessing(IScattterAction action)
        {
            // The logo is hidden only when a scatter sprite exists to take its place.
            if (m_scatterObj != null)
            {
                m_scatterObj.SetVisibility( true);

                if (m_logoObj != null)
                {
                    m_logoObj.SetVisibility( false);
                }
            }

            m_scatterSoundManager.Play("icon_1");

            TouchableSlot.StartScatterAnimation(m_spinResult, action);
        }

        public override void Destroy()
        {
            if (m_scatterSoundManager != null)
            {
                m_scatterSoundManager.Dispose();
                m_scatterSoundManager = null;
            }

            if (_popupEventFilter != null)
            {
                Scene.EventFilters.Remove(_popupEventFilter);

                _popupEventFilter = null;
            }

            if (m_popupScene != null)
            {
                Scene.RemoveChild(m_popupScene);
                m_popupScene.Dispose();
            }

            if (TouchableSlot != null)
            {
                // Unhooks in case the choose animation never started during this game.
                TouchableSlot.OnChooseAnimationStarted -= ChooseAnimationStarted;
            }
            base.Destroy();
        }

        protected override void OnReelTouched(int index)
        {
            // A touch on reel 3 arms the Feature cheat for the next spin instead of running the
            // base handling.
            if (index == 3)
                m_cheatOnNextSpin = ApiRequest.Cheat.Feature;
            else
                base.OnReelTouched(index);
        }

        protected override void OnReelStopped(int reelIndex)
        {
            base.OnReelStopped(reelIndex);
            bool hasScatter = false;

            // viewReels is a list of rows, each indexed by reel. For example, with rows [2,1,5]
            // and [3,4,1], reel 1 and ScatterIconId 1, the first row already matches, so the loop
            // stops there.
            foreach (List<int> tmp in m_spinResult.viewReels)
            {
                if (tmp[reelIndex] == ScatterIconId)
                {
                    hasScatter = true;
                    break;
                }
            }

            if (hasScatter)
                TouchableSlot.OnScatterAppeared(reelIndex);
        }

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);
            // Falls back to shutter.sprite when there is no scatter.sprite.
            m_scatterObj = m_slot.Scene.FindById<SceneObject>("scatter.sprite")
                           ?? m_slot.Scene.FindById<SceneObject>("shutter.sprite");
            
            m_logoObj = m_slot.Scene.FindById<SceneObject>("logo.sprite");
            
            if (m_scatterObj != null)
            {
                // Hidden until OnStartScatterProcessing shows it.
                m_scatterObj.SetVisibility( false);
            }
        }

        protected override void OnStartScatter(IScattterAction action)
        {

            _freeSpinsLoopingSong = null;
            SpinResult spinResult = m_spinResult;

            
            // Two empty actions run in sequence. Only one of them gets a Beginning handler, so
            // exactly one path does any work.
            AbstractIntervalAction scatter = new EmptyAction();
            AbstractIntervalAction noScatter = new EmptyAction();
            // This is a pick game only when a scatter hit, free spins are not random and the type
            // is not FREE_SPINS.
            if (!spinResult.randomFreeSpins
                && spinResult.scatter
                && spinResult.scatterType.ToString() != "FREE_SPINS")
            {
                m_footer.SetFreeSpinMode(false);               
                ShowInfoBorder();
                Action begin = null;

                // The handler removes itself first, so it runs only once.
                begin = () =>
                    {
                        scatter.Beginning -= begin;
                        TouchableSlot.OnSelectScatterSlot += SelectScatterSlot;

                        TouchableSlot.OnChooseAnimationStarted += ChooseAnimationStarted;
                        
                        m_scatter = action;

                        OnStartScatterProcessing(action);
                    };

                scatter.Beginning += begin;
                // The free-spin chaining is registered now, before the pick starts, so that it
                // catches the later popup close.
                if (NeedRunFreeSpinsAfterScatter(spinResult))
                {
                    RunFreeSpinAfterScatter(spinResult);
                }
            }
            else
            {
                // Non-pick scatters go to the base, including the FREE_SPINS re-entry from
                // RunFreeSpinAfterScatter.
                noScatter.Beginning += () => base.OnStartScatter(action);
            }

            m_scatterActionActivator = new ActionActivator(m_game, new SequenceAction(scatter, noScatter));
            m_scatterActionActivator.Start();
        }

        private void RunFreeSpinAfterScatter(SpinResult spinResult)
        {
            // Held false until OnIntroFreeSpinsPopupClosed sets it back to true.
            _canChangeStateToFreeSpin = false;
            EventHandler<ScatterEventArgs> scatterPopupClosedHandler = null;
            // On popup close, the type becomes FREE_SPINS, so the condition in the re-entered
            // OnStartScatter fails and its else branch passes the null action to the base.
            scatterPopupClosedHandler = (s, e) =>
            {
                ScatterPopupClosed -= scatterPopupClosedHandler;
                IntroFreeSpinsPopupClosed += OnIntroFreeSpinsPopupClosed;
                spinResult.scatterType = "FREE_SPINS";
                OnStartScatter(null);
            };
            ScatterPopupClosed += scatterPopupClosedHandler;
        }

        private bool NeedRunFreeSpinsAfterScatter(SpinResult spinResult)
        {
            // Null winLines gives false.
            return spinResult.winLines != null && spinResult.winLines.Any(line => TouchableSlot.IsFreeSpinWinLine(spinResult, line));
        }

        protected virtual bool NeedsScatterInfoBorder()
        {
            return true;
        }

        /// <summary>
        /// Together with NeedsScatterInfoBorder, this lets subclasses change the footer shown
        /// during the pick.
        /// </summary>
        protected virtual string GetScatterInfoText()
        {
            return "PICK A SCATTER";
        }

        private void ShowInfoBorder()
        {
            // The footer scene must contain InfoText, because FindById's result is used without a
            // check.
            m_footer.Scene.FindById<TextSceneObject>("InfoText").TextLineRenderer.Text = GetScatterInfoText();
            m_footer.SetScatterBorderMode(NeedsScatterInfoBorder());
        }
        
        /// <summary>
        /// Runs once per pick: it unhooks itself before calling the subclass hook.
        /// </summary>
        private void ChooseAnimationStarted(object sender, EventArgs e)
        {
            if(TouchableSlot != null)
            {
                TouchableSlot.OnChooseAnimationStarted -= ChooseAnimationStarted;
            }

            OnChooseAnimationStarted();
        }

        protected abstract void OnChooseAnimationStarted();

        private async void SelectScatterSlot(object sender, SelectedScatterEventArgs e)
        {
            // The subclass reacts before the request is sent.
            OnSelectScatterSlot(e.Selection);
            // The line count, bet id and feature value are read from the manager at request time.
            GameFeatureManager betManager = GameFeatureManager;
            try
            {
                // The request carries the selected index. If CancellationToken cancels it, the
                // exception is swallowed and no result is shown.
                ScatterMiniGameMessage response = await _requestFacade.CallAndRepeatWhileFails(() =>
                                 _gameService.BonusActionAsync<ScatterMiniGameMessage>(
                                        e.Selection,
                                        betManager.LinesCount,
                                        betManager.BetId,
                                        betManager.FeatureValue,
                                        GameId,
                                        m_subGameId,
                                        Slots.Common.Plugin.Model.BonusAction.SELECT_INDEX),
                                 CancellationToken);
                OnScatterResult(response);
            }
            catch (OperationCanceledException)
            { }
        }

        private void OnScatterResult(ScatterMiniGameMessage response)
        {
            ScatterMiniGameMessage resp = response;

            // Stops listening for selections once a response arrives.
            TouchableSlot.OnSelectScatterSlot -= SelectScatterSlot;

            // With no win lines, nothing is shown and the plugin goes straight to Idle; otherwise
            // it waits for ScatterFinished.
            if (m_spinResult.winLines != null)
            {
                TouchableSlot.OnScatterFinished += ScatterFinished;
                TouchableSlot.ShowScatterResult(resp);
            }
            else
            {
                SwitchToStatePending(VideoSlotPluginState.Idle);
            }
        }

        protected virtual void ScatterFinished(object sender, ScatterFinishedEventArgs e)
        {
            m_footer.SetScatterBorderMode(false);
            _isAfterScatterGame = true;
            TouchableSlot.OnScatterFinished -= ScatterFinished;
           
            // When IsWin is false, the popup shows WinAmount and the amount is credited. When it
            // is true, the scatter sound is stopped and released and the bonus game starts, so the
            // sound manager must be non-null in that branch.
            if (!e.IsWin)
            {
                m_popupScene = CreateScatterPopup(e);

                // The label id comes from the ScatterMap key totalwin, or defaults to
                // totalwin.text.
                TextSceneObject winLabel = m_popupScene.FindById<TextSceneObject>(TouchableSlot.Configuration.GetValue(ConfigurationSectionType.ScatterMap,"totalwin") ?? "totalwin.text");
                winLabel.Text = StringFormater.StringSeparatedByCommaFromNumber(e.WinAmount);
                 
                Utils.FixTextScale(winLabel);
                FirePointsChanged(e.WinAmount);
                m_footer.SetWin(e.WinAmount);
                // The filter is tied to this popup and removed again in RemoveScatterPopup.
                _popupEventFilter = new PopupEventFilter(m_popupScene);
                Scene.EventFilters.Add(_popupEventFilter);
                Scene.AddChild(m_popupScene);
                DimScene(m_popupScene, false);
            }
            else
            {
                m_scatterSoundManager.Stop("scatter_finish");
                m_scatterSoundManager.Dispose();
                m_scatterSoundManager = null;

                OnStartBonusGame(null);
                SwitchToStatePending(VideoSlotPluginState.Idle);
            }

            // Refreshes the checkbox left by the popup build.
            if (_btnCheck != null)
            {
                _btnCheck.Down = _socialService.IsSharingEnabled();
                _btnCheck.SetVisibility(_socialService.IsSharingActive);
            }

            if (_btnCheckV2 != null)
            {
                _btnCheckV2.Down = _socialService.IsSharingEnabled();
                _btnCheckV2.SetVisibility(_socialService.IsSharingActive);
            }

            // Updates the free-spin count text from the spin result.
            if (m_spinResult != null && m_freeSpinsDescrReusable != null)
            {
                m_freeSpinsDescrReusable.count = m_spinResult.freeSpins;
                UpdateFreeSpinText(m_freeSpinsDescrReusable);
            }
        }

        public override bool OnNavigateBack()
        {
            // While the popup is open, back closes it and consumes the navigation.
            if (m_popupScene != null)
            {
                RemoveScatterPopup();
                return true;
            }
            return base.OnNavigateBack();
        }

        protected virtual void RemoveScatterPopup()
        {
            // Guards against a close that arrives after the plugin is disposed.
            if (IsDisposed)
            {
                return;
            }

            if (m_scatter != null)
            {
                // Restores full win-line drawing before the stored action is finished.
                if (m_scatter.Line != null)
                {
                    m_scatter.Line.SetDrawMode(WinLine.DrawMode.All);
                }
                m_scatter.Finish();
            }

            RemoveDimSprite();
            Scene.EventFilters.Remove(_popupEventFilter);
            _popupEventFilter = null;

            if (m_popupScene != null)
            {
                Scene.RemoveChild(m_popupScene);
                m_popupScene.Dispose();
                m_popupScene = null;
            }

            if (m_scatterSoundManager != null)
            {
                m_scatterSoundManager.Dispose();
                m_scatterSoundManager = null;
            }

            if (m_scatterObj != null)
            {
                m_scatterObj.SetVisibility( false);

                if (m_logoObj != null)
                {
                    m_logoObj.SetVisibility( true);
                }
            }

            // Hook point; by default it returns to Idle.
            OnScatterPopupRemoved();
        }

        protected virtual void OnScatterPopupRemoved()
        {
            SwitchToStatePending(VideoSlotPluginState.Idle);
        }
        
        protected virtual SceneObject CreateScatterPopup(ScatterFinishedEventArgs e)
        {
            var sceneBuilder = new SceneBuilder();
            // Missing means the classic scene. Any value other than True or False (in any case)
            // makes bool.Parse throw FormatException.
            var is20Scene = m_slot.Configuration.GetValue(ConfigurationSectionType.ScatterMap, "scene2.0");
            bool use20Scene = false;

            if (is20Scene != null)
            {
                use20Scene = bool.Parse(is20Scene);
            }

            SceneObject popupScene;
            if (!use20Scene)
            {
                SceneResource popupSceneResource = m_contentManager.Load<SceneResource>("slot/scatter/scene.object", null);
                popupScene = sceneBuilder.BuildScene(m_game, m_contentManager, popupSceneResource);

                // The ids come from config. Without config, the classic defaults use dots, while
                // the 2.0 scene uses underscores.
                _btnCheck = popupScene.FindById<AbstractButton>(
                    TouchableSlot.Configuration.GetValue(ConfigurationSectionType.ScatterMap, "share.checkbox") ??
                    "share.checkbox");

                SceneObject backScatterOjj =
                    popupScene.FindById<SceneObject>(
                        TouchableSlot.Configuration.GetValue(ConfigurationSectionType.ScatterMap, "back.button") ??
                        "back.button");

                if (_btnCheck != null)
                {
                    _btnCheck.Down = _socialService.IsSharingEnabled();
                    _btnCheck.SetVisibility(_socialService.IsSharingActive);
                }

                // The close is marshalled through m_game, and the share flag is read at press
                // time.
                backScatterOjj.TouchUp += (b, t1, t2) => m_game.MarshalAsync(() => OnScatterPopupClosePressed(e, _btnCheck != null && _btnCheck.Down));

                Utils.CenterScene(popupScene, m_game);
                Utils.FixSlotCoordinateSystemPosition(popupScene);
            }
            else
            {
                var sceneBuilder20 = new Evtero.Scene.SceneBuilder(m_game, m_contentManager);
                Evtero.SceneV2.Resource.SceneResource popupSceneResource = m_contentManager.Load<Evtero.SceneV2.Resource.SceneResource>("slot/scatter/scene.object", null);
                popupScene = sceneBuilder20.BuildSceneObject<SceneObject>("root", popupSceneResource);

                _btnCheckV2 = popupScene.FindById<Evtero.SceneV2.Widgets.AbstractButton>(
                                   TouchableSlot.Configuration.GetValue(ConfigurationSectionType.ScatterMap, "share.checkbox") ??
                                   "share_checkbox");

                SceneObject backScatterOjj =
                    popupScene.FindById<SceneObject>(
                        TouchableSlot.Configuration.GetValue(ConfigurationSectionType.ScatterMap, "back.button") ??
                        "back_button");

                if (_btnCheckV2 != null)
                {
                    _btnCheckV2.Down = _socialService.IsSharingEnabled();
                    _btnCheckV2.SetVisibility(_socialService.IsSharingActive);
                }

                backScatterOjj.TouchUp += (b, t1, t2) => m_game.MarshalAsync(() => OnScatterPopupClosePressed(e, _btnCheckV2 != null && _btnCheckV2.Down));

                // Centres the popup horizontally and keeps its Y. For example, a 1280-wide
                // coordinate system and an 800-wide popup give X = (1280 - 800) * 0.5 = 240.
                popupScene.Model.Origin = Vector2D.Zero;
                Vector2D currentPosition = popupScene.Model.Position;
                popupScene.Model.Position = new Vector2D((m_game.GraphicsDevice.CoordinateSystem.Width - popupScene.Model.Size.Width) * 0.5f, popupScene.Model.Position.Y);
                if (popupScene.Model.Origin.X > 0f)
                {
                    popupScene.Model.Origin = new Vector2D(popupScene.Model.Origin.X + popupScene.Model.Position.X - currentPosition.X, popupScene.Model.Origin.Y);
                }
            }

            return popupScene;
        }

        private void OnScatterPopupClosePressed(ScatterFinishedEventArgs e, bool share)
        {
            // The popup is removed before ScatterPopupClosed fires, so a free-spin chain sees a
            // cleared scene.
            RemoveScatterPopup();
            FireScatterPopupClosed(new ScatterEventArgs(share, SubGameId, e.WinAmount, ScatterIconId));
        }

        /// <summary>
        /// One-shot handler: it re-allows the free-spin switch, then switches directly.
        /// </summary>
        protected void OnIntroFreeSpinsPopupClosed(object sender, EventArgs e)
        {
            _canChangeStateToFreeSpin = true;
            IntroFreeSpinsPopupClosed -= OnIntroFreeSpinsPopupClosed;
            SwitchToState(VideoSlotPluginState.FreeSpin);
        }
    }
}
