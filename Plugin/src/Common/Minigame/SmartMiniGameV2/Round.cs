#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using Evtero.States;
using Slots.Common;
using Slots.Common.Plugin.Model;
using SMEditor.App.AutoGenerate;
using Plugin.MiniGame;
using XLog;
using Constants = Slots.Common.Constants;

#endregion

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    /// <summary>
    /// Base class for one pick round. It builds the scene, round items, pick counter, win text and
    /// popups from the config, and subclasses supply the restore and selection animations.
    /// </summary>
    public abstract class Round : IMiniGameRound, IDisposable
    {
        #region fields

        public string GlobalState;

        /// <summary>
        /// flag to indicate if round item clicks are ignored (they must be disabled by other way)
        /// </summary>
        public bool IgnoreUserSelection;
        
        public bool IsNeedBgMusicNotStart;

        protected Evtero.Scene.TextSceneObject m_winText;

        private Evtero.Scene.TextSceneObject m_picks;

        protected Evtero.Scene.SceneObject m_scene;

        protected string m_roundResourcePath;

        protected SlotsGame m_game;

        protected List<int> m_selectedItemIndexes;

        protected int m_picksAvailable;

        protected bool m_needCenterRound;

        protected StateMachineExecute m_executorStates;

        protected QueueAnimationManager m_queueAnimationManager;

        protected ConfigReader m_configReader;

        protected IContentManager m_contentManager;

        protected readonly List<RoundItem> m_items = new List<RoundItem>();

        protected static readonly Logger Log = LogManager.Default.GetLogger(typeof(Round).Name);

        #endregion fields

        /// <summary>
        /// Only reads config here. The scene and items are built later in Create.
        /// </summary>
        protected Round(SlotsGame game, string path, Evtero.XmlNode config, int roundId = 1, ConfigReaderType configReaderType = ConfigReaderType.Default)
        {
            m_game = game;
            RoundId = roundId;
            m_roundResourcePath = path;
            m_configReader = new ConfigReader(config, configReaderType);
            m_picksAvailable = m_configReader.PicksAvailable;
            IgnoreUserSelection = m_configReader.IgnoreUserSelection;
            GlobalState = m_configReader.GlobalState;
            // Capacity only; the list starts empty.
            m_selectedItemIndexes = new List<int>(m_configReader.ItemsCount);

            if (m_configReader.IntroSceneDescription != null)
            {
                IsNeedBgMusicNotStart = m_configReader.IntroSceneDescription.IsBgMusicAvaible;
            }

        }

        /// <summary>
        ///     Component, who will provide popup to switch Scenes, 
        ///     for loading resources and manages Finish and Start popups 
        /// </summary>
        public PopupsRound PopupRound { get; protected set; }
        #region events

        public event EventHandler RoundEndAnimationFinished;

        public event EventHandler<RoundItemSelectedEventArgs> RoundItemSelected;

        /// <summary>
        /// Raised when the round finish animation has completed
        /// </summary>
        public event EventHandler FinishAnimationCompleted;
        #endregion events

        #region properties

        public int RoundId { get; protected set; }
        public ISoundManager SoundManager { get; protected set; }
        public SlotsGame Game => m_game;

        public SceneObject Scene { get { return m_scene; } }

        public IEnumerable<RoundItem> Items => m_items;
        public bool IsWon = true;

        public bool IsDestroyed;

        public bool ShareResult { get; set; }
        public bool IsSharingActive { get; set; }

        #endregion properties

        #region interface logic

        #region abstract, virtual methods

        public virtual void StartFinishAntimation(int selection, BonusLevelResponse response)
        {
        }

        public bool IsSoundManagerFromRound()
        {
            bool result = false;

            if (m_configReader.FinishSceneDescription != null)
            {
                result = m_configReader.FinishSceneDescription.IsBgMusicAvaible;
            }

            return result;
        }
        #endregion abstract, virtual methods

        #region virtual, abstract methods

        /// <summary>
        /// Method <c>Restore</c>  Restore bonus game state impementation
        /// </summary>
        public abstract void Restore(BonusLevelResponse mBonusStartGameMessage);

        /// <summary>
        /// Method <c>StartSelectedAnimation</c>  Method to start animation after item is selected
        ///
        /// <param name="selection">Index of RoundItem, participating in Round, if ignoreUserSelection == -1, and user clicks item first time, of round</param>
        /// <param name="response">Response object from Server, including coin win information</param>
        /// <param name="isMinigameFinished" >Flag, that needed for example, when see was last OpenCell move, if yes ... restore should play another animation</param>
        /// </summary>
        public abstract void StartSelectedAnimation(int selection, BonusLevelResponse response, bool isMinigameFinished = false);
        #endregion

        #region protected, public methods

        /// <summary>
        /// Method <c>Create</c> creates basic/common implementation for Round classes
        /// Load resources
        /// Scene object for Round is initialized here (adding layout objects, initialize them),
        /// For all Mini-game SceneObject, are defined current common Parameters for ConfigReader Settings (based on its XmlNode render)
        /// Plus, SceneObject Slots items, which will participate in mini-game, are initialized in base Round (using CreateRoundItem base method know how to fill item Scene info)
        /// After this, the popups component is created and the intro scene is shown
        ///
        /// <param name="contentManager">Base Content Manager to load resources</param>
        /// <param name="response">Base Server Response, which consists of Available Pick (possible number of Picks, a player can click) Information and Coin Amount Information  </param>
        /// </summary>
        /// 
        /// <returns>void</returns>
        public virtual void Create(IContentManager contentManager, BonusLevelResponse response, ISoundManager soundManager, StartParams startParams)
        {
            this.m_contentManager = contentManager;
            SceneResource sceneRes = contentManager.Load<SceneResource>(m_roundResourcePath);
            SceneBuilder sceneBuilder = new SceneBuilder(Game, contentManager);

            SoundManager = soundManager;

            m_scene = sceneBuilder.BuildSceneObject<SceneObject>("root", sceneRes);
            m_scene.Initialize();

            // executor for sequences
            InitExecutor();
            // m_executorStates can be null if no configStates.xml was found. ExecuterMachine items
            // would then fail.
            m_queueAnimationManager = new QueueAnimationManager(m_executorStates);

            if (m_configReader.IsNeedCenterRound || m_needCenterRound)
            {
                Utils.CenterScene(m_scene, m_game);
                Utils.FixSlotCoordinateSystemPosition(m_scene);
            }

            for (int i = 0; i < m_configReader.ItemsCount; i++)
            {
                RoundItem it = CreateRoundItem(i);
                // Items with no container in the scene are still added, so indexes keep matching
                // the config positions, but they receive no touches.
                if (it.Container != null)
                {
                    it.Container.TouchUp += ButtonOnUp;
                }

                m_items.Add(it);
            }

            InitTextPattern(response);

            PopupRound = new PopupsRound();
            PopupRound.OnAfterCloseStartPopup += AfterCloseStartPopup;
            PopupRound.OnAfterAddFinishPopup += AfterAddFinishPopup;

            PopupRound.Create(this, Game, m_contentManager, m_configReader, ShareResult, IsSharingActive);

            ShowIntroScene(startParams, response);
        }

        /// <summary>
        /// Method <c>SetRoundTouchable</c> 
        /// Description : Specific for every round, set elements touchable or not
        /// </summary>
        public virtual void SetRoundTouchable(bool isTouchable)
        {
            foreach (var item in m_items)
            {
                item.IsTouchable = isTouchable;
            }
        }

        // Methods for AbstractRoundController
        /// <summary>
        /// Method <c>StartRoundBeginAnimation</c> 
        /// It can appear that some Rounds don't have first global state (that when round items starts objects appears from nowhere)
        /// Most part of mini-games have it.
        /// So this first method needed to indicate this begin and simulate its rendering.
        /// </summary>
        /// 
        /// <returns>void</returns>
        public void StartRoundBeginAnimation()
        {
            var pickButtonsSceneObj = Scene.FindById<SceneObject>(m_configReader.GlobalStatesContainer);
            // Index 0 of GlobalStates is the begin state and index 1 the end state. The config
            // must list at least that many.
            var beginState = pickButtonsSceneObj.StateMachine.FindStateById<State>(m_configReader.GlobalStates[0].StateValue);
            pickButtonsSceneObj.StateMachine.PostEvent(new ParamEvent<FastString>(beginState.Id));
        }

        
        /// <summary>
        /// Method <c>StartRoundEndAnimation</c>  Subscribe to FinishEvent and raise AnimationFinished event on round
        ///
        /// Should be excuted after winning of chest and showing finish popup
        /// </summary>
        public void StartRoundEndAnimation()
        {
            var pickButtonsSceneObj = Scene.FindById<SceneObject>(m_configReader.GlobalStatesContainer);
            var endState = pickButtonsSceneObj.StateMachine.FindStateById<State>(m_configReader.GlobalStates[1].StateValue);
            // The subscription is made before the event is posted, so RoundEndAnimationFinished
            // fires once when the end state's enter action completes.
            Utils.SubscribeFireOnceEvent(
                a => { endState.EnterAction.Done += a; },
                a => { endState.EnterAction.Done -= a; },
                () =>
                {
                    if (RoundEndAnimationFinished != null)
                    {
                        RoundEndAnimationFinished(this, EventArgs.Empty);
                    }
                });
            pickButtonsSceneObj.StateMachine.PostEvent(new ParamEvent<FastString>(endState.Id));
        }

        /// <summary>
        /// Method <c>UpdateTotalWin</c>  In mini games "Total Win" is always only one information, except Lucky
        ///
        /// Update  Total Win on round from response message
        ///
        /// From response response.amount
        /// </summary>
        public void UpdateTotalWin(BonusLevelResponse response)
        {
            m_winText.Text = StringFormater.StringSeparatedByCommaFromNumber(response.amount);
            Utils.FixTextScale(m_winText);
        }

        public virtual void SetPicksCounter(int count)
        {
            m_picksAvailable = count;

            if (m_picks != null)
            {
                m_picks.Text = m_picksAvailable.ToString();
            }
        }

        public virtual RoundItem GetItemByIndex(int index)
        {
            if (index >= 0 && index < m_items.Count)
            {
                return m_items[index];
            }

            return null;
        }

        #endregion protected, public methods

        #endregion interface logic

        #region callbacks

        protected virtual void OnRoundItemSelected(int selection = -1)
        {
            // A negative selection or no picks left still fires RoundItemSelected, but does not
            // record the pick or lower the counter.
            if (selection >= 0 && m_picksAvailable != 0)
            {
                m_selectedItemIndexes.Add(selection);
                m_picksAvailable--;
                SetPicksCounter(m_picksAvailable);
            }

            FireRoundItemSelected(selection);
        }

        protected void FireRoundItemSelected(int selection)
        {
            if (RoundItemSelected != null)
            {
                RoundItemSelected(this, new RoundItemSelectedEventArgs(selection));
            }
        }

        /// <summary>
        /// Method <c>AfterCloseStartPopup</c>  
        /// 
        /// Round has been created (and Start Popup has been shown)
        /// This method is received when CloseStartPopup event, received from PopupManager is triggered
        /// </summary>
        /// <returns>void</returns>
        protected virtual void AfterCloseStartPopup(object sender, EventArgs eventArgs)
        {

        }

        /// <summary>
        /// Method <c>AfterAddFinishPopup</c>  Method, triggered after Finish popup has been initialized, 
        /// You can include logic from specific round to specific finish popup (using scene object)
        /// 
        /// <param name="sender">PopupManager, in which AfterFinishPopup event has been triggered</param>
        /// <param name="scene">Finish scene object</param>
        /// </summary>
        /// <returns>void</returns>
        protected virtual void AfterAddFinishPopup(object sender, SceneObject scene)
        {

        }

        protected void InitTextPattern(BonusLevelResponse response)
        {
            m_winText = ( m_scene.FindById((FastString)m_configReader.WinPattern) as Evtero.Scene.TextSceneObject);
            m_picks = (m_scene.FindById((FastString)m_configReader.Picks) as TextSceneObject);

            if (m_winText!=null)
            {
                m_winText.Text = StringFormater.StringSeparatedByCommaFromNumber(response.amount);
            }

            if (m_picks != null)
            {
                m_picks.Text =  m_picksAvailable.ToString();
            }
        }

        /// <summary>
        /// Method <c>InitExecutor</c> 
        /// Creates the state machine executor for round animation sequences
        /// </summary>
        protected virtual void InitExecutor()
        {
            // A round-specific file takes precedence over the shared one.
            Stream stream = m_contentManager.OpenStream($"bonus/round{RoundId}/configStates.xml") ??
                            m_contentManager.OpenStream("bonus/rounds/configStates.xml");
            if (stream != null)
            {
                m_executorStates = new StateMachineExecute(stream);
            }
        }

        /// <summary>
        /// Method <c>ShowIntroScene</c>
        /// Description : Show intro scene of round for a fresh round, otherwise make round touchable
        /// </summary> 
        protected virtual void ShowIntroScene(StartParams startParams, BonusLevelResponse response)
        {
            // A round counts as fresh only when it is not restored and the response has no values
            // and no icons. Only a fresh round shows the intro; a resumed one becomes touchable at
            // once.
            bool isFreshRound = !startParams.IsRestored && response.values == null
                                && response.zIcons == null;
            
            if (isFreshRound)
            {
                PopupRound.ShowIntroScene();
            }
            else
            {
                SetRoundTouchable(true);
            }
        }

        /// <summary>
        /// Method <c>CreateRoundItem</c>  
        /// RoundItems are usually represents group of substates from one state of contariner states RoundItemX state, where X - index => location on mini game
        /// For every mini game count of indexes is equal to the configured items count
        ///
        /// This method getting current round Item SceneObject in Scene (pattern string manipulations),
        /// and creates RoundItem from this SceneObject (inheritan of this classes determines how Item will look.. )
        /// </summary>
        /// 
        /// <param name="i">Item index 0...items count - 1 </param>
        /// <returns>RoundItem based on game SceneObject</returns>
        protected virtual RoundItem CreateRoundItem(int i)
        {
            // item
            return new RoundItem((m_scene.FindById<SceneObject>((FastString)string.Format(m_configReader.ItemPattern, i))),
                                 string.Format(m_configReader.PrizeTextPattern ?? string.Empty, i));
        }

        protected virtual void ButtonOnUp(SceneObject obj, Touch touch, Touch upTouch)
        {
            Button abstractButton = obj as Button;
            abstractButton.IsTouchable = false;

            // Config IgnoreUserSelection reports -1 instead of the tapped item's index.
            RoundItem it = m_items.FirstOrDefault((i => i.Container != null && i.Container.Equals(abstractButton)));
                        
            // An unmatched button gives IndexOf(null) = -1, so it is treated like an ignored
            // selection.
            int selection = m_configReader.IgnoreUserSelection ? -1 : m_items.IndexOf(it);

            OnRoundItemSelected(selection);
        }

        protected void OnFinishAnimationCompleted()
        {
            if (FinishAnimationCompleted != null)
            {
                FinishAnimationCompleted(this, EventArgs.Empty);
            }
        }

        protected void RemoveFromMainScene(SceneObject obj, bool dispose = true)
        {
            // After the round is destroyed nothing is removed or disposed. An object without a
            // parent is removed from the round scene instead.
            if (!IsDestroyed && obj != null)
            {
                if (obj.Parent != null)
                {
                    obj.SceneParent.RemoveChild(obj);
                }
                else
                {
                    Scene.RemoveChild(obj);
                }

                if (dispose)
                {
                    obj.Dispose();
                }
            }
        }

        protected virtual void ShowNonSelectedItemsAsDimmed(BonusLevelResponse response, string defaultStateName, string winStateName, string loseStateName)
        {
            if (response.zIcons == null)
            {
                return;
            }

            // Icons are matched to items by index, so the response must hold at least as many
            // icons as there are items.
            Icon[] icons = response.zIcons.Cast<Icon>().ToArray();
            for (int i = 0; i < m_items.Count; i++)
            {
                // Only items still in the default state get revealed. Example: an icon value of 0
                // gives the lose state and 5 gives the win state.
                if (m_items[i].Container?.StateMachine != null
                    && m_items[i].Container.StateMachine.ActiveStates[0].Id.Equals(FastString.Make(defaultStateName)))
                {
                    m_items[i].NumberText = icons[i].value;
                    m_items[i].SetState(icons[i].value > 0 ? winStateName : loseStateName);
                }
            }
        }

        /// <summary>
        /// Unsubscribes before disposing, so a late popup callback does not reach a half-disposed
        /// round. Disposing PopupRound also waits for any pending finish-scene build.
        /// </summary>
        public virtual void Dispose()
        {
            if (PopupRound != null)
            {
                PopupRound.OnAfterCloseStartPopup -= AfterCloseStartPopup;
                PopupRound.OnAfterAddFinishPopup -= AfterAddFinishPopup;
                PopupRound.Dispose();
            }

            if (m_queueAnimationManager != null)
            {
                m_queueAnimationManager.Destroy();
            }

            if (m_executorStates != null)
            {
                m_executorStates.Dispose();
                m_executorStates = null;
            }

            foreach (RoundItem item in m_items)
            {
                if (item.Container != null)
                {
                    item.Container.TouchUp -= ButtonOnUp;
                }

                item.Dispose();
            }

            m_items.Clear();
            m_scene = null;
        }

        #endregion callbacks
    }
}
