/*
 * Runs one round of a hat-picking bonus game on a grid of 18 hat buttons. Create loads the scene,
 * wires each button, and prepares the stick, dust particles, tweens, circle and spark sub-scenes
 * and the sound manager; Start then begins playback and, on a restored session, replays earlier
 * picks through RestoreResults. A tap disables the hat and raises ItemSelected, and the host
 * answers with ShowResult. ShowResult has ShowItem build a chain of stick, hat, rabbit, text and
 * border animations, which AddActivatorsSet either starts at once or queues behind the set now
 * playing. ToNextAction advances that queue, and Destroy stops every activator and disposes the
 * sound manager and the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure.Helpers;
using ValvoRix.Infrastructure.Sound;
using ValvoRix.Infrastructure.State;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Evtero.Scene.Widgets;
using Plugin.Common;
using Plugin.MiniGame;
using Slots.Common;
using Slots.Common.Plugin.Model;
using XLog;

namespace Plugin.BonusGame9
{
    /// <summary>
    /// Логика поведения игрового раунда
    /// </summary>
    internal class SubGame1 : ISubGame9
    {
        /// <summary>
        /// Sets waiting behind the one now playing, in first-in first-out order: AddActivatorsSet
        /// enqueues here when something is already running, ToNextAction dequeues, and Destroy
        /// stops and clears them.
        /// </summary>
        private readonly Queue<ActionActivator[]> m_activatorsSetQueue = new Queue<ActionActivator[]>(4);
        /// <summary>
        /// Zero-based hat indexes replayed by RestoreResults; when the restored sequence ends,
        /// every button not listed here is made touchable again.
        /// </summary>
        private readonly List<int> m_buttonsSelected = new List<int>();

        /// <summary>
        /// Drives both dust particle systems together; it is started in Start and stopped in
        /// Destroy.
        /// </summary>
        private ActionActivator m_dustActvtr;

        /// <summary>
        /// Non-null only between a restored Create and RestoreResults; while it is set, ShowItem
        /// takes the win amount from m_restoreValue instead of response.amount.
        /// </summary>
        private BonusLevelResponse m_restoreResponse;
        /// <summary>
        /// Win amounts in table order; GetIndexOfRabbit turns an amount into its position here,
        /// which picks the rabbit sprite number.
        /// </summary>
        private List<int> m_values;
        private List<int> m_restoreValues;
        /// <summary>
        /// True only while RestoreResults builds its sequence; ShowResult passes it as
        /// forceActivatorStart, which bypasses the queue.
        /// </summary>
        private bool m_restore;

        /// <summary>
        /// Activators started on the forced path of AddActivatorsSet, outside the queue; Destroy
        /// stops each of them.
        /// </summary>
        private List<ActionActivator> m_activators;
        /// <summary>
        /// Set currently playing from the queue; null means idle, so the next non-forced set starts
        /// immediately instead of being queued.
        /// </summary>
        private ActionActivator[] m_currActivatorsSet;
        private ActionActivator m_restoreActivator;

        private IContentManager m_roundContentManager;
        private SlotsGame m_game;

        /// <summary>
        /// Null after Destroy, which is why sound callbacks inside actions test it before playing.
        /// </summary>
        private ISoundManager _mManager;

        #region Анимации

        /// <summary>
        /// Each tween is the first animation of its file, loaded once in Create and reused for
        /// every pick through BuildAction.
        /// </summary>
        private Animation m_rabbit;
        private Animation m_resultText;
        private Animation m_stick;
        private Animation m_hat;
        private Animation m_shinig;
        private SceneObject m_stickObj;
        /// <summary>
        /// Every sprite made by BuildSprite is appended here and never removed; the default border
        /// branch counts it to decide whether earlier borders fade out.
        /// </summary>
        private List<SceneObject> m_borderContiner;
        /// <summary>
        /// Resting position of the stick, captured in Create; every stick move starts or ends here.
        /// </summary>
        private Vector2D m_startPosition;

        #endregion

        /// <summary>
        /// Amount for the pick being rebuilt during a restore; RestoreResults must set it before
        /// each ShowItem call, because ShowItem copies it into a local at build time.
        /// </summary>
        private int m_restoreValue;

        /// <summary>
        /// Divider applied to a win amount before it is shown; integer division, so 1250 with a
        /// divider of 100 displays 12.
        /// </summary>
        private int m_coefficent;

        /// <summary>
        /// Prefix for every resource path of the round, also exposed as ContentPath.
        /// </summary>
        private const string Path = "bonus/round1/";
        /// <summary>
        /// Names are formatted with one-based numbers, so button index 0 maps to "hat1.button";
        /// ShowItem uses the same pattern to find the selected hat's placeholder.
        /// </summary>
        private const string BUTTON_PATTERN = "hat{0}.button";
        /// <summary>
        /// Formatted with GetIndexOfRabbit plus one, so the first amount in m_values gives
        /// "_i_rabbit1.spr" and an amount not in the list gives "_i_rabbit0.spr".
        /// </summary>
        private const string RABBIT_SPRITE_NAME = "_i_rabbit{0}.spr";
        private const string RABBIT_FEET_SPRITE_NAME = "_i_rabbit{0}_feet.spr";
        private const string RABBIT_PLACEHOLDER = "hat{0}.placeholder";
        private const string TEXT_PATTERN = "hat{0}.text";
        private const string RABBIT_FEET_PLACEHOLDER = "small_hat{0}.placeholder";

        private const string RABBIT_BORDER_WHITE = "_i_borderwhite.spr";
        private const string RABBIT_BORDER_FEET_WHITE = "_i_borderlapiwhite.spr";
        private const string RABBIT_BORDER_PURPLE = "_i_borderpurple.spr";
        private const string RABBIT_BORDER_FEET_PURPLE = "_i_borderlapipurple.spr";
        private const string RABBIT_BORDER_PURPLE_REVERSE = "_i_borderpurplereverse.spr";
        private const string RABBIT_BORDER_FEET_PURPLE_REVERSE = "_i_borderlapipurplereverse.spr";
        /// <summary>
        /// Create looks up hat1.button through hat18.button using this count.
        /// </summary>
        private const int buttonsLenght = 18;
        private Button[] m_buttons;

        private SceneObject m_scene;
        public SceneObject Scene
        {
            get { return m_scene; }
        }

        private SceneObject m_circleScene;
        private SceneObject m_sparkScene;

        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(SubGame1).Name);

        #region ISubGame9 members
        /// <summary>
        /// Raised from a button's Up handler with the zero-based hat index, after that button has
        /// been made untouchable.
        /// </summary>
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>
        /// Raised once in Start, after the dust and background music have begun.
        /// </summary>
        public event EventHandler AnimationTransition;
        /// <summary>
        /// Raised only when a sequence built by the default border branch completes.
        /// </summary>
        public event EventHandler AnimationFinished;

        public string ContentPath
        {
            get { return Path; }
        }

        public ISoundManager Manager
        {
            get { return _mManager; }
        }

        /// <summary>
        /// Must run before Start. On a restored start the amounts come from the RESTORE_ICONS list
        /// when the response carries one, otherwise from values, and the response is kept so that
        /// Start can replay the picks.
        /// </summary>
        public void Create(SlotsGame game, IContentManager contentManager, BonusLevelResponse response, StartParams startParams, int coefficent)
        {
            m_coefficent = coefficent;

            m_values = new List<int>();

            if (!startParams.IsRestored)
            {
                m_values = response.values;
            }
            else
            {
                // Извлекаем icons с позициями игроков до перезахода
                m_values = response.GetAdditionalValueList<int>("RESTORE_ICONS") ?? response.values;
                m_restoreResponse = response;
            }

            m_activators = new List<ActionActivator>(5);
            // Main round scene; every hat, placeholder, text and the stick are found in it by id.
            SceneResource sceneResource = contentManager.Load<SceneResource>(Path + "scene.object");

            SceneBuilder sceneBuilder = new SceneBuilder();
            m_scene = sceneBuilder.BuildScene(game, contentManager, sceneResource);
            ((SceneObject)m_scene.Components.All[0]).Model.Origin = new Vector2D(0, 0);

            m_buttons = new Button[buttonsLenght];

            for (int i = 0; i < buttonsLenght; i++)
            {
                Button button = m_scene.FindById<Button>(string.Format(BUTTON_PATTERN, i + 1));
                m_buttons[i] = button;

                // Copies the loop index so each handler captures its own value; capturing i
                // directly would share one variable, and every button would report 18.
                int index = i;
                button.Up += (b, t1, t2) => OnItemSelected(index);
            }
            m_roundContentManager = contentManager;
            m_game = game;

            // Нашли палку
            m_stickObj = m_scene.FindById<SceneObject>("stick.sprite");
            m_startPosition = m_stickObj.Model.Position;
            // The highest draw order keeps the stick drawn above the hats it moves over.
            m_stickObj.DrawOrder = int.MaxValue;

            // Загружаем сервис для музыки
            _mManager = null;
            _mManager = BaseSoundManager.Manager(game, StateType.MiniGame, new PackageInfo("game9_common.zip", "bonus/round1"));

            ParticleSceneObject dustLeft = new ParticleSceneObject(game, contentManager, Path + "dust.pex");

            SceneObject dustLeftPlaceholder = m_scene.FindById<SceneObject>("dust1.placeholder");
            dustLeftPlaceholder.DrawOrder = int.MaxValue;
            dustLeftPlaceholder.AddChild(dustLeft);
            dustLeft.Initialize();

            // Emitters are offset relative to their own objects: the left one at (0, -height), the
            // right one at (-2 × width, -height).
            dustLeft.ParticleSystem.EmitterPosition = new Vector2D(0, -dustLeft.Model.Size.Height);

            ParticleSceneObject dustRight = new ParticleSceneObject(game, contentManager, Path + "dust.pex");

            SceneObject dustRightPlaceholder = m_scene.FindById<SceneObject>("dust2.placeholder");
            dustRightPlaceholder.DrawOrder = int.MaxValue;
            dustRightPlaceholder.AddChild(dustRight);
            dustRight.Initialize();

            dustRight.ParticleSystem.EmitterPosition = new Vector2D(-dustRight.Model.Size.Width * 2, -(dustRight.Model.Size.Height));

            // Both dust systems run in one parallel action, so a single activator starts and stops
            // them together.
            m_dustActvtr = new ActionActivator(game, new ParallelAction(new ParticlesAction(dustLeft.ParticleSystem), new ParticlesAction(dustRight.ParticleSystem)));

            m_stick = contentManager.Load<Animation[]>(Path + "stick_img.tween")[0];
            m_resultText = contentManager.Load<Animation[]>(Path + "result_text.tween")[0];
            m_rabbit = contentManager.Load<Animation[]>(Path + "rabbit.tween")[0];
            m_hat = contentManager.Load<Animation[]>(Path + "hat.tween")[0];
            m_shinig = contentManager.Load<Animation[]>(Path + "shining.tween")[0];

            // Кружок позади кроля
            SceneResource circleResource = contentManager.Load<SceneResource>(Path + "circle/circle.object");
            SceneBuilder circleBuilder = new SceneBuilder();
            m_circleScene = circleBuilder.BuildScene(game, contentManager, circleResource);

            // Искры на кроле
            SceneResource sparksResource = contentManager.Load<SceneResource>(Path + "sparks/scene.object");
            SceneBuilder sparksBuilder = new SceneBuilder();
            m_sparkScene = sparksBuilder.BuildScene(game, contentManager, sparksResource);
        }

        /// <summary>
        /// Gathers the actions attached to every SceneObject the scene contains, drops their names,
        /// and runs them all in parallel; when they finish, the scene is removed from the
        /// placeholder.
        /// </summary>
        private AbstractIntervalAction BuildAnimation(SceneObject placeholder, SceneObject scene)
        {
            List<KeyValuePair<FastString, AbstractIntervalAction>> listActions = new List<KeyValuePair<FastString, AbstractIntervalAction>>();
            List<AbstractIntervalAction> actionsList = new List<AbstractIntervalAction>();

            foreach (var target in scene.FindByType<SceneObject>())
            {
                foreach (var action in target.Actions)
                {
                    listActions.Add(action);
                }
            }

            actionsList.AddRange(listActions.Select(av_pair => av_pair.Value));

            ParallelAction allActions = new ParallelAction(actionsList);

            allActions.Done += () => placeholder.RemoveChild(scene);

            return allActions;
        }

        /// <summary>
        /// The button is disabled before the event is raised, so a second tap cannot report the
        /// same hat twice; RollbackSelectionChanges can re-enable it.
        /// </summary>
        private void OnItemSelected(int index)
        {
            Log.Debug("SubGame1.OnItemSelected: " + index);
            m_buttons[index].IsTouchable = false;
            if (ItemSelected != null)
            {
                ItemSelected(this, new ItemSelectedEventArgs(index));
            }
        }

        /// <summary>
        /// Requires Create first. Order: dust, background music, the transition event, and then,
        /// only on a restored session, the replay of earlier picks.
        /// </summary>
        public void Start()
        {
            m_dustActvtr.Start();
            _mManager.Play("bg_music", true);
            AnimationTransition(this, EventArgs.Empty);

            if (m_restoreResponse != null)
            {
                RestoreResults();
            }
        }

        /// <summary>
        /// Stops every activator the class keeps (queued, forced, current, restore and dust), then
        /// disposes the sound manager and the scene; Scene returns null afterwards, so BuildAction
        /// cannot be used.
        /// </summary>
        public void Destroy()
        {
            foreach (var entry in m_activatorsSetQueue)
            {
                foreach (var activator in entry)
                {
                    activator.Stop();
                }
            }
            m_activatorsSetQueue.Clear();

            if (m_activators != null)
            {
                foreach (ActionActivator activator in m_activators)
                {
                    activator.Stop();
                }
                m_activators = null;
            }

            if (m_currActivatorsSet != null)
            {
                foreach (var activator in m_currActivatorsSet)
                {
                    activator.Stop();
                }
                m_currActivatorsSet = null;
            }

            if (m_restoreActivator != null)
            {
                m_restoreActivator.Stop();
                m_restoreActivator = null;
            }
            m_dustActvtr.Stop();

            if (_mManager != null) { _mManager.Dispose(); _mManager = null; }
            m_scene.Dispose();
            m_scene = null;
        }

        /// <summary>
        /// Replays picks made before re-entry: icon i is shown with values[i], one after another,
        /// so icons [4, 9] with values [500, 200] show 500 under hat5 and then 200 under hat10. If
        /// there are no icons, only the stored response is cleared.
        /// </summary>
        private void RestoreResults()
        {
            List<int> listItems = m_restoreResponse.icons;
            if (listItems == null)
            {
                m_restoreResponse = null;
                return;
            }

            m_restoreValues = m_restoreResponse.values;
            m_restore = true;

            List<AbstractIntervalAction> actionsList = new List<AbstractIntervalAction>();

            for (int i = 0; i < listItems.Count; i++)
            {
                // Set before ShowItem because ShowItem copies it into the amount for this pick.
                m_restoreValue = m_restoreValues[i];
                m_buttonsSelected.Add(listItems[i]);
                // While m_restoreResponse is still set, ShowItem reads m_restoreValue and does not
                // hook ToNextAction when RESTORE_ICONS exists.
                var restoreAction = ShowItem(m_restoreResponse, listItems[i]);
                restoreAction.Beginning += () => { if (_mManager != null) _mManager.Play("item_win"); };
                actionsList.Add(restoreAction);
            }

            // Controls stay disabled while the restored picks play; once the sequence ends, only
            // hats that were not already picked become touchable again.
            var sequence = new SequenceAction(actionsList);
            sequence.Beginning += () => EnableControls(false);
            sequence.Done += () =>
            {
                for (int i = 0; i < buttonsLenght; i++)
                {
                    if (!m_buttonsSelected.Contains(i))
                    {
                        m_buttons[i].IsTouchable = true;
                    }
                }
            };

            // Cleared before the sequence starts; the actions are already built, and each has
            // captured its amount, so later calls to ShowItem use response.amount again.
            m_restore = false;
            m_restoreResponse = null;

            m_restoreActivator = new ActionActivator(m_game, sequence);
            m_restoreActivator.Start();

        }

        /// <summary>
        /// Returns the first position of the amount in m_values, or -1 when it is absent; with
        /// m_values [100, 250, 500], an amount of 250 gives 1, which selects "_i_rabbit2.spr".
        /// </summary>
        private int GetIndexOfRabbit(int count)
        {
            for (int i = 0; i < m_values.Count; i++)
            {
                if (m_values[i] == count)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the one-based positions of every icon equal to count; icons [7, 3, 7, 7] with
        /// count 7 give [1, 3, 4], and these numbers are used directly in placeholder names.
        /// </summary>
        private List<int> GetIndexOfWin(IList<int> icons, int count)
        {
            List<int> indexList = new List<int>(3);

            for (int i = 0; i < icons.Count; i++)
            {
                if (icons[i] == count)
                {
                    indexList.Add(i + 1);
                }
            }

            return indexList;
        }

        /// <summary>
        /// Wraps the pick's action in a single-activator set; during a restore it is started at
        /// once, otherwise it waits in the queue behind the set now playing.
        /// </summary>
        public void ShowResult(BonusLevelResponse response, int localSelection)
        {
            AbstractIntervalAction action = ShowItem(response, localSelection);
            action.Beginning += () => { if (_mManager != null) _mManager.Play("item_win"); };

            AddActivatorsSet(new[] { new ActionActivator(m_game, action) }, m_restore);
        }

        /// <summary>
        /// Builds one pick's animation. The stick moves to the hat and plays its tween; then the
        /// hat, circle, rabbit, text, sparks and the stick's return run in parallel. Border stages
        /// may be appended, depending on how many icons the response holds.
        /// </summary>
        private AbstractIntervalAction ShowItem(BonusLevelResponse response, int localSelection)
        {
            int winAmount;
            //Если нет восстановления то обычный сценарий
            if (m_restoreResponse == null)
            {
                winAmount = (int)response.amount;
            }
            else
            {
                winAmount = m_restoreValue;
            }

            // Индекс кролика по сумме выигрыша
            int indexOfRabbit = GetIndexOfRabbit(winAmount);

            // Находим нужный плейсхолдер
            SceneObject placeholder = m_scene.FindById<SceneObject>(string.Format(BUTTON_PATTERN, localSelection + 1));

            // Перемещение палки
            Vector2D placeholderMidle = new Vector2D(placeholder.Model.Position.X + placeholder.Model.Size.Width / 1.2f, placeholder.Model.Position.Y - placeholder.Model.Size.Height / 2);
            var moveStickAction = new Evtero.Actions.InterpolateAction<Vector2D>().WithParameters(125, m_startPosition, placeholderMidle, Vector2D.LinearInterpolation);

            moveStickAction.ValueChange += (v) => { m_stickObj.Model.Position = v; };
            // A square-root easing moves fast at first and slows near the end; a quarter of the
            // time already covers half the distance.
            moveStickAction.TimeFunction = (t, min, max) => (float)Math.Sqrt(t);
            var stickAction = BuildAction(m_stickObj, m_stick);

            var hatAction = BuildAction(placeholder, m_hat);

            // Анимация кружка позади кролика
            // Важно чтобы placeholder скейлился относительно своего центра, чтобы кружок появлялся правильно
            placeholder.AddChild(m_circleScene);
            var circleAction = BuildAnimation(placeholder, m_circleScene);

            // Анимация лапок
            //Добавили картинку лапок
            SceneObject placeholderFeet = m_scene.FindById<SceneObject>(string.Format(RABBIT_FEET_PLACEHOLDER, localSelection + 1));
            // The feet sprite stays hidden until the rabbit tween finishes.
            var rabbitFeetSprite = new SpriteSceneObject(m_game, m_roundContentManager, Path + string.Format(RABBIT_FEET_SPRITE_NAME, indexOfRabbit + 1));
            rabbitFeetSprite.Initialize();
            rabbitFeetSprite.Visible = false;

            placeholderFeet.AddChild(rabbitFeetSprite);

            // Анимация кролика
            //Добавили картинку кролика
            SceneObject placeholderRabbit = m_scene.FindById<SceneObject>(string.Format(RABBIT_PLACEHOLDER, localSelection + 1));
            SpriteSceneObject rabbitSprite = new SpriteSceneObject(m_game, m_roundContentManager, Path + string.Format(RABBIT_SPRITE_NAME, indexOfRabbit + 1));

            // Эффект для бордюра
            rabbitSprite.Effect = new Mask(m_scene.RenderSupport);

            rabbitSprite.Initialize();
            rabbitSprite.Visible = false;
            placeholderRabbit.AddChild(rabbitSprite);
            var rabbitAction = BuildAction(rabbitSprite, m_rabbit);

            rabbitAction.Beginning += () => rabbitSprite.Visible = true;
            rabbitAction.Done += () =>
            {
                rabbitFeetSprite.Visible = true;
                // Отключаем эффект бордюра
                rabbitSprite.Effect = null;
            };

            // Анимация искры на кролике
            rabbitSprite.AddChild(m_sparkScene);
            var sparkAction = BuildAnimation(rabbitSprite, m_sparkScene);

            // Текст с результатом
            // Находим объект текст
            TextSceneObject text = m_scene.FindById<TextSceneObject>(string.Format(TEXT_PATTERN, localSelection + 1));
            var textAction = BuildAction(text, m_resultText);

            // The text is filled when its tween begins, using the amount captured above divided by
            // m_coefficent.
            textAction.Beginning += () => { text.Text = StringFormater.StringSeparatedByCommaFromNumber(winAmount / m_coefficent); };

            // Возвращение палки
            var moveStickActionBack = new Evtero.Actions.InterpolateAction<Vector2D>().WithParameters(125, placeholderMidle, m_startPosition, Vector2D.LinearInterpolation);
            moveStickActionBack.ValueChange += (v) => { m_stickObj.Model.Position = v; };
            moveStickActionBack.TimeFunction = (t, min, max) => (float)Math.Sqrt(t);

            // Used unchanged when the response has a RESTORE_ICONS list; in that case ToNextAction
            // is not hooked to it.
            AbstractIntervalAction action = new SequenceAction(moveStickAction, stickAction, new ParallelAction(hatAction, circleAction, rabbitAction, textAction, sparkAction, moveStickActionBack));

            // Если значения RESTORE_ICONS нет, строим обычный сценарий с бордюрами
            if (response.GetAdditionalValueList<int>("RESTORE_ICONS") == null)
            {
                // При сценарии без фикса если winlevelb = 1 то старт обычного сценария
                // если winlevelb = 2 то два анимированных бордюра и потом обычный сценарий
                // если winlevelb >= 3 то 3 анимированных бордюра и потом обычный сценарий
                // Голубые бордюры выходят после анимации кролика
                switch (response.icons.Count)
                {
                    case 1:
                        action = new SequenceAction(moveStickAction, stickAction, new ParallelAction(hatAction, circleAction, rabbitAction, textAction, sparkAction, moveStickActionBack));
                        break;
                    case 2:
                        EnsureBorderContainer();
                        List<AbstractIntervalAction> actionBorderList = new List<AbstractIntervalAction>();
                        // For each of the first two icons, a white border is added on the rabbit
                        // placeholder and another on the feet placeholder; each shines and is
                        // shown only when its tween begins.
                        for (int i = 0; i < 2; i++)
                        {
                            SceneObject placeholderBorder = m_scene.FindById<SceneObject>(string.Format(RABBIT_PLACEHOLDER, response.icons[i] + 1));
                            var border = BuildSprite(RABBIT_BORDER_WHITE, placeholderBorder);
                            var borderShiningAction = BuildAction(border, m_shinig);
                            borderShiningAction.Beginning += () => border.Visible = true;
                            actionBorderList.Add(borderShiningAction);

                            SceneObject placeholderBorderFeet = m_scene.FindById<SceneObject>(string.Format(RABBIT_FEET_PLACEHOLDER, response.icons[i] + 1));
                            var borderFeet = BuildSprite(RABBIT_BORDER_FEET_WHITE, placeholderBorderFeet);
                            var borderFeetShiningAction = BuildAction(borderFeet, m_shinig);
                            borderFeetShiningAction.Beginning += () => borderFeet.Visible = true;
                            actionBorderList.Add(borderFeetShiningAction);
                        }

                        action = new SequenceAction(moveStickAction, stickAction, new ParallelAction(hatAction, circleAction, rabbitAction, textAction, sparkAction, moveStickActionBack), new ParallelAction(actionBorderList));
                        break;
                    default:
                        EnsureBorderContainer();
                        List<AbstractIntervalAction> borderDisappearList = null;

                        // Анимация обычных бордюров уходят в случае выигрыше больше одного
                        if (m_borderContiner.Count > 1)
                        {
                            Animation borderDisappear = m_roundContentManager.Load<Animation[]>(Path + "border_disappear.tween")[0];
                            borderDisappearList = new List<AbstractIntervalAction>();
                            foreach (var border in m_borderContiner)
                            {
                                borderDisappearList.Add(BuildAction(border, borderDisappear));
                            }
                        }

                        // Звук выигрыша
                        rabbitAction.Done += () => { if (_mManager != null) _mManager.Play("end_win"); };

                        // Анимация фиолетовых бордюров
                        List<int> indexes = GetIndexOfWin(response.icons, winAmount);
                        List<AbstractIntervalAction> borderPurpleActions = new List<AbstractIntervalAction>();
                        // Each hat gets a plain and a reversed purple sprite on both the rabbit
                        // and feet placeholders; only the reversed ones are animated, and their
                        // Beginning makes both sprites of the pair visible.
                        for (int i = 0; i < 3; i++)
                        {
                            SceneObject placeholderPurple = m_scene.FindById<SceneObject>(string.Format(RABBIT_PLACEHOLDER, indexes[i]));
                            var borderPurple = BuildSprite(RABBIT_BORDER_PURPLE, placeholderPurple);

                            placeholderPurple = m_scene.FindById<SceneObject>(string.Format(RABBIT_FEET_PLACEHOLDER, indexes[i]));
                            var borderPurpleFeet = BuildSprite(RABBIT_BORDER_FEET_PURPLE, placeholderPurple);

                            placeholderPurple = m_scene.FindById<SceneObject>(string.Format(RABBIT_PLACEHOLDER, indexes[i]));
                            var borderPurpleReverse = BuildSprite(RABBIT_BORDER_PURPLE_REVERSE, placeholderPurple);

                            var borderPurpleReverseAction = BuildAction(borderPurpleReverse, m_shinig);
                            borderPurpleReverseAction.Beginning += () =>
                                                                       {
                                                                           borderPurple.Visible = true;
                                                                           borderPurpleReverse.Visible = true;
                                                                       };
                            borderPurpleActions.Add(borderPurpleReverseAction);

                            placeholderPurple = m_scene.FindById<SceneObject>(string.Format(RABBIT_FEET_PLACEHOLDER, indexes[i]));
                            var borderPurpleFeetReverse = BuildSprite(RABBIT_BORDER_FEET_PURPLE_REVERSE, placeholderPurple);
                            var borderPurpleFeetReverseAction = BuildAction(borderPurpleFeetReverse, m_shinig);
                            borderPurpleFeetReverseAction.Beginning += () =>
                                                                           {
                                                                               borderPurpleFeet.Visible = true;
                                                                               borderPurpleFeetReverse.Visible = true;
                                                                           };
                            borderPurpleActions.Add(borderPurpleFeetReverseAction);
                        }

                        if (borderDisappearList != null)
                        {
                            action = new SequenceAction(moveStickAction, stickAction, new ParallelAction(hatAction, circleAction, rabbitAction, textAction, sparkAction, moveStickActionBack), new ParallelAction(borderDisappearList), new ParallelAction(borderPurpleActions));
                        }
                        else
                        {
                            action = new SequenceAction(moveStickAction, stickAction, new ParallelAction(hatAction, circleAction, rabbitAction, textAction, sparkAction, moveStickActionBack), new ParallelAction(borderPurpleActions));
                        }

                        action.Done += () =>
                        {
                            AnimationFinished(this, EventArgs.Empty);
                        };
                        break;
                }
                // Finishing this action advances the queue; this is the only place where ShowItem
                // hooks ToNextAction.
                action.Done += ToNextAction;
            }
            return action;
        }

        /// <summary>
        /// When the two indexes differ, the hat at userSelection is made untouchable and the one at
        /// localSelection touchable again; equal indexes change nothing.
        /// </summary>
        public void RollbackSelectionChanges(int userSelection, int localSelection)
        {
            if (userSelection != localSelection)
            {
                m_buttons[userSelection].IsTouchable = false;
                m_buttons[localSelection].IsTouchable = true;
            }
        }

        /// <summary>
        /// Applies the same touchability to all 18 buttons, including hats that were already
        /// picked.
        /// </summary>
        protected virtual void EnableControls(bool enable)
        {
            foreach (Button button in m_buttons)
            {
                button.IsTouchable = enable;
            }
        }
        #endregion

        /// <summary>
        /// Forced sets start at once and are kept in m_activators for Destroy. Other sets start
        /// only when nothing is current and nothing is queued; otherwise they wait in the queue.
        /// </summary>
        private void AddActivatorsSet(ActionActivator[] activatorsSet, bool forceActivatorStart = false)
        {
            if (forceActivatorStart)
            {
                // Добавили для того чтобы в случае попадания игрока в режим ФИКС
                // Мы могли проиграть все значения полученные во время ФИКС
                // Независимо от того есть ли в очереди активаторов какие-то еще
                if (m_activators == null)
                {
                    m_activators = new List<ActionActivator>(4);
                }
                foreach (ActionActivator activator in activatorsSet)
                {
                    m_activators.Add(activator);
                    activator.Start();
                }
            }
            else
            {
                // Idle means an empty queue and no current set; without the current-set check, a
                // second pick could overlap the first one's animation.
                if (m_activatorsSetQueue.Count == 0 && m_currActivatorsSet == null)
                {
                    m_currActivatorsSet = activatorsSet;
                    foreach (ActionActivator activator in activatorsSet)
                    {
                        activator.Start();
                    }
                }
                else
                {
                    m_activatorsSetQueue.Enqueue(activatorsSet);
                }
            }
        }

        /// <summary>
        /// Clears the current set and starts the next queued one, if any; with an empty queue it
        /// stays null, so the next AddActivatorsSet starts immediately.
        /// </summary>
        private void ToNextAction()
        {
            m_currActivatorsSet = null;
            if (m_activatorsSetQueue.Count > 0)
            {
                var activatorsSet = m_activatorsSetQueue.Dequeue();
                m_currActivatorsSet = activatorsSet;
                foreach (var action in activatorsSet)
                {
                    action.Start();
                }
            }
        }

        /// <summary>
        /// Делаем проверку не нулевая ли ссылка на лист с обычной бордюрой
        /// </summary>
        private void EnsureBorderContainer()
        {
            // Created lazily; BuildSprite appends to this list, so every caller must ensure it
            // first, as both border branches of ShowItem do.
            if (m_borderContiner == null)
            {
                m_borderContiner = new List<SceneObject>();
            }
        }

        /// <summary>
        /// Шаблон создания спрайта
        /// </summary>
        /// <param name="nameSprite">Имя спрайта</param>
        /// <param name="placeholder">Плейсхолдер виджета</param>
        private SpriteSceneObject BuildSprite(string nameSprite, SceneObject placeholder)
        {
            // The sprite is hidden, drawn below its siblings and centred in the placeholder: a
            // 60×40 frame in a 100×80 placeholder gets origin (30, 20) and position (50, 40).
            var somethingRabbitSprite = new SpriteSceneObject(m_game, m_roundContentManager, Path + nameSprite);
            somethingRabbitSprite.Initialize();
            somethringRabbit(somethingRabbitSprite);

            return somethingRabbitSprite;

            void somethringRabbit(SpriteSceneObject s)
            {
                s.Visible = false;
                s.DrawOrder = -1;
                Size halfSizeSign = s.Sprite.SpriteFrameSheet[s.Sprite.Frame].Dimension;
                s.Model.Origin = new Vector2D(halfSizeSign.Width / 2, halfSizeSign.Height / 2);
                s.Model.Position = new Vector2D(placeholder.Model.Size.Width / 2, placeholder.Model.Size.Height / 2);
                m_borderContiner.Add(s);
                placeholder.AddChild(s);
            }
        }

        /// <summary>
        /// Создание анимации набора анимаций
        /// </summary>
        /// <param name="targetScObj"></param>
        /// <param name="targetAnimation"></param>
        /// <returns></returns>
        private AbstractIntervalAction BuildAction(SceneObject targetScObj, Animation targetAnimation)
        {
            // Delegates to Utils.BuildAction with a fresh ActionBuilder and the game taken from
            // Scene, which is null after Destroy.
            return Utils.BuildAction(targetScObj, targetAnimation, new ActionBuilder(), Scene.Game);
        }
    }

}
