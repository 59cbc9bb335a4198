/*
 * Runs a pick-one-of-five round inside a larger bonus game. A pick goes from ButtonOnUp to the
 * base round, which calls StartSelectedAnimation with the response. Executor scripts then play a
 * win or a lose branch, and GoToItemFinished chains the next script: next row, next round after
 * levels 3 and 6, jackpot at level 7, or a fall-down scene followed by a video. The fields
 * m_currentLevel, m_currentRow, m_selection and m_countFalls carry progress between these
 * callbacks. Each OnExecuteEnded handler removes itself, so every script run gets exactly one
 * follow-up. On restore, ShowUnSelectedItemsAfterRecovery rebuilds the board and then replays the
 * last pick.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValvoRix.Infrastructure.Helpers;
using ValvoRix.Infrastructure.Sound;
using MiniGame.Windows.MiniGame.MiniGame28.Plugin.MiniGame;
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
using Evtero.Video;
using Newtonsoft.Json.Linq;
using Plugin;
using Plugin.Common;
using Plugin.Common.Minigame.SmartMiniGameV2;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using SMEditor.App.AutoGenerate;

#endregion

namespace MiniGame.Windows.MiniGame.MiniGame28.Plugin.MiniGame
{
    /// <summary>
    /// 28 миниигра с падающим вертолетом. Создана с использованием обши миниигровых методов. Сделана по образцу 105 миниигры.
    /// </summary>
    internal class RoundMG28 : Round
    {
        /// <summary>
        /// Latest server response; replaced on every StartSelectedAnimation call and read again by
        /// the follow-up callbacks.
        /// </summary>
        private BonusLevelResponse m_response;
        /// <summary>
        /// Items per row; a row's flat index in m_items is column + row * 5.
        /// </summary>
        private const int m_countItemsInRow = 5;
        /// <summary>
        /// Number of levels cleared so far across all rounds. The values 3, 6 and 7 trigger a new
        /// round or the jackpot in GoToItemFinished.
        /// </summary>
        private int m_currentLevel;
        /// <summary>
        /// Row inside the current round; m_items index arithmetic uses it, not m_currentLevel.
        /// </summary>
        private int m_currentRow;
        /// <summary>
        /// Row-relative index of the last pick, 0 to 4.
        /// </summary>
        private int m_selection;
        /// <summary>
        /// Count of falls so far; it also picks the next tramplin_{n} object to dim.
        /// </summary>
        private int m_countFalls;
        private bool m_isMinigameFinished;
        private bool m_isWin;
        /// <summary>
        /// These four EmptyActions only raise Beginning; scripts started through m_executorStates
        /// fire them by name for sound cues.
        /// </summary>
        private AbstractAction m_actionMoveBlock;
        private AbstractAction m_actionHelicopterFly;
        private AbstractAction m_actionItemSelectionPlay;
        private AbstractAction m_actionMoveBlockStopSound;

        private VideoSceneObject m_videoBig;
        /// <summary>
        /// The fall-down scene, its placeholder and its "anim" state are built on the first fall
        /// and reused for later falls.
        /// </summary>
        private SceneObject m_sceneFallDown;
        private SceneObject m_videoPlaceholder;

        /// <summary>
        /// Frame-animated jackpot scene built in Create, attached to m_placeholder only when the
        /// jackpot script fires showJackPotScene.
        /// </summary>
        private SceneObject m_sceneJackPot;
        private SceneObject m_placeholder;
        private State m_stateFallDown;

        // Конструктор
        public RoundMG28(SlotsGame game, string path, XmlNode config, int roundId = 1) : base(game, path, config, roundId, ConfigReaderType.Default) { }

        public override void Restore(BonusLevelResponse mBonusStartGameMessage) { }

        protected override void ShowIntroScene(StartParams startParams, BonusLevelResponse response) { }

        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
        {
            // The eight floor result texts read response.values[0..7], so the response must hold
            // at least eight values here.
            base.Create(contentManager, response, soundManager, startParams);
            m_response = response;
            for (int i = 0; i < 8; i++)
            {
                int index = i + 1;
                var resultText = Scene
                    .FindById<SceneObject>(
                        new FastString($"floor{index}_result"))
                    .FindByType<TextSceneObject>();
                foreach (var sceneObject in resultText)
                {
                    // Each value is shown with comma digit grouping, and FixTextScale refits the
                    // text after the change.
                    sceneObject.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(response.values[i]);
                    sceneObject.FixTextScale();
                }
            }


            //If it is after recovering call to method
            bool recoveryNow = response.GetAdditionalValue("IS_BONUS_GAME_RESTORED", false);

            // The sound handlers are hooked once here and unhooked in Dispose; the same action
            // objects are passed to many script runs.
            m_actionMoveBlock = new EmptyAction();
            m_actionMoveBlock.Beginning += ActionMoveBlockOnBeginning;

            m_actionMoveBlockStopSound = new EmptyAction();
            m_actionMoveBlockStopSound.Beginning += ActionMoveBlockStopSoundOnBeginning;

            m_actionHelicopterFly = new EmptyAction();
            m_actionHelicopterFly.Beginning += ActionHelicopterFlyOnBeginning;

            m_actionItemSelectionPlay = new EmptyAction();
            m_actionItemSelectionPlay.Beginning += ActionItemSelectionPlayOnBeginning;

            // The jackpot scene is built up front so that the jackpot path only has to attach it.
            BuildJackpotAnimation();

            if (recoveryNow)
            {
                //Level has answer 
                var levelResponseArray = response.GetAdditionalValueList<object>("KEYPOSITION");
                var valuesResponseArray = response.GetAdditionalValueList<object>("RESTORE_ICONS");

                //set current level and row
                m_currentLevel = levelResponseArray.Count - 1;

                // Turns the total level into a round and a row, three rows per round. Example: 5
                // KEYPOSITION entries give level 4; the loop runs once, so the row is 1 and
                // globalRound is 2.
                int getLevelFactor = m_currentLevel;
                int globalRound = 1;

                while (getLevelFactor > 2)
                {
                    getLevelFactor -= 3;
                    globalRound++;
                }

                m_currentRow = getLevelFactor;

                Scene.FindById<SceneObject>("rounds").StateMachine
                    .PostEvent(new ParamEvent<FastString>(new FastString("round" + globalRound)));

                //execute scene before recovery state
                object[] callParams = CreateParametrs(-1, 6, false);
                m_executorStates.Execute(Scene, "RecoveryInit", callParams);

                //reset level to last labirint result
                ShowUnSelectedItemsAfterRecovery(levelResponseArray, valuesResponseArray, globalRound);
            }
            else
            {
                //show intro scene
                m_configReader.IntroSceneDescription.IsBgMusicAvaible = IsNeedBgMusicNotStart = true;
                PopupRound.ShowIntroScene();
            }
        }

        /// <summary>
        /// Покадровая анимация 
        /// </summary>
        private void BuildJackpotAnimation()
        {
            // m_placeholder is the parent that the jackpot scene is attached to in
            // GoToItemFinished.
            m_placeholder = Scene.FindById<SceneObject>(new FastString("dollarsl_placeholder"));

            var res = m_contentManager.Load<SceneResource>("bonus/round/scene2.object");

            var sceneBuilder = new SceneBuilder(Game, m_contentManager);
            m_sceneJackPot = sceneBuilder.BuildSceneObject<SceneObject>(new FastString("root"), res);
            m_sceneJackPot.Model.Position = Vector2D.Zero;

            // Draw order 10 keeps the jackpot animation above its siblings when it is attached.
            m_sceneJackPot.DrawOrder = 10;

            m_sceneJackPot.Initialize();
        }

        private void ActionItemSelectionPlayOnBeginning()
        {
            if (SoundManager != null)
            {
                // Stops the looping block_move sound that blockMoveAction started.
                SoundManager.Stop("block_move");
                if (m_isWin)
                {
                    SoundManager.Play("item_win");   
                }
                else
                {
                    SoundManager.Play("item_lose");

                    // On a lose, a scene3 overlay is built and added to the picked item in the
                    // current row's line object. A new overlay is built for each losing pick.
                    var i = Scene.FindById<SceneObject>(new FastString("line" + m_currentRow));
                    var itemSceneObject = i.FindById<SceneObject>(new FastString(string.Format(m_configReader.ItemPattern, m_selection)));

                // Load new animation  
                    var res = m_contentManager.Load<SceneResource>("bonus/round/scene3.object");

                    var sceneBuilder = new SceneBuilder(Game, m_contentManager);
                    var ChangeItemScene = sceneBuilder.BuildSceneObject<SceneObject>(new FastString("root"), res);
                    itemSceneObject.AddChild(ChangeItemScene);
                }
            }
        }

        /// <summary>
        /// The remaining three handlers play or stop a single sound, and each does nothing when no
        /// SoundManager is set.
        /// </summary>
        private void ActionHelicopterFlyOnBeginning()
        {
            if (SoundManager != null) SoundManager.Play("helicopter_fly");
        }

        private void ActionMoveBlockStopSoundOnBeginning()
        {
            if (SoundManager != null) SoundManager.Stop("block_move");
        }

        private void ActionMoveBlockOnBeginning()
        {
            // Passes true so block_move keeps playing until a stop action or the item-selection
            // action stops it.
            if (SoundManager != null) SoundManager.Play("block_move",true);
        }

        /// <summary>
        /// Открытие несделанных выборов
        /// </summary>
        /// <param name="values">Коллекция всех результатов в виде списка листов (GetAdditionalValueList<object>("KEYPOSITION"))</param>
        /// <param name="icons">Информация о местоположении ошибочных решении в виде списка листов (GetAdditionalValueList<object>("RESTORE_ICONS"))</param>
        /// <param name="globalRound">Текущий этап игры с бонусом(int)</param>
        private void ShowUnSelectedItemsAfterRecovery(List<object> values, List<object> icons, int globalRound)
        {
            // Position in icons, used to spot the final entry while counting falls.
            int indexList = 0;

            //Get countFalls
            bool isInNextRound = m_response.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", false);
            // Each icons entry lists the picks made in one level; every pick beyond the first in a
            // level was a fall. Example: [[2,4],[1],[0,3,2]] gives 1 + 0 + 2 = 3 falls. A
            // single-pick final level counts as one fall only when USER_CHOISE_IN_NEW_LEWEL is
            // true.
            foreach (object litRound in icons)
            {
                List<int> convertedIconList = this.GetList<int>(litRound);
                if (convertedIconList.Count > 1)
                {
                    //Рондом меньше множества результатов, значит была падение
                    for (int i = 0; i < convertedIconList.Count - 1; i++)
                    {
                        m_countFalls++;
                    }
                }
                else
                {
                    //Проверка если был ронд с одним элементом и он был последним значит читаем доп данные
                    if (icons.Count == (indexList+1) && isInNextRound)
                    {
                        m_countFalls++;
                    } 
                }
                indexList++;
            }

            // Drops the entries of earlier rounds so that list index i matches scene row "line" +
            // i of the current round, three entries per round.
            switch (globalRound)
            {
                case 2:
                    RemoveExtendedValuesAndIcons(ref values, ref icons, 3);
                    break;
                case 3:
                    RemoveExtendedValuesAndIcons(ref values, ref icons, 6);
                    break;
            }

            // The last values list belongs to the row being played; the later dimming and the
            // replay read it through m_response.
            m_response.values = GetList<int>(values.Last());

            // Marks number1 through number{m_currentLevel} as won, one per cleared level.
            for (int i = 1; i < m_currentLevel+1; i++)
            {
                Scene.FindById<SceneObject>(new FastString("number" + i)).StateMachine
                        .PostEvent(new ParamEvent<FastString>(new FastString("win")));
            }

            // The final pick is taken out of the last row's list; it is marked as lost and
            // disabled, then replayed by StartSelectedAnimation below instead of being drawn as a
            // finished pick.
            object currentRow = icons.Last();
            List<int> currentRowConvert = GetList<int>(currentRow);
            int selectedItem = currentRowConvert.Last();
            currentRowConvert.Remove(selectedItem);

            icons[icons.Count - 1] = currentRowConvert;
            int itemIndex = selectedItem + m_currentRow * m_countItemsInRow;
            // Set last pick as lose
            m_items[itemIndex].Enable = false;
            m_items[itemIndex].IsTouchable = false;

            // Context 2, entry 0 holds the state names for the Win, ExtraLose, WinDim and LoseDim
            // item states.
            var ctx = m_configReader.executorContexts[2][0];
            for (int i = 0; i < values.Count; i++)
            {
                //Show and Active current Row
                SetItemsInRowToucheble(i, false);
                var iRow = Scene.FindById<SceneObject>(new FastString("line" + i));
                iRow.StateMachine.PostEvent(new ParamEvent<FastString>(new FastString("show")));

                // Each earlier pick in row i is disabled and drawn as a win or a lose from that
                // row's values.
                List<int> currentRowResult = GetList<int>(icons[i]);
                List<int> rowValues = GetList<int>(values[i]);

                //set posison item to lose 
                foreach (int j in currentRowResult)
                {
                    int itemIndexA = j + (i * m_countItemsInRow);
                    m_items[itemIndexA].Enable = false;
                    if (rowValues[j] != 0)
                        m_items[itemIndexA].SetState(ctx.Win);
                    else
                        m_items[itemIndexA].SetState(ctx.ExtraLose);
                }

                //dim all items except last
                if (i + 1 != (values.Count))
                {
                    ShowUnSelectedResults(rowValues, i);
                }
            }

            // When the replayed pick is a zero, ActionFallDownOnBeginning will dim one tramplin
            // and add one fall again. The decrement keeps that fall from being counted twice.
            if (m_response.values[selectedItem] == 0)
                m_countFalls--;
            for (int i = 0; i < m_countFalls; i++)
            {
                SetFallsTramplin(i);
            }
            StartSelectedAnimation(selectedItem, m_response);
        }

        /// <summary>
        /// Restored lists come in as untyped enumerables; Cast&lt;T&gt; will throw if an element is
        /// not a T.
        /// </summary>
        private List<T> GetList<T>(object source)
        {
            return (source as IEnumerable).Cast<T>().ToList();
        }

        /// <summary>
        /// Removes the first count entries from both lists, one matched element at a time.
        /// </summary>
        private void RemoveExtendedValuesAndIcons(ref List<object> values, ref List<object> icons, int count)
        {
            foreach (var valItem in values.Take(count).ToArray()) values.Remove(valItem);
            foreach (var valueIcon in icons.Take(count).ToArray()) icons.Remove(valueIcon);
        }

        protected override void AfterCloseStartPopup(object sender, EventArgs eventArgs)
        {
            // Swaps the start song for looping background music before the StartGame script plays
            // the opening animation.
            SoundManager.Stop("start_bonus_song");
            SoundManager.Play("bg_music", true);
            var actionList = new Dictionary<string, AbstractAction> { { "helicopterAction", m_actionHelicopterFly } };
            m_executorStates.Execute(Scene, "StartGame", null, actionList);
        }

        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            m_response = response;
            // && binds before ||, so any non-zero levelAmount counts as a win even when the picked
            // value is 0. Example: values[2] = 0 and levelAmount = 500 gives m_isWin = true.
            m_isWin = response.values != null && response.values[selection] != 0 || response.levelAmount != 0;
            m_selection = selection;
            m_isMinigameFinished = isMinigameFinished;
            // Context 0 feeds the win script and context 1 the lose script; true means level
            // entries use m_currentLevel + 1.
            object[] callParams = CreateParametrs(selection, m_isWin ? 0 : 1, true);
            var actionList = new Dictionary<string, AbstractAction> { { "ItemSelectedAction", m_actionItemSelectionPlay }, { "blockMoveAction", m_actionMoveBlock } };
            // GoToItemFinished is subscribed before Execute and removes itself, so it handles only
            // the end of this run.
            m_executorStates.OnExecuteEnded += GoToItemFinished;
            m_executorStates.Execute(Scene, m_isWin ? "GotoItemWin" : "GotoItemLose", callParams, actionList);
        }

        /// <summary>
        /// Builds the argument list for a script from a context, one formatted string per field
        /// description that has a pattern. Fields with no pattern add nothing, so the array can be
        /// shorter than the context.
        /// </summary>
        private object[] CreateParametrs(int selection, int indexOfExecutorContext, bool isUserSelection, int floor = -1)
        {
            var executorContext = m_configReader.executorContexts[indexOfExecutorContext];
            List<object> convertedangel = new List<object>(executorContext.Count);
            int lastCounter = 0;
            int realLevelValue = isUserSelection ? m_currentLevel + 1 : m_currentLevel;
            for (int i = 0; i < executorContext.Count; i++)
            {
                StateFieldDescription stateDest = executorContext[i];
                if (!string.IsNullOrEmpty(stateDest.ExtraWin) || !string.IsNullOrEmpty(stateDest.Selection))
                {
                    if (!string.IsNullOrEmpty(stateDest.ExtraWin) && !string.IsNullOrEmpty(stateDest.Selection))
                    {
                        // ExtraWin and Selection together: ExtraWin is formatted with the raw
                        // level and the selection.
                        convertedangel.Add(string.Format(stateDest.ExtraWin, m_currentLevel, selection));
                    }
                    else if (!string.IsNullOrEmpty(stateDest.ExtraWin))
                    {
                        convertedangel.Add(string.Format(stateDest.ExtraWin, realLevelValue));
                    }
                    else
                    {
                        convertedangel.Add(string.Format(stateDest.Selection, selection));
                    }
                }
                else if (!string.IsNullOrEmpty(stateDest.Value))
                {
                    // Value patterns get the row and either the selection or a running counter.
                    // Example: row 1 with three Value fields and isUserSelection false gives
                    // (1,0), (1,1), (1,2).
                    convertedangel.Add(string.Format(stateDest.Value, m_currentRow, isUserSelection ? selection : lastCounter++));
                }
                else if (!string.IsNullOrEmpty(stateDest.Undefined))
                {
                    // Undefined patterns get the floor argument when one is passed, otherwise the
                    // current row; GotoNextLevel passes stageLevel here.
                    convertedangel.Add(string.Format(stateDest.Undefined, floor != -1 ? floor : m_currentRow));
                }
            }
            return convertedangel.ToArray();
        }

        private void GoToItemFinished(object sender, ExecuteArgs executeArgs)
        {   
            //Если анимация направляющего вертолета завершилась, то метод больше не нужен. Отписка.
            m_executorStates.OnExecuteEnded -= GoToItemFinished;

            var actionList = new Dictionary<string, AbstractAction>();
            // Same condition as a lose in StartSelectedAnimation: no value or a zero value, and no
            // levelAmount.
            if ((m_response.values == null || m_response.values[m_selection] == 0) && m_response.levelAmount == 0)          //Отлуп - анимации выбивания из вертолета
            {
                // A new fall action is made on each lose; its handler starts the fall-down scene
                // and the video chain.
                var actionFallDown = new EmptyAction();
                actionFallDown.Beginning += ActionFallDownOnBeginning;
                actionList.Add("FallDownAction", actionFallDown);

                m_executorStates.Execute(Scene, "FallDown", null, actionList);
            }
            else
            {                                                                                                               //Победа
                // Dims the unpicked items of the row just won before the level counter moves.
                ShowUnSelectedResults(m_response.values, m_currentRow);
                int stageLevel = 0;

                m_currentLevel++;
                // Levels 3 and 6 start round 2 and round 3 with row 0, and stageLevel carries the
                // round number into the GotoNextLevel arguments. Any other level below 7 just
                // moves to the next row.
                switch (m_currentLevel)
                {
                    case 3:
                        m_currentRow = 0;
                        stageLevel = 2;
                        break;
                    case 6:
                        stageLevel = 3;
                        m_currentRow = 0;
                        break;
                    default:
                        m_currentRow++;
                        break;
                }

                actionList.Add("blockMoveAction", m_actionMoveBlock);

                // Level 7 means the last row is cleared, and the jackpot branch runs instead of
                // another move.
                if (m_currentLevel != 7)
                {
                    actionList.Add("helicopterAction", m_actionHelicopterFly);
                    actionList.Add("blockMoveActionStopSound", m_actionMoveBlockStopSound);

               if (stageLevel == 0)
                { 
                    object[] callParams = CreateParametrs(m_selection, 3, false);
                    m_executorStates.Execute(Scene, "GotoNextRow", callParams, actionList);
                }
                else
                {                                                                                               //Переход в следующий Раунд
                    object[] callParams = CreateParametrs(m_selection, 4, false, stageLevel);
                    // ExcutorNextLevelFinished re-enables every item once the round change
                    // finishes, because the rows are reused for the new round.
                    m_executorStates.OnExecuteEnded += ExcutorNextLevelFinished;
                    m_executorStates.Execute(Scene, "GotoNextLevel", callParams, actionList);
                }
            }
            else
            {                                                                                                           //Приз
                AbstractAction addObj = new EmptyAction();
                // Attaches the prebuilt jackpot scene only while the round scene still exists.
                addObj.Beginning += () => { if (Scene != null) m_placeholder.AddChild(m_sceneJackPot); };

                AbstractAction actionJackPotAnimation = new EmptyAction();
                actionJackPotAnimation.Beginning+=()=>{ if (SoundManager != null) SoundManager.Play("jackpot_sound"); };
                actionList.Add("blockMoveActionStopSound", m_actionMoveBlockStopSound );
                actionList.Add("showJackPotScene", addObj);
                actionList.Add("JackpotAction", actionJackPotAnimation);


                object[] callParams = CreateParametrs(m_selection, 5, false);
                // The round ends through ExecutorJackpotFinished once GotoJackpot finishes.
                m_executorStates.OnExecuteEnded += ExecutorJackpotFinished;
                m_executorStates.Execute(Scene, "GotoJackpot", callParams, actionList);
            }
        }
        }

        private void ActionFallDownOnBeginning()
        {
            // Checks whether the round was torn down before the fall script started this action.
            if (IsDestroyed) return;
            // On the final pick no fall is played: the row is dimmed and the round reports that it
            // has finished.
            if (m_isMinigameFinished)
            {
                ShowUnSelectedResults(m_response.values, m_currentRow);
                OnFinishAnimationCompleted();
                return;
            }
            // The tramplin for the current fall count is dimmed first, then the count moves on.
            SetFallsTramplin(m_countFalls);
            m_countFalls++;

            // Built on first use: the fall scene, its "anim" state and the skippable video, sized
            // to the placeholder.
            if (m_videoPlaceholder == null)
            {
                m_videoPlaceholder = Scene.FindById<SceneObject>(new FastString("video_placeholder"));

                var res = m_contentManager.Load<SceneResource>("bonus/round/scene1.object");

                var sceneBuilder = new SceneBuilder(Game, m_contentManager);
                m_sceneFallDown = sceneBuilder.BuildSceneObject<SceneObject>(new FastString("root"), res);
                m_videoPlaceholder.AddChild(m_sceneFallDown);

                m_stateFallDown = m_sceneFallDown.StateMachine.FindStateById<State>(new FastString("anim"));

                if (m_videoBig == null)
                {
                    m_videoBig = new VideoSceneObject(m_game, m_contentManager);
                    m_videoBig.VideoName = "bonus/round/video_bonus_Magoo_skip.bik";
                    m_videoBig.Initialize();
                    m_videoBig.VideoPlayer.Loop = false;
                    m_videoBig.TextureRenderer.DimensionSource = DimensionSource.Model;
                    m_videoBig.Model.Size = new Size(m_videoPlaceholder.Model.Size.Width, m_videoPlaceholder.Model.Size.Height);
                    m_videoPlaceholder.AddChild(m_videoBig);
                    m_videoBig.BuildButton();
                    // A tap on the video finishes it early. Both Stopped and Done lead to
                    // PrepareSceneAfterBigVideo.
                    m_videoBig.TouchUp += (o, touch, upTouch) => m_videoBig.VideoPlayer.Finish();
                    m_videoBig.VideoPlayer.Stopped += PrepareSceneAfterBigVideo;
                    m_videoBig.VideoPlayer.Done += PrepareSceneAfterBigVideo;
                }
            }
            
            // When the "anim" state's enter action is done, the handler runs once: it shows and
            // starts the video from frame 0, then resets and hides the fall scene.
            Utils.SubscribeFireOnceEvent(a => m_stateFallDown.EnterAction.Done += a,
                                              a => m_stateFallDown.EnterAction.Done -= a,
                                              () =>
                                              {
                                                  m_videoBig.SetVisibility(true);
                                                  m_sceneFallDown.StateMachine.PostEvent(new ParamEvent<FastString>(new FastString("default")));
                                                  m_sceneFallDown.SetVisibility(false);
                                                  m_videoBig.VideoPlayer.Start(0);
                                              }
                );

            // Subscription comes before the state change, so the Done event of this run is not
            // missed.
            m_sceneFallDown.SetVisibility(true);
            m_sceneFallDown.StateMachine.PostEvent(new ParamEvent<FastString>(m_stateFallDown.Id));
            SoundManager.Play("fall");
        }

        /// <summary>
        /// Runs after the video: it restores the scene with FromLoseItem, marks the lost item, and
        /// opens the row's remaining enabled items for another pick.
        /// </summary>
        private void PrepareSceneAfterBigVideo()
        {
            if (IsDestroyed) return;
            m_executorStates.Execute(Scene, "FromLoseItem");

            var resultItem = m_items[m_selection + m_currentRow * m_countItemsInRow];
            resultItem.SetState(m_configReader.executorContexts[2][0].ExtraLose);

            SetItemsInRowToucheble(m_currentRow, true);
            SoundManager.Stop("fall");

            m_videoBig.SetVisibility(false);

            // At the second fall the video and fall scene are removed from the main scene and
            // their fields cleared.
            if (m_countFalls == 2)
            {
                RemoveFromMainScene(m_videoBig, true);
                m_videoBig = null;

                RemoveFromMainScene(m_sceneFallDown, true);
                m_sceneFallDown = null;
            }
        }

        
        /// <summary>
        /// Unhooks itself so that later script runs do not end the round again.
        /// </summary>
        private void ExecutorJackpotFinished(object sender, ExecuteArgs executeArgs)
        {
            m_executorStates.OnExecuteEnded -= ExecutorJackpotFinished;
            
            OnFinishAnimationCompleted();
        }

        private void ExcutorNextLevelFinished(object sender, ExecuteArgs executeArgs)
        {
            m_executorStates.OnExecuteEnded -= ExcutorNextLevelFinished;

            // Resets every item, including those of previous rows, because item objects are shared
            // across rounds.
            for (int i = 0; i < m_items.Count; i++)
            {
                m_items[i].Enable = true;
                m_items[i].IsTouchable = true;
            }
        }

        /// <summary>
        /// Does nothing when the scene is gone or no tramplin_{index} object exists.
        /// </summary>
        private void SetFallsTramplin(int index)
        {
            if (Scene != null)
            {
                var tramplin = Scene.FindById<SceneObject>(new FastString($"tramplin_{index}"));
                if (tramplin != null)
                    tramplin.StateMachine.PostEvent(new ParamEvent<FastString>(new FastString("dim")));
            }
        }

        /// <summary>
        /// Dims the still-enabled items of a row as win or lose from its values; picked items are
        /// disabled, so they keep their own state. A value of -1 is skipped.
        /// </summary>
        private void ShowUnSelectedResults(List<int> values, int currentRow)
        {
            if (IsDestroyed || values == null) return;
            var ctx = m_configReader.executorContexts[2][0];
            for (int i = 0; i < m_countItemsInRow; i++)
            {
                var item = m_items[i + m_countItemsInRow * currentRow];
                if (item.Enable && values[i] != -1)
                {
                    item.SetState(values[i] > 0 ? ctx.WinDim : ctx.LoseDim);
                }
            }
        }

        protected override RoundItem CreateRoundItem(int i)
        {
            // Items 0–4 map to line0, 5–9 to line1 and 10 and above to line2, with the column as i
            // minus five per row. Example: i = 7 gives line1, column 2.
            var prevRowCount = 0;
            if (i > 9)
                prevRowCount = 2;
            else if (i > 4)
                prevRowCount = 1;
            return new RoundItem(Scene.FindById<SceneObject>(new FastString("line" + prevRowCount)).FindById<SceneObject>(new FastString(String.Format(m_configReader.ItemPattern, i - prevRowCount * m_countItemsInRow))), String.Format(m_configReader.PrizeTextPattern ?? String.Empty, i));
        }

        protected override void ButtonOnUp(SceneObject obj, Touch touch, Touch upTouch)
        {
            var abstractButton = obj as Evtero.SceneV2.Widgets.Button;

            SoundManager.Play("item");

            // Finds the round item behind the pressed button, locks its row and disables the item
            // so it cannot be picked again.
            var currentSceneObject = m_items.FirstOrDefault(i => i.Container.Equals(abstractButton));
            SetItemsInRowToucheble(m_currentRow, false);
            currentSceneObject.Enable = false;

            // Turns the flat index into a column of the current row. Example: item 7 in row 1
            // gives 2.
            var index = m_configReader.IgnoreUserSelection ? -1 : m_items.IndexOf(currentSceneObject);
            index -= m_currentRow * m_countItemsInRow;
            OnRoundItemSelected(index);
        }

        /// <summary>
        /// Only enabled items change, so items already picked stay untouchable.
        /// </summary>
        private void SetItemsInRowToucheble(int currentRow, bool isTouchable)
        {
            for (int i = currentRow * m_countItemsInRow; i < currentRow * m_countItemsInRow + m_countItemsInRow; i++)
            {
                if (m_items[i].Enable)
                {
                    m_items[i].IsTouchable = isTouchable;
                }
            }
        }
        protected override void AfterAddFinishPopup(object sender, SceneObject scene)
        {
            // The lose animation plays on the finish popup only when the response carries no
            // jackpot.
            if (m_response.jackpot == 0)
            {
                m_executorStates.Execute(scene, "LosePopupAnim");
            }
        }
        // Override Dispose
        public override void Dispose()
        {
            // Releases the jackpot scene and unhooks the sound actions before the base round
            // disposes the rest.
            if (m_sceneJackPot != null)
            {
                m_sceneJackPot.Deinitialize();
                m_sceneJackPot = null;
            }
  
            m_actionMoveBlock.Beginning -= ActionMoveBlockOnBeginning;
            m_actionMoveBlockStopSound.Beginning -= ActionMoveBlockStopSoundOnBeginning;
            m_actionHelicopterFly.Beginning -= ActionHelicopterFlyOnBeginning;
            m_actionItemSelectionPlay.Beginning -= ActionItemSelectionPlayOnBeginning;

            if (m_videoBig != null)
            {
                RemoveFromMainScene(m_videoBig, true);
                m_videoBig = null;
            }
            base.Dispose();
        }
    }
}
