/*
 * Runs a five-round bonus game in which the player picks from twelve hidden items, each of which
 * reveals coins, a map or keys, while a separate map scene tracks progress between rounds. A pick
 * goes through OnItemSelected to the base class, and the reply comes back in ProcessResponse.
 * ProcessResponse builds the reveal animation and, once the reply carries the full board, reveals
 * the remaining items dimmed and then either finishes or calls GoToNextRound. Maps found in a
 * round become the divisor for displayed values in the next round and advance play by one round,
 * while a round with no maps jumps straight to the last round. In the last round the number of
 * picks equals the keys held, and each pick spends one key. Create relies on HandleRestore having
 * set the restore flag, the round and the saved round items, and from them it builds a replay that
 * Start plays with controls locked.
 */
namespace Plugin.MiniGame
{
    #region References

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using BrivaRix;
    using ValvoRix.Infrastructure.Helpers;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Content;
    using Evtero.Scene;
    using Evtero.Scene.Resource;
    using Evtero.Scene.Widgets;
    using Slots.Common;
    using Slots.Common.Plugin;
    using Slots.Common.Plugin.Model;
    using System.Globalization;
    using Common;
    #endregion

    /// <summary>
    /// Per-position state is held in parallel lists indexed by selection position (0 to 11):
    /// m_selectionControls, m_backgroundActivators and m_selectionsAnimations. Code that reveals a
    /// position reaches into all of them with the same index.
    /// </summary>
    public class MiniGame12 : SmartMiniGamePlugin
    {
        #region Fields

        /// <summary>
        /// Кол-во выборов в 1-м раунде.
        /// </summary>
        private int m_totalSelectionsAvailable;

        /// <summary>
        /// Maps found in the current round. BuildShowDownAnimation increments it when the animation
        /// is built, not when it plays. GoToNextRound turns it into the next multiplier, and
        /// ResetRoundCounters sets it back to zero once the new round scene has faded in.
        /// </summary>
        private int m_mapsCounter;

        /// <summary>
        /// Divisor applied to prize values before they are shown. It is 1 unless maps were found in
        /// the previous round; for example, two maps give a multiplier of 2, so a value of 90 is
        /// shown as 45.
        /// </summary>
        private int m_multiplier = 1;

        /// <summary>
        /// Keys held, mirrored by the visible map objects key0 to key(n-1). Key picks add to it,
        /// and each pick in round 5 removes the highest one. ResetRoundCounters uses it as the pick
        /// count for the last round.
        /// </summary>
        private int m_keysCounter;

        /// <summary>
        /// Runs whichever intro-scene animation is current (the looping open animation or the
        /// closing one). Callers End it before replacing it, so two animations never drive the
        /// start scene at once.
        /// </summary>
        private ActionActivator m_startSceneActivator;

        /// <summary>
        /// Replay of a restored session, built in Create and started in Start. It stays null when
        /// the session is not restored.
        /// </summary>
        private ActionActivator m_restoreActivator;

        private TextSceneObject m_picks;

        /// <summary>
        /// One looping "bg_animation" for each video object on the current main scene, at the same
        /// index as its selection. It is rebuilt whenever the main scene changes, because the
        /// actions are tied to that scene's objects.
        /// </summary>
        private List<ActionActivator> m_backgroundActivators = new List<ActionActivator>();

        private SceneObject m_startScene;

        private SceneObject m_mapScene;

        /// <summary>
        /// Content manager owned by the map scene. It lives for the whole game and is disposed only
        /// in Destroy, unlike the per-round manager that GoToNextRound swaps out.
        /// </summary>
        protected IContentManager m_mapSceneContentManager;

        /// <summary>
        /// Positions picked in the current round, in pick order. They are kept out of the dimmed
        /// reveal and summed into the round win, and the list is cleared when the round changes.
        /// </summary>
        private readonly List<int> m_localSelectionsMade = new List<int>();

        private List<ActionActivator> m_selectionsAnimations = new List<ActionActivator>();

        /// <summary>
        /// Per-round records from a restored session. The list may contain null entries; each
        /// non-null entry carries level, mapsCounter, keysCounter and a cumulative levelAmount.
        /// </summary>
        private List<IDictionary> m_additionalItems;
        
        private const int SELECTION_COUNT = 12;
        
        private const string SELECTION_PATTERN = "item{0}";
        
        #endregion
        
        #region Constructor

        /// <summary>
        /// Initializes a new instance of MiniGame12 class.
        /// </summary>
        /// <param name="gameService">The game service.</param>
        /// <param name="startParams">The start params.</param>
        public MiniGame12(GameService gameService, StartParams startParams)
            : base(1, SELECTION_COUNT, gameService, startParams)
        {
            // Round 1 always allows five picks; later rounds get their count from
            // ResetRoundCounters.
            m_totalSelectionsAvailable = 5;
        }

        #endregion
        
        #region Public methods

        public override void Create(SlotsGame game, IContentManager commonContentManager)
        {
            base.Create(game, commonContentManager);

            // базовым экраном у нас является экран стартовой игры
            var startGameMessage = m_bonusStartGameMessage;
            // The map scene is built on every start, because totals, keys and way animations live
            // on it in both the fresh and the restored path.
            m_mapScene = BuildMapScene();
            FillBackgroundAnimation();

            // On restore, every saved round item is turned into animations, in order: earlier
            // rounds become map progress, and the current round replays the picks already made, so
            // the screen returns to where the session stopped.
            if (m_startParams.IsRestored) // прошлый минигейм - не вышел (выход - прошелся по всем выборам).
            {
                var animations = new List<AbstractIntervalAction>();

                // показать интро-экран
                BuildStartScene(m_globalContentManager);
                // mapsToLevel carries the previous round's map count, which is the divisor for the
                // round being processed, while prevTotalWin carries the previous cumulative
                // levelAmount.
                int mapsToLevel = 1;
                double prevTotalWin = 0;
                foreach (IDictionary itemData in m_additionalItems)
                {
                    if (itemData != null)
                    {
                        // Saved levels are zero-based, so currLevel is the one-based round number;
                        // it is compared with m_currRound to decide whether this item is a
                        // finished round or the current one.
                        int level = (int) itemData["level"];
                        int currLevel = level + 1;
                        int round = m_currRound;
                        int mapsCounter = (int) itemData["mapsCounter"];
                        int keysCounter = (int) itemData["keysCounter"];
                        // Zero or one map both mean multiplier 1, so mapsCounter 0 becomes 1 and
                        // mapsCounter 3 stays 3.
                        int newMapsToLevel = mapsCounter > 1 ? mapsCounter : 1;
                        var localTotalWin = (double) itemData["levelAmount"];
                        // Finished round: animate the path to the next level and write that
                        // round's own win into its total text.
                        if (currLevel < round)
                        {
                            AbstractIntervalAction levelAnimation = new EmptyAction();
                            AbstractIntervalAction mapsToLevel1 = new EmptyAction();
                            AbstractIntervalAction totalTextUpAction = new EmptyAction();
                            m_keysCounter = keysCounter;
                            AbstractIntervalAction wayAnimation;

                            // With maps the path is short and the next level's map count and icon
                            // are shown. Without maps the long path to the end is used, matching
                            // the jump that GoToNextRound makes.
                            if (mapsCounter > 0)
                            {
                                levelAnimation = BuildLevelAnimation(currLevel + 1);
                                mapsToLevel1 = BuildMapsToLevel(currLevel + 1, mapsCounter);
                                wayAnimation = new SequenceAction(BuildShortWayAnimation(currLevel));
                            }
                            else
                            {
                                wayAnimation = new SequenceAction(BuildLongWayAnimation(currLevel));
                            }

                            // levelAmount is cumulative, so the round's own win is the difference
                            // from the previous record. For example, amounts of 30 then 90 give
                            // round wins of 30 and 60, and equal amounts give 0.
                            if (Math.Abs(localTotalWin - prevTotalWin) > double.Epsilon)
                            {
                                prevTotalWin = localTotalWin - prevTotalWin;
                            }
                            else
                            {
                                prevTotalWin = 0;
                            }

                            // Copies are taken here because the lambda runs later, after
                            // prevTotalWin and mapsToLevel have moved on to the next item.
                            double totalWin = prevTotalWin;
                            int prevMapsToLevel = mapsToLevel;
                            totalTextUpAction.Beginning += () =>
                            {
                                UpdateTotalText(currLevel, totalWin, prevMapsToLevel);
                            };
                            // The map count just read becomes the divisor for the following round,
                            // and the cumulative amount becomes the base for the next difference.
                            mapsToLevel = newMapsToLevel;
                            prevTotalWin = localTotalWin;
                            animations.Add(new SequenceAction(wayAnimation, mapsToLevel1,
                                                                levelAnimation, totalTextUpAction));
                        }
                        else // текущий раунд
                        {
                            // The current round's picks so far come from the start message: icons
                            // holds the positions and values holds what each one revealed, index
                            // by index.
                            List<int> selections = startGameMessage.icons;
                            List<int> totalResult = startGameMessage.values;

                            if (m_currRound == 1)
                            {
                                m_keysCounter = 1;
                            }
                            else
                            {
                                // ResetRoundCounters sets the pick count and clears m_mapsCounter.
                                // The loop then shows the keys restored from the last finished
                                // round, key0 up to m_keysCounter-1.
                                ResetRoundCounters();
                                for (int i = 0; i < m_keysCounter; i++)
                                {
                                    SceneObject key = m_mapScene.FindById<SceneObject>(
                                        string.Format("key{0}", i));
                                    if (key != null)
                                    {
                                        MiniGamePlugin.SetVisibility(key, true);
                                    }
                                }
                            }

                            for (int i = 0; i < selections.Count; i++)
                            {
                                int localRoundWin = totalResult[i];
                                int localSelection = selections[i];
                                // The replayed pick is recorded right away, so a later dimmed
                                // reveal skips it, and its animation is built with the previous
                                // round's map count as divisor.
                                m_localSelectionsMade.Add(localSelection);
                                AbstractIntervalAction showDownAnimation =
                                    BuildShowDownAnimation(localSelection,
                                                           localRoundWin, mapsToLevel);
                                if (localRoundWin > 0)
                                {
                                    // Coins are added to the total only when the replay animation
                                    // reaches this pick, so the running total grows step by step.
                                    showDownAnimation.Beginning += () =>
                                                                   {
                                                                       m_totalWin += localRoundWin;
                                                                       if (m_currRound == 5)
                                                                       {
                                                                           DecreaseKeysCounter();
                                                                       }
                                                                   };
                                }
                                showDownAnimation.Beginning += () =>
                                                               {
                                                                   // The remaining-picks count is lowered as each
                                                                   // replayed pick plays, starting from the value
                                                                   // ResetRoundCounters gave.
                                                                   m_totalSelectionsAvailable--;
                                                                   UpdateTotalWinText();
                                                               };
                                animations.Add(showDownAnimation);
                            }

                            var changeTotalWinAction = new EmptyAction();
                            // This flag means the saved round was already complete and the player
                            // had moved on. The replay then ends with the way animation, the round
                            // total (cumulative amount minus the previous cumulative) and the
                            // switch to the next round.
                            if (startGameMessage.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", false))
                            {
                                double win = prevTotalWin;
                                int prevMapsToLevel = mapsToLevel;
                                changeTotalWinAction.Beginning += () =>
                                                                  {
                                                                      UpdateTotalWinText();
                                                                      UpdateTotalText(
                                                                          currLevel,
                                                                          localTotalWin - win, prevMapsToLevel);
                                                                      GoToNextRound();
                                                                  };
                                animations.Add(new SequenceAction(BuildWayAnimation(m_currRound),
                                                                  changeTotalWinAction));
                            }
                        }
                    }
                }

                // All restore animations play one after another, with controls locked from the
                // first step until the last one is done.
                var action = new SequenceAction(animations);
                action.Beginning += () =>
                                    {
                                        EnableControls(false);
                                    };
                action.Done += () =>
                               {
                                   EnableControls(true);
                               };
                m_restoreActivator = new ActionActivator(m_game, action);
            }
            else
            {
                // A fresh game starts with one key.
                if (m_currRound == 1)
                {
                    m_keysCounter = 1;
                }
            }

            // The first key object is shown for both paths. Text objects are looked up on the map
            // scene after it exists, so UpdateTotalWinText can fill both the win and the picks.
            ShowKeys(0);
            m_picks = m_mapScene.FindById<TextSceneObject>("picks.text");
            m_textTotalWin = m_mapScene.FindById<TextSceneObject>("totalwin.text");
            UpdateTotalWinText();
        }

        /// <summary>
        /// Уменьшает счетчик выбора райундов
        /// </summary>
        private void DecreaseKeysCounter()
        {
            // The key to hide is the highest visible one. For example, with 3 keys, key2 is hidden
            // and the counter becomes 2; a missing object still lowers the counter.
            SceneObject key = m_mapScene.FindById<SceneObject>(string.Format("key{0}", m_keysCounter - 1));
            m_keysCounter--;
            if (key != null)
            {
                MiniGamePlugin.SetVisibility(key, false);
            }
        }

        /// <summary>
        /// Заполняет контейнеры для анимации бекграунда.
        /// </summary>
        private void FillBackgroundAnimation()
        {
            // Old activators are stopped first, so loops bound to a disposed scene do not keep
            // running after the list is cleared.
            foreach (var activator in m_backgroundActivators)
            {
                activator.Stop();
            }

            m_backgroundActivators.Clear();
            // Looks up video0 to video11 on the current main scene, so this must run after
            // m_mainScene holds the scene for the current round.
            for (int i = 0; i < SELECTION_COUNT; i++)
            {
                AbstractIntervalAction backgroundAction = new ParallelAction(
                    Utils.GetObjectActions(m_mainScene.FindById<SceneObject>("video" + i), "bg_animation"));
                m_backgroundActivators.Add(
                    new ActionActivator(m_game,
                        new RepeatAction(backgroundAction)));
            }
        }

        public override void Start()
        {
            // запускаем анимации бекграунда
            StartBackgroundAnimations();

            // A restored game skips the intro, so the loading sprite is hidden here.
            // Round-specific music starts, and the replay begins.
            if (m_startParams.IsRestored)
            {
                var sprite = m_rootScene.FindById<SceneObject>("loadingSprite.spr");
                if (sprite != null)
                {
                    sprite.Visible = false;
                }
                m_soundManager.Play(string.Format("round{0}_", m_currRound) + "bg_music", true, false);
                m_restoreActivator.Start();
            }
            else
            {
                // A fresh game plays the generic music until the start button switches to the
                // round track.
                m_soundManager.Play("bg_music", true, false);
            }
        }

        #endregion

        #region Event Handlers

        protected override void OnStartBtnPressed()
        {
            // The start scene is hidden only after its closing animation, and the
            // button is locked meanwhile so it cannot be pressed twice.
            var action = BuildIntroSceneAnimation("close");
            // The button is locked for the length of the closing animation so repeated presses
            // cannot stack close animations. When it finishes, the start scene is hidden, controls
            // are enabled and the music moves to the current round.
            var button = m_startScene.FindById<AbstractButton>("start.button");

            action.Beginning += () =>
                                {
                                    button.IsTouchable = false;
                                };
            action.Done += () =>
                           {
                               button.IsTouchable = true;
                               m_startScene.Visible = false;
                               var sprite = m_rootScene.FindById<SceneObject>("loadingSprite.spr");
                               if (sprite != null)
                               {
                                   sprite.Visible = false;
                               }
                               EnableControls(true);
                               m_soundManager.Stop("bg_music");
                               m_soundManager.Play(string.Format("round{0}_", m_currRound) + "bg_music", true, false);
                           };

            // The looping open animation is ended before the close animation replaces it in the
            // same field.
            m_startSceneActivator.End();
            m_startSceneActivator = new ActionActivator(m_game, action);

            m_startSceneActivator.Start();

            m_popupOpened = MiniGamePlugin.PopupOpened.Closed;
        }

        private void OnHelpBtnPressed()
        {
            // Help reuses the intro scene. It shows the loading sprite and the "return" caption
            // instead of "start", and pressing the start button closes it again through
            // OnStartBtnPressed, which re-enables controls.
            var loadingSprite = m_rootScene.FindById<SceneObject>("loadingSprite.spr");
            if (loadingSprite != null)
            {
                loadingSprite.Visible = true;
            }
            m_startScene.Visible = true;
            m_startSceneActivator.End();
            var startText = m_startScene.FindById<TextSceneObject>("start.text");
            var returnText = m_startScene.FindById<TextSceneObject>("return.text");
            startText.Visible = false;
            returnText.Visible = true;

            AbstractIntervalAction action = BuildIntroSceneAnimation("open");
            AbstractIntervalAction animation = BuildIntroSceneAnimation("start_animation");

            // Controls are locked as soon as the help screen starts opening and stay locked until
            // it is closed.
            action.Beginning += () =>
                                {
                                    EnableControls(false);
                                };
            m_startSceneActivator = new ActionActivator(m_game,
                                                        new ParallelAction(action,
                                                                           new RepeatAction(animation)));
            m_startSceneActivator.Start();
        }

        #endregion

        #region Private helper methods

        private AbstractIntervalAction BuildPrizeAnimation(int selection, string name)
        {
            // Prize objects are named "prize_<position>". If no actions exist under the plain
            // name, a round-prefixed path is tried; for example, position 3 and "map" in round 2
            // falls back to "bonus/round2/map".
            var @object = m_mainScene.FindById<SceneObject>("prize_" + selection);

            List<AbstractIntervalAction> actions = Utils.GetObjectActions(@object, name);
            if (actions.Count == 0) // для Irbis
            {
                actions = Utils.GetObjectActions(@object, string.Format("bonus/round{0}/", m_currRound) + name);
            }
            return new ParallelAction(actions);
        }

        private AbstractIntervalAction BuildIntroSceneAnimation(string name)
        {
            // Same lookup as BuildPrizeAnimation, with the fallback path being
            // "bonus/intro/<name>" on the start scene's map object.
            var @object = m_startScene.FindById<SceneObject>("map");

            List<AbstractIntervalAction> actions = Utils.GetObjectActions(@object, name);
            if (actions.Count == 0) // для Irbis
            {
                actions = Utils.GetObjectActions(@object, "bonus/intro/" + name);
            }
            return new ParallelAction(actions);
        }

        /// <summary>
        /// Запускает анимацию бекграундов.
        /// </summary>
        private void StartBackgroundAnimations()
        {
            // Starts both the per-position background loops and the per-button loops. The looping
            // scene animation is registered through AddActivator, which receives the value true.
            foreach (ActionActivator activator in m_backgroundActivators)
            {
                activator.Start();
            }
            foreach (ActionActivator activator in m_selectionsAnimations)
            {
                activator.Start();
            }

            List<AbstractIntervalAction> sceneAction = Utils.GetObjectActions(m_mainScene.FindById<SceneObject>("sceneAnimation"), "sceneAnimation");
            AddActivator(new ActionActivator(m_game, new RepeatAction(new ParallelAction(sceneAction))), true);
        }

        /// <summary>
        /// Заполянет выборы данными.
        /// </summary>
        /// <param name="scene">The scene.</param>
        protected override void FillSelectionControls(SceneObject scene)
        {
            // Called on each new round scene, so the old control list and button loops are dropped
            // first to keep indexes aligned with the new buttons.
            string selectionsPattern = GetSelectionsPattern(m_currRound);
            int selectionsAvailable = GetSelectionsAvailable(m_currRound);
            m_selectionControls.Clear();
            foreach (var activator in m_selectionsAnimations)
            {
                activator.Stop();
            }
            m_selectionsAnimations.Clear();
            for (int i = 0; i < selectionsAvailable; i++)
            {
                Button btnSelection = (Button)scene.FindById(string.Format(selectionsPattern, i));
                // The index is copied because a for-loop variable is a single variable shared by
                // every lambda; without the copy, every handler would see the final value of i.
                int choise = i;
                btnSelection.Up += (b, t1, t2) =>
                                   {
                                       // The button locks itself before the pick is processed, so
                                       // a second tap on the same item cannot send a second
                                       // selection.
                                       btnSelection.IsTouchable = false;
                                       OnItemSelected(choise);
                                   };
                m_selectionControls.Add(btnSelection);
                HandleSelectionControlInit(i, btnSelection, scene);
                m_selectionsAnimations.Add(new ActionActivator(m_game,
                                                               new RepeatAction(
                                                                   new SequenceAction(Utils.GetObjectActions(btnSelection,
                                                                                                             "bg_animation")))));
            }
        }

        protected override void EnableControls(bool enable)
        {
            // m_mainScene can still be null when controls are toggled before the main scene
            // exists, so the help button is toggled only when it is found.
            var helpButton = m_mainScene == null ? null : m_mainScene.FindById<AbstractButton>("help.button");
            if (helpButton != null)
            {
                helpButton.IsTouchable = enable;
            }
            base.EnableControls(enable);
        }

        private void UpdateTotalText(int round, double value, int multiplier = 1)
        {
            // Each round has its own total text on the map, "total_<round>.text". The value is
            // divided as a double, so 90 with multiplier 3 shows 30, and the text uses the current
            // culture's formatting.
            var moneyText = m_mapScene.FindById<TextSceneObject>(string.Format("total_{0}.text", round));
            if (moneyText != null)
            {
                moneyText.Text = (value/multiplier).ToString();
            }
        }

        protected override SceneObject BuildStartScene(IContentManager globalContentMngr)
        {
            // The intro opens with its animation while a start animation loops alongside it; the
            // "return" caption stays hidden until help reuses this scene.
            m_startScene = base.BuildStartScene(globalContentMngr);
            AbstractIntervalAction action = BuildIntroSceneAnimation("open");
            AbstractIntervalAction animation = BuildIntroSceneAnimation("start_animation");
            var startText = m_startScene.FindById<TextSceneObject>("start.text");
            var returnText = m_startScene.FindById<TextSceneObject>("return.text");
            startText.Text = "Start the Bonus";
            returnText.Text = "Return to Bonus";
            returnText.Visible = false;

            m_startSceneActivator = new ActionActivator(m_game,
                                                        new ParallelAction(action,
                                                                           new RepeatAction(animation)));
            m_startSceneActivator.Start();
            Utils.CenterScene(m_startScene, m_game);
            Utils.FixSlotCoordinateSystemPosition(m_startScene);
            return m_startScene;
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        protected override SceneObject BuildFinishScene(bool isWinning)
        {
            return base.BuildFinishScene(isWinning);
        }

        protected SceneObject BuildMapScene()
        {
            var builder = new SceneBuilder();
            // создаем подменеджер для ресурсов раунда
            var game = m_game;
            // The map scene gets its own content manager, so it survives the per-round scene swaps
            // and is released separately in Destroy.
            m_mapSceneContentManager = CreateManagedContentManager(game.Platform, m_globalContentManager,
                                                                     GetGlobalPckgName());
            SceneObject scene = builder.BuildScene(m_game, m_mapSceneContentManager,
                                                   m_mapSceneContentManager.Load<SceneResource>(
                                                       "bonus/map/scene.object"));

            // When the start scene exists, draw order is stacked start scene, then map scene one
            // below it, then main scene one below that.
            if (m_startScene != null)
            {
                scene.DrawOrder = m_startScene.DrawOrder - 1;
                m_mainScene.DrawOrder = scene.DrawOrder - 1;
            }
            // ---------- Фикс для Irbis -----------------------------
            if (Utils.NeedToCutBorders(m_game))
            {
                // When borders are cut, the container's X position is halved and Y is kept; for
                // example, X 300 becomes 150.
                var container = scene.FindById<SceneObject>("container");
                container.Model.Position = new Vector2D((int)(container.Model.Position.X * 0.5), container.Model.Position.Y);
            }

            Utils.CenterScene(scene, m_game);
            Utils.FixSlotCoordinateSystemPosition(scene);
            m_rootScene.AddChild(scene);
            return scene;
        }

        protected override SceneObject BuildMainScene()
        {
            // создаем сцену с виде объетка и окна выбора
            var builder = new SceneBuilder();
            // создаем подменеджер для ресурсов раунда
            var game = m_game;
            // Each round scene gets a fresh content manager stored in m_roundContentManager.
            // GoToNextRound disposes the previous one after the swap.
            m_roundContentManager = CreateManagedContentManager(
                game.Platform, m_globalContentManager,
                GetGlobalPckgName());
            SceneObject scene = builder.BuildScene(m_game, m_roundContentManager,
                                                   m_roundContentManager.Load<SceneResource>(GetRoundPath() +
                                                                                             "scene.object"));
            var helpButton = scene.FindById<AbstractButton>("help.button");
            // The help button is wired on every new round scene, because the handler belongs to
            // the scene object just built.
            helpButton.Up += (b, t1, t2) => OnHelpBtnPressed();

            // Selection buttons are filled before the scene is positioned; the scene is not added
            // to the root here, which GoToNextRound does during its fade.
            FillSelectionControls(scene);

            Utils.CenterScene(scene, m_game);
            Utils.FixSlotCoordinateSystemPosition(scene);
            return scene;
        }

        protected override void RollbackSelectionChanges(int userSelection, int localSelection)
        {
        }

        protected override void HandleRestore(BonusLevelResponse bonusStartGameMessage)
        {
            // The restore flag comes from the server message. Without it, the game runs as a fresh
            // one regardless of the incoming start parameters.
            if (bonusStartGameMessage.GetAdditionalValue("IS_BONUS_GAME_RESTORED", false))
            {
                m_startParams.IsRestored = true;
                m_additionalItems = bonusStartGameMessage.GetAdditionalValueList<IDictionary>("ADDITIONAL_ITEMS");
                // Null records are dropped for this calculation only; m_additionalItems keeps
                // them, and Create skips them itself.
                var items = m_additionalItems.Cast<IDictionary>().Where((additionalItem) =>
                                                                             additionalItem != null).ToList();
                int lastItemIndex = items.Count - 1;
                // The round is one past the last record's zero-based level. For example, levels 0,
                // 1 and 2 give round 3, and the record before the last supplies the map count,
                // multiplier and cumulative win.
                m_currRound = (int)items[lastItemIndex]["level"] + 1;
                if (m_currRound == 1) // не выбрал еще ни один выбор
                {
                    m_totalSelectionsAvailable = 5;
                }
                else
                {
                    m_mapsCounter = (int)items[lastItemIndex - 1]["mapsCounter"];
                    m_multiplier = m_mapsCounter > 0 ? m_mapsCounter : 1;
                    m_totalWin = (double)items[lastItemIndex - 1]["levelAmount"];
                }
            }
            else
            {
                m_startParams.IsRestored = false;
            }
        }

        protected override void OnItemSelected(int selection)
        {
            // Picks beyond the allowance are not forwarded and controls are disabled instead. The
            // counter is lowered before the base class handles the pick.
            if (m_totalSelectionsAvailable > 0)
            {
                m_totalSelectionsAvailable--;
                base.OnItemSelected(selection);
            }
            else
            {
                EnableControls(false);
            }
        }

        protected override void ProcessResponse(BonusLevelResponse response, int localSelection)
        {
            int selection = response.userSelection;
            // A non-null zIcons means the round is over and the reply carries the full board, so
            // the unpicked items are revealed.
            bool selectionZeroWinExists = response.zIcons != null;
            // The value of the chosen item comes from the first entry of icons: positive for
            // coins, zero for a map and negative for keys.
            int prizeValue = response.icons[0];
            // In the last round every pick, whatever it reveals, spends one key.
            if (m_currRound == 5)
            {
                DecreaseKeysCounter();
            }

            m_localSelectionsMade.Add(selection);
            UpdateTotalWinText();

            var currentSelectionAnimation = BuildShowDownAnimation(selection, prizeValue, m_multiplier);
            currentSelectionAnimation.Beginning += () =>
                                                   {
                                                       // The background loop at the picked position stops
                                                       // when its reveal starts.
                                                       m_backgroundActivators[selection].Stop();
                                                   };

            if (selectionZeroWinExists)
            {
                var otherSelectionsAnimtion = new List<AbstractIntervalAction>(); // не выбранные выборы
                List<object> zIcons = response.zIcons;
                var drawDimmedAction = new EmptyAction();
                // The empty action adds a 1.5-second pause after the way animation before the
                // round switches or the game finishes.
                drawDimmedAction.Duration = 1500;
                foreach (Icon unuscedIcon in zIcons)
                {
                    // Positions already picked this round are skipped, because their reveal has
                    // already played.
                    if (!m_localSelectionsMade.Contains(unuscedIcon.position))
                    {
                        otherSelectionsAnimtion.Add(
                            BuildShowDownAnimation(unuscedIcon.position, unuscedIcon.value,
                                                   m_multiplier, "_dimmed"));
                    }
                }

                // Order at round end: the picked item's reveal, then every other item dimmed at
                // once, then the map path, then the pause.
                currentSelectionAnimation = new SequenceAction(currentSelectionAnimation,
                                                               new ParallelAction(otherSelectionsAnimtion),
                                                               BuildWayAnimation(m_currRound), drawDimmedAction);
                if (m_isMinigameFinished)
                {
                    // On the last round the game finishes with the server's total win and total
                    // bet two seconds after the sequence ends.
                    currentSelectionAnimation.Done += () => Finish(
                        new FinishResult(response.totalWin, response.totalbet, false, true), 2000);
                }
                else
                {
                    // Only positive values count, so maps and keys do not lower the win. zIcons is
                    // indexed by position here, so the list is expected in position order; for
                    // example, picks worth 60, 0 and -1 with multiplier 3 show a round total of
                    // 20.
                    int roundWin = 0;
                    foreach (int localSelectionMade in m_localSelectionsMade)
                    {
                        var icon = (Icon) zIcons[localSelectionMade];
                        if (icon.value > 0)
                        {
                            roundWin += icon.value;
                        }
                    }
                    currentSelectionAnimation.Done += () =>
                                                      {
                                                          UpdateTotalText(m_currRound, roundWin, m_multiplier);
                                                          GoToNextRound();
                                                      };
                }
            }

            AddActivator(new ActionActivator(m_game, currentSelectionAnimation), true);
        }

        private AbstractIntervalAction BuildShowDownAnimation(int localSelection, int value,
                                                              int multiplier = 1, string dimmed = "")
        {
            // Level and map-count animations belong to the round being entered, one past the
            // current round.
            int nextRound = m_currRound + 1;

            AbstractIntervalAction videoAnimation =
                new ParallelAction(Utils.GetObjectActions(m_mainScene.FindById<SceneObject>("video" + localSelection),
                                                          "video" + dimmed));
            AbstractIntervalAction prizeAnimation = new EmptyAction();
            AbstractIntervalAction levelAnimation = new EmptyAction();
            AbstractIntervalAction mapsToLevel = new EmptyAction();
            AbstractIntervalAction resultAnimation = new EmptyAction();
            AbstractIntervalAction soundAction = new EmptyAction();
            // Zero reveals a map. For a real pick (not dimmed), the map count goes up now, while
            // the animation is built, and the next level's "x<count>" and level icon are queued.
            if (value == 0)
            {
                prizeAnimation = BuildPrizeAnimation(localSelection, "map" + dimmed);
                if (dimmed.Length == 0)
                {
                    m_mapsCounter++;
                    mapsToLevel = BuildMapsToLevel(nextRound, m_mapsCounter);
                    levelAnimation = BuildLevelAnimation(nextRound);
                }
                soundAction.Beginning += () =>
                                         {
                                             m_soundManager.Play("map_picked", false, false);
                                         };
            }

            if (value > 0)
            {
                // Integer division: 90 over multiplier 4 shows 22. The random value is 0 or 1 and
                // picks between the two coin sounds.
                int trueValue = value / multiplier;
                int randomCounter = StaticRandom.Instance.Next(0, 2);
                SceneObject source = m_mainScene.FindById<SceneObject>("text_result_" + localSelection);
                // Dimmed coins show only their value text and skip the coin animation and sound.
                if (dimmed.Length == 0)
                {
                    prizeAnimation = BuildPrizeAnimation(localSelection, "coins" + dimmed);
                    soundAction.Beginning += () =>
                                             {
                                                 m_soundManager.Play("coins_picked" + randomCounter, false, false);
                                             };
                }
                resultAnimation = new ParallelAction(Utils.GetObjectActions(source, "win" + dimmed));
                var textScene = (ComplexSceneObject)source;
                foreach (TextSceneObject text in textScene.FindByType<TextSceneObject>())
                {
                    text.Text = Math.Abs(trueValue).ToString(CultureInfo.InvariantCulture);
                }
            }

            if (value < 0)
            {
                // A negative value reveals that many keys, so -2 uses the "key_2" animation. For
                // real picks, the new key objects are shown from the current count upward and the
                // counter grows when the animation starts.
                prizeAnimation = BuildPrizeAnimation(localSelection, "key_" + Math.Abs(value) + dimmed);
                soundAction.Beginning += () =>
                                         {
                                             if (dimmed.Length == 0)
                                             {
                                                 ShowKeys(m_keysCounter, value);
                                                 m_keysCounter += Math.Abs(value);
                                                 m_soundManager.Play("key_picked", false, false);
                                             }
                                         };
            }

            // The sound action, the video and the prize chain play in parallel. Within the chain,
            // prize, result, map count and level icon play in sequence; unused parts stay empty
            // actions.
            soundAction = new ParallelAction(soundAction, videoAnimation,
                                             new SequenceAction(prizeAnimation, resultAnimation,
                                                                mapsToLevel, levelAnimation));

            soundAction.Beginning += () =>
                                     {
                                         // When the reveal starts, the position's background loop
                                         // stops and its button is hidden. Only real picks play
                                         // the round's per-position video sound.
                                         m_backgroundActivators[localSelection].Stop();
                                         m_selectionControls[localSelection].Visible = false;
                                         if (dimmed.Length == 0)
                                         {
                                             m_soundManager.Play(string.Format("round{0}_", m_currRound) + "video_animation" +
                                                                 localSelection, false, false);
                                         }
                                     };

            return soundAction;
        }

        private void ShowKeys(int keysCounter, int value = 1)
        {
            // Shows key objects from keysCounter up to, but not including, keysCounter plus the
            // absolute value. For example, ShowKeys(2, -3) shows key2, key3 and key4; missing
            // objects are skipped.
            int localCounter = keysCounter + Math.Abs(value);
            for (int i = keysCounter; i < localCounter; i++)
            {
                SceneObject key = m_mapScene.FindById<SceneObject>(string.Format("key{0}", i));
                if (key != null)
                {
                    MiniGamePlugin.SetVisibility(key, true);
                }
            }
        }

        private void GoToNextRound()
        {
            int prevRound = m_currRound;
            m_localSelectionsMade.Clear();
            // With maps, the next round starts with those maps as multiplier. Without any, play
            // jumps to the last round with multiplier 1.
            if (m_mapsCounter > 0)
            {
                m_multiplier = m_mapsCounter;
                m_currRound++;
            }
            else
            {
                m_multiplier = 1;
                m_currRound = GetRoundsCount();
            }

            // удалить старую сцену
            SceneObject prevScene = m_mainScene;
            IContentManager prevContentManager = m_roundContentManager;
            // The new scene is built now, which also replaces m_roundContentManager, so the old
            // scene and manager are kept in locals for disposal.
            m_mainScene = BuildMainScene();
            var scene = m_mainScene.Components.All[0] as SceneObject;
            // The fade is built on the new main scene, using the new round content manager.
            AbstractIntervalAction action = BuildFadeOutAnimation();

            action.Beginning += () =>
                                {
                                    // When the fade starts, the old scene and its content manager
                                    // are disposed and the new scene is attached one draw level
                                    // below where the old one was.
                                    m_mainScene.DrawOrder = prevScene.DrawOrder - 1;
                                    m_rootScene.RemoveChild(prevScene, ComponentRemoveMode.Dispose);
                                    prevScene.Dispose();
                                    prevScene = null;
                                    prevContentManager.Dispose();
                                    prevContentManager = null;
                                    m_rootScene.AddChild(m_mainScene);
                                };
            action.Done += () =>
                           {
                               // Counters and background loops are rebuilt only after the fade.
                               // FillBackgroundAnimation needs the new scene's video objects, and
                               // ResetRoundCounters needs the updated round.
                               ResetRoundCounters();
                               FillBackgroundAnimation();
                               StartBackgroundAnimations();
                           };
            AddActivator(new ActionActivator(m_game, action), true);

            // Sounds are stopped by the previous round's names, so the round number was saved
            // before it changed.
            for (int i = 0; i < SELECTION_COUNT; i++)
            {
                m_soundManager.Stop(string.Format("round{0}_", prevRound) + "video_animation" + i);
            }
            m_soundManager.Stop(string.Format("round{0}_", prevRound) + "bg_music");
            m_soundManager.Play(string.Format("round{0}_", m_currRound) + "bg_music", true, false);
        }

        private AbstractIntervalAction BuildMapsToLevel(int level, int mapsCounter)
        {
            // Map counts per level live on "mapsToLevel_<level>" with one animation for each
            // count. For example, level 3 and 2 maps play "x2". A missing node gives an empty
            // action, and a prefixed path is tried as fallback.
            var node = m_mapScene.FindById<SceneObject>(string.Format("mapsToLevel_{0}", level));
            var actions = new List<AbstractIntervalAction>();
            if (node != null)
            {
                actions = Utils.GetObjectActions(node, "x" + mapsCounter);
                if (actions.Count == 0) // для Irbis
                {
                    actions = Utils.GetObjectActions(node, "bonus/map/x" + mapsCounter);
                }
            }
            return new ParallelAction(actions);
        }

        private AbstractIntervalAction BuildLevelAnimation(int level)
        {
            // The icon object and its animation share the name, so level 2 plays "level2_icon" on
            // "level2_icon". A missing icon gives an empty action.
            string levelName = string.Format("level{0}_icon", level);
            SceneObject levelIcon = m_mapScene.FindById<SceneObject>(levelName);
            var actions = new List<AbstractIntervalAction>();
            if (levelIcon != null)
            {
                actions = Utils.GetObjectActions(levelIcon, levelName);
            }
            
            return new ParallelAction(actions);
        }

        private AbstractIntervalAction BuildShortWayAnimation(int level)
        {
            var wayScene = m_mapScene.FindById<SceneObject>("ways");
            // Short paths lead one level ahead; if the unprefixed name has no actions, the
            // "bonus/map/" path is tried.
            List<AbstractIntervalAction> actions = Utils.GetObjectActions(wayScene, string.Format("way_short_{0}", level));
            if (actions.Count == 0) // для Irbis
            {
                actions = Utils.GetObjectActions(wayScene, string.Format("bonus/map/way_short_{0}", level));
            }
            return new ParallelAction(actions);
        }

        private AbstractIntervalAction BuildLongWayAnimation(int level)
        {
            var wayScene = m_mapScene.FindById<SceneObject>("ways");
            // Long paths are used when no map was found and play goes straight to the final round;
            // the same fallback applies.
            List<AbstractIntervalAction> actions = Utils.GetObjectActions(wayScene, string.Format("way_long_{0}", level));
            if (actions.Count == 0) // для Irbis
            {
                actions = Utils.GetObjectActions(wayScene, string.Format("bonus/map/way_long_{0}", level));
            }
            return new ParallelAction(actions);
        }

        private AbstractIntervalAction BuildWayAnimation(int currRound)
        {
            AbstractIntervalAction wayAnimation;
            // The long path is used only when no maps were found and the next round would not be
            // the last one anyway. From round 4 (GetRoundsCount minus 1), the short path already
            // reaches round 5.
            if (m_mapsCounter == 0 && currRound != GetRoundsCount() - 1)
            {
                wayAnimation = BuildLongWayAnimation(currRound);
            }
            else
            {
                wayAnimation = BuildShortWayAnimation(currRound);
            }
            return wayAnimation;
        }

        private AbstractIntervalAction BuildFadeOutAnimation()
        {
            // Only the first animation in the tween file is used. It is loaded through the current
            // round content manager and applied to the current main scene.
            var animation = m_roundContentManager.Load<Animation[]>("bonus/common/appear.tween")[0];
            var builder = new ActionBuilder();
            return Utils.BuildAction(m_mainScene, animation, builder, m_game);
        }

        #endregion

        protected void ResetRoundCounters()
        {
            // Picks per round: the last round allows as many picks as keys held, rounds 2 to 4
            // allow 3, and round 1 allows 5. For example, reaching round 5 with 2 keys allows 2
            // picks.
            m_totalSelectionsAvailable = m_currRound == GetRoundsCount() ? m_keysCounter : 3;
            if (m_currRound == 1)
            {
                m_totalSelectionsAvailable = 5;
            }
            m_mapsCounter = 0;
            UpdateTotalWinText();
        }

        #region Overrides

        public override void Destroy()
        {
            // Activators are stopped before scenes are disposed, so no running action touches a
            // disposed object. The map scene's content manager is released last, before the base
            // class tears down the rest.
            if (m_startSceneActivator != null)
            {
                m_startSceneActivator.Stop();
                m_startSceneActivator = null;
            }

            if (m_restoreActivator != null)
            {
                m_restoreActivator.Stop();
                m_restoreActivator = null;
            }

            foreach (var activator in m_backgroundActivators)
            {
                activator.Stop();
            }
            m_backgroundActivators.Clear();

            foreach (var activator in m_selectionsAnimations)
            {
                activator.Stop();
            }
            m_selectionsAnimations.Clear();

            if (m_startScene != null)
            {
                m_startScene.Dispose();
                m_startScene = null;
            }

            if (m_mapScene != null)
            {
                m_mapScene.Dispose();
                m_mapScene = null;
            }

            if (m_mapSceneContentManager != null)
            {
                m_mapSceneContentManager.Dispose();
                m_mapSceneContentManager = null;
            }
            base.Destroy();
        }

        protected override void UpdateTotalWinText()
        {
            base.UpdateTotalWinText();
            // The picks text exists only after Create has looked it up, so earlier calls update
            // just the base win text.
            if (m_picks != null)
            {
                m_picks.Text = m_totalSelectionsAvailable.StringSeparatedByCommaFromNumber();
            }
        }

        #endregion

        #region We_create_vitrual_method_instead_of_'GetPackageName()'

        private int GetRoundsCount()
        {
            // Fixed number of rounds; the final round's number is also where play jumps when a
            // round yields no maps.
            return 5;
        }

        protected override string PathForSoundManager()
        {
            return string.Format("bonus/common");
        }

        protected override string GetFinishPath(int forRound, bool isWinning)
        {
            return "bonus/win/";
        }

        #endregion

        /// <summary>
        /// Every round offers all twelve positions, matching the twelve background objects created
        /// in FillBackgroundAnimation.
        /// </summary>
        protected override int GetSelectionsAvailable(int forRound)
        {
            return SELECTION_COUNT;
        }
 
        /// <summary>
        /// Each button is found as "item&lt;index&gt;", for example "item7" for position 7.
        /// </summary>
        protected override string GetSelectionsPattern(int forRound)
        {
            return SELECTION_PATTERN;
        }

        private string GetButton(int index)
        {
            return string.Format(SELECTION_PATTERN, index);
        }
    }
}
