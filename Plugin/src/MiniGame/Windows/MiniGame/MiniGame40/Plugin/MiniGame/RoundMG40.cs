/*
 * Runs a pick round with three present slots. Create builds a present button and a hidden result
 * scene for each slot and hooks a per-frame handler. That handler reveals the presents one by one
 * and keeps replaying random present animations on them. Each tap queues the slot index and a
 * display position. StartSelectedAnimation takes these entries in tap order, places the matching
 * result scene there, shows the won amount and updates the total win text. On the final pick it
 * also lays out the unpicked slots' result scenes at their buttons and ends the round after the
 * chosen one's animation finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValvoRix.Infrastructure.Helpers;
using ValvoRix.Infrastructure.Sound;
using MiniGame.Windows.MiniGame;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;

using Plugin;
using Plugin.Common;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Vector2D = Evtero.Vector2D;

namespace MiniGame.Windows.MiniGame.MiniGame40.Plugin.MiniGame
{

    public class RoundMG40 : Round
    {
        /// <summary>
        /// Passed to OnRoundItemSelected on each tap; nothing in this class changes it.
        /// </summary>
        public int countSelections;
        public bool AllowShowPresents; 
        private const int CountScene=3; 

        private TimeSpan m_timeStart;
        private int m_currentRunIndex;
        private Random m_random;
        /// <summary>
        /// Extra milliseconds added to the one-second gap before the next present animation; set to
        /// 3000 once every two full cycles.
        /// </summary>
        private int m_delay;
        /// <summary>
        /// Counts completed passes over the three slots, wrapping at 2.
        /// </summary>
        private int m_countCircle;
        /// <summary>
        /// Filled by ButtonOnTouchUp and drained by StartSelectedAnimation, which pairs each server
        /// answer with the slot tapped in the same order.
        /// </summary>
        private readonly Queue<Tuple<int, Vector2D>> positions_presents = new Queue<Tuple<int, Vector2D>>();
        /// <summary>
        /// One entry per slot, in the same order as RoundItem.Index, so m_tuplesScene[index] finds
        /// the tapped slot's result scene and text.
        /// </summary>
        private readonly List<Tuple<RoundItem, SceneObject, TextSceneObject>> m_tuplesScene =
            new List<Tuple<RoundItem, SceneObject, TextSceneObject>>(CountScene);

        /// <summary>
        /// Makes the first frame only record a start time, so the first present animates one second
        /// later.
        /// </summary>
        private bool m_needRememberTime = true;
        private bool m_isNeedAddPresents = true;
        public bool IsNeedAddScene;  

        public RoundMG40(
            SlotsGame game,
            string path,
            XmlNode config,
            int roundId = 1) :
            base(game, path, config, roundId, ConfigReaderType.Default)
        {
        }
        /// <summary>
        /// Left empty; restored sessions are handled in Create through startParams.IsRestored.
        /// </summary>
        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
        }
        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            if (!IsDestroyed)
            {
                // Takes the oldest queued tap, so calls must follow the same order as the taps.
                var tuple = positions_presents.Dequeue();
                var index = tuple.Item1;
                if (isMinigameFinished)             
                {
                    for (var i = 0;i<CountScene;i++)
                    {
                        var sceneResult = m_tuplesScene[i].Item2;
                        var stateResult = sceneResult.StateMachine.FindStateById<State>("anim");
                        if (index == i)// показать результат
                        {
                            // The picked slot's result scene moves to the stored tap position,
                            // which may have been shifted upward in ButtonOnTouchUp.
                            sceneResult.Model.Position = tuple.Item2;
                            m_tuplesScene[i].Item3.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(response.levelAmount);
                            // Reacts only to the first completion of the "anim" enter action. It
                            // writes the total win and then finishes the round.
                            Utils.SubscribeFireOnceEvent(a => stateResult.EnterAction.Done += a, a => stateResult.EnterAction.Done -= a,
                                 () =>
                                 {
                                     m_winText.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(response.amount);
                                     Utils.FixTextScale(m_winText);
                                     OnFinishAnimationCompleted();
                                 });
                        }
                        else
                        {// скрыть остальные для показа результата
                            m_tuplesScene[i].Item1.Visible = false;
                            // Unpicked slots hide their button and show their result scene in its
                            // place, with empty text.
                            sceneResult.Model.Position = m_tuplesScene[i].Item1.ButtonWorldPosion;
                            m_tuplesScene[i].Item3.TextLineRenderer.Text = "";

                        }
                        // Recomputes world coordinates from the parent so the new position takes
                        // effect before the animation starts.
                        var globalpar = sceneResult.Parent as SceneObject;
                        if (globalpar != null)
                            sceneResult.Model.CalculateWorldParams(globalpar.Model);  
                      
                        Utils.SetVisibility(sceneResult,true);
                        sceneResult.StateMachine.PostEvent(new ParamEvent<FastString>(stateResult.Id));
                    }
                }
                else
                {
                    // показать результат окна
                    var sceneResult = m_tuplesScene[index].Item2;
                    sceneResult.Model.Position = tuple.Item2;
                    m_tuplesScene[index].Item3.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(response.levelAmount);
                    Utils.SetVisibility(sceneResult, true);
                    var stateResult = sceneResult.StateMachine.FindStateById<State>("anim");
                    Utils.SubscribeFireOnceEvent(a => stateResult.EnterAction.Done += a, a => stateResult.EnterAction.Done -= a,
                                 () =>
                                 {
                                     m_winText.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(response.amount);
                                     Utils.FixTextScale(m_winText);
                                     // On a non-final pick, the result scene settles into the
                                     // "static" state after its animation.
                                     sceneResult.StateMachine.PostEvent(new ParamEvent<FastString>("static"));
                                 });
                    sceneResult.StateMachine.PostEvent(new ParamEvent<FastString>(stateResult.Id));
                }  
                SoundManager.Play("item_level2");
            }
        }
       
        /// <summary>
        /// Lets a caller supply an existing scene before Create; with m_scene set, Create skips
        /// base.Create and does not set IsNeedAddScene or AllowShowPresents.
        /// </summary>
        public void SetScene(SceneObject scene, IContentManager contentManager, ISoundManager soundManager)
        {
            m_scene = scene;
            m_contentManager = contentManager;
            SoundManager = soundManager;
        }

        public override void Create(
            IContentManager contentManager,
            BonusLevelResponse response,
            ISoundManager soundManager,
            StartParams startParams)
        {
            if (IsDestroyed)
            {
                return;
            }
            if (m_scene == null)
            {
                // With no scene and no content manager there is nothing to build from, so the
                // round stays empty.
                if (contentManager == null)
                {
                    return;
                }
                base.Create(contentManager, response, soundManager, startParams);
                IsNeedAddScene = true;
                AllowShowPresents = true;
            }
            InitTextPattern(response);
            int picksAvailable;

            if (startParams.IsRestored)
            {
                // When restoring, the pick count is the server's icon count for the chosen entry
                // minus the picks already made. For example, RESTORE_ICONS [3,5], choice 1 and two
                // values give 3.
                var chisId = response.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", 0);
                picksAvailable = response.GetAdditionalValueList<int>("RESTORE_ICONS")[chisId];
                if (response.values != null)
                {
                    picksAvailable = picksAvailable - response.values.Count;
                }
            }
            else
                picksAvailable = response.icons[response.userSelection];
            SetPicksCounter(picksAvailable);
 

            var factory = new SceneBuilder(Game, contentManager);
            var presentResource = contentManager.Load<SceneResource>("bonus/round/present.object");
            var resultResource = contentManager.Load<SceneResource>("bonus/round/result.object");

            for (var i = 0;i<CountScene;i++)
            {
                if (!IsDestroyed)
                {
                    // Index ties the button back to its slot in m_tuplesScene and
                    // positions_presents.
                    var item = new RoundItem(factory.BuildSceneObject<SceneObject>("root", presentResource), "", "btn") {Index = i};
                    item.ItemSelected += ButtonOnTouchUp;
                    m_items.Add(item);
                    item.Container.DrawOrder = 1000;
                    // Buttons start hidden; OnBeforeUpdateFrame makes each visible as the present
                    // cycle first reaches it.
                    Utils.SetVisibility(item.Container, false);
                    Scene.AddChild(item.Container);
                    var scenePresentResult = factory.BuildSceneObject<SceneObject>("root", resultResource);
                    var textSceneObject = scenePresentResult.FindByType<TextSceneObject>()[0];
                    Utils.SetVisibility(scenePresentResult, false);
                    scenePresentResult.DrawOrder = 1000;
                    Scene.AddChild(scenePresentResult);
                    m_tuplesScene.Add(new Tuple<RoundItem, SceneObject, TextSceneObject>(item, scenePresentResult, textSceneObject));
                }
            }
            m_random = new Random();

            Utils.FixTextScale(m_winText);
            // Unsubscribed in Dispose.
            Scene.FramePulse.FramePulsate += OnBeforeUpdateFrame;
        }

        private void ButtonOnTouchUp(object sender, TouchEventArgs touchEventArgs)
        {
            var roundItem = sender as RoundItem;
            // Resets the tapped present's box animation to "default" so it stops mid-animation.
            roundItem.Container.FindById<SceneObject>("present_box").StateMachine.PostEvent(
               new ParamEvent<FastString>("default"));
            var position = roundItem.ButtonWorldPosion;
            // Taps near the bottom edge are lifted. With Height 1080 and scene Y 100, the limit is
            // 980, so Y 1000 becomes 850.
            if (position.Y > Utils.CoordinateSystem.Height - Scene.Model.Position.Y)
            {
                position.Y -= Scene.Model.Position.Y * 1.5f;
            }
            positions_presents.Enqueue(new Tuple<int, Vector2D>(roundItem.Index,position));


            // On the last available pick, the present cycle stops and every button becomes
            // untouchable, so no further taps are queued.
            if (m_picksAvailable - 1 == 0)
            {
                m_isNeedAddPresents = false;
                foreach (var tuple in m_tuplesScene)
                {
                    tuple.Item1.IsTouchable = false;
                }
            }
            OnRoundItemSelected(countSelections);


        }

        private void OnBeforeUpdateFrame(float gameTime)
        {
            if (m_isNeedAddPresents && AllowShowPresents && !IsDestroyed)
            {
                if (m_needRememberTime)
                {
                    m_needRememberTime = false;
                    m_timeStart = m_game.TotalTime;
                }
                // Fires once at least 1000 ms plus m_delay have passed since the last present
                // animation.
                if (m_timeStart.TotalMilliseconds + 1000 + m_delay < m_game.TotalTime.TotalMilliseconds)
                {
                    m_timeStart = m_game.TotalTime;
                    m_delay = 0;
                    // After wrapping twice, this tick still animates slot 0, but the next tick
                    // waits 4000 ms. The longer pause therefore falls after slot 0 of every third
                    // pass.
                    if (m_currentRunIndex == CountScene)
                    {
                        m_currentRunIndex = 0;
                        if (++m_countCircle == 2)
                        {
                            m_countCircle = 0;
                            m_delay = 3000;
                        }
                    }
                    var roundItem = m_tuplesScene[m_currentRunIndex++].Item1.Container;
                    var presentPlacaholder = roundItem.FindById<SceneObject>("present_box");
              
                    // Picks one of the states present_0 to present_5 at random; Next's upper bound
                    // is exclusive.
                    var statePresent = presentPlacaholder.StateMachine.FindStateById<State>("present_" + m_random.Next(0, 6));
                    // Returns the box to "default" after the random animation's enter action
                    // completes once.
                    Utils.SubscribeFireOnceEvent(
                        a => statePresent.EnterAction.Done += a, a => statePresent.EnterAction.Done -= a,
                                                  () =>
                                                  {
                                                      presentPlacaholder.StateMachine.PostEvent(new ParamEvent<FastString>("default"));                                                  
                                                  });
                    presentPlacaholder.StateMachine.PostEvent(new ParamEvent<FastString>(statePresent.Id));

                    Utils.SetVisibility(roundItem, true);
                }
            }
        }
        public override void Dispose()
        {
            // Removes the frame handler added in Create so it stops running after disposal.
            Scene.FramePulse.FramePulsate -= OnBeforeUpdateFrame;
            base.Dispose();
        }

        public void SetSceneCentering(bool b)
        {
            m_needCenterRound = b;
        }
    }
}
