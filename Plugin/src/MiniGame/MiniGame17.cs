/*
 * Runs a multi-round pick game. Create reads the item count and id patterns from the intro config,
 * then builds the current round scene, a shared info overlay and, when needed, a start popup that
 * keeps controls off until Play is tapped. A tap on a RoundItem locks every item and plays the
 * pick animation. ProcessResponse waits for that animation, then ShowResults plays the win or lose
 * animation, reveals the amounts of the items not picked, and either finishes or calls GoToRound.
 * GoToRound builds the next round scene underneath the old one and swaps them after a transition.
 * Round 5 has no "Professor" animation and plays a "finale" action instead, and m_currRound
 * selects scenes, states and music throughout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene;
using Evtero.States;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using Plugin.Common;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common.Utils;
using DateTime = System.DateTime;
using Math = System.Math;

namespace Plugin.MiniGame
{
    public class MiniGame17 : SmartMiniGamePluginV2
    {
        public MiniGame17(GameService gameService, StartParams startParams)
            : base(1, 17, gameService, startParams)
        {
            // Widget ids that ShowFinishScreen looks up in the finish popup: back button, share
            // checkbox, and separate total and formula texts for the win and lose cases.
            ResConfig.finalPopupBackButton = "backBtn";
            ResConfig.finalPopupShareCheckbox = "shareCheckbox";
            ResConfig.finalPopupTotalwin = "win_text";
            ResConfig.finalPopupFormula = "win_formula_text";
            ResConfig.finalPopupTotalwinLoseCase = "lose_text";
            ResConfig.finalPopupFormulaLoseCase = "lose_formula_text";
        }

        /// <summary>
        /// State machine of the "Professor" object in the round scene. It is not reassigned when
        /// round 5 is built, and every use is guarded by m_currRound != 5.
        /// </summary>
        private StateMachine m_buttonsStMachine;
        /// <summary>
        /// One state machine per item button ("btn0", "btn1", …) of the current round scene.
        /// ShowResults posts "dim" to the items that were not picked.
        /// </summary>
        private StateMachine[] m_buttonsStMachines;
        /// <summary>
        /// Info panel state machine in the overlay; UpdateRoundInfo posts "level" + (round - 1) to
        /// it.
        /// </summary>
        private StateMachine m_roundStMachine;

        /// <summary>
        /// Win and lose animation objects in the overlay; ShowResults picks one of them by
        /// levelAmount.
        /// </summary>
        private SceneObject m_winObj;
        private SceneObject m_loseObj;

        private TextSceneObject m_winAmountText;

        /// <summary>
        /// Dimmed-results overlay. The two arrays below are indexed by local item index and sized
        /// by ItemsCount.
        /// </summary>
        private StateMachine m_dimmedStMachine;
        private TextSceneObject[] m_dimmedAmountTexts;
        private StateMachine[] m_dimmedTextsStMachines;

        /// <summary>
        /// Set by ProcessConfig from the intro config. ItemPattern and PrizeTextPattern are format
        /// strings that take the item index as {0}.
        /// </summary>
        protected string PrizeTextPattern { get; set; }
        protected string ItemPattern { get; set; }
        protected int ItemsCount { get; set; }

        /// <summary>
        /// Finish scene from the last BuildFinishScene call; ShowFinishScreen posts "win" or "lose"
        /// to its "page" child.
        /// </summary>
        private SceneObject m_finishScene;

        /// <summary>
        /// Scene of the round being played, replaced in GoToRound. It is also used to center the
        /// popups.
        /// </summary>
        private SceneObject m_minigameSceneObject;

        /// <summary>
        /// Key of the looping background track that is playing, kept so the next track can stop it
        /// first.
        /// </summary>
        private string m_currBgMusic = "";

        /// <summary>
        /// Item wrappers for the current round. UpdateItems rebuilds the list and Destroy disposes
        /// it.
        /// </summary>
        private readonly List<RoundItem> m_items = new List<RoundItem>();

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            // Cleared before base.Create, so the reposition branch below runs only if the flag is
            // set again after this line.
            m_needsSceneReposition = false;
            base.Create(game, commonContentManager);
            // ProcessConfig must run before BuildMainSceneObject, because ItemsCount sizes the
            // button state machine array built there.
            ProcessConfig();

            var mainScene = BuildMainSceneObject();
            m_minigameSceneObject = mainScene;
           
            if (mainScene != null)
            {
                if (m_needsSceneReposition)
                {
                    // Centers the scene horizontally in the coordinate system. A positive origin X
                    // is moved by the same delta so the pivot stays put; for example, width 1136,
                    // scene width 1000 and previous X 0 give X = 68 and origin X + 68.
                    Vector2D prevPosition = m_minigameSceneObject.Model.Position;
                    m_minigameSceneObject.Model.Position = new Vector2D((Utils.CoordinateSystem.Width - m_minigameSceneObject.Model.Size.Width) * 0.5f, m_minigameSceneObject.Model.Position.Y);
                    if (m_minigameSceneObject.Model.Origin.X > 0)
                    {
                        m_minigameSceneObject.Model.Origin = new Vector2D(m_minigameSceneObject.Model.Origin.X+m_minigameSceneObject.Model.Position.X-prevPosition.X, m_minigameSceneObject.Model.Origin.Y);
                    }

                }

                m_rootScene.AddChild(mainScene);
            
                Rectangle reel = Utils.CoordinateSystem;
                // Shifts left by half of (1136 minus the coordinate system width); a width of 960
                // gives a shift of (1136 - 960) / 2 = 88.
                mainScene.Model.Position = new Vector2D(mainScene.Model.Position.X - (1136 - reel.Width) / 2f, mainScene.Model.Position.Y);
            }

            // The overlay, result objects and start popup are built only when a bonus start
            // message exists. Otherwise the overlay fields used by ShowResults and UpdateRoundInfo
            // stay null.
            if (m_bonusStartGameMessage != null)
            {
                var builder = new SceneBuilder(m_game, m_roundContentManager);

                // The overlay comes from a fixed path and stays in the root while round scenes are
                // swapped beneath it.
                SceneResource res = m_roundContentManager.Load<SceneResource>("bonus/round/scenInfo.object");
                SceneObject scInfo = builder.BuildSceneObject<SceneObject>("root", res);
                m_rootScene.AddChild(scInfo);

                CentringForIpad(scInfo);
                Rectangle reel = Utils.CoordinateSystem;
                // Off iPad the Utils fix-up places the overlay; on iPad it is shifted by the 1136
                // offset only when its model size is zero.
                if (!Utils.IsIPad)
                    Utils.FixSlotCoordinateSystemPosition(scInfo);
                else if (scInfo.Model.Size.IsZero)
                {
                    scInfo.Model.Position = new Vector2D(scInfo.Model.Position.X - (1136 - reel.Width) / 2f,
                        scInfo.Model.Position.Y);
                }
                    

                

                // m_textTotalWin is an inherited field; UpdateTotalWinText fills it now and again
                // after each result.
                m_textTotalWin = scInfo.FindById<TextSceneObject>("total_win");
                UpdateTotalWinText();

                m_roundStMachine = scInfo.FindById<SceneObject>("InfoPanel").StateMachine;

                m_winObj = scInfo.FindById<SceneObject>("WinLevelAnim");
                m_winAmountText = m_winObj.FindById<TextSceneObject>("winText");
                m_loseObj = scInfo.FindById<SceneObject>("loose_anim");


                m_dimmedStMachine = scInfo.FindById<SceneObject>("DimmedText").StateMachine;

                // Expects overlay objects "dimmedResult0" … "dimmedResult{ItemsCount-1}", each
                // with a "dimmedWinText" child.
                m_dimmedTextsStMachines=new StateMachine[ItemsCount];
                m_dimmedAmountTexts=new TextSceneObject[ItemsCount];




                for (int i = 0; i < ItemsCount; i++)
                {
                    var dimResultObj = scInfo.FindById<SceneObject>("dimmedResult" + i);
                    m_dimmedTextsStMachines[i] = dimResultObj.StateMachine;
                    m_dimmedAmountTexts[i] = dimResultObj.FindById<TextSceneObject>("dimmedWinText");
                 
                }

                // Items are looked up from the root, so UpdateItems finds the item objects inside
                // the round scene just added.
                m_mainScene = m_rootScene;
                UpdateItems(m_rootScene);


                // ShowStartUpScreen is true for fresh starts, and for restored sessions still at
                // bonus level 0.
                if (ShowStartUpScreen())
                {
                    var startScContainer = new SceneObject(m_game, m_globalContentManager);

                    // The start popup gets its own content manager, and the Play handler destroys
                    // it together with the popup.
                    var startContentManager = CreateManagedContentManager(m_game.Platform, m_globalContentManager, this.GetPackageName());

                    res = startContentManager.Load<SceneResource>(GetStartPath() + "scene.object");
                    
                    var startSc = builder.BuildSceneObject<SceneObject>("root", res);
                    // Play removes the loading background if present, then the whole container
                    // (dim plus popup). It frees the popup content, turns controls on, and
                    // replaces the intro music with the round track.
                    startSc.FindById<SceneObject>("playBtn").TouchUp += delegate
                                                                                {
                        
                        m_soundManager.Play("button_click");
                        var bgSpr = m_rootScene.FindById<SceneObject>(ResConfig.backgroundLoadingSprite);
                        if (bgSpr != null)
                        {
                            m_rootScene.RemoveChild(bgSpr, ComponentRemoveMode.RemoveAndDestroy);
                        }
                        m_rootScene.RemoveChild(startScContainer, ComponentRemoveMode.RemoveAndDestroy);

                        DestroyManagedContentManager(startContentManager);
                        EnableControls(true);
                        PlayRoundBackgroundMusic();
                    };

                    var startPopupDimSprite = CreateDimSprite();
                    startScContainer.AddChild(startPopupDimSprite);

                    
                    startScContainer.AddChild(startSc);
                    // Controls stay off while the start popup is open, so items can't be picked
                    // behind it.
                    EnableControls(false);
                    m_rootScene.AddChild(startScContainer);
                    
                    // With a zero model size the container is moved by the 1136 offset; off iPad
                    // the coordinate system Left is added as well.
                    if (startScContainer.Model.Size.IsZero)
                    {
                        var startx = startScContainer.Model.Position.X - (1136 - reel.Width) / 2f + (Utils.IsIPad ? 0 : Utils.CoordinateSystem.Left);
                        startScContainer.Model.Position = new Vector2D(startx, startScContainer.Model.Position.Y);
                    }
                    CentringPopupForIPad(startSc, mainScene);
                    if (!Utils.IsIPad)
                        Utils.FixSlotCoordinateSystemPosition(startSc);
                }
                
            }
        }

        /// <summary>
        /// On iPad, centers the popup horizontally using the main scene's width rather than the
        /// popup's width.
        /// </summary>
        private void CentringPopupForIPad(SceneObject startScene, SceneObject mainScene)
        {
            if (Utils.IsIPad)
            {
                startScene.Model.Position = new Vector2D(m_game.GraphicsDevice.CoordinateSystem.Left + (m_game.GraphicsDevice.CoordinateSystem.Width - mainScene.Model.Size.Width)*0.5f, startScene.Model.Position.Y);
            }
        }

        /// <summary>
        /// On iPad, centers the scene and applies the slot fix-up. It then moves origin X by half
        /// of the resulting position shift and moves the scene left by (coordinate system width -
        /// scene width).
        /// </summary>
        private void CentringForIpad(SceneObject mainScene)
        {
            if (Utils.IsIPad)
            {
                var oldpos = new Vector2D(mainScene.Model.Position);
                Utils.CenterScene(mainScene, m_game);
                Utils.FixSlotCoordinateSystemPosition(mainScene);
                Vector2D biasNew = (mainScene.Model.Position - oldpos)*0.5f;
                mainScene.Model.Origin = new Vector2D(mainScene.Model.Origin.X + biasNew.X, mainScene.Model.Origin.Y);
                mainScene.Model.Position -= new Vector2D(Utils.CoordinateSystem.Width - mainScene.Model.Size.Width, 0);
            }
        }

        private FadeSceneObject CreateDimSprite()
        {
            // Each call creates a new dim object, which the caller adds to the scene.
            return new FadeSceneObject(m_game, m_globalContentManager, 0.5f);
        }

        #region Scene and widgets initialization
        /// <summary>
        /// Loads the scene for m_currRound, caches each item button's state machine and, except in
        /// round 5, the Professor state machine. It returns the scene without adding it to the
        /// tree, because Create and GoToRound add and position it themselves.
        /// </summary>
        private SceneObject BuildMainSceneObject()
        {
            if (m_roundContentManager == null)
            {
                m_roundContentManager = CreateManagedContentManager(m_game.Platform, m_roundContentManager, this.GetPackageName());
            }

            var builder = new SceneBuilder(m_game, m_roundContentManager);

            SceneResource res = m_roundContentManager.Load<SceneResource>(GetScenePath(m_currRound));
            SceneObject scene = builder.BuildSceneObject<SceneObject>("root", res);



            // The array is replaced on every call, so it always refers to the newest round scene's
            // buttons.
            m_buttonsStMachines = new StateMachine[ItemsCount];
            for (int i = 0; i < ItemsCount; i++)
                m_buttonsStMachines[i] = scene.FindById<SceneObject>("btn" + i).StateMachine;

            if (m_currRound != 5)
                m_buttonsStMachine = scene.FindById<SceneObject>("Professor").StateMachine;

           
           
            CentringForIpad(scene);
            return scene;
        }

        /// <summary>
        /// Rebuilds m_items for the given scene. Item i uses object id Format(ItemPattern,
        /// FirstItemIndex + i) and prize id Format(PrizeTextPattern, same index); for example,
        /// pattern "item{0}", offset 0 and count 3 give item0..item2.
        /// </summary>
        private void UpdateItems(SceneObject scene)
        {
            m_items.Clear();
            for (int i = 0; i < ItemsCount; i++)
            {
                int index = FirstItemIndex + i;
                var item = new RoundItem(scene.FindById<SceneObject>(string.Format(ItemPattern, index)), string.Format(PrizeTextPattern, index));
                // Each item reports its tap through ButtonOnUp, which drops these subscriptions
                // after one pick.
                item.ItemSelected += ButtonOnUp;
                m_items.Add(item);
            }
        }

        #endregion

        public override void Start()
        {
            // Round info is posted only after base.Start; intro music is chosen by the round being
            // played.
            base.Start();
            UpdateRoundInfo();
            PlayIntroBackgroundMusic();
        }

 

        private string GetScenePath(int round)
        {
           // Round numbers are 1-based and scene files 0-based: round 1 loads
           // "bonus/round/scenLevel0.object".
           return GetRoundPath() + string.Format("scenLevel{0}.object", round - 1);
        }


        protected void ButtonOnUp(object sender, TouchEventArgs e)
        {
            // Taps are ignored while controls are off, for example during the start popup or after
            // Finish.
            if (!m_sceneControlsEnabled)
                return;

            RoundItem itemObject = sender as RoundItem;
  
            // The index is the item's position in m_items, which is the local selection used for
            // state names and response.icons.
            OnItemSelected(m_items.IndexOf(itemObject));
            m_soundManager.Play("item_click");

            // Allows only one pick per round: every item is unsubscribed and made untouchable.
            // GoToRound re-enables touch after the transition, and UpdateItems subscribes the new
            // items.
            foreach (RoundItem item in m_items)
            {
                item.ItemSelected -= ButtonOnUp;
                item.IsTouchable = false;
            }

            UpdateRoundItemTouchable(false);
        }

        

        protected override void OnItemSelected(int selection)
        {
            if (m_currRound != 5)
            {
                // The sound handler is attached to the goItemN enter action before the event is
                // posted, so the completion is not missed.
                m_buttonsStMachine.FindStateById<State>("goItem" + selection).EnterAction.Done += () =>
                                                                                                                {
                                                                                                                    if(!IsDisposed)
                                                                                                                        m_soundManager.Play("item_animation_done");
                                                                                                                };
                m_buttonsStMachine.PostEvent(new ParamEvent<FastString>("goItem" + selection));
            }

            // base.OnItemSelected runs after the animation starts; the server response comes back
            // later through ProcessResponse.
            base.OnItemSelected(selection);
        }
        

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            // The response can arrive before or after the goItemN animation ends. Results are
            // shown at once if it has ended, otherwise when it does; round 5 has no such animation
            // and shows them directly.
            if (m_currRound != 5)
            {
                var state = m_buttonsStMachine.FindStateById<State>("goItem" + localSelection);
                if (state.EnterAction.IsDone)
                {
                    ShowResults(response, localSelection);
                }
                else
                    state.EnterAction.Done += () =>
                    {
                        if (!IsDisposed)
                            ShowResults(response, localSelection);
                    };
            }
            else
                ShowResults(response, localSelection);






           
        }

        /// <summary>
        /// Plays the picked item's win or lose animation. Once that ends, it reveals the other
        /// items' amounts, and the first revealed item's animation decides between Finish and
        /// GoToRound.
        /// </summary>
        private void ShowResults(BonusLevelResponse response, int localSelection)
        {
            // A pick counts as a win only when levelAmount > 0; zero shows the lose object.
            bool isWinning = response.levelAmount > 0;
            m_winAmountText.Text = StringFormater.StringSeparatedByCommaFromNumber(response.levelAmount);
            
            string userResult = m_currRound == 5 ? "start_level5" : "start";
             
            var userResultStMachine = isWinning ? m_winObj.StateMachine : m_loseObj.StateMachine;
            var userResultState = userResultStMachine.FindStateById<State>(userResult);

            // "clean" resets the result object before the start state is posted again later in
            // this method.
            userResultStMachine.PostEvent(new ParamEvent<FastString>("clean"));

            // The dimmed overlay state used in round 5 differs from the one used in the other
            // rounds.
            string dimmedResults = m_currRound == 5 ? "level4" : "level0";

            m_dimmedStMachine.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
            // Runs once, when the win or lose start state has finished entering. In round 5 that
            // happens only after the finale action below.
            Utils.SubscribeFireOnceEvent(
                a => userResultState.EnterAction.Done += a,
                a => userResultState.EnterAction.Done -= a,
                () =>
                    {
                        if (IsDisposed)
                            return;

                        UpdateTotalWinText();

                        m_dimmedStMachine.PostEvent(new ParamEvent<FastString>(dimmedResults));


                        bool first = true;
                        for (int i = 0; i < ItemsCount; i++)
                        {
                           // Each dimmed text is hidden first; only items other than the picked
                           // one are revealed again.
                           var state = m_dimmedTextsStMachines[i];
                            state.PostEvent(new ParamEvent<FastString>("hide"));

                            if (i != localSelection)
                              {
                                    // response.icons is indexed by local item index, so it needs
                                    // at least ItemsCount entries. An amount above 0 shows the
                                    // "win" state, and 0 or below shows "lose".
                                    int icon = response.icons[i];
                                    string dimtxt = icon > 0 ? "win" : "lose";

                                    // Only the first non-picked item's reveal drives what happens
                                    // next, so Finish or GoToRound is triggered once per result.
                                    if (first)
                                    {
                                        first = false;
                                        State dimtxtState = state.FindStateById<State>(dimtxt);

                                        Utils.SubscribeFireOnceEvent(
                                            a => dimtxtState.EnterAction.Done += a,
                                            a => dimtxtState.EnterAction.Done -= a,
                                            () =>
                                                {
                                                    if (IsDisposed)
                                                        return;

                                                    // m_isMinigameFinished decides whether this pick
                                                    // ends the game, which shows the finish screen after
                                                    // 2000 ms, or moves to the next round.
                                                    if (m_isMinigameFinished)
                                                        Finish(
                                                            new FinishResult(response.totalWin, response.totalbet, isWinning,
                                                                             true),2000);
                                                    else
                                                        GoToRound(response, localSelection);
                                                });
                                    }

                                    m_dimmedAmountTexts[i].Text = StringFormater.StringSeparatedByCommaFromNumber(icon);

                                    state.PostEvent(new ParamEvent<FastString>(dimtxt));
                                    m_buttonsStMachines[i].PostEvent(new ParamEvent<FastString>("dim"));
                              }
                            
                        }

                    
                       
                        
                    });

            // In round 5 the finale action named by outcome and pick plays first (winning with
            // pick 2 gives "win2"), and its completion starts the win or lose animation.
            if (m_currRound == 5)
            {
                string extraName = (isWinning ? "win" : "lose") + localSelection;
                var extraAction = m_minigameSceneObject.FindById<SceneObject>("finale").Actions[extraName];

                Utils.SubscribeFireOnceEvent(
                              a => extraAction.Done += a,
                              a => extraAction.Done -= a,
                              () =>
                              {
                                  if (IsDisposed)
                                      return;

                                  userResultStMachine.PostEvent(new ParamEvent<FastString>(userResult));
                                  m_soundManager.Play(isWinning ? "round_item_win" : "round_item_lose");
                              });

                m_minigameSceneObject.StateMachine.PostEvent(new ParamEvent<FastString>(extraName));
                m_soundManager.Play("round5_item_choose");
            }
            else
            {
                userResultStMachine.PostEvent(new ParamEvent<FastString>(userResult));
                m_soundManager.Play(isWinning ? "round_item_win" : "round_item_lose");
            }

        }



        protected override void Finish(FinishResult result, double delay=2000)
        {
            // Controls are turned off first, so no item can be tapped while the finish screen is
            // pending.
            EnableControls(false);

            // With a result, the total win is reported and the finish screen opens after delay ms;
            // a null result closes the game without a share request.
            if (result != null)
            {
                OnGameFinished(result.totalWin);
                BuildDelayedAction(() => ShowFinishScreen(result), delay);
            }
            else
            {
                FireCloseRequest(new CloseRequestEventArgs(false));
            }
        }

        protected override void GoToRound(BonusLevelResponse response, int localSelection)
        {
            if (IsDisposed)
                return;

            // Wall-clock time in ms at entry, used below to hold back the transition until at
            // least 1000 ms after this point.
            long elapsedTime = DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond;

            var prevScene = m_minigameSceneObject;

            // The round number goes up before the scene is built, because BuildMainSceneObject
            // loads the scene for m_currRound.
            m_currRound++;

            var newScene = BuildMainSceneObject();
            // The new scene is drawn under the old one, so the old scene's transition plays on top
            // of it.
            newScene.DrawOrder = prevScene.DrawOrder - 1;

            m_minigameSceneObject = newScene;

            m_rootScene.AddChild(newScene);
            Rectangle reel = Utils.CoordinateSystem;

            // Off iPad the new scene always gets the 1136 offset; on iPad only when its model size
            // is zero.
            if (!Utils.IsIPad)
            {
                centrRound(newScene, reel);
            }

            else
            {
                if (newScene.Model.Size.IsZero)
                {
                    centrRound(newScene, reel);
                }
            }

            // Subscribed before PerformRoundTransition posts "transition" + N, so the completion
            // is seen. Once it ends, items are rebound to the new scene, the old scene is removed,
            // and touch and music are restored.
            prevScene.StateMachine.FindStateById<State>("transition" + localSelection).EnterAction.Done += () =>
                          {
                              if (IsDisposed)
                                  return;
                              UpdateItems(newScene);

                              RemoveFromMainScene(prevScene, true);

                              UpdateRoundInfo();

                              UpdateRoundItemTouchable(true);

                              PlayRoundBackgroundMusic();
                          };


            // Milliseconds spent building the new scene. If scene building took 300 ms, the
            // transition is delayed by the remaining 700 ms; if it took over 1000 ms, it starts at
            // once.
            long delaySpan = Math.Abs(DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond - elapsedTime);
            if (delaySpan> 1000)
                PerformRoundTransition(localSelection, prevScene, newScene);
            else
            {
                Utils.BuildDelayedAction(() =>
                                         {
                                             if (IsDisposed)
                                                 return;
                                             PerformRoundTransition(localSelection, prevScene, newScene);
                                         }, 1000 - delaySpan, m_game.Platform.GameThreadEnvironment.SynchronizationContext,
                                         null);
            }
            

        }

        /// <summary>
        /// Applies the same (1136 - width) / 2 left shift used in Create to a newly built round
        /// scene.
        /// </summary>
        private static void centrRound(SceneObject newScene, Rectangle coordinateSystem)
        {
            newScene.Model.Position = new Vector2D(newScene.Model.Position.X - (1136 - coordinateSystem.Width) / 2f, newScene.Model.Position.Y);
        }

        private void PerformRoundTransition(int localSelection, SceneObject prevScene, SceneObject newScene)
        {
            // Transition and appearance states are suffixed with the picked index, so each pick
            // can have its own scene change.
            prevScene.StateMachine.PostEvent(new ParamEvent<FastString>("transition" + localSelection));
            newScene.StateMachine.PostEvent(new ParamEvent<FastString>("appearance" + localSelection));
            m_soundManager.Play("round_transition");
        }

        private void UpdateRoundInfo()
        {
            // Round 1 posts "level0" and round 3 posts "level2".
            m_roundStMachine.PostEvent(new ParamEvent<FastString>("level" + (m_currRound - 1)));


           }

        private void PlayIntroBackgroundMusic()
        {
            // The intro track plays only in round 1; later rounds go straight to the round track.
            if (m_currRound > 1)
            {
                PlayRoundBackgroundMusic();
            }
            else
            {
                m_currBgMusic = "intro_bg_music";
                m_soundManager.Play(m_currBgMusic, true);
            }
        }

        private void PlayOutroBackgroundMusic(bool isWinning)
        {
            // The previous track is stopped by its key before the new loop starts, so only one
            // background track plays.
            m_soundManager.Stop(m_currBgMusic);
            m_currBgMusic = isWinning ? "outro_bg_music_win" : "outro_bg_music_lose";
            m_soundManager.Play(m_currBgMusic, true);
        }

        private void PlayRoundBackgroundMusic()
        {
            m_soundManager.Stop(m_currBgMusic);
            // Round 3 plays "round3_bg_music".
            m_currBgMusic = string.Format("round{0}_bg_music", m_currRound);
            m_soundManager.Play(m_currBgMusic, true);
        }



        /// <summary>
        /// Loads the same finish scene whatever the isWinning value, and keeps it in m_finishScene
        /// for ShowFinishScreen.
        /// </summary>
        protected override SceneObject BuildFinishScene(bool isWinning)
        {
            var builder = new SceneBuilder(m_game, m_roundContentManager);
            SceneResource res = m_roundContentManager.Load<SceneResource>("bonus/win/scene.object");

            var scene = builder.BuildSceneObject<SceneObject>("root", res);
            scene.Initialize();

            m_finishScene = scene;

            return scene;
        }

        protected override void ShowFinishScreen(FinishResult result)
        {
            MiniGamePlugin.Log.Debug("ShowFinishScreen: " + result);
            // ResultingWin is set even when the plugin is already disposed and nothing else is
            // shown.
            ResultingWin = (int)result.totalWin;

            if (IsDisposed)
                return;

            m_popupOpened = PopupOpened.Finish;

            var finishPopup = BuildFinishScene(result.isWinning);

            // The win and lose cases fill different text widgets, using the ids set in the
            // constructor.
            var finishPopupTotalWin = finishPopup.FindById<TextSceneObject>(result.isWinning ? ResConfig.finalPopupTotalwin : ResConfig.finalPopupTotalwinLoseCase);
            var finishPopupFormula = finishPopup.FindById<TextSceneObject>(result.isWinning? ResConfig.finalPopupFormula : ResConfig.finalPopupFormulaLoseCase);
            FillFinishScreenTotalWin(result, finishPopupTotalWin);
            FillFininshScreenFormula(result, finishPopupFormula);

           
            var checkbox = finishPopup.FindById<AbstractButton>(ResConfig.finalPopupShareCheckbox);
            // The share checkbox is optional. When present, it starts checked if sharing is
            // enabled and is visible only while sharing is active.
            if (checkbox != null)
            {
                checkbox.Down = _socialService.IsSharingEnabled();
                Utils.SetVisibility(checkbox, _socialService.IsSharingActive);
            }

            finishPopup.FindById<SceneObject>(ResConfig.finalPopupBackButton).TouchUp += (o, t1, t2) =>
            {
                m_soundManager.Play("button_click");

                var closeRequestArgs = new CloseRequestEventArgs(false);
                // Back sends a share request and closes with true only when the checkbox exists
                // and is checked; otherwise it closes with false.
                if (checkbox!=null && checkbox.Down)
                {
                    closeRequestArgs = new CloseRequestEventArgs(true);
                    SendShareRequest(result);
                }

                FireCloseRequest(closeRequestArgs);
            };

            // The dim sprite is added to the root before the popup.
            DimScene();

            m_rootScene.AddChild(finishPopup);

            Rectangle reel = Utils.CoordinateSystem;
            // With a zero model size the popup is moved by the 1136 offset, plus the coordinate
            // system Left off iPad.
            if (finishPopup.Model.Size.IsZero)
            {
                var x = finishPopup.Model.Position.X - (1136 - reel.Width) / 2f + (Utils.IsIPad ? 0 : Utils.CoordinateSystem.Left);
                finishPopup.Model.Position = new Vector2D(x, finishPopup.Model.Position.Y);
            }


            CentringPopupForIPad(finishPopup, m_minigameSceneObject);

            if (!Utils.IsIPad)
                Utils.FixSlotCoordinateSystemPosition(finishPopup);
            PlayFinishSound(result);

            // The popup's "page" child switches to its win or lose state, and the outro track
            // replaces the round music.
            m_finishScene.FindById<SceneObject>("page").StateMachine.PostEvent(new ParamEvent<FastString>(result.isWinning ? "win" : "lose"));
            
            PlayOutroBackgroundMusic(result.isWinning);
        }

        /// <summary>
        /// Turns touch on or off for every non-null item in the current list.
        /// </summary>
        protected void UpdateRoundItemTouchable(bool isToucheble)
        {
            if (m_items != null)
            {
                foreach (RoundItem item in m_items)
                {
                    if (item != null)
                        item.IsTouchable = isToucheble;
                }
            }
        }

        protected override bool ShowStartUpScreen()
        {
            // Restored sessions show the start popup only at bonus level 0; this requires
            // m_bonusStartGameMessage to be a SpinGameResponse.
            return ((m_startParams.IsRestored && ((SpinGameResponse)m_bonusStartGameMessage).bonusLevel == 0) || !m_startParams.IsRestored);
        }

        protected override void DimScene()
        {
            var popupDimSprite = CreateDimSprite();
            m_rootScene.AddChild(popupDimSprite);
        }

        protected override bool NeedCenterStartScreen => false;

        protected override string GetRoundPath()
        {
            return "bonus/round/";
        }

        protected override string PathForSoundManager()
        {
            return string.Format("bonus/common");
        }

        /// <summary>
        /// Does nothing; the finish screen's audio comes from PlayOutroBackgroundMusic in
        /// ShowFinishScreen.
        /// </summary>
        protected override void PlayFinishSound(FinishResult result)
	    {

	    }

        /// <summary>
        /// Offset added to each local item index when building object and prize ids in UpdateItems.
        /// </summary>
        protected virtual int FirstItemIndex { get { return 0; } }

        /// <summary>
        /// Reads &lt;item name=… value=…&gt; children of the &lt;intro&gt; element; unknown names
        /// are ignored. A missing ItemsCount leaves it at 0, and a non-numeric value makes
        /// int.Parse throw.
        /// </summary>
        private void ProcessConfig()
        {
            var introConfig = m_configFile.Root.Element("intro");
            if (introConfig != null)
            {
                foreach (XmlNode node in introConfig.Elements())
                {
                    if (node.Name == "item")
                    {
                        string value = node.Attribute("value");
                        switch (node.Attribute("name"))
                        {
                            case "ItemsCount":
                                ItemsCount = int.Parse(value);
                                break;

                            case "ItemPattern":
                                ItemPattern = value;
                                break;

                            case "PrizeTextPattern":
                                PrizeTextPattern = value;
                                break;
                        }
                    }
                }
            }
        }

        #region IDisposable pattern
        public override void Destroy()
        {
            // The base is destroyed first, then each item wrapper of the current round is disposed
            // and the list emptied.
            base.Destroy();

            foreach (RoundItem item in m_items)
            {
                item.Dispose();
            }
            m_items.Clear();
        }
       


        #endregion
    }
}
