/*
 * Runs a two-level pick round. On level 1, each pick gets a result scene built from a loaded scene
 * resource: a win scene, a big-win scene when a multiplier is present, or a lose scene. A losing
 * level-1 pick reveals five level-2 items. A level-2 pick then returns to level 1 when the bonus
 * state is OPEN, or plays the finish scenario. Transitions run as named scenarios through
 * m_executorStates, and each OnExecuteEnded handler detaches itself when it fires. The picks share
 * m_sceneResult, m_lastSelection, m_isWin and the win amounts. Restore rebuilds either level from
 * a saved response, and the nested SugarRush counts a text value up on each frame pulse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValvoRix.Infrastructure.Helpers;
using ValvoRix.Infrastructure.Sound;
using BrivaRix.Common.Utils;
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
using Plugin.Common;
using Plugin.Common.Minigame;
using Slots.Common;
using Slots.Common.Plugin.Model;
using SmartMiniGameV2 = Plugin.Common.Minigame.SmartMiniGameV2;

namespace Plugin.MiniGame
{
    public class RoundMG20:SmartMiniGameV2.Round
    {
        /// <summary>
        /// Number of level-2 items; it sizes the lists below and bounds the lookup loop in Create,
        /// and CreateParametrs has ten slots, one state and path pair per item.
        /// </summary>
        private const int m_countAdditionalItems = 5;
        /// <summary>
        /// Level-2 items in pattern-index order, filled in Create; a tapped item's position in this
        /// list is the selection that ContainerOnTouchUp sends.
        /// </summary>
        private readonly List<SmartMiniGameV2.RoundItem> m_itemsAdditional = new List<SmartMiniGameV2.RoundItem>(m_countAdditionalItems);
        /// <summary>
        /// Win result scenes from level-1 picks; PrepareLevel1 switches each to dim_static and then
        /// empties the list when play returns to level 1.
        /// </summary>
        private readonly List<SceneObject> m_itemsNeedToDimming = new List<SceneObject>(); 
        /// <summary>
        /// WinText objects of the level-2 items. Entries are added only for items that have a
        /// container, and CreateParametrs writes them by icon index.
        /// </summary>
        private readonly List<TextSceneObject> m_addidionalText = new List<TextSceneObject>(m_countAdditionalItems);
        /// <summary>
        /// Scene resources loaded once in Create; m_builder turns them into a fresh result scene
        /// for each pick, which is added under the picked item's container.
        /// </summary>
        private SceneResource m_sceneResourceWIN;
        private SceneResource m_sceneResourceLOSE;
        private SceneResource m_sceneResourceSugarRush;
        private SceneResource m_sceneResourceLoseStatic;
        private SceneResource m_sceneResourceLoseRecovery;
        /// <summary>
        /// Builds scene object instances from the resources above; each call gives a separate
        /// object that can be attached to one item.
        /// </summary>
        private SceneBuilder m_builder;
        /// <summary>
        /// Result scene of the most recent level-1 pick. It is replaced on each pick and read by
        /// OnItemLevel1Selected, AfterCloseSugarRush and PrepareLevel1.
        /// </summary>
        private SceneObject m_sceneResult;
        /// <summary>
        /// Counting overlay found by id in Create; it stays hidden except while DoingInLevel1 runs
        /// the SugarRushGo scenario.
        /// </summary>
        private SugarRush m_sugarRushBIG;
        /// <summary>
        /// Skin number for each level-1 item index, shuffled in Create and posted to every scene
        /// later attached to that item so the art stays consistent.
        /// </summary>
        private int[] m_skins;
        /// <summary>
        /// True when the latest level-1 pick won. It chooses the sound and whether DoingInLevel1
        /// follows the animation, and a level-2 result resets it (true for OPEN, false otherwise).
        /// </summary>
        private bool m_isWin;
        /// <summary>
        /// Set when the pick's response carries a nonzero multiplier; it makes DoingInLevel1 run
        /// the counting scenario, and AfterCloseSugarRush clears it.
        /// </summary>
        private bool m_isMultiplayer;
        /// <summary>
        /// Set during restore when the last saved level-1 pick lost, so that pick is replayed with
        /// the full animation and then leads to level 2.
        /// </summary>
        private bool m_lastSelectionRecoveryLose;
        /// <summary>
        /// Passed into StartSelectedAnimation; after a win is shown, it decides between the finish
        /// reveal and unlocking the round.
        /// </summary>
        private bool m_isMinigameFinished;

        private SceneObject m_level1Container;
        private SceneObject m_level2Container;

        /// <summary>
        /// Full win of the latest winning level-1 pick, multiplier included; it is the target of
        /// the counting animation and the final text on the item.
        /// </summary>
        private double m_levelAmount;
        /// <summary>
        /// Running total shown in m_winText. Restore seeds it from levelAmount, and each winning
        /// level-1 pick adds to it.
        /// </summary>
        private double m_totalWin;

        /// <summary>
        /// Level-1 index of the latest pick; PrepareLevel1 swaps the result scene on this item, and
        /// DoingInLevel1 builds scenario parameter names from it.
        /// </summary>
        private int m_lastSelection;
        /// <summary>
        /// Multiplier after scaling the server value, kept at 1 or more so the divisions that use
        /// it never divide by zero.
        /// </summary>
        private int m_multiplayer;

        public RoundMG20(SlotsGame game, string path, XmlNode config) : base(game, path, config, 1, SmartMiniGameV2.ConfigReaderType.Default)
        {
        }

        /// <summary>
        /// Finds the level containers and the overlay, wires the level-2 taps, shuffles skins and
        /// loads the result resources. It then either restores or hides level 2. base.Create runs
        /// first because the lookups below read the scene and the item list.
        /// </summary>
        public override void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
        {
            base.Create(contentManager, response, soundManager, startParams);

            m_level2Container = m_scene.FindById<SceneObject>("Level2");
            m_level1Container = m_scene.FindById<SceneObject>("Level1");
            // The overlay starts hidden; DoingInLevel1 shows it only for a multiplied win.
            SceneObject sugarRushbig = m_scene.FindById<SceneObject>("shugarRush_All");
            m_sugarRushBIG = new SugarRush(sugarRushbig);
            sugarRushbig.SetVisibility(false);

            for (int i = 0; i < m_countAdditionalItems; i++)
            {
                // The same ItemPattern with index 0 to 4 later forms the paths in CreateParametrs,
                // so scene ids must follow that pattern.
                var sceneObject = m_level2Container.FindById<SceneObject>(string.Format(m_configReader.ItemPattern, i));
                // A null PrizeTextPattern is replaced by an empty string so the format call has a
                // string to work on.
                var roundItem = new SmartMiniGameV2.RoundItem(sceneObject, string.Format(m_configReader.PrizeTextPattern ?? string.Empty, i));
                // An item without a container is still added, keeping list indices aligned with
                // the item pattern index.
                if (roundItem.Container != null)
                {
                    roundItem.Container.TouchUp += ContainerOnTouchUp;
                    // This text receives the icon value when CreateParametrs fills the level-2
                    // parameters.
                    var text = roundItem.Container.FindById<TextSceneObject>("WinText");
                    m_addidionalText.Add(text);
                }
                m_itemsAdditional.Add(roundItem);
            }

            //Random skin
            m_skins = new int[m_items.Count];
            // The default constructor is used with no seed, so the skin layout varies between
            // rounds.
            Random random = new Random();
            List<int> skins = new List<int>();

            for (int i = 0; i < m_configReader.ItemsCount; i++)
            {
                skins.Add(i);
            }

            for (int i = 0; i < m_items.Count; i++)
            {
                int index = random.Next(0, skins.Count);
                int r = skins[index];
                
                // Remove by value is enough because each skin number appears once in the list.
                skins.Remove(r);
                m_skins[i] = r;
                foreach (var skinContainer in m_items[i].Container.FindAllById<SceneObject>("ForSkin"))
                {
                    // Every ForSkin child of the item receives the skinN event so all its parts
                    // show the same skin.
                    skinContainer.StateMachine.PostEvent(new ParamEvent<FastString>("skin" + m_skins[i]));
                }
            }
            
            m_builder = new SceneBuilder(Game, contentManager);
            m_sceneResourceWIN = contentManager.Load<SceneResource>("bonus/round1/sceneWin.object", null);
            m_sceneResourceLOSE = contentManager.Load<SceneResource>("bonus/round1/sceneLoseAnim.object", null);
            m_sceneResourceLoseStatic = contentManager.Load<SceneResource>("bonus/round1/sceneLoseStatic.object", null);
            m_sceneResourceSugarRush = contentManager.Load<SceneResource>("bonus/round1/sceneBigwin.object", null);
            m_sceneResourceLoseRecovery = contentManager.Load<SceneResource>("bonus/round1/sceneLoseRec.object", null);

            // Restore runs only when the server sent earlier choices; otherwise level 2 stays
            // hidden until a losing pick.
            if (startParams.IsRestored && response.userChoices != null)
            {
                Restore(response);
            }
            else
            {
                m_level2Container.SetVisibility(false);
            }
        }
        /// <summary>
        /// Replays the saved picks. The USER_CHOISE_IN_NEW_LEWEL flag selects between a level-1
        /// replay and a level-2 restore. The total and its text are set first, and all level-1
        /// items are locked until the replay ends.
        /// </summary>
        public override void Restore(BonusLevelResponse mBonusStartGameMessage)
        {
            m_totalWin = mBonusStartGameMessage.levelAmount;
            m_winText.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(m_totalWin);

            // Level-1 indices whose wins are drawn with the big-win scene; IsCandyRushAvaible
            // removes entries as they are matched.
            List<int> keysPositions = mBonusStartGameMessage.GetAdditionalValueList<int>("KEYPOSITION"); //CandySugarRush

            SetRoundTouchable(false);

            // When the flag is absent it defaults to false, which gives the level-1 replay.
            if (!mBonusStartGameMessage.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", false))
            {
                // These three lists are parallel and indexed by position in userChoices, so entry
                // i in each belongs to the same pick.
                List<State> states = new List<State>(mBonusStartGameMessage.userChoices.Count);
                List<SceneObject> sceneObjects = new List<SceneObject>(mBonusStartGameMessage.userChoices.Count);
                List<bool> m_winning = new List<bool>();

                for (int i = 0; i < mBonusStartGameMessage.userChoices.Count; i++)
                {
                    // userChoices holds level-1 indices, and values[i] holds the win for the same
                    // pick; zero means a loss.
                    int selected = (int) mBonusStartGameMessage.userChoices[i];
                    m_items[selected].SetState("result");
                    (m_items[selected].Container as AbstractButton).IsTouchable = false;
                    // Disabling the item keeps SetRoundTouchable from making it touchable again
                    // after the replay.
                    m_items[selected].Enable = false;
                    SceneObject sceneObject;
                    if (mBonusStartGameMessage.values[i] != 0)
                    {
                        m_winning.Add(true);
                        // keysPositions is consumed by IsCandyRushAvaible, so the order of
                        // userChoices decides which picks get the big win scene.
                        SceneResource sceneResourceWin = IsCandyRushAvaible(keysPositions, selected) ? m_sceneResourceSugarRush : m_sceneResourceWIN;
                        if(sceneResourceWin == null)
                        {
                            return;
                        }
                        sceneObject = m_builder.BuildSceneObject<SceneObject>("root", sceneResourceWin);
                        sceneObject.FindById<TextSceneObject>("WinText").TextLineRenderer.Text =
                            mBonusStartGameMessage.values[i].ToString();
                    }
                    else
                    {
                        m_winning.Add(false);
                        // Only a losing final choice leads to level 2; earlier losing picks are
                        // drawn with the recovery scene.
                        if (i + 1 == mBonusStartGameMessage.userChoices.Count)
                        {
                            m_lastSelectionRecoveryLose = true;
                            // The losing pick is recorded so that PrepareLevel1 can later replace
                            // its result scene.
                            m_lastSelection = (int) mBonusStartGameMessage.userChoices[i];
                            if(m_sceneResourceLOSE == null)
                            {
                                return;
                            }
                            sceneObject = m_builder.BuildSceneObject<SceneObject>("root", m_sceneResourceLOSE);
                            // This scene becomes m_sceneResult, which PrepareLevel1 removes from
                            // the item when play comes back from level 2.
                            m_sceneResult = sceneObject;
                        }
                        else
                        {
                            if(m_sceneResourceLOSE == m_sceneResourceLoseRecovery)
                            {
                                return;
                            }
                            sceneObject = m_builder.BuildSceneObject<SceneObject>("root",
                                                                                  m_sceneResourceLoseRecovery);
                        }
                    }
                    m_items[selected].Container.AddChild(sceneObject);
                    sceneObjects.Add(sceneObject);
                    // The rebuilt scene gets the item's shuffled skin so it matches the original
                    // tile.
                    sceneObject.FindById<SceneObject>("ForSkin").StateMachine.PostEvent(new ParamEvent<FastString>("skin" + m_skins[selected]));
                    // The last losing pick plays the full animation, while the other restored
                    // picks play the dimmed variant.
                    State state = sceneObject.StateMachine.FindStateById<State>(m_lastSelectionRecoveryLose ? "anim" : "dim_anim");
                    states.Add(state);
                }

                // Each restored item's animation starts when the previous one's enter action is
                // done, so picks replay one after another in the saved order.
                for (int i = 0; i < states.Count; i++)
                {
                    // A copy is taken because a for loop variable is shared by all iterations, and
                    // the lambdas run later after the loop has ended.
                    int index = i;
                    // Each state's Done starts the next item. With three picks, the Done of item 0
                    // starts item 1, the Done of item 1 starts item 2, and the Done of item 2 runs
                    // the final handler below.
                    if (i + 1 < states.Count)
                    {
                        // Both attach and detach delegates go to the helper so it can subscribe to
                        // the EnterAction's Done event and remove the subscription again.
                        Utils.SubscribeFireOnceEvent(a => states[index].EnterAction.Done += a, a => states[index].EnterAction.Done -= a,
                                         () =>
                                         {
                                             if (SoundManager != null)
                                             {
                                                 // The sound is chosen by the outcome of the next
                                                 // item, the one this handler is about to start.
                                                 SoundManager.Play(m_winning[index + 1] ? "item_win" : "item_lose");
                                             }

                                             // The last losing item gets the full animation
                                             // instead of the dimmed one, matching the state
                                             // chosen for it above.
                                             if (index + 2 == states.Count && m_lastSelectionRecoveryLose)
                                             {
                                                 sceneObjects[index + 1].StateMachine.PostEvent(new ParamEvent<FastString>("anim"));
                                                 return;
                                             }

                                             sceneObjects[index + 1].StateMachine.PostEvent(new ParamEvent<FastString>("dim_anim"));
                                         });
                    }
                    else
                    {
                        Utils.SubscribeFireOnceEvent(a => states[index].EnterAction.Done += a, a => states[index].EnterAction.Done -= a,
                                         () =>
                                         {
                                             // After the last replayed item, a losing final pick
                                             // moves to level 2; otherwise level 1 becomes
                                             // touchable again.
                                             if (m_lastSelectionRecoveryLose)
                                             {
                                                 m_level2Container.SetVisibility(true);
                                                 // Here GotoLevel2 is attached before Execute, so it
                                                 // is in place for the end of the transition.
                                                 m_executorStates.OnExecuteEnded += GotoLevel2;
                                                 m_executorStates.Execute(Scene, "GotoLevel2");
                                                 return;
                                             }
                                             SetRoundTouchable(true);
                                         });
                    }
                }

                // Only the first item is started directly; every later item is started by the
                // chain above.
                SoundManager.Play(m_winning[0] ? "item_win" : "item_lose");
                // With a single restored choice that lost, the first item is also the last, so it
                // needs the full animation.
                sceneObjects[0].StateMachine.PostEvent(new ParamEvent<FastString>((m_lastSelectionRecoveryLose && states.Count == 1) ? "anim" : "dim_anim"));
            }
            else
            {
                //Восстановление уже на втором уровне
                m_level1Container.SetVisibility(false);
                // Level-2 icon values saved by the server, used below to rebuild the level-2
                // parameters.
                List<int> userChoices = mBonusStartGameMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");

                SetAdditionalItemsToucheble(false);

                // The scene receives level2_recovery to show level 2 in its restored layout.
                Scene.StateMachine.PostEvent(new ParamEvent<FastString>("level2_recovery"));

                // Level-1 picks are redrawn at once in their dimmed form with no chained replay,
                // since play continues on level 2.
                for (int i = 0; i < mBonusStartGameMessage.userChoices.Count; i++)
                {
                    int selected = (int)mBonusStartGameMessage.userChoices[i];
                    m_items[selected].SetState("result");
                    (m_items[selected].Container as AbstractButton).IsTouchable = false;
                    m_items[selected].Enable = false;

                    SceneObject sceneObject;

                    if (mBonusStartGameMessage.values[i] != 0)
                    {
                        SceneResource sceneResourceWin = IsCandyRushAvaible(keysPositions, selected) ? m_sceneResourceSugarRush : m_sceneResourceWIN;
                        if (sceneResourceWin == null) { return; }
                        sceneObject = m_builder.BuildSceneObject<SceneObject>("root", sceneResourceWin);
                        m_items[selected].Container.AddChild(sceneObject);
                        sceneObject.FindById<TextSceneObject>("WinText").Text = mBonusStartGameMessage.values[i].ToString();
                        sceneObject.FindById<SceneObject>("ForSkin").StateMachine.PostEvent(new ParamEvent<FastString>("skin" + m_skins[selected]));
                        // Wins go straight to dim_static, while losses use the static lose scene
                        // with dim_anim.
                        sceneObject.StateMachine.PostEvent(new ParamEvent<FastString>("dim_static"));
                    }
                    else
                    {
                        if (m_sceneResourceLoseStatic == null) { return; }
                        sceneObject = m_builder.BuildSceneObject<SceneObject>("root", m_sceneResourceLoseStatic);
                        m_items[selected].Container.AddChild(sceneObject);
                        sceneObject.StateMachine.PostEvent(new ParamEvent<FastString>("dim_anim"));
                    }
                }

                List<int> stateItems = mBonusStartGameMessage.GetAdditionalValueList<int>("STATE_ITEMS");
                // The first entry of STATE_ITEMS is taken as the selected level-2 index for the
                // parameters.
                object[] parameters = CreateParametrs(stateItems[0], userChoices);
                // Once the GotoLevel1 scenario ends, GotoLevel1 swaps the music back, hides level
                // 2 and unlocks level 1.
                m_executorStates.OnExecuteEnded += GotoLevel1;
                Dictionary<string, AbstractAction> anotherActions = new Dictionary<string, AbstractAction>();
                // EmptyAction works as a hook: its Beginning event plays the sound when the
                // scenario reaches the action supplied under this key.
                AbstractAction actionItemSelectionPlay = new EmptyAction();
                actionItemSelectionPlay.Beginning += () => SoundManager.Play("item_win2");
                anotherActions.Add("ActionItemSelectionPlay", actionItemSelectionPlay);
                AbstractAction actionGotoLevel1 = new EmptyAction();
                // Level 1 is made visible when the scenario reaches ActionGotoLevel1.
                actionGotoLevel1.Beginning += () => m_level1Container.SetVisibility(true);
                anotherActions.Add("ActionGotoLevel1", actionGotoLevel1);
                m_executorStates.Execute(Scene, "GotoLevel1", parameters, anotherActions);
            }
        }

        /// <summary>
        /// A response without values means a fresh start, so the intro popup is shown. Otherwise
        /// the round only becomes touchable.
        /// </summary>
        protected override void ShowIntroScene(StartParams startParams, BonusLevelResponse response)
        {
            if(response.values == null)
            {
                PopupRound.ShowIntroScene();
                return;
            }
            SetRoundTouchable(true);
        }

        /// <summary>
        /// Scans the key positions for the selected index and removes the first match. With keys
        /// [3,3], two picks of index 3 both match, and a third finds none.
        /// </summary>
        private bool IsCandyRushAvaible(List<int> keysPositions, int indexSelection)
        {
            bool sugarRush = false;
            if (keysPositions != null && keysPositions.Count > 0)
            {
                foreach (int position in keysPositions)
                {
                    if (position == indexSelection)
                    {
                        sugarRush = true;
                        // The matched key position is removed so that a later pick of the same
                        // index during restore is not drawn as a big win twice.
                        keysPositions.Remove(position);
                        // The loop stops right after the removal; continuing to enumerate a
                        // changed List would throw.
                        break;
                    }
                }
            }
            return sugarRush;
        }

        /// <summary>
        /// Handles a tap on a level-2 item. All level-2 items are locked first so only one pick is
        /// sent before the response arrives.
        /// </summary>
        private void ContainerOnTouchUp(SceneObject sceneObject, Touch touch, Touch upTouch)
        {
            SetAdditionalItemsToucheble(false);
            var abstractButton = sceneObject as Button;
            var roundItem = m_itemsAdditional.FirstOrDefault(i => i.Container != null && i.Container.Equals(abstractButton));
            // With IgnoreUserSelection the index is sent as -1, leaving the choice to the server.
            int selection = m_configReader.IgnoreUserSelection ? -1 : m_itemsAdditional.IndexOf(roundItem);
            OnRoundItemSelected(selection);
        }

        /// <summary>
        /// Handles a response after a pick. A level-1 pick builds and plays a result scene on that
        /// item. A level-2 pick runs the scenario that returns to level 1 or finishes.
        /// </summary>
        public override void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false)
        {
            // A missing icon list, or one with one entry per level-1 item, means a level-1 pick;
            // other lists are level-2 outcomes.
            if (response.icons == null || (response.icons != null && response.icons.Count == m_configReader.ItemsCount))
            {
                m_isMinigameFinished = isMinigameFinished;
                
                m_lastSelection = selection;
                // The multiplier is reset for each pick, so an earlier multiplied win does not
                // affect this one.
                m_multiplayer = 1;

                // A nonzero levelAmount marks a winning pick, and zero marks a losing one.
                if (response.levelAmount != 0)
                {
                    m_levelAmount = response.levelAmount;
                    m_totalWin += response.levelAmount;
                    if (response.multiplayer != 0)
                    {
                        m_isMultiplayer = true;
                        if(m_sceneResourceSugarRush == null) { return; }
                        // A multiplied win uses the big-win scene, and DoingInLevel1 later runs
                        // the counting scenario for it.
                        m_sceneResult = m_builder.BuildSceneObject<SceneObject>("root", m_sceneResourceSugarRush);
                        // The server multiplier is scaled by a tenth and truncated, so 25 gives 2
                        // and anything below 10 gives 0, which is raised to 1 below.
                        m_multiplayer = (int) (response.multiplayer*0.1);
                        if (m_multiplayer == 0)
                        {
                            m_multiplayer = 1;
                        }
                    }
                    else
                    {
                        if(m_sceneResourceWIN == null) { return; }
                        m_sceneResult = m_builder.BuildSceneObject<SceneObject>("root", m_sceneResourceWIN);
                    }
                    m_isWin = true;
                    double rawWinAmount;
                    // The raw amount shown on the item is the win before multiplying: with
                    // levelAmount 500 and multiplier 50 the scaled value is 5 and the text reads
                    // 100.
                    if (m_multiplayer == 1 && response.multiplayer != 0)
                    {
                        // A server multiplier of 1 scales to 0, then to 1, so this branch shows 1
                        // instead of dividing.
                        if (response.multiplayer == 1)
                        {
                            rawWinAmount = 1;
                        }
                        else
                        {
                            rawWinAmount = m_levelAmount/response.multiplayer;
                        }
                        
                    }else if (m_multiplayer > 1)
                    {
                        rawWinAmount = m_levelAmount/m_multiplayer;
                    }
                    else
                    {
                        rawWinAmount = m_levelAmount;
                    }
                    

                    // The raw amount is written with the default double text, while totals
                    // elsewhere use the comma-separated format.
                    m_sceneResult.FindById<TextSceneObject>("WinText").Text = rawWinAmount + "";
                    // Kept so PrepareLevel1 can dim this win when play returns to level 1.
                    m_itemsNeedToDimming.Add(m_sceneResult);
                }
                else
                {
                    m_isWin = false;
                    if(m_sceneResourceLOSE == null) { return; }
                    m_sceneResult = m_builder.BuildSceneObject<SceneObject>("root", m_sceneResourceLOSE);
                    // A losing level-1 pick opens level 2 once its lose animation ends.
                    m_sceneResult.StateMachine.FindStateById<State>("anim").EnterAction.Done += () =>
                                                                                                                                     {
                                                                                                                                         PrepareLevel2();
                                                                                                                                         m_executorStates.Execute(Scene, "GotoLevel2");
                                                                                                                                         // The handler is attached after Execute starts, so
                                                                                                                                         // it relies on the execution ending later, not
                                                                                                                                         // within the call.
                                                                                                                                         m_executorStates.OnExecuteEnded += GotoLevel2;
                                                                                                                                     };
                }

                // случайные скины
                m_items[selection].Container.AddChild(m_sceneResult);
                // The result scene gets the same shuffled skin as the tile it covers.
                m_sceneResult.FindById<SceneObject>("ForSkin").StateMachine.PostEvent(new ParamEvent<FastString>("skin" + m_skins[selection]));

                // The handler is attached before SetState so entering the result state starts the
                // animation, and it detaches itself on the first call.
                m_items[selection].OnStateEntered += OnItemLevel1Selected;
                m_items[selection].SetState("result");
            }
            else
            {
                // In this branch the selection is a level-2 index, and the icons are copied into a
                // new list for CreateParametrs.
                var icons = new List<int>(5);
                icons.AddRange(response.icons);
                object[] parameters = CreateParametrs(selection, icons);
                var anotherAction = new Dictionary<string, AbstractAction>();
                var actionItemSelectionPlay = new EmptyAction();
                // The lambda reads m_isWin when the action begins, after it is set below, so the
                // OPEN path plays item_win2 and the finish path plays item_win.
                actionItemSelectionPlay.Beginning += () =>
                                                     {
                                                         if (SoundManager != null)
                                                         {
                                                             SoundManager.Play(m_isWin ? "item_win2" : "item_win");
                                                         }         
                                                     };
                // An OPEN bonus state after a level-2 pick returns to level 1; any other state
                // ends the bonus game.
                if (response.bonusState == "OPEN")
                {
                    m_isWin = true;
                    m_executorStates.OnExecuteEnded += GotoLevel1;
                    anotherAction.Add("ActionItemSelectionPlay", actionItemSelectionPlay);
                    AbstractAction anotherActionGotToLevel1 = new EmptyAction();
                    // PrepareLevel1 runs when the scenario reaches this action, so dimming and the
                    // tile swap happen during the transition.
                    anotherActionGotToLevel1.Beginning += PrepareLevel1;
                    anotherAction.Add("ActionGotoLevel1", anotherActionGotToLevel1);
                    m_executorStates.Execute(Scene, "GotoLevel1", parameters, anotherAction);
                }
                else
                {
                    m_isWin = false;
                    // The finish scenario takes the same sound hook under its own key,
                    // ActionItemSelectionFinish.
                    anotherAction.Add("ActionItemSelectionFinish", actionItemSelectionPlay);
                    m_executorStates.OnExecuteEnded += FinishBonusGame;
                    m_executorStates.Execute(Scene, "finish", parameters, anotherAction);
                }
            }
        }
       
        /// <summary>
        /// Builds the scenario parameters for a level-2 result. For selection 2 with icons
        /// [0,5,0,3,7], slots 0 and 1 are win and the path for index 2. Slots 2 to 9 then hold
        /// dimmed_win for index 0 and dimmed_lose for indices 1, 3 and 4, each with its path.
        /// </summary>
        private object[] CreateParametrs(int selection, List<int> icons)
        {
            // The layout is the chosen state and path in slots 0 and 1, then a state and path pair
            // for each other item, so five items fill ten slots.
            var arrayProperty = new object[10];
            // Slots 0 and 1 are reserved for the chosen item; if the selection matches no index,
            // for example -1, they stay null.
            int index = 2;
            for (int i = 0; i < icons.Count; i++)
            {
                if (i != selection)
                {
                    // An icon value of 0 is drawn as a win and any other value as a lose.
                    arrayProperty[index++] = icons[i] == 0 ? "dimmed_win" : "dimmed_lose";
                    arrayProperty[index++] = "Level2." + string.Format(m_configReader.ItemPattern, i);
                }
                else
                {
                    arrayProperty[0] = icons[i] == 0 ? "win" : "lose";
                    arrayProperty[1] = "Level2."+ string.Format(m_configReader.ItemPattern, i);
                }
                // Every level-2 item shows its icon value, chosen or not.
                m_addidionalText[i].Text = icons[i].ToString();
            }
            return arrayProperty;
        }

        /// <summary>
        /// Detaches itself first so a later scenario end does not finish the bonus again.
        /// </summary>
        private void FinishBonusGame(object sender, SMEditor.App.AutoGenerate.ExecuteArgs executeArgs)
        {
            m_executorStates.OnExecuteEnded -= FinishBonusGame;
            OnFinishAnimationCompleted();
        }

        /// <summary>
        /// Runs when the transition to level 2 ends. It swaps the background loop, hides level 1
        /// and unlocks the level-2 items.
        /// </summary>
        private void GotoLevel2(object sender, SMEditor.App.AutoGenerate.ExecuteArgs executeArgs)
        {
            m_executorStates.OnExecuteEnded -= GotoLevel2;
            SoundManager.Stop("bg1");
            SoundManager.Play("bg2", true);
            m_level1Container.SetVisibility(false);
            SetAdditionalItemsToucheble(true);
        }

        /// <summary>
        /// Mirrors GotoLevel2: it restores the level-1 music, hides level 2 and re-enables only the
        /// level-1 items that are still enabled.
        /// </summary>
        private void GotoLevel1(object sender, SMEditor.App.AutoGenerate.ExecuteArgs executeArgs)
        {
            m_executorStates.OnExecuteEnded -= GotoLevel1;
            SoundManager.Stop("bg2");
            SoundManager.Play("bg1", true);
            m_level2Container.SetVisibility(false);
            SetRoundTouchable(true);
        }

        /// <summary>
        /// Called when a picked level-1 item enters its result state; it starts the result
        /// animation with the matching sound.
        /// </summary>
        private void OnItemLevel1Selected(object sender, EventArgs eventArgs)
        {
            var roundItem = sender as SmartMiniGameV2.RoundItem;
            roundItem.OnStateEntered -= OnItemLevel1Selected;

            if (m_isWin)
            {
                // Only a win continues into the level-1 follow-up; a loss is carried on by the
                // handler attached when its scene was built.
                m_sceneResult.StateMachine.FindStateById<State>("anim").EnterAction.Done += DoingInLevel1;
            }
            
            SoundManager.Play(m_isWin ? "item_win" : "item_lose");
            // The anim event plays the result; its Done leads to DoingInLevel1 for a win, or to
            // the level-2 transition attached when the lose scene was built.
            m_sceneResult.StateMachine.PostEvent(new ParamEvent<FastString>("anim"));
        }

        /// <summary>
        /// Reveals every unpicked level-1 item with the not-selected scene and completes the finish
        /// when the first reveal's animation is done.
        /// </summary>
        private void ShowFinishAnimation()
        {
            var listSceneObjects = new List<SceneObject>();
            // The resource is loaded each time this runs, unlike the result resources loaded in
            // Create.
            var sceneResource = m_contentManager.Load<SceneResource>("bonus/round1/sceneLoseNotSelected.object", null);
            bool animationStarted = false;
            for (int i = 0; i < m_configReader.ItemsCount; i++)
            {
                if (Scene != null)
                {
                    var abstractButton = m_items[i].Container as AbstractButton;
                    // Items still touchable are the unpicked ones; each gets a not-selected scene
                    // so the board is revealed at the end.
                    if (abstractButton.IsTouchable)
                    {
                        abstractButton.IsTouchable = false;
                        animationStarted = true;
                        if(sceneResource == null) { return; }
                        SceneObject sceneObject = m_builder.BuildSceneObject<SceneObject>("root", sceneResource);
                        m_items[i].Container.AddChild(sceneObject);
                        sceneObject.FindById<SceneObject>("ForSkin").StateMachine.PostEvent(new ParamEvent<FastString>("skin" + m_skins[i]));
                        listSceneObjects.Add(sceneObject);
                        m_items[i].SetState("result");
                    }
                }
            }
            if (animationStarted)
            {
                // Tracks whether the first reveal is being handled, since only it gets the
                // completion handler.
                bool firstMime = true;
                foreach (SceneObject sceneObject in listSceneObjects)
                {
                    var enterState = sceneObject.StateMachine.FindStateById<State>("dim_anim");
                    // The completion callback is attached to the first reveal only, so it fires
                    // once.
                    if (firstMime)
                    {
                        firstMime = false;
                        enterState.EnterAction.Done += OnFinishAnimationCompleted;
                    }
                    // The event is named after the state's own id, so the posted event enters that
                    // state.
                    sceneObject.StateMachine.PostEvent(new ParamEvent<FastString>(enterState.Id));
                }
            }
            else
            {
                // With nothing left to reveal the finish completes at once.
                OnFinishAnimationCompleted();
            }
        }

        /// <summary>
        /// Runs after a winning level-1 animation. It updates the total or runs the counting
        /// overlay, then finishes or unlocks the round.
        /// </summary>
        private void DoingInLevel1()
        {
            // Without a multiplier the total updates straight away; with one, the sugar rush
            // counting animation runs first.
            if (!m_isMultiplayer)
            {
                m_winText.Text = StringFormater.StringSeparatedByCommaFromNumber(m_totalWin);

                if (m_isMinigameFinished)
                {
                    ShowFinishAnimation();
                    return;
                }

                SetRoundTouchable(true);
                return;
            }
            
            
            // Parameter names come from the picked index, for example fromItem3 and toItem3 for
            // item 3.
            object[] parametrs = new object[2];
            parametrs[0] = "fromItem" + m_lastSelection;
            parametrs[1] = "toItem" + m_lastSelection;
            Dictionary<string, AbstractAction> anotherActions = new Dictionary<string, AbstractAction>();
            // Increase starts the frame-driven count, and CandyAnim stops it, which snaps the text
            // to the target. Both only act when a SoundManager exists.
            AbstractAction increaseStart = new EmptyAction();
            increaseStart.Beginning += () =>
                                           {
                                               if (SoundManager != null)
                                               {
                                                   m_sugarRushBIG.SetStartTextAnimation(true);
                                                   SoundManager.Play("increase");    
                                               }  
                                           };
            anotherActions.Add("Increase", increaseStart);
            AbstractAction actionCandyAnim = new EmptyAction();
            actionCandyAnim.Beginning += () =>
                                             {
                                                 if (SoundManager != null)
                                                 {
                                                     m_sugarRushBIG.SetStartTextAnimation(false);
                                                     SoundManager.Stop("increase");
                                                     SoundManager.Play("congratulations");    
                                                 }  
                                             };
            anotherActions.Add("CandyAnim", actionCandyAnim);
            // The counter runs from the unmultiplied win up to the full level amount, for example
            // 100 up to 500 when the scaled multiplier is 5.
            m_sugarRushBIG.SetBalanceAnimation(m_levelAmount/m_multiplayer, m_levelAmount);
            // The overlay is shown for the scenario and hidden again in AfterCloseSugarRush.
            m_sugarRushBIG.Scene.SetVisibility(true);
            m_executorStates.OnExecuteEnded += AfterCloseSugarRush;
            // The level-1 loop is stopped during the count, and AfterCloseSugarRush starts it
            // again.
            SoundManager.Stop("bg1");
            m_executorStates.Execute(Scene, "SugarRushGo", parametrs, anotherActions);
        }

        /// <summary>
        /// Runs when SugarRushGo ends. It detaches itself, writes the full amount on the item,
        /// hides the overlay, updates the total and resumes play or the finish.
        /// </summary>
        private void AfterCloseSugarRush(object sender, SMEditor.App.AutoGenerate.ExecuteArgs executeArgs)
        {
            m_executorStates.OnExecuteEnded -= AfterCloseSugarRush;
            // The flag is cleared so the next pick doesn't replay the sugar rush unless its
            // response sets it again.
            m_isMultiplayer = false;
            // The item text changes from the unmultiplied amount shown at first to the full
            // formatted level amount.
            m_sceneResult.FindById<TextSceneObject>("WinText").Text = StringFormater.StringSeparatedByCommaFromNumber(m_levelAmount);
            // The static state shows the item's result without replaying the animation.
            m_sceneResult.StateMachine.PostEvent(new ParamEvent<FastString>("static"));
            m_sugarRushBIG.Scene.SetVisibility(false);
            m_winText.Text = StringFormater.StringSeparatedByCommaFromNumber(m_totalWin);
            
            if (SoundManager != null)
            {
                SoundManager.Play("bg1", true);
            }

            if (m_isMinigameFinished)
            {
                ShowFinishAnimation();
                return;
            }

            SetRoundTouchable(true);
        }

        /// <summary>
        /// Handles a tap on a level-1 item; it locks the tapped item and the round, then reports
        /// the selection.
        /// </summary>
        protected override void ButtonOnUp(SceneObject obj, Touch touch, Touch upTouch)
        {
            var abstractButton = obj as Button;
            abstractButton.IsTouchable = false;
            // The tapped item is disabled before the whole round is locked, so it stays locked
            // when the round is enabled again.
            SetRoundTouchable(false);
            var roundItem = m_items.FirstOrDefault(i => i.Container != null && i.Container.Equals(abstractButton));
            // Marking the item disabled makes SetRoundTouchable skip it from now on.
            roundItem.Enable = false;
            // As with level 2, IgnoreUserSelection sends -1 in place of the index.
            int selection = m_configReader.IgnoreUserSelection ? -1 : m_items.IndexOf(roundItem);
            OnRoundItemSelected(selection);
        }

        public override void SetRoundTouchable(bool isTouchable)
        {
            // Disabled items keep their state, so picked items stay untouchable when the round is
            // re-enabled.
            foreach (var roundItem in m_items)
            {
                if (roundItem.Enable)
                {
                    roundItem.IsTouchable = isTouchable;
                }
            }
        }
        /// <summary>
        /// Unlike SetRoundTouchable, this sets every level-2 item with no Enable check.
        /// </summary>
        private void SetAdditionalItemsToucheble(bool enable)
        {
            foreach (var item in m_itemsAdditional)
            {
                item.IsTouchable = enable;
            }
        }

        /// <summary>
        /// Prepares the return from level 2. It dims earlier wins, swaps the losing pick's result
        /// for the static lose scene and shows level 1. It needs m_sceneResult to be the lose scene
        /// on m_lastSelection.
        /// </summary>
        private void PrepareLevel1()
        {
            foreach (SceneObject dimmedObject in m_itemsNeedToDimming)
            {
                dimmedObject.StateMachine.PostEvent(new ParamEvent<FastString>("dim_static"));
            }
            m_itemsNeedToDimming.Clear();

            // Очистка уровня
            m_items[m_lastSelection].Container.RemoveChild(m_sceneResult);
            // The old result scene is detached and disposed, then the field is cleared before the
            // replacement is built.
            m_sceneResult.Dispose();
            m_sceneResult = null;
            var sceneObject = m_builder.BuildSceneObject<SceneObject>("root", m_sceneResourceLoseStatic);
            m_items[m_lastSelection].Container.AddChild(sceneObject);

            m_level1Container.SetVisibility(true);
        }

        /// <summary>
        /// Shows level 2 with every item reset to up and locked; GotoLevel2 unlocks them once the
        /// transition ends.
        /// </summary>
        private void PrepareLevel2()
        {
            m_level2Container.SetVisibility(true);

            foreach (SmartMiniGameV2.RoundItem roundItem in m_itemsAdditional)
            {
                roundItem.IsTouchable = false;
                roundItem.SetState("up");
            }
        }
        /// <summary>
        /// Ends the welcome sound when the start popup closes, then starts the level-1 loop and the
        /// start_welcome sound.
        /// </summary>
        protected override void AfterCloseStartPopup(object sender, EventArgs eventArgs)
        {
            if (SoundManager != null)
            {
                SoundManager.Stop("welcome");
                SoundManager.Play("bg1",true);
                SoundManager.Play("start_welcome");
            }
        }

        /// <summary>
        /// Disposes the counting overlay, which unsubscribes from the frame pulse and disposes its
        /// scene. It then empties the dimming list and the Objects of each loaded resource before
        /// the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (m_sugarRushBIG != null)
            {
                m_sugarRushBIG.Dispose();
            }
            m_itemsNeedToDimming.Clear();
            m_sceneResourceLoseRecovery.Objects.Clear();
            m_sceneResourceWIN.Objects.Clear();
            m_sceneResourceLOSE.Objects.Clear();
            m_sceneResourceLoseStatic.Objects.Clear();
            m_sceneResourceSugarRush.Objects.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Counts the overlay text from a start value to a target, one unit per step. Steps are
        /// spaced so the count fits the arrow_anim duration, and the frame pulse drives them while
        /// counting is enabled.
        /// </summary>
        private class SugarRush : SceneObject
        {
            /// <summary>
            /// Time gathered since the last step; it resets to 0 after each step.
            /// </summary>
            private float m_timeStart;
            private readonly float m_timeDuration;
            private bool m_isNeedUpdateBalance;
            public readonly SceneObject Scene;

            /// <summary>
            /// Time between steps, set by SetBalanceAnimation.
            /// </summary>
            private float deltaTime;
            private double toValue;
            private double m_currenValue;
            private readonly TextSceneObject m_txtTotalWin;
            /// <summary>
            /// Tells the next pulse to reset the timer, so counting starts cleanly after
            /// SetStartTextAnimation(true).
            /// </summary>
            private bool m_isNeedRememberTime;

            public SugarRush(SceneObject scene)
            {
                Scene = scene;
                // Subscribed for the object's lifetime; the pulse handler does nothing until
                // counting is enabled.
                Scene.FramePulse.FramePulsate += UpdateTotalWin;
                var anim = Scene.GetAction("arrow_anim");
                // The duration is truncated to whole units before it is stored as the total
                // counting time.
                m_timeDuration = (int)anim.Duration;
                m_txtTotalWin = Scene.FindById<TextSceneObject>("SugarRushText");
            }

            public void SetStartTextAnimation(bool enable)
            {
                m_isNeedUpdateBalance = enable;
                m_isNeedRememberTime = enable;
                if (!enable)
                {
                    // Stopping the count snaps the text to the target, so the final total shows
                    // even if the frame updates fell short.
                    m_txtTotalWin.Text = StringFormater.StringSeparatedByCommaFromNumber(toValue);
                }
            }

            /// <summary>
            /// Adds the pulse time and shows one more unit when a step is due. It takes at most one
            /// step per pulse, so with 20 ms steps and 16 ms frames it steps every second frame.
            /// </summary>
            private void UpdateTotalWin(float gameTime)
            {
                if (m_isNeedUpdateBalance)
                {
                    if (m_isNeedRememberTime)
                    {
                        m_timeStart = 0;
                        m_isNeedRememberTime = false;
                    }
                    // The pulse gives the milliseconds since the last frame, so they add up until
                    // a step is due.
                    m_timeStart += gameTime;
                    // The timer resets to 0 rather than subtracting deltaTime, so overshoot is
                    // dropped and the count can fall short of the target within the animation.
                    if (deltaTime <= m_timeStart && m_currenValue < toValue)
                    {
                        m_timeStart = 0;
                        // The post-increment shows the current value and then advances it, so the
                        // final shown value is set by SetStartTextAnimation(false).
                        m_txtTotalWin.Text = StringFormater.StringSeparatedByCommaFromNumber(m_currenValue++);
                    }
                }  
            }

            /// <summary>
            /// Sets the start text, the current value, the target and the step time. Counting from
            /// 100 to 500 over a 2000 ms animation gives 400 steps of 5 ms.
            /// </summary>
            public void SetBalanceAnimation(double from, double to)
            {
                // Equal endpoints mean a multiplier of 1, so the count starts at 1 and the step
                // time is spread over the whole amount.
                if (from == to)
                {
                    m_txtTotalWin.Text = "1";
                    m_currenValue = 1;
                    toValue = to;
                    // The step time is the arrow animation length divided by the number of
                    // increments, so a 2000 ms animation over 100 increments gives 20 ms per step.
                    deltaTime = m_timeDuration/(float) from;
                }
                else
                {
                    m_txtTotalWin.Text = from.ToString();
                    m_currenValue = from;
                    toValue = to;
                    deltaTime = m_timeDuration/(float) (toValue - from);
                }
            }

            /// <summary>
            /// Hides the base Dispose; the pulse handler is removed before the scene is disposed so
            /// it is not called on a disposed scene.
            /// </summary>
            public new void Dispose()
            {
                Scene.FramePulse.FramePulsate -= UpdateTotalWin;
                Scene.Dispose();
            }
        }
    }
}
