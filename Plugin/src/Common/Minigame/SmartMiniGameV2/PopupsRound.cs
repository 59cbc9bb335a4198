/*
 * Shows a round's intro and finish popups on top of its scene. Create must run first, because it
 * stores the round, game, content manager, config and share flags that every other method reads.
 * ShowIntroScene builds the intro popup at once and waits for the play button. It then plays the
 * configured intro animation, removes the popup, re-enables round touches and raises
 * OnAfterCloseStartPopup. ShowFinishScreen builds the finish scene on a worker task, then switches
 * to the game thread to fill texts, wire the back button and add the popup over a dim layer.
 * Dispose cancels and waits for a pending finish build.
 */
#region

using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using Evtero.States;
using Plugin.MiniGame;
using Slots.Common.Utils;

#endregion

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    public class PopupsRound : IDisposable
    {
        #region Public Properties

        /// <summary>
        /// Root of the intro popup; null until ShowIntroScene builds it.
        /// </summary>
        public SceneObject StartScene { get; private set; }

        #endregion Public Properties

        #region Private Fields

        private Round m_currentRound;

        private Game m_game;

        private IContentManager m_contentManager;

        private ConfigReader m_configReader;

        /// <summary>
        /// Pending finish-scene build; Dispose only cancels, waits and cleans up when this is set.
        /// </summary>
        private Task m_finishTask;

        /// <summary>
        /// Copy of m_tokenSource.Token read by the worker in BuildFinishSceneAsync; each
        /// ShowFinishScreen call replaces both.
        /// </summary>
        private CancellationToken m_token;

        private CancellationTokenSource m_tokenSource;

        /// <summary>
        /// Written on the worker thread by BuildFinishSceneAsync and read on the game thread only
        /// after that task has completed.
        /// </summary>
        private SceneObject m_finishScene;

        /// <summary>
        /// Initial pressed state given to the finish popup's share checkbox.
        /// </summary>
        private bool m_shareResult;

        private bool m_isShareActive;

        #endregion Private Fields

        #region Events

        /// <summary>
        /// Raised by the finish popup's back button with the round as sender; the args carry true
        /// only when the share checkbox was found and is pressed at tap time.
        /// </summary>
        public event EventHandler<CloseRequestEventArgs> CloseRequestPopup;

        /// <summary>
        ///     Raised when round is ready to start,
        ///     after bonus intro popup has been closed
        /// </summary>
        public event EventHandler OnAfterCloseStartPopup;

        /// <summary>
        ///     Raised after bonus Finish Popup scene has been initialized
        /// </summary>
        public event EventHandler<SceneObject> OnAfterAddFinishPopup;

        /// <summary>
        ///     Raised after bonus Finish Popup has been added, when finish sound needs to be played
        /// </summary>
        public event EventHandler<FinishResult> OnPlayFinishSound;

        #endregion Events

        #region Public methods

        /// <summary>
        /// Only stores references and builds nothing, so it must run before ShowIntroScene or
        /// ShowFinishScreen.
        /// </summary>
        public void Create(Round round, Game game, IContentManager contentManager, ConfigReader configReader, bool shareResult, bool isShareActive)
        {
            m_currentRound = round;
            m_contentManager = contentManager;
            m_game = game;
            m_configReader = configReader;
            m_shareResult = shareResult;
            m_isShareActive = isShareActive;
        }

        public void ShowIntroScene()
        {
            // disable bonus round touches
            m_currentRound.SetRoundTouchable(false);

            var sceneBuilder = new global::Evtero.Scene.SceneBuilder(m_currentRound.Game, m_contentManager);
            var sceneResource = m_contentManager.Load<SceneResource>(m_configReader.IntroSceneDescription.ScenePath + m_configReader.IntroSceneDescription.SceneFile);
            StartScene = sceneBuilder.BuildSceneObject<SceneObject>("root", sceneResource);

            // The container copies the round scene's position and size and takes the highest draw
            // order, so the popup and its dim layer cover the round.
            var startScContainer = new SceneObject(m_game, m_contentManager) { DrawOrder = int.MaxValue };
            startScContainer.Model.Position = m_currentRound.Scene.Model.Position;
            startScContainer.Model.Size = m_currentRound.Scene.Model.Size;
            startScContainer.Model.HPositionAlignment = HAlignment.Middle;
            startScContainer.Model.VPositionAlignment = VAlignment.Middle;

            StartScene.Model.HPositionAlignment = HAlignment.Middle;
            StartScene.Model.VPositionAlignment = VAlignment.Middle;

            startScContainer.AddChild(StartScene);

            if (m_configReader.IntroSceneDescription.DimIntroScene)
            {
                // The fade sits one draw order below the intro root inside the same container, so
                // it is drawn under the popup and removed together with it.
                DimScene(startScContainer, StartScene.DrawOrder - 1);
            }

            var btn = (AbstractButton)StartScene.FindById(m_configReader.IntroSceneDescription.PlayButton);

            btn.TouchUp += (o, t1, t2) =>
            {
                m_currentRound.SoundManager.Play("start_button");

                // The intro animation is looked up on the configured container first; if that
                // container is absent, the button itself is used when its state machine owns the
                // intro state.
                var btnSc = StartScene.FindById<SceneObject>(m_configReader.IntroSceneDescription.IntroStateContainer);

                if (btnSc == null && btn.StateMachine.FindStateById<State>(m_configReader.IntroSceneDescription.IntroAnimation) != null)
                {
                    btnSc = btn;
                }

                // A null state means there is no intro animation, so the else branch closes the
                // popup immediately.
                var popupState = SetStateStartPopup(btnSc);
                if (popupState != null)
                {
                    // Closing waits for the intro state's enter action to finish; the handler is
                    // subscribed before the event is posted so a completion is not missed.
                    Utils.SubscribeFireOnceEvent(
                    a => { popupState.EnterAction.Done += a; },
                    a => { popupState.EnterAction.Done -= a; },
                    () =>
                    {
                        RemoveStartPopup(startScContainer);
                        m_currentRound.SetRoundTouchable(true);
                    });
                    if (btnSc != null)
                    {
                        btnSc.StateMachine.PostEvent(new ParamEvent<FastString>(popupState.Id));
                    }
                    else
                    {
                        StartScene.StateMachine.PostEvent(new ParamEvent<FastString>(popupState.Id));
                    }
                }
                else
                {
                    RemoveStartPopup(startScContainer);
                    m_currentRound.SetRoundTouchable(true);
                }

                // The intro song is stopped and background music started at the moment of the
                // press, not after the animation ends.
                if (m_configReader.IntroSceneDescription.IsBgMusicAvaible)
                {
                    m_currentRound.SoundManager.Stop("start_bonus_song");
                    m_currentRound.SoundManager.Play("bg_music", true);
                }
            };

            m_currentRound.Scene.AddChild(startScContainer);

            if (m_configReader.IntroSceneDescription.IsBgMusicAvaible)
            {
                m_currentRound.SoundManager.Play("start_bonus_song", true);
            }
        }

        /// <summary>
        /// Removing the container also removes the dim layer added inside it.
        /// </summary>
        private void RemoveStartPopup(GameComponent startScContainer)
        {
            m_currentRound.Scene.RemoveChild(startScContainer);

            OnAfterCloseStartPopup?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Yields null for a null object or state machine, which callers treat as no intro
        /// animation.
        /// </summary>
        private State SetStateStartPopup(SceneObject obj)
        {
            return obj?.StateMachine?.FindStateById<State>(m_configReader.IntroSceneDescription.IntroAnimation);
        }

        /// <summary>
        /// finishStateIndex picks the win or lose state variant; when null the round's RoundId is
        /// used.
        /// </summary>
        public void ShowFinishScreen(FinishResult result, int? finishStateIndex)
        {
            // Finish popup
            m_tokenSource = new CancellationTokenSource();
            m_token = m_tokenSource.Token;

            // Captured locally so the continuation checks the token created by this call even if a
            // later call replaces the fields.
            var token = m_token;
            m_finishTask = BuildFinishSceneAsync();
            // The continuation runs whether the build finished, failed or was cancelled. If it did
            // not finish, the popup is not initialized or added.
            m_finishTask.ContinueWith(continuation =>
            {
                // The token is checked too, because BuildFinishSceneAsync swallows
                // OperationCanceledException and the task then ends RanToCompletion after a
                // cancel.
                if (continuation.IsFaulted || continuation.IsCanceled || token.IsCancellationRequested)
                {
                    var error = continuation.Exception;
                    return;
                }

                // Send runs the delegate synchronously on the game thread, where scene objects are
                // initialized and added.
                m_game.Platform.GameThreadEnvironment.SynchronizationContext.Send(x =>
                {
                    // Dispose may cancel between the worker finishing and this delegate running,
                    // and a null scene means the build stopped before assigning it.
                    if (token.IsCancellationRequested || m_finishScene == null)
                    {
                        return;
                    }

                    // InitializeFinishScene sets the draw order to int.MaxValue before
                    // AddFinishPopup reads it, so the dim layer lands at int.MaxValue - 1, just
                    // under the popup.
                    InitializeFinishScene(result, finishStateIndex);
                    AddFinishPopup(result);
                }, null);
            });

        }

        /// <summary>
        /// If the round or its scene is gone, nothing is added and no sound event is raised.
        /// </summary>
        private void AddFinishPopup(FinishResult result)
        {
            if (m_currentRound != null && m_currentRound.Scene != null)
            {
                m_currentRound.Scene.AddChild(m_finishScene);
                DimScene(m_currentRound.Scene, m_finishScene.DrawOrder - 1);

                OnPlayFinishSound?.Invoke(this, result);
            }
        }

        /// <summary>
        /// The text ids are chosen by result.isWinning, and every match gets the comma-separated
        /// total and is then rescaled.
        /// </summary>
        private void FillFinishScreenTotalWin(ComplexGameComponent scene, FinishResult result)
        {
            var totals = scene.FindAllById<TextSceneObject>(result.isWinning
                                                                ? m_configReader.FinishSceneDescription.WinText
                                                                : m_configReader.FinishSceneDescription.LoseText);

            foreach (var total in totals)
            {
                total.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber((int)result.totalWin);
                Utils.FixTextScale(total);
            }
        }

        private void FillFininshScreenFormula(ComplexGameComponent scene, FinishResult result)
        {
            var formulas = scene.FindAllById<TextSceneObject>(result.isWinning
                                                                  ? m_configReader.FinishSceneDescription.FormulaWinText
                                                                  : m_configReader.FinishSceneDescription.FormulaLoseText);
            foreach (var formula in formulas)
            {
                // The formula is written only for a non-zero bet, keeping the division away from
                // zero; otherwise the text keeps its scene value but is still rescaled.
                if (Math.Abs(result.initialBet) > 0)
                {
                    // With totalWin 500 and initialBet 50 the multiplier is 10, so the parts read
                    // 10, x, 50, =, 500, each number passed through the comma formatter.
                    formula.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(result.totalWin / result.initialBet)
                                                + " x "
                                                + StringFormater.StringSeparatedByCommaFromNumber(result.initialBet)
                                                + " = "
                                                + StringFormater.StringSeparatedByCommaFromNumber(result.totalWin);
                }

                Utils.FixTextScale(formula);
            }
        }

        /// <summary>
        /// If m_token is already cancelled when scheduled, the task ends Canceled; a cancel seen
        /// inside the body ends it normally with m_finishScene unset.
        /// </summary>
        private Task BuildFinishSceneAsync()
        {
            // FinishScene
            return Task.Run(() =>
            {
                try
                {
                    var sceneBuilder = new SceneBuilder(m_game, m_contentManager);
                    var sceneResource = m_contentManager.Load<SceneResource>(m_configReader.FinishSceneDescription.ScenePath + m_configReader.FinishSceneDescription.SceneFile);

                    // Checked between the resource load and the build, so a cancel during loading
                    // skips the build.
                    this.m_token.ThrowIfCancellationRequested();
                    this.m_finishScene = sceneBuilder.BuildSceneObject<SceneObject>("root", sceneResource);
                }
                catch (OperationCanceledException)
                {
                }
            }, m_token);
        }

        /// <summary>
        /// Runs on the game thread after the build. It fills texts, sets the checkbox, wires the
        /// back button and posts the result state before raising OnAfterAddFinishPopup.
        /// </summary>
        private void InitializeFinishScene(FinishResult result, int? finishStateIndex)
        {
            var scene = m_finishScene;

            scene.Initialize();
            scene.Model.HPositionAlignment = HAlignment.Middle;
            scene.Model.VPositionAlignment = VAlignment.Middle;

            var finishState = scene.FindById<SceneObject>(m_configReader.FinishSceneDescription.FinishStateContainer);
            FillFinishScreenTotalWin(scene, result);
            FillFininshScreenFormula(scene, result);

            var checkbox = scene.FindById<AbstractButton>(m_configReader.FinishSceneDescription.CheckBox);
            if (checkbox != null)
            {
                checkbox.Down = m_shareResult;
            }

            // Hides every CheckBox found by type, not only the configured checkbox id.
            if (!m_isShareActive)
            {
                foreach (var checkBox in scene.FindByType<CheckBox>())
                {
                    Utils.SetVisibility(checkBox, false);
                }
            }

            scene.FindById<SceneObject>(result.isWinning ? m_configReader.FinishSceneDescription.BackButtonWin : m_configReader.FinishSceneDescription.BackButtonLose)
                 .TouchUp += (o, t1, t2) =>
                             {
                                 var e = new CloseRequestEventArgs(false);
                                 // The checkbox is read when the button is tapped, so a toggle
                                 // made after the popup opened decides the args.
                                 if (checkbox != null && checkbox.Down)
                                 {
                                     e = new CloseRequestEventArgs(true);
                                 }

                                 CloseRequestPopup?.Invoke(m_currentRound, e);

                                 m_currentRound.Scene?.RemoveChild(scene);
                             };

            if (finishState != null)
            {
                var stateMachine = finishState.StateMachine;
                // For example, if WinState were "win_{0}", finishStateIndex null and RoundId 2,
                // the posted event would be "win_2".
                string currentStateName = result.isWinning
                                              ? string.Format(m_configReader.FinishSceneDescription.WinState, finishStateIndex ?? m_currentRound.RoundId)
                                              : string.Format(m_configReader.FinishSceneDescription.LoseState, finishStateIndex ?? m_currentRound.RoundId);

                stateMachine.PostEvent(new ParamEvent<FastString>(currentStateName));
            }

            // Raised before AddFinishPopup adds the scene to the round, so handlers get the
            // filled-in scene while it is still detached.
            OnAfterAddFinishPopup?.Invoke(this, scene);

            scene.DrawOrder = int.MaxValue;
        }

        /// <summary>
        /// Adds a FadeSceneObject built with 0.5f at the given draw order, so it is drawn under
        /// anything at drawOrder + 1.
        /// </summary>
        private void DimScene(SceneObject container, int drawOrder)
        {
            var fade = new Slots.Common.Utils.FadeSceneObject(m_game, m_contentManager, 0.5f);
            fade.DrawOrder = drawOrder;
            container.AddChild(fade);
        }

        /// <summary>
        /// Does nothing unless ShowFinishScreen has started a build; the intro popup is not touched
        /// here.
        /// </summary>
        public void Dispose()
        {
            if (m_finishTask != null)
            {
                m_tokenSource.Cancel();
                try
                {
                    // Waiting lets the worker stop before the scene is deinitialized; an
                    // AggregateException from a cancelled or faulted task is swallowed.
                    m_finishTask.Wait();
                }
                catch (AggregateException)
                {
                }
                m_finishTask = null;

                this.m_tokenSource.Dispose();
                this.m_tokenSource = null;

                // The scene may have been built but never initialized or shown if cancellation
                // came first.
                if (m_finishScene != null)
                {
                    m_finishScene.Deinitialize();
                }
            }
        }

        #endregion Public methods
    }
}
