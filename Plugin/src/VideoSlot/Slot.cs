/*
 * Drives the view and timing of a video slot machine: reels, paylines, line buttons, icon videos,
 * anticipation effects and the win-line animation. Init(string, int) reads the package
 * configuration and builds the scene, the lines manager and the line buttons.
 * Init(StartGameResponse, int) then creates the icon tables and the reels, and Load attaches their
 * graphics and videos, so the two Init overloads must run in that order before Load, Spin or
 * Update. Spin and Stop drive the reel engine. ShowWinResults composes one action tree from win
 * lines, videos, bonus and scatter steps; Update advances that tree and the reels every frame.
 * Reel-engine callbacks are relayed as the public events declared here.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ValvoRix.Infrastructure.Sound;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.Scene;
using Evtero.Scene.Resource;
using Evtero.Scene.Widgets;
using Evtero.Storage;
using Evtero.Video;
using NewReelsEngine;
using Newtonsoft.Json.Linq;
using Plugin.Common.VideoSlot;
using Plugin.Windows.Plugins;
using Slots.Common;
using Slots.Common.Plugin.Model;
using XLog;
using Color = Evtero.Color;
using Rectangle = Evtero.Rectangle;
using Size = Evtero.Size;
using ZipFileStorage = Evtero.Storage.ZipFileStorage;
using PluginConfiguration = Plugin.Windows.Plugins.Plugin.PluginConfiguration;
using ConfigurationSectionType = Plugin.Windows.Plugins.Plugin.ConfigurationSectionType;

namespace Plugin.VideoSlot
{
    #region class Slot

    public class Slot : IDisposable
    {
        #region Types and Constants

        /// <summary>
        /// Raised by a line button's Up handler with a zero-based line index; the extra
        /// "linebtn1left" button also reports index 0.
        /// </summary>
        public delegate void LineButtonPressedEventHandler(int lineIndex);

        /// <summary>
        /// Carries a zero-based reel index, the same index used for m_reelsSceneObjects and
        /// m_reelEngine.GetReel.
        /// </summary>
        public delegate void ReelEventHandler(int reelIndex);

        /// <summary>
        /// The first argument is the one-based row and the second the one-based reel. For example,
        /// row 2 on reel 3 gives "slot23.placeholder".
        /// </summary>
        private const string IconPlaceholderPattern = "slot{0}{1}.placeholder";
        /// <summary>
        /// Icon id that FillVideos looks for in a reel column and that is handed to the expanding
        /// wild as its wild icon.
        /// </summary>
        public const int WILD_ICON = 2;

        // animation constants 
        private const int FramesPerSecond = 50;
        /// <summary>
        /// Milliseconds per animation frame, 1000/50 = 20, so the frame counts below become
        /// durations in milliseconds.
        /// </summary>
        protected const int ToMilliseconds = 1000/FramesPerSecond;

        /// <summary>
        /// Length of the empty action that stands in for the animation when a spin has no winning
        /// lines.
        /// </summary>
        private const int NoWinLinesDelay = 2000;
        /// <summary>
        /// 10 frames = 200 ms, the fade from transparent back to the line colour.
        /// </summary>
        private const int LineFadeIn = 10*ToMilliseconds;
        /// <summary>
        /// 11 frames = 220 ms, the fade from the line colour to transparent.
        /// </summary>
        private const int LineFadeOut = 11*ToMilliseconds;
        /// <summary>
        /// 4 frames = 80 ms, the pause that follows each fade.
        /// </summary>
        private const int LineDelay = 4*ToMilliseconds;
        /// <summary>
        /// 200 + 220 + 2*80 = 580 ms, the same length as one sequence built by CreateLineAnimation.
        /// </summary>
        private const int LineCycle = LineFadeIn + LineFadeOut + 2*LineDelay;

        /// <summary>
        /// A line without icon videos repeats its animation 5 times, 5 * 580 = 2900 ms.
        /// </summary>
        private const int LineAnimationCycles = 5;
        /// <summary>
        /// Number of times the first bonus line plays before its BonusAction starts.
        /// </summary>
        private const int BonusLineAnimationCycles = 1;
        /// <summary>
        /// Used when "scatterLineAnimationCycles" is missing from the configuration or is not an
        /// unsigned integer.
        /// </summary>
        private const int ScatterLineAnimationCyclesDefault = 2;

        protected static readonly Logger Log = LogManager.Default.GetLogger(typeof (Slot).Name);

        /// <summary>
        /// Static, so a value that one instance's Init reads from its configuration applies to
        /// every Slot. Board positions are flattened as y * ReelsCount + x: with 5 reels, position
        /// 7 is reel 2, row 1.
        /// </summary>
        public static int IconsCount = 3;
        public static int ReelsCount = 5;

        #endregion

        #region Events

        /// <summary>
        /// Raised with the zero-based index of the line button that was released.
        /// </summary>
        public event LineButtonPressedEventHandler LineButtonPressed;

        /// <summary>
        /// Indicates that player has touched a reel.
        /// </summary>
        public event ReelEventHandler ReelTouched;

        /// <summary>
        /// Indicates that a reel has stopped.
        /// </summary>
        public event ReelEventHandler ReelStopped;

        /// <summary>
        /// Indicates that a reel has started antcipation.
        /// </summary>
        public event ReelEventHandler ReelStartAnticipating;

        /// <summary>
        /// Indicates that a reel has bounced.
        /// </summary>
        public event ReelEventHandler ReelStartBounce;

        /// <summary>
        /// Indicates that spinning has stopped.
        /// </summary>
        public event Action SlotStopped;

        /// <summary>
        /// Indicates swipe-spin is requested.
        /// </summary>
        public event Action SwipeSpin;

        /// <summary>
        /// Indicates that Bonus Game sequence has started.
        /// </summary>
        public event Action<IBonusAction> StartBonusGame;

        /// <summary>
        /// Indicates that Scattter sequence has started.
        /// </summary>
        public event Action<IScattterAction> StartScatter;

        /// <summary>
        /// Indicates that Before Lines animation sequence has started.
        /// </summary>
        public event Action<IBeforeLinesAnimationAction> BeforeLinesAnimation;

        /// <summary>
        /// Indicates that Slot is chill and nothing special is happening.
        /// </summary>
        public event Action Idle;

        /// <summary>
        /// Indicates the animation of all lines has started.
        /// </summary>
        public event Action LinesAnimationStarted;

        /// <summary>
        /// Indicates the animation cycle of all lines has started.
        /// </summary>
        public event Action LinesCycleAnimationStarted;


        /// <summary>
        /// Indicates a win and free spins lines animation
        /// has started.
        /// </summary>
        /// <remarks>
        /// The array contains reelIndex where each line item
        /// should appear.
        /// </remarks>
        public event Action<int[], List<int>, List<List<int>>, bool> WinLineAnimationStarted;

        /// <summary>
        /// Indicates a win and free spins lines animation
        /// has ended.
        /// </summary>
        /// <remarks>
        /// The array contains reelIndex where each line item
        /// should appear.
        /// </remarks>
        public event Action<int[], List<int>, List<List<int>>> WinLineAnimationStoped;

        #endregion Events

        #region Get Objects

        /// <summary>
        /// Root of the scene built by Init; Dispose disposes it and sets it to null.
        /// </summary>
        public SceneObject Scene
        {
            get { return m_scene; }
        }

        /// <summary>
        /// Full-slot touch target whose touchable area CalcSlotsArea sets; its touches feed swipe
        /// detection in OnSlotTouch.
        /// </summary>
        public SlotSceneObject SlotSceneObject
        {
            get { return m_slotSceneObject; }
        }

        /// <summary>
        /// Gets reels scene object.
        /// </summary>
        public ReelSceneObject[] ReelsSceneObjects
        {
            get { return m_reelsSceneObjects; }
        }

        /// <summary>
        /// Created on first read. Init fills it from the comma-separated "anticipation" setting,
        /// and InitAnticipator turns each entry into a key of m_anticipationMap.
        /// </summary>
        protected List<Int32> AnticipationIndexes
        {
            get { return m_configAnticipationIndexes ?? (m_configAnticipationIndexes = new List<Int32>()); }
        }

        /// <summary>
        /// Allows to set a line sprite object
        /// </summary>
        public Sprite LineSprite
        {
            get { return m_lineSprite; }
            set { m_lineSprite = value; }
        }

        /// <summary>
        /// Allows to set line width parameter of winning lines
        /// </summary>
        public float LineWidth
        {
            // Defaults to 6.0 and can be replaced by "lineWidth" in slot.json. GetLine uses it
            // only when it first builds a line, so cached lines keep the width they were built
            // with.
            get { return m_lineWidth; }
            set { m_lineWidth = value; }
        }

        /// <summary>
        /// Number of times the first scatter line plays before or after its scatter action.
        /// </summary>
        internal protected UInt32 ScatterLineAnimationCycles
        {
            get { return m_scatterLineAnimationCycles; }
            set { m_scatterLineAnimationCycles = value; }
        }

        #endregion Get Objects

        /// <summary>
        /// In auto-spin the parallel all-lines phase repeats 2 times instead of 4. IsAutoSpin also
        /// makes ShowWinResults raise Idle at the end of the animation instead of at its start.
        /// </summary>
        public void SetAutoSpinMode(bool value)
        {
            IsAutoSpin = value;
            AllLinesAnimationsCycles = (uint)(IsAutoSpin ? 2 : 4);
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Slot"/> class.
        /// </summary>
        /// <param name="game">The game.</param>
        /// <param name="commonContentManager">The common content manager.</param>
        public Slot(SlotsGame game, IContentManager commonContentManager)
        {
            // Only stores dependencies; nothing is usable until both Init overloads have run.
            m_game = game;
            m_contentManager = commonContentManager;
        }

        #region Init Methods
        /// <summary>
        /// First initialisation step. It loads the package configuration and the scene, reads the
        /// row count and the anticipation settings, creates the expanding wild, the slot touch
        /// area, the lines view and the line buttons, and leaves the icons and reels to
        /// Init(StartGameResponse, int).
        /// </summary>
        public virtual void Init(string packageName, int gameSubTypeId)
        {
            var game = m_game;


            // Line buttons are built only when the device screen does not need its borders cut;
            // otherwise InitLinesButtons hides them.
            m_showLineButtons = !game.DeviceScreen.NeedToCutBorders;

            var packageInfo = new PackageInfo(packageName, "");
            // The configuration is read from the package's zip storage, which is disposed as soon
            // as the PluginConfiguration has been built.
            using (var configStorage = new ZipFileStorage(ZipFile.CreateZipFile(CompositeContentManager.GetStorage(game.Platform, packageInfo.PackageName), packageInfo.PackageName, false), string.Empty))
            {
                this.Configuration = new PluginConfiguration(configStorage);
            }

            var timer = new Stopwatch();
            timer.Start();

            // scene
            var timeScene = timer.Elapsed;
            var sceneBuilder = new SceneBuilder();
            var sceneDescriptor = m_contentManager.Load<SceneResource>("slot/scene.object");
            m_scene = sceneBuilder.BuildScene(game, m_contentManager, sceneDescriptor);

            // copy container size from scene model as root widget (container) needs it
            var containerObj = m_scene.Components.All[0] as SceneObject;
            m_scene.Model.Size = containerObj.Model.Size;

            // Number of icon rows per reel. Empty or missing text falls back to 3; other text goes
            // through Convert.ToInt32, which throws if it is not a number.
            string iconCountText = Configuration.GetValue(ConfigurationSectionType.MachineMap, "IconsCount");
            if (!String.IsNullOrEmpty(iconCountText))
                IconsCount = Convert.ToInt32(iconCountText);
            else
                IconsCount = 3;

            // For example, "9,10" becomes the list [9, 10]. int.Parse throws on an entry that is
            // not an integer.
            var anticipation = Configuration.GetValue(ConfigurationSectionType.MachineMap, "anticipation");
            if (!string.IsNullOrEmpty(anticipation))
            {
                string[] orders = anticipation.Split(',');
                m_configAnticipationIndexes = orders.Select(int.Parse).ToList();
            }

            // Must follow the parse above, because InitAnticipator builds its items from
            // AnticipationIndexes.
            m_anticipationMap = InitAnticipator(m_scene, m_contentManager);


            // Create is called on the instance made by the field initializer, and its result
            // replaces the field. A null result means the machine has no expanding wild, and every
            // later use checks for null.
            m_expandingWild = m_expandingWild.Create(Configuration, game, m_contentManager, m_scene);
            if (m_expandingWild != null)
            {
                m_expandingWild.WildIcon = WILD_ICON;
                m_expandingWild.ReelsCount = ReelsCount;
                // Lets the wild react each time the parallel all-lines phase of ShowWinResults
                // begins.
                LinesCycleAnimationStarted += m_expandingWild.OnLinesCycleAnimationStarted;
            }

            // TryParse fails on missing, negative or non-numeric text, which leaves the default of
            // 2 cycles.
            if (!UInt32.TryParse(Configuration.GetValue(ConfigurationSectionType.MachineMap,
                "scatterLineAnimationCycles"), out m_scatterLineAnimationCycles))
                m_scatterLineAnimationCycles = ScatterLineAnimationCyclesDefault;

            timeScene = timer.Elapsed - timeScene;

            // general effect
            m_scene.Effect = new ColorModulation(game.RenderSupport);

            // regular slot object
            m_slotSceneObject = new SlotSceneObject(game, m_contentManager);
            // OnSlotTouch turns a long enough drag over the slot into a SwipeSpin request.
            m_slotSceneObject.Touch += OnSlotTouch;
            m_scene.AddChild(m_slotSceneObject);

            // Can be null when the scene has no such id; FreeSpinsBgVisibility checks for that.
            m_FreeSpinsBg = m_scene.FindById<SceneObject>((FastString)"machinefree.sprite");
            // Must come after m_slotSceneObject is created, because CalcSlotsArea sets its
            // touchable area, and after IconsCount is read, because it locates the last row's
            // placeholder.
            CalcSlotsArea();
            m_linesSceneObject = new LinesSceneObject(game, m_contentManager);
            m_animatedIcons = new AnimatedIconSceneObject(game, m_contentManager);

            var linesPlaceholder = m_scene.FindById<SceneObject>((FastString)GetLinesPlaceholderName());
            // Lines are drawn just above the placeholder, and animated icons above everything else
            // (Int32.MaxValue).
            m_linesSceneObject.DrawOrder = linesPlaceholder.DrawOrder + 1;
            m_animatedIcons.DrawOrder = Int32.MaxValue;

            linesPlaceholder.SceneParent.AddChild(m_linesSceneObject);
            linesPlaceholder.SceneParent.AddChild(m_animatedIcons);

            var timeLinesMngr = timer.Elapsed;

            // Precalculated line geometry is tried first from the slot content and then from a
            // separate "calculated_lines" package. For example, gameSubTypeId 7 looks for
            // "calculated_lines7.json"; that package's manager is disposed right after the load.
            var linesPrecalcConfig = m_contentManager.Load<JObject>(GetCalculatedLinesFileName());
            if (linesPrecalcConfig == null)
            {
                var packedContentManager = CompositeContentManager.Build(game, "calculated_lines");
                if (packedContentManager != null)
                {
                    var calcConfName = string.Format("calculated_lines{0}.json", gameSubTypeId);
                    linesPrecalcConfig = packedContentManager.Load<JObject>(calcConfName);
                    packedContentManager.Dispose();
                }
            }

            if (linesPrecalcConfig != null)
            {
                Log.Debug("initializing LinesMngr with precalculated lines config");
                LinesMngr.InitPrecalculated(linesPrecalcConfig);
            }
            else
            {
                // Without precalculated data the lines are computed from the scene's placeholders.
                var linesConfig = m_contentManager.Load<JObject>(GetLinesConfigFileName());
                var screenSize = m_scene.FindById<SceneObject>((FastString)"container").Model.Size;

                // Integer division: a 1024x768 container gives 768/96 + 2 = 10.
                int lineWidth = Math.Min(screenSize.Width, screenSize.Height) / 96 + 2;

                LinesMngr.Init(m_scene, IconPlaceholderPattern, lineWidth, 1, linesConfig);
                Log.Debug("initializing LinesMngr: screen width=" + screenSize.Width + ", screen height=" + screenSize.Height + ", lineWidth=" + lineWidth);
            }
            timeLinesMngr = timer.Elapsed - timeLinesMngr;

            // slot.json is optional and only supplies "lineWidth".
            var config = m_contentManager.Load<JObject>("slot/slot.json");
            if (config != null)
            {
                LoadConfig(config);
            }
            var timeConfig = timer.Elapsed;

            // Created without frames; Load attaches "slot/line.sprite".
            LineSprite = new Sprite();
            InitLinesButtons(LinesMngr.GetLinesCount());

            // Also hides "machinefree.sprite", the same object as m_FreeSpinsBg, until
            // FreeSpinsBgVisibility shows it.
            HideOldFreeSpins();
            EnableControls(true);
        }

        /// <summary>
        /// Creates one AnticipationItem per configured index, keyed by that index. Dictionary.Add
        /// throws on a repeated index such as "4,4". Subclasses can override this to build a
        /// different map.
        /// </summary>
        protected virtual Dictionary<Int32, AnticipationItem> InitAnticipator(SceneObject scene, IContentManager cm)
        {
            var anticipationMap = new Dictionary<Int32, AnticipationItem>();

            foreach (var idx in AnticipationIndexes)
            {
                anticipationMap.Add(idx,new AnticipationItem( Configuration ,m_game, cm, scene, idx, 5, null));
            }
            return anticipationMap;
        }

        /// <summary>
        /// CreateIcons must run first, because CreateReels hands the icon, mapping and offset
        /// arrays to each ReelSceneObject.
        /// </summary>
        public virtual void Init(StartGameResponse config, int subGameId)
        {
            // create matching icons
            CreateIcons(config);

            // create reels based on received config
            CreateReels(config, subGameId);
        }



        /// <summary>
        /// Ids missing from the scene are skipped.
        /// </summary>
        protected virtual void HideOldFreeSpins()
        {
            var objArray = new List<SceneObject>
                           	{
                           		m_scene.FindById<SceneObject>((FastString)"freespins.sprite"),
                           		m_scene.FindById<SceneObject>((FastString)"freespins.textsprite"),
                           		m_scene.FindById<SceneObject>((FastString)"machinefree.sprite")
                           	};

            foreach (var objScene in objArray)
            {
                if (objScene != null)
                    objScene.Visible = false;
            }
        }
        #endregion Init Methods

        #region Dispose

        /// <summary>
        /// Disposes object resource
        /// </summary>
        public virtual void Dispose()
        {
            SlotStopped = null;
            SwipeSpin = null;
            StartBonusGame = null;
            StartScatter = null;
            BeforeLinesAnimation = null;
            Idle = null;
            LinesAnimationStarted = null;
            LinesCycleAnimationStarted = null;
            WinLineAnimationStarted = null;
            WinLineAnimationStoped = null;
            LineButtonPressed = null;
            ReelTouched = null;
            ReelStopped = null;
            ReelStartAnticipating = null;
            ReelStartBounce = null;

            if (m_anticipationMap != null)
            {
                foreach (var val in m_anticipationMap)
                {
                    val.Value.Dispose();
                }

                m_anticipationMap.Clear();
                m_anticipationMap = null;
            }

            if (m_expandingWild != null)
            {
                m_expandingWild.Dispose();
            }

            if (m_activators != null)
            {
                foreach (var act in m_activators)
                {
                    act.Stop();
                }
                m_activators.Clear();
            }

            if (m_reelEngine != null)
            {
                // Mirrors the per-reel subscriptions made in CreateReels.
                for (int i = 0; i < ReelsCount; ++i)
                {
                    var reel = m_reelEngine.GetReel(i);
                    if (reel != null)
                    {
                        reel.EnterState -= OnReelEnterState;
                        reel.Bounce -= OnReelStartBounce;
                        reel.InjectIcons -= OnReelInjectIcons;
                        reel.ResetInjection -= OnReelResetInjection;
                    }
                }

                // The slot touch handler is detached only when a reel engine exists.
                m_slotSceneObject.Touch -= OnSlotTouch;
                m_reelEngine.Stopped -= OnSlotStopped;
                m_reelEngine.Dispose();
                m_reelEngine = null;
            }

            if (m_videos != null)
            {
                foreach (var video in m_videos)
                {
                    if (video != null)
                    {
                        video.Dispose();
                    }
                }
            }
            m_linesCache.Clear();



            if (m_scene != null)
            {
                m_scene.Dispose();
                m_scene = null;
            }

            m_game = null;
        }

        #endregion Dispose

        #region Loading and Unloading Resource

        /// <summary>
        /// The first call initialises the scene. Later calls reload graphics only while _gfxLoaded
        /// is false, as after Unload, and then set the flag so repeated calls do not reload.
        /// </summary>
        public virtual void Load()
        {
            if (!m_scene.IsInitialized)
            {
                m_scene.Initialize();
            }
            else
            {
                if (!_gfxLoaded)
                {
                    m_scene.LoadGfxContent();
                }
                _gfxLoaded = true;
            }

            // Both methods fill only entries that are empty or have had their resources released,
            // so Load after Unload restores exactly what Unload freed.
            LoadVideos();
            LoadIcons();

            if (LineSprite.SpriteFrameSheet == null)
            {
                LineSprite.SpriteFrameSheet =
                    m_contentManager.Load<SpriteFrameSheet>("slot/line.sprite");
            }
        }

        /// <summary>
        /// Releases graphics, detaches video decoders and disposes sprite frame sheets. The
        /// VideoPlayer and Sprite objects stay in their arrays, so LoadVideos and LoadIcons can
        /// fill them again.
        /// </summary>
        public virtual void Unload()
        {
            if (m_scene != null && _gfxLoaded)
            {
                m_scene.UnloadGfxContent();
            }
            _gfxLoaded = false;

            if (m_videos != null)
            {
                foreach (var vidPlayer in m_videos)
                {
                    if (vidPlayer != null)
                    {
                        vidPlayer.VideoDecoder = null;
                    }
                }
            }

            if (m_icons != null)
            {
                foreach (var icon in m_icons)
                {
                    if (icon.SpriteFrameSheet != null)
                    {
                        icon.SpriteFrameSheet.Dispose();
                        icon.SpriteFrameSheet = null;
                    }
                }
            }

            if (LineSprite != null && LineSprite.SpriteFrameSheet != null)
            {
                LineSprite.SpriteFrameSheet.Dispose();
                LineSprite.SpriteFrameSheet = null;
            }
        }


        /// <summary>
        /// Empty hook that subclasses can override.
        /// </summary>
        public virtual void Start()
        {
        }

        #endregion Loading and Unloading Resource

        #region Methods

        /// <summary>
        /// Allow to show/hide Free Spin Background
        /// </summary>
        public virtual void FreeSpinsBgVisibility(bool visible)
        {
            if (m_FreeSpinsBg != null)
            {
                m_FreeSpinsBg.Visible = visible;
            }
        }

        public void ShowLines(int count)
        {
            ClearLines();

            for (var i = 0; i < count; i++)
            {
                m_linesSceneObject.AddLine(GetLine(i));
            }
        }

        /// <summary>
        /// m_linesCount is also read by LineButtonStateChanged. Buttons at or above count are held
        /// down: with 5 buttons and count 3, buttons 3 and 4 are down.
        /// </summary>
        public void SetLinesCount(int count)
        {
            m_linesCount = count;

            if (m_lineButtons != null)
            {
                for (var i = 0; i < m_lineButtons.Length; i++)
                {
                    m_lineButtons[i].Down = i >= count;
                }
            }
        }

        /// <summary>
        /// Lines are built once per zero-based number and cached. A cached line gets ResetColor but
        /// keeps the sprite and width it was first built with.
        /// </summary>
        private Line GetLine(int number)
        {
            Line line;
            if (!m_linesCache.TryGetValue(number, out line))
            {
                line = LinesMngr.BuildLine(number, m_lineSprite, m_lineWidth);
                m_linesCache.Add(number, line);
            }
            else
            {
                line.ResetColor();
            }
            return line;
        }

        /// <summary>
        /// Sets the maximum lines count.
        /// </summary>
        /// <param name="count">The count.</param>
        /// <param name="needShowLines"></param>
        public virtual void SetMaxLinesCount(int count, bool needShowLines)
        {
            if (m_lineButtons != null)
            {
                if (m_lineButtons.Length > 40 || !needShowLines) return;
                for (var i = 0; i < m_lineButtons.Length; ++i)
                {
                    if (i >= count)
                    {
                        if (m_lineButtonLocks[i] == null)
                        {
                            var lockObj = new SpriteSceneObject(Scene.Game, m_contentManager, "slot/lock.spr");
                            lockObj.Model.HPositionAlignment = HAlignment.Left;
                            lockObj.Initialize();

                            // Moves the lock's origin on X by the width of its current frame.
                            lockObj.Model.Origin = new Vector2D(lockObj.Sprite.SpriteFrameSheet[lockObj.Sprite.Frame].Dimension.Width, 0);

                            lockObj.DrawOrder = Int32.MaxValue;
                            m_lineButtonLocks[i] = lockObj;
                            m_lineButtons[i].AddChild(lockObj);
                        }
                        m_lineButtonLocks[i].Visible = true;
                    }
                    else
                    {
                        if (m_lineButtonLocks[i] != null)
                        {
                            m_lineButtonLocks[i].Visible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends any running win animation and removes all drawn lines, animated icons and wild
        /// animations.
        /// </summary>
        public virtual void ClearLines()
        {
            m_iconMap.Clear();

            m_linesSceneObject.ClearLines();
            m_animatedIcons.ClearLines();

            if (m_expandingWild != null)
            {
                m_expandingWild.DestroyWildAnimation();
            }

            if (m_linesAnimation != null)
            {
                m_linesAnimation.End();
                m_linesAnimation = null;

                // reset visibility if any
                for (var reelIndex = 0; reelIndex < ReelsCount; reelIndex++)
                {
                    var reelObj = m_reelsSceneObjects[reelIndex];
                    for (var iconIndex = 0; iconIndex < IconsCount; iconIndex++)
                    {
                        reelObj.SetIconVisible(iconIndex, true);
                    }
                }
            }
        }

        /// <summary>
        /// m_controlsEnabled also gates swipe detection in OnSlotTouch.
        /// </summary>
        public void EnableControls(bool enable)
        {
            if (m_lineButtons != null)
            {
                foreach (var btn in m_lineButtons)
                {
                    btn.IsTouchable = enable;
                }
            }

            m_controlsEnabled = enable;
        }

        /// <summary>
        /// Anticipation items are reset and stopped before the reels start. Each reel scene object
        /// then receives the engine's reel configuration for its index, read after Start.
        /// </summary>
        public void Spin(SpinType mode)
        {
            foreach (var val in m_anticipationMap)
            {
                val.Value.ResetAnticipation();
                val.Value.Stop();
            }

            m_reelEngine.Start(mode);

            for (var i = 0; i < m_reelsSceneObjects.Length; ++i)
            {
                m_reelsSceneObjects[i].SetConfig(m_reelEngine.GetReelConfig(i));
            }
        }

        public virtual void Stop()
        {
            
        }

        public bool AnticipationStarted { get; private set; }
        /// <summary>
        /// Hands the server result to the reel scene objects, works out per-reel anticipation
        /// flags, and then stops the engine, either at once (force) or with the flags.
        /// </summary>
        public virtual void Stop(SpinResult result, bool force)
        {
            var reelsCount = m_reelEngine.GetReelsCount();
            var results = new bool[reelsCount];
            bool anticipationStarted = false;

            if (result != null)
            {
                // viewReels is indexed [row][reel], so reel i collects viewReels[j][i] for each
                // row j. For example, rows [[1,2,3,4,5],[6,7,8,9,10],[11,12,13,14,15]] give reel 1
                // the icons [2,7,12].
                var viewReels = result.viewReels;
                var icon = new int[IconsCount];
                for (var i = 0; i < ReelsCount; ++i)
                {
                    var reelObj = m_reelsSceneObjects[i];
                    for (var j = 0; j < IconsCount; j++)
                    {
                        if (viewReels.Count > j)
                        {
                            var viewReel = viewReels[j];
                            if (icon.Length > j && viewReel.Count > i)
                            {
                                icon[j] = viewReel[i];
                            }
                            else
                            {
                                Log.Debug("Possible unexpected icons count: " + icon.Length + " should be less than " + j);
                                Log.Debug("Possible unexpected rows count: " + viewReel.Count + " should be less than " + i);
                            }
                        }
                        else
                        {
                            Log.Debug("Unexpected count of ViewReels: " + viewReels.Count + " should be less than " + j);
                        }

                    }

                    reelObj.SetSpinResult(icon);
                }

                // Once one item has set anticipationStarted, later items are skipped.
                // anticipationStarted becomes true as soon as a reel index passes the item's
                // FirstAnticipationReelIndex. Example: 5 reels, first index 2 and indexes {3,4}
                // give flags [F,F,F,T,T].
                foreach (var val in m_anticipationMap)
                {
                    if (val.Value.VerifyResult(result) &&
                        !anticipationStarted)
                    {
                        for (var i = 0; i < reelsCount; ++i)
                        {
                            if (!anticipationStarted)
                            {
                                anticipationStarted = i > val.Value.FirstAnticipationReelIndex;
                            }
                            if (results.Length > i)
                            {
                                results[i] = GetAnticipationFlagValue(i, val.Value);
                            }
                            else
                            {
                                Log.Debug("Unexpected anticipation result.");
                            }
                        }
                    }
                }
            }

            // A forced stop passes no anticipation flags to the engine.
            if (force)
            {
                m_reelEngine.ForceStop();
            }
            else
            {
                m_reelEngine.Stop(anticipationStarted ? results : null);
            }
        }

        /// <summary>
        /// True only for reels after the item's first anticipation reel that are also in its
        /// AnticipationIndexes.
        /// </summary>
        protected virtual bool GetAnticipationFlagValue(int reelIndex, AnticipationItem anticipationItem)
        {
            return reelIndex > anticipationItem.FirstAnticipationReelIndex 
                && anticipationItem.AnticipationIndexes.Contains(reelIndex);
        }

        /// <summary>
        /// Converts a flat board position to reel x and row y. The square normally covers that
        /// cell's placeholder; with an expanding wild, the wild supplies the rectangle.
        /// </summary>
        protected virtual Square CreateSquare(int pos, Color color)
        {
            var x = pos % ReelsCount;
            var y = pos / ReelsCount;

            var iconObj = m_reelsSceneObjects[x].GetIconPlaceholder(y);

            if (m_expandingWild != null)
            {
                return new Square(LineSprite, m_expandingWild.CreateSquare(pos, ReelsSceneObjects), color, LineWidth);
            }

            var pos1 = iconObj.Model.Position;
            var rect = new Evtero.RectangleF(pos1.X, pos1.Y, iconObj.Model.Size.Width, iconObj.Model.Size.Height);

            return new Square(LineSprite, rect, color, LineWidth);
        }

        /// <summary>
        /// Returns null when the icon has no video. The video is placed at the cell's world
        /// position plus the icon's configured offset.
        /// </summary>
        protected IconVideo CreateIconVideo(int icon, int pos)
        {
            var videoPlayer = m_videos[icon];
            if (videoPlayer == null)
            {
                return null;
            }

            var x = pos%ReelsCount;
            var y = pos/ReelsCount;
            var worldPos = m_reelsSceneObjects[x].GetIconWorldPosition(y) + IconsOffsets[icon];

            return new IconVideo(videoPlayer, m_game, icon, x, y, worldPos);
        }

        protected SceneObject GetIconPlaceholder(int x, int y)
        {
            return m_reelsSceneObjects[x].GetIconPlaceholder(y);
        }

        #region Animation
        // return line animation with given parameters
        private AbstractIntervalAction CreateLineAnimation(WinLine line, Color color)
        {
            var colorFrom = color;
            var colorTo = colorFrom;
            colorTo.A = 0;

            var fadeIn = new InterpolateAction<Color>()
                            .WithParameters(LineFadeIn, colorFrom, colorTo, Color.LinearInterpolation);
            var fadeOut = new InterpolateAction<Color>()
                            .WithParameters(LineFadeOut, colorTo, colorFrom, Color.LinearInterpolation);

            fadeIn.ValueChange += line.SetColor;
            fadeOut.ValueChange += line.SetColor;

            var delay = new EmptyAction {Duration = LineDelay};

            return new SequenceAction(fadeOut, delay, fadeIn, delay);
        }
        #endregion Animation

        protected bool IsFreeSpins(SpinResult result)
        {
            return result.freeSpins > 0;
        }

        /// <summary>
        /// Sort key for win lines; higher values play first. Regular lines cost their win amount
        /// and bonus lines cost bonusAmount minus their lineId. Wild and scatter lines cost
        /// scatterAmount in this class, and subclasses can change the scatter cost through
        /// GetScatterAmount. The wild flag is checked first.
        /// </summary>
        private int CalcLineCost(WinLineResult line, int wildAmount, int scatterAmount, int bonusAmount)
        {
            if (line.wild)
            {
                return scatterAmount;
            }
            if (line.scatter)
            {
                return GetScatterAmount(wildAmount, scatterAmount);
            }
            if (line.bonus)
            {
                return bonusAmount - line.lineId;
            }
            return (int) line.winAmount;
        }

        /// <summary>
        /// Subclass hook; this version ignores wildAmount.
        /// </summary>
        protected virtual int GetScatterAmount(int wildAmount, int scatterAmount)
        {
            return scatterAmount;
        }

        /// <summary>
        /// Builds the whole post-spin animation into m_linesAnimation and begins it; Update then
        /// steps it. A spin without win lines only waits NoWinLinesDelay, optionally followed by a
        /// scatter action. With win lines, an all-lines phase is followed by per-line animations
        /// with videos, bonus and scatter steps, and Idle is raised at the right point.
        /// </summary>
        public void ShowWinResults(SpinResult result)
        {
            var winResults = result.winLines;
            // The Beginning handler near the end of this method reads this variable when the
            // animation starts, so it sees the value assigned after the lines are built.
            var countParalelAnimations = 0;
            //no winning lines
            if (winResults.Count == 0)
            {
                //baseAnimation have [NoWinLinesDelay] duration
                AbstractIntervalAction baseWinAnimation = new EmptyAction {Duration = NoWinLinesDelay};

                if (result.scatter)
                {
                    var scatterAnimation = new ScattterAction(StartScatter, null, null);
                    baseWinAnimation = new SequenceAction(baseWinAnimation, scatterAnimation);
                }

                // During auto or free spins Idle waits until the delay and any scatter have
                // finished; otherwise Idle is raised as soon as the animation begins.
                if (IsAutoSpin || IsFreeSpins(result))
                {
                    baseWinAnimation.Done += ToIdle;
                }
                else
                {
                    baseWinAnimation.Beginning += ToIdle;
                }

                m_linesAnimation = baseWinAnimation;
            }
            else
            {
                bool payingScatter = false;
                // Case-sensitive exact comparison; any other scatterType counts as non-paying.
                if (result.scatter && string.Compare(result.scatterType, "PAYING") == 0)
                {
                    payingScatter = true;
                }


                var viewReels = result.viewReels;


                var animations = new List<AbstractIntervalAction>(winResults.Count);
                var repeatAnimations = new List<AbstractIntervalAction>(winResults.Count);
                var winLines = new List<WinLine>(winResults.Count);
                AbstractIntervalAction lastBonus = null;
                AbstractIntervalAction lastScatter = null;


                #region Composed actions for winning lines


                //sorts order of animations in descending based on win amounts

                //find max lineId
                int maxLineId = 0;
                int maxWinAmount = 0;

                foreach (var val in winResults)
                {
                    maxLineId = Math.Max(maxLineId, val.lineId);
                    maxWinAmount = Math.Max(maxWinAmount, (int)val.winAmount);
                }

                maxLineId++;
                maxWinAmount++;

                var wildAmount = maxWinAmount + maxLineId + 1;
                var scatterAmount = maxWinAmount;

                // Checking payment game for scatter type player balance when win
                if (payingScatter)
                    scatterAmount += maxLineId;   // //we want scatter (paying) lines first and bonus lines after scatter  (in this order).

                var bonusAmount = maxWinAmount + maxLineId; // we want bonus lines then, after the regular/scatter lines

                // Comparing v2 with v1 sorts in descending cost. The list in result.winLines is
                // sorted in place.
                winResults.Sort(delegate(WinLineResult obj1, WinLineResult obj2)
                {
                    var v1 = obj1;
                    var v2 = obj2;

                    return CalcLineCost(v2, wildAmount, scatterAmount, bonusAmount) - CalcLineCost(v1, wildAmount, scatterAmount, bonusAmount);
                });

                AbstractIntervalAction lastAnimation = null;
                
                foreach (var lineResult in winResults)
                {
                    // lineId is one-based and line numbers are zero-based. Entries with lineId 0
                    // or less get squares and icons but no drawn line, no place in the all-lines
                    // phase, and the fallback colour yellow.
                    var lineNumber = lineResult.lineId - 1;

                    // no line for negative lineId
                    Line line = null;
                    if (lineNumber >= 0)
                    {
                        line = GetLine(lineNumber);
                    }

                    // get currently displayed symbols form certain vecReels
                    var iconCount = lineResult.icons.Count;
                    var squares = new Square[iconCount];
                    var icons = new List<IDrawableIcon>(iconCount);
                    var iconsIds = new List<Int32>(iconCount);
                    var resultWinLineIcons = lineResult.icons;

                    var iconSquareColor = line != null? line.Color : Color.Yellow;

                    for (var i = 0; i < iconCount; ++i)
                    {
                        // The position is decoded as reel x = pos % ReelsCount and row y = pos /
                        // ReelsCount, and the icon is read from viewReels[y][x].
                        var pos = lineResult.icons[i];
                        var x = pos % ReelsCount;
                        var y = pos / ReelsCount;
                        var icon = viewReels[y][x];
                        iconsIds.Add(icon);

                        // Adds exactly one drawable for this cell: a wild video, the icon's video
                        // or a sprite copy.
                        FillVideos(ref icons, icon, pos, lineResult, viewReels);

                        squares[i] = CreateSquare(pos, iconSquareColor);

                    }

                    // create line sequence animation with parameters calculated previously
                    var winLine = new WinLine(LineSprite, line, squares, icons.ToArray());
                    var animatedIcon = new AnimatedIcon(icons.ToArray());

                    // add line into scene object
                    m_linesSceneObject.AddWinLine(winLine);
                    m_animatedIcons.AddAnimatedIcon(animatedIcon);

                    winLines.Add(winLine);

                    // make line animation
                    var lineAnimation = CreateLineAnimation(winLine, iconSquareColor);

                    // Only lines that are actually drawn join the all-lines phase.
                    if (line != null) animations.Add(lineAnimation);

                    // Every non-bonus line gets its own entry in the per-line sequence, but only
                    // the first bonus line does; later bonus lines are still drawn in the other
                    // phases.
                    if (!lineResult.bonus || lastBonus == null)
                    {

                        var videos = new List<IconVideo>();

                        foreach (var item in icons)
                        {
                            var videoIcon = item as IconVideo;
                            if (videoIcon != null)
                            {
                                videos.Add(videoIcon);
                            }
                        }
                        AbstractIntervalAction repeatAnimation;

                        // The longest icon video on the line governs how long the line animation
                        // plays.
                        if (videos.Count > 0)
                        {
                            var longestVideoIndex = 0;
                            for (var videoIndex = 1; videoIndex < videos.Count; videoIndex++)
                            {
                                if (videos[videoIndex].Duration > videos[longestVideoIndex].Duration)
                                {
                                    longestVideoIndex = videoIndex;
                                }
                            }


                            repeatAnimation = new VideoDurationAction(videos[longestVideoIndex], lineAnimation, LineCycle);
                        }
                        else
                        {
                            // both actions SequenceAction or ParallelAction should contain at least 1 action
                            // otherwise we get an exception in action.CurrentTime 
                            repeatAnimation = new RepeatAction(lineAnimation, LineAnimationCycles);
                        }


                        // wrap action for event inform
                        var action = repeatAnimation;
                        Action fireAnimationStarted = null;

                        var line1 = lineResult;

                        // Both handlers remove themselves on first use. When the spin has a
                        // scatter, only scatter and bonus lines raise WinLineAnimationStarted and
                        // WinLineAnimationStoped; otherwise every line raises them.
                        fireAnimationStarted = () =>
                        {
                            action.Beginning -= fireAnimationStarted;
                            var haveExpandingWild = (m_expandingWild != null);

                            if (result.scatter)
                            {
                                if (line1.scatter || line1.bonus)
                                {
                                    if (WinLineAnimationStarted != null)
                                        WinLineAnimationStarted(iconsIds.ToArray(), resultWinLineIcons, viewReels, haveExpandingWild);
                                }
                            }
                            else
                            {
                                if (WinLineAnimationStarted != null)
                                    WinLineAnimationStarted(iconsIds.ToArray(), resultWinLineIcons, viewReels, haveExpandingWild);
                            }
                        };

                        action.Beginning += fireAnimationStarted;

                        Action doneAction = null;

                        doneAction = () =>
                        {
                            action.Done -= doneAction;
                            if (result.scatter)
                            {
                                if (line1.scatter || line1.bonus)
                                {
                                    if (WinLineAnimationStoped != null)
                                        WinLineAnimationStoped(iconsIds.ToArray(), resultWinLineIcons, viewReels);
                                }
                            }
                            else
                            {
                                if (WinLineAnimationStoped != null)
                                    WinLineAnimationStoped(iconsIds.ToArray(), resultWinLineIcons, viewReels);
                            }
                        };

                        action.Done += doneAction;


                        // bonus game should be added

                        if (lineResult.bonus && lastBonus == null)
                        {
                            var bonusAction = new BonusAction(StartBonusGame);
                             repeatAnimation = new RepeatAction(repeatAnimation, BonusLineAnimationCycles);
                             repeatAnimation = new SequenceAction(repeatAnimation, bonusAction);

                            lastBonus = repeatAnimation;
                            lastAnimation = lastBonus;
                        }

                        // scatter game should be added
                        if (lineResult.scatter && lastScatter == null)
                        {
                            var scatterAction = new ScattterAction(StartScatter, winLine,animatedIcon);

                            repeatAnimation = new RepeatAction(repeatAnimation, m_scatterLineAnimationCycles);
                            if (payingScatter)  //scatter_bonus slot logic for animation of winning lines only when turbo is OFF;
                                repeatAnimation = new SequenceAction(scatterAction, repeatAnimation);
                            else
                                repeatAnimation = new SequenceAction(repeatAnimation, scatterAction);

                            lastScatter = repeatAnimation;
                            lastAnimation = lastScatter;
                        }

                        // hide icon, disable touch and setup video
                        repeatAnimation.Beginning += delegate
                        {
                            foreach (var item in icons)
                            {
                                m_reelsSceneObjects[item.X].SetIconVisible(item.Y, false);
                            }
                            animatedIcon.StartVideo();
                        };
                        // restore hidden icon, enable touch and stop video
                        repeatAnimation.Done += delegate
                        {
                            foreach (var item in icons)
                            {
                                m_reelsSceneObjects[item.X].SetIconVisible(item.Y, true);
                            }
                            animatedIcon.StopVideo();
                        };

                        repeatAnimation.Beginning += delegate
                        {
                            animatedIcon.IsVisible = true;
                            winLine.IsVisible = true;
                        };
                        repeatAnimation.Done += delegate
                        {
                            animatedIcon.IsVisible = false;
                            winLine.IsVisible = false;
                        };

                        repeatAnimations.Add(repeatAnimation);
                        repeatAnimations.Add(new EmptyAction());
                    }
                }

                // sequence animation containing all of the above
                var winLinesSequence = new SequenceAction(repeatAnimations);

                // turning off all particles colors
                winLinesSequence.Beginning += delegate
                {
                    foreach (var item in winLines)
                    {
                        item.SetDrawMode(WinLine.DrawMode.All);
                    }
                };

                // repeat number of animations/cycles
                var parallelLinesAnimation = default(AbstractIntervalAction);

                // Runs only if at least one line is drawn. It repeats AllLinesAnimationsCycles
                // times: 4 * 580 = 2320 ms, or 2 * 580 = 1160 ms in auto-spin.
                if (animations.Count > 0)
                {
                    parallelLinesAnimation = new RepeatAction(new ParallelAction(animations), AllLinesAnimationsCycles);

                    parallelLinesAnimation.Beginning += delegate
                    {
                        if (LinesCycleAnimationStarted != null)
                        {
                            LinesCycleAnimationStarted();
                        }

                        foreach (var item in winLines)
                        {
                            item.SetDrawMode(WinLine.DrawMode.Line);
                            item.IsVisible = true;
                        }
                    };

                    parallelLinesAnimation.Done += delegate
                    {
                        foreach (var item in winLines)
                        {
                            item.IsVisible = false;
                        }
                    };
                }
                #endregion Composed actions for winning lines

                // scatter 

                if (result.scatter && lastScatter == null)
                {
                    var scatterAction = new ScattterAction(StartScatter, null, null);

                    if (parallelLinesAnimation !=null)
                        parallelLinesAnimation = new SequenceAction(parallelLinesAnimation, scatterAction);
                    else
                        parallelLinesAnimation = scatterAction;

                    lastScatter = parallelLinesAnimation;
                }
                var additionalVideoAction = GetAdditionalVideoAction(result);

                AbstractIntervalAction additionalWildDelay = new EmptyAction();

                var wildOrdinaryVideoAction = GetWildOrdinaryVideoAction(result);

                // Chain order: additional video, an empty step, the all-lines phase in parallel
                // with the wild-ordinary video, the wild delay, the per-line sequence, an empty
                // step. The whole chain is wrapped in a RepeatAction.
                if (parallelLinesAnimation != null)
                {
                    // The expanding wild sizes its delay from the all-lines phase duration.
                    additionalWildDelay = SetDelay(parallelLinesAnimation.Duration);

                    m_linesAnimation = new RepeatAction(new SequenceAction(additionalVideoAction, new EmptyAction(),
                        new ParallelAction(parallelLinesAnimation, wildOrdinaryVideoAction),additionalWildDelay, winLinesSequence, new EmptyAction()));
                }
                else
                {
                    m_linesAnimation = new RepeatAction(winLinesSequence);
                }

                // When a bonus or scatter chain exists, Idle waits for it to finish.
                if (lastAnimation != null)
                {
                    lastAnimation.Done += ToIdle;
                }
                else
                {
                    // In auto or free spins, Idle waits for whichever runs: the expanding wild,
                    // then the wild-ordinary video, otherwise the line phase. The whole animation
                    // is ended first, and each subscription fires once.
                    if (IsAutoSpin || IsFreeSpins(result))
                    {
                        if (m_expandingWild != null && additionalWildDelay.Duration > 0)
                        {
                            // wild animation > then line animation  + additional delegate delay
                            Utils.SubscribeFireOnceEvent(
                                a => m_expandingWild.Done += a,
                                a => m_expandingWild.Done -= a,
                                () =>
                                {
                                    m_linesAnimation.End();
                                    ToIdle();
                                });
                        }
                        else if (wildOrdinaryVideoAction.Duration > 0)
                        {
                            // wildOrdinary action > then line animation  + additional delegate delay
                            Utils.SubscribeFireOnceEvent(
                                a => wildOrdinaryVideoAction.Done += a,
                                a => wildOrdinaryVideoAction.Done -= a,
                                () =>
                                {
                                    m_linesAnimation.End();
                                    ToIdle();
                                });
                        }
                        else
                        {
                            // line animation + additional delegate delay
                            Utils.SubscribeFireOnceEvent(
                                a => (parallelLinesAnimation ?? winLinesSequence).Done += a,
                                a => (parallelLinesAnimation ?? winLinesSequence).Done -= a,
                                () =>
                                {
                                    m_linesAnimation.End();
                                    ToIdle();
                                });
                        }
                    }
                    else
                    {
                        // In manual play, Idle is raised as soon as the line phase begins.
                        if (parallelLinesAnimation != null)
                            parallelLinesAnimation.Beginning += ToIdle;
                        else
                            winLinesSequence.Beginning += ToIdle;
                    }
                }

                countParalelAnimations = animations.Count;
            }
            
            // Raised only when at least one drawn line took part in the all-lines phase; the
            // no-win path leaves the count at 0.
            m_linesAnimation.Beginning += delegate
            {
                if (countParalelAnimations > 0)
                {
                    LinesAnimationStarted();
                }
            };

            // The action for BeforeLinesAnimation subscribers runs before the whole animation. The
            // Beginning handler above stays on the inner action.
            if (BeforeLinesAnimation != null)
            {
                m_linesAnimation = new SequenceAction(
                    new BeforeLinesAnimationAction(BeforeLinesAnimation),
                    m_linesAnimation);
            }
            m_linesAnimation.Begin();
        }

        protected void ToIdle()
        {
            if (Idle != null)
            {
                Idle();
            }
        }

        /// <summary>
        /// Subclass hook; the base version adds an empty step before the lines.
        /// </summary>
        protected virtual AbstractIntervalAction GetAdditionalVideoAction(SpinResult result)
        {
            return new EmptyAction();
        }

        /// <summary>
        /// Subclass hook; runs in parallel with the all-lines phase.
        /// </summary>
        protected virtual AbstractIntervalAction GetWildOrdinaryVideoAction(SpinResult result)
        {
            return new EmptyAction();
        }


        /// <summary>
        /// With an expanding wild, the wild computes a delay from the all-lines duration; otherwise
        /// an empty action is returned.
        /// </summary>
        protected virtual AbstractIntervalAction SetDelay(float duration)
        {
            var endWildDelay = new EmptyAction();
            if (m_expandingWild != null)
            {
                endWildDelay = m_expandingWild.GetDelay(ReelsSceneObjects, duration);
            }
            return endWildDelay;
        }

        /// <summary>
        /// With an expanding wild, reel column x is scanned from the top. The first row holding
        /// WILD_ICON supplies a wild video for this cell, whatever icon the cell has: column
        /// [5,2,7] gives row 1. Otherwise the icon's video is used, or a sprite copy when it has
        /// none.
        /// </summary>
        protected virtual void FillVideos(ref List<IDrawableIcon> videos, int icon, int pos, WinLineResult resultWinLine, List<List<int>> viewReels)
        {
            var x = pos%ReelsCount;

            if (m_expandingWild != null)
            {
                var i = -1;
                foreach (var line in viewReels)
                {
                    var ic = line[x];
                    i++;
                    if (ic == WILD_ICON)
                    {
                        var wildVideo = m_expandingWild.CreateWildIconVideo(pos, i);
                        videos.Add(wildVideo);
                        return;
                    }
                }
            }

            var iconVideo = CreateIconVideo(icon, pos);
            if (iconVideo != null)
            {
                videos.Add(iconVideo);

            }
            else
            {
                videos.Add(CreateSpriteIcon(icon, pos));
            }
        }

        /// <summary>
        /// The sprite uses the icon the reel currently displays in row y, while the offset comes
        /// from the icon argument.
        /// </summary>
        protected IDrawableIcon CreateSpriteIcon(int icon, int pos)
        {
            var x = pos%ReelsCount;
            var y = pos/ReelsCount;
            var reel = m_reelsSceneObjects[x];
            var worldPos = reel.GetIconWorldPosition(y) + IconsOffsets[icon];
            return new SpriteIcon(m_icons, reel.DisplayedIcons[y], worldPos, x, y);
        }

        /// <summary>
        /// Null activators and activators without an action are ignored. Each added activator
        /// removes itself from the list when its action's Done fires, and Dispose stops any that
        /// remain.
        /// </summary>
        protected void AddActivator(ActionActivator actvtr, bool autostart = false)
        {
            if (m_activators == null)
            {
                m_activators = new List<ActionActivator>();
            }
            if (actvtr != null && actvtr.Action != null)
            {
                Action done = null;
                done = () =>
                {
                    actvtr.Action.Done -= done;
                    RemoveActivator(actvtr);
                };

                actvtr.Action.Done += done;

                m_activators.Add(actvtr);

                if (autostart)
                {
                    actvtr.Start();
                }
            }
        }

        protected void RemoveActivator(ActionActivator actvtr)
        {
            if (m_activators != null && actvtr != null)
            {
                m_activators.Remove(actvtr);
            }
        }

        #endregion Methods

        #region Event Handlers

        /// <summary>
        /// Needs the reel engine created by Init(StartGameResponse, int). Reels advance in seconds
        /// and the lines animation in milliseconds, matching the millisecond durations above. A
        /// finished animation is dropped, and ActivateLinesAction(false) pauses it without dropping
        /// it.
        /// </summary>
        public void Update(GameTime time)
        {
            var totalSeconds = (float)time.ElapsedTime.TotalSeconds;
            m_reelEngine.Update(totalSeconds);

            for (var i = 0; i < ReelsCount; i++)
            {
                var reelObj = m_reelsSceneObjects[i];
                var reel = m_reelEngine.GetReel(i);
                reelObj.Offset = reel.GetOffset();
            }

            if (m_linesAnimation != null && m_linesActionActive)
            {
                m_linesAnimation.Step((float)time.ElapsedTime.TotalMilliseconds);
                if (m_linesAnimation.IsDone)
                {
                    m_linesAnimation = null;
                }
            }
        }

        /// <summary>
        /// The arrow and text side follow whether the button lies left of the slot area's centre.
        /// -1 produces the max-level text. The tooltip stays for 2000 ms, fades out over 500 ms,
        /// and is then removed and disposed. A tooltip activator that is still running is ended
        /// first.
        /// </summary>
        public void ShowLineTooltip(int lineIndex, int levelNeededToUnlock)
        {
            var btn = m_lineButtons[lineIndex];

            var leftSide = btn.Model.WorldPosition.X < m_slotArea.X + m_slotArea.Width / 2;
            var arrowImagePath = leftSide ? "slot/leftarrow.spr" : "slot/rightarrow.spr";
            var textAlignment = leftSide ? HAlignment.Left : HAlignment.Right;
            var text = levelNeededToUnlock == -1 ? "Unlocks at max level" : "Unlocks at level " + levelNeededToUnlock;
            var tooltip = Tooltip.ShowTooltip(m_scene.Game, m_contentManager, btn, arrowImagePath, "TodaySHOP-Bold_1.fnt", text,
                btn.Model.Size, textAlignment, leftSide);

            var action = new InterpolateAction<Color>().WithParameters(500, new Color(255, 255, 255),
                new Color(255, 255, 255, 0), Color.LinearInterpolation);

            action.ValueChange += delegate(Color v)
            {
                tooltip.Model.Color = v;
            };

            var startDelay = new EmptyAction();
            startDelay.Duration = 2000;

            var seqAction = new SequenceAction(startDelay, action);
            if (m_tooltipActivator != null)
            {
                m_tooltipActivator.End();
            }

            m_tooltipActivator = new ActionActivator(Scene.Game, seqAction);
            m_tooltipActivator.Start();

            seqAction.Done += delegate
            {
                btn.RemoveChild(tooltip, ComponentRemoveMode.Dispose);
                m_tooltipActivator = null;
            };
        }
        #endregion Event Handlers

        #region Initialization Helpers

        private void LoadConfig(JObject config)
        {
            var lineWidthToken = config["lineWidth"];
            if (lineWidthToken != null)
            {
                LineWidth = (float)lineWidthToken;
            }
        }

        /// <summary>
        /// Reads entries shaped like {"id": n, "offset": [x, y]}. Ids outside IconsOffsets and
        /// offsets without exactly two values are skipped. Must run after CreateIcons allocates
        /// IconsOffsets.
        /// </summary>
        private void LoadIconsConfig(JObject config)
        {
            var offsets = config["offsets"] as JArray;
            if (offsets != null)
            {
                foreach (JObject obj in offsets)
                {
                    var id = (int) obj["id"];
                    var offset = obj["offset"] as JArray;
                    if (offset != null && offset.Count == 2)
                    {
                        if ((id >= 0) && (id < IconsOffsets.Length))
                        {
                            IconsOffsets[id].X = (float)offset[0];
                            IconsOffsets[id].Y = (float)offset[1];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spans from placeholder "slot11" to the last row of the last reel. With 3 rows and 5
        /// reels that is "slot35". Positions (100,50) and (500,350) with 100x100 icons give the
        /// rectangle (100, 50, 500, 400).
        /// </summary>
        private void CalcSlotsArea()
        {
            var iconPlaceholder = m_scene.FindById<SceneObject>((FastString)string.Format(IconPlaceholderPattern, 1, 1));
            var iconPlaceholder2 =
                m_scene.FindById<SceneObject>((FastString)string.Format(IconPlaceholderPattern, IconsCount, ReelsCount));
            var pos1 = iconPlaceholder.Model.Position;
            var pos2 = iconPlaceholder2.Model.Position;
            var iconSize = iconPlaceholder.Model.Size;
            m_slotArea = new Evtero.Rectangle((int)pos1.X, (int)pos1.Y, (int)(pos2.X - pos1.X) + iconSize.Width, (int)(pos2.Y - pos1.Y) + iconSize.Height);
            m_slotSceneObject.TouchableArea = m_slotArea;
            m_slotSceneObject.IsTouchable = true;
        }

        /// <summary>
        /// Wires every engine reel to the handlers below. For each reel it builds a ReelSceneObject
        /// covering that reel's placeholders, makes it a touch button, shows the start response's
        /// icons and injects them into the engine reel.
        /// </summary>
        private void CreateReels(StartGameResponse config, int subGameId)
        {
            // create reel engine with passed configuration
            var engineConfig = ReelsEngineConfigManager.GetConfig(m_game, subGameId);
            m_reelEngine = new NewReelsEngine.ReelsEngine(engineConfig);
            m_reelEngine.Stopped += OnSlotStopped;
            for (var i = 0; i < ReelsCount; ++i)
            {
                var reel = m_reelEngine.GetReel(i);

                reel.EnterState += OnReelEnterState;
                reel.Bounce += OnReelStartBounce;
                reel.InjectIcons += OnReelInjectIcons;
                reel.ResetInjection += OnReelResetInjection;
            }

            // retrieve scene objects
            m_reelsSceneObjects = new ReelSceneObject[ReelsCount];
            for (var i = 0; i < ReelsCount; ++i)
            {
                // retrieve icon holders for this reel
                var placeholders = new SceneObject[IconsCount];
                for (var j = 0; j < IconsCount; j++)
                {
                    placeholders[j] =
                        m_scene.FindById<SceneObject>(
                            (FastString)string.Format(IconPlaceholderPattern, j + 1, i + 1));
                }

                // create reel scene object - plugin class that manages icons
                var reelObj = new ReelSceneObject(Scene.Game, m_scene.ContentManager, placeholders, m_icons, m_iconsMapping, m_iconsOffsets, engineConfig.staticConfig.reels[i]);
                var pos1 = placeholders[0].Model.Position;
                var pos2 = placeholders[IconsCount - 1].Model.Position;
                // Positions are truncated to whole pixels before the reel object is placed and
                // sized.
                pos1.X = (int)pos1.X;
                pos1.Y = (int)pos1.Y;
                pos2.X = (int)pos2.X;
                pos2.Y = (int)pos2.Y;
                var size = placeholders[0].Model.Size;
                reelObj.Model.Position = new Vector2D(pos1);
                // Height runs from the top of the first row to the bottom of the last: rows at y
                // 50, 150 and 250 with height 100 give 250 + 100 - 50 = 300.
                reelObj.Model.Size = new Size(size.Width, (int) (pos2.Y + size.Height - pos1.Y));
                reelObj.DrawOrder = placeholders[0].DrawOrder;
                placeholders[0].SceneParent.AddChild(reelObj);

                var reelIndex = i;
                Utils.BuildButton(reelObj, () => OnReelTouched(reelIndex));
                m_reelsSceneObjects[i] = reelObj;

                // create view reel based on configuration
                var viewReel = new int[IconsCount]; // reel current view [IconsCount symbols]
                for (var j = 0; j < viewReel.Length; j++)
                {
                    // reelsToSpin is indexed [row][reel], like viewReels.
                    var viewReels = config.reelsToSpin[j];
                    viewReel[j] = viewReels[i];
                }

                // set up reel scene object
                var reelLogicObject = m_reelEngine.GetReel(i);
                reelObj.Offset = reelLogicObject.GetOffset();
                reelObj.SetSpinResult(viewReel);

                // The engine reel receives the icon index at the scene reel's current offset, for
                // IconsCount rows.
                reelLogicObject.Inject(reelObj.GetIconIndex(reelObj.Offset), IconsCount);
            }
        }

        private void OnSlotStopped()
        {
            SlotStopped();
        }

        private void OnReelInjectIcons(int reelIndex, int offset)
        {
            m_reelsSceneObjects[reelIndex].InjectIcons(offset);
        }

        private void OnReelResetInjection(int reelIndex, int offset)
        {
            m_reelsSceneObjects[reelIndex].ResetInjection(offset);
        }

        /// <summary>
        /// Only the Anticipating and Stopped states are forwarded; other states are ignored.
        /// </summary>
        private void OnReelEnterState(int reelIndex, Reel.State state)
        {
            switch (state)
            {
                case Reel.State.Anticipating:
                    OnReelStartAnticipating(reelIndex);
                    break;
                case Reel.State.Stopped:
                    OnReelStopped(reelIndex);
                    break;
            }
        }

        private void OnReelStartBounce(int reelIndex)
        {
            if (ReelStartBounce != null)
            {
                ReelStartBounce(reelIndex);
            }
        }

        /// <summary>
        /// Order: play anticipation effects for this reel, stop every anticipation item for it,
        /// then raise ReelStopped.
        /// </summary>
        private void OnReelStopped(int reelIndex)
        {
            UpdateAnticipationReel(reelIndex);

            if (m_anticipationMap != null)
            {
                foreach (var val in m_anticipationMap)
                {
                    val.Value.Stop(reelIndex, false);
                }
            }

            if (ReelStopped != null)
            {
                ReelStopped(reelIndex);
            }
        }

        private void OnReelStartAnticipating(int reelIndex)
        {
            if (ReelStartAnticipating != null)
            {
                ReelStartAnticipating(reelIndex);
            }
        }

        private void OnReelTouched(int reelIndex)
        {
            if (ReelTouched != null)
            {
                ReelTouched(reelIndex);
            }
        }

        /// <summary>
        /// m_iconsMapping is the same array instance every ReelSceneObject received in CreateReels,
        /// so they see the substitution. ResetIconsMapping restores the identity map.
        /// </summary>
        public void SubstituteReelsIcon(int prevIcon, int icon)
        {
            m_iconsMapping[prevIcon] = icon;
        }

        public void ResetIconsMapping()
        {
            for (int i = 0; i < m_iconsMapping.Length; ++i)
            {
                m_iconsMapping[i] = i;
            }
        }

        /// <summary>
        /// Every per-icon array is sized by the paytable, so an icon index is a paytable index.
        /// Sprites start without frames; LoadIcons attaches them. Offsets start at zero until
        /// icons.json is applied.
        /// </summary>
        private void CreateIcons(StartGameResponse config)
        {
            var paytable = config.payTable;

            m_icons = new Sprite[paytable.Count];

            m_iconsMapping = new int[paytable.Count];

            m_iconsTypes = new int[paytable.Count];

            IconsOffsets = new Vector2D[paytable.Count];

            m_videos = new VideoPlayer[paytable.Count];

            ResetIconsMapping();

            for (var j = 0; j < paytable.Count; j++)
            {
                var sprite = new Sprite();
                m_icons[j] = sprite;
                var item = paytable[j];
                m_iconsTypes[j] = item.id;
            }

            var iconsConfig = m_contentManager.Load<JObject>("slot/icons.json");
            if (iconsConfig != null)
            {
                LoadIconsConfig(iconsConfig);
            }
        }

        /// <summary>
        /// Returns null before CreateIcons or when iconId is at or past the end of the array.
        /// forciblyLoad loads every icon whose frames are missing, not only the one requested.
        /// </summary>
        public Sprite GetIcon(int iconId, bool forciblyLoad = false)
        {
            if ((m_icons != null) && (iconId < m_icons.Length))
            {
                var icon = m_icons[iconId];
                if (forciblyLoad && icon.SpriteFrameSheet == null)
                {
                    LoadIcons();
                }
                return icon;
            }
            return null;
        }

        /// <summary>
        /// The file name is the paytable id plus one, in two digits: id 4 loads "slot/_i_05.spr".
        /// </summary>
        private void LoadIcons()
        {
            if (m_icons != null)
            {
                for (var i = 0; i < m_icons.Length; i++)
                {
                    var icon = m_icons[i];
                    if (icon.SpriteFrameSheet == null)
                    {
                        var iconType = m_iconsTypes[i];
                        icon.SpriteFrameSheet =
                            m_scene.ContentManager.Load<SpriteFrameSheet>(string.Format("slot/_i_{0:D2}.spr", iconType + 1));
                    }
                }
            }
        }

        public Vector2D GetIconOffset(int iconId)
        {
            return IconsOffsets[iconId];
        }

        /// <summary>
        /// Subclass hook naming the scene object just below which lines are drawn.
        /// </summary>
        protected virtual string GetLinesPlaceholderName()
        {
            return "bg.sprite";
        }

        protected virtual string GetCalculatedLinesFileName()
        {
            return Configuration.GetValue(ConfigurationSectionType.MachineMap, "linesCalculatedConfigFileName") ?? "slot/calculated_lines.json";
        }

        protected virtual string GetLinesConfigFileName()
        {
            return Configuration.GetValue(ConfigurationSectionType.MachineMap, "linesConfigFileName") ?? "slot/lines_config.json";
        }

        /// <summary>
        /// While false, Update stops stepping the lines animation but keeps it.
        /// </summary>
        public void ActivateLinesAction(bool active)
        {
            m_linesActionActive = active;
        }

        #endregion Initialization Helpers

        #region Lines Buttons

        /// <summary>
        /// At most 40 buttons are kept. Every "linebtn{n}.button" up to linesCount must exist in
        /// the scene, because the loops use them without a null check. The extra "linebtn1left"
        /// button reports index 0 but is not stored.
        /// </summary>
        private void InitLinesButtons(int linesCount)
        {
            Button btn;
            //creating lines buttons in place of already created plaseholders
            if (m_showLineButtons && linesCount <= 40)
            {
                m_lineButtons = new Button[linesCount];
                m_lineButtonLocks = new SceneObject[linesCount];
                // single line button
                btn = m_scene.FindById<Button>((FastString)"linebtn1left.button");
                if (btn != null)
                {
                    btn.Up += delegate { LineButtonPressed(0); };
                    btn.StateChanged += LineButtonStateChanged;
                }

                for (var i = 0; i < linesCount; i++)
                {
                    var bke = m_scene.FindById<Button>((FastString)string.Format("linebtn{0}.button", i+1));
                    var tmp = i;
                    bke.Up += delegate { LineButtonPressed(tmp); };
                    bke.StateChanged += LineButtonStateChanged;
                    m_lineButtons[i] = bke;
                }
            }
            else
            {
                var firstbtn = m_scene.FindById<Button>((FastString)"linebtn1left.button");
                if (firstbtn != null)
                {
                    firstbtn.Visible = firstbtn.Active = false;
                }

                for (var i = 0; i < linesCount; i++)
                {
                    var bke = m_scene.FindById<Button>((FastString)string.Format("linebtn{0}.button", i + 1));
                    bke.Visible = bke.Active = false;
                }

                // Hides the decorations named after the line count, for example "25lines.left" and
                // "25lines.right".
                var objScene = m_scene.FindById<SceneObject>((FastString)(linesCount + "lines.left"));

                if (objScene != null)
                {
                    objScene.Visible = false;
                }
                objScene = m_scene.FindById<SceneObject>((FastString)(linesCount + "lines.right"));
                if (objScene != null)
                {
                    objScene.Visible = false;
                }
            }
        }

        /// <summary>
        /// A button that is not in m_lineButtons is treated as index 0. A released button at or
        /// above m_linesCount is forced back down: with m_linesCount 3, button 4 stays down.
        /// </summary>
        void LineButtonStateChanged(AbstractButton button, bool state)
        {
            int index = 0;
            for (int i = 0; i < m_lineButtons.Length; i++)
            {
                if (m_lineButtons[i] == button)
                {
                    index = i;
                    break;
                }
            }

            if (!state && index >= m_linesCount)
            {
                button.Down = true;
            }
        }

        #endregion Lines Buttons

        #region Video files
        /// <summary>
        /// Icon 0 opens "slot/video_01.bik". LoadVideos treats a null stream as no video for that
        /// icon.
        /// </summary>
        private Stream GetIconVideoStream(int icon)
        {
            return m_contentManager.OpenStream(string.Format("slot/video_{0:D2}.bik", icon + 1));
        }

        // loads video files onto memory
        private void LoadVideos()
        {
            if (m_videos != null)
            {
                var game = m_scene.Game;
                for (var vi = 0; vi < m_videos.Length; vi++)
                {
                    if (m_videos[vi] == null)
                    {
                        var stream = GetIconVideoStream(vi);
                        if (stream != null)
                        {
                            var vp = new VideoPlayer(m_game.Platform, m_game);
                            vp.VideoDecoder = game.Platform.ContentProviderFactory.GetVideoDecoder(stream);
                            m_videos[vi] = vp;
                        }
                    }
                    else if (m_videos[vi].VideoDecoder == null)
                    {
                        var stream = GetIconVideoStream(vi);
                        m_videos[vi].VideoDecoder = game.Platform.ContentProviderFactory.GetVideoDecoder(stream);
                    }
                }

                // preload each and every videos
                var typeName = GetType().FullName;
                var debugName = "Slot.LoadVideos()";

                Log.Debug(string.Format("Lock debug: type = {0}. Method name = {1}. Entering SynchronizationContext.Send(), going to UI thread. Current thread ID = {2}",
                    typeName, debugName, Environment.CurrentManagedThreadId));

                ContextMarshaller.MarshalAsync(m_game, () =>
                          {
                              Log.Debug(string.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Send() started. Current thread ID = {2}",
                    typeName, debugName, Environment.CurrentManagedThreadId));

                              foreach (var video in m_videos)
                              {
                                  if (video != null)
                                  {
                                      video.PresentFrame(0);
                                  }
                              }

                              Log.Debug(string.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Send() finished. Current thread ID = {2}",
                    typeName, debugName, Environment.CurrentManagedThreadId));

                          });

                Log.Debug(string.Format("Lock debug: type = {0}. Method name = {1}. Exited SynchronizationContext.Send(). Current thread ID = {2}",
                    typeName, debugName, Environment.CurrentManagedThreadId));



            }
        }
        #endregion Video files

        /// <summary>
        /// A TouchEvent records its touch time as the swipe id. A MoveEvent for the same touch,
        /// while controls are enabled, compares squared distances: a quarter of the squared
        /// threshold equals half the linear threshold, so a threshold of 40 triggers past 20
        /// pixels. The id is then reset to -1, so each drag raises SwipeSpin once. Exact type
        /// comparison ignores subclasses of these events.
        /// </summary>
        private void OnSlotTouch(AbstractTouchEvent e)
        {
            if (e.GetType() == typeof(TouchEvent))
            {
                m_swipeTouchId = e.Touch.Time;
            }
            else if (e.GetType() == typeof(MoveEvent))
            {
                if (m_controlsEnabled && m_swipeTouchId == e.Touch.Time)
                {
                    var move = e as MoveEvent;
                    var deltaTouchLocation = Vector2D.DistanceSquared(new Vector2D(move.Touch.Location.X, move.Touch.Location.Y),
                                                                  new Vector2D(move.MoveTouch.Location.X, move.MoveTouch.Location.Y));

                    var reel = m_reelsSceneObjects.First();
                    if (deltaTouchLocation > reel.ThresholdSquared*0.25f)
                    {
                        m_swipeTouchId = -1;
                        SwipeSpin();
                    }
                }
            }

        }


        /// <summary>
        /// Returns the keys of the anticipation map, which are the configured anticipation entries;
        /// returns null after Dispose.
        /// </summary>
        public IEnumerable<Int32> GetAnicipationIcons()
        {
            if (m_anticipationMap == null)
            {
                return null;
            }
            return m_anticipationMap.Keys;
        }


        /// <summary>
        /// For example, icon 9 on reel 3 gives "anticipationSound_9_3".
        /// </summary>
        public static String GetAnicipationSound(Int32 icon, Int32 reelIndex)
        {
            return "anticipationSound_" + icon + "_" + reelIndex;
        }


        /// <summary>
        /// Of the items whose IsAnticipation is true and whose key the reel currently displays, the
        /// last one in enumeration order decides the sound; returns null if none match.
        /// </summary>
        public virtual String GetAnticipationSound(Int32 reelIndex)
        {
            String sound = null;

            foreach (var val in m_anticipationMap)
            {
                if (val.Value.IsAnticipation)
                {
                    var checkSound = ReelsSceneObjects[reelIndex].DisplayedIcons.Contains(val.Key)
                        ? GetAnicipationSound(val.Key, reelIndex)
                        : null;

                    if (checkSound != null)
                    {
                        sound = checkSound;
                    }
                }
            }
            return sound;
        }


        protected virtual void UpdateAnticipationReel(int reelIndex)
        {
            foreach (var val in m_anticipationMap)
            {
                val.Value.Play(reelIndex, ReelsSceneObjects[reelIndex], 1);
            }
        }

        /// <summary>
        /// Plays the anticipation effects on every reel again, as each reel stop does.
        /// </summary>
        public virtual void ResumeFromMiniGame()
        {
            for (int i = 0; i < ReelsCount; ++i)
            {
                UpdateAnticipationReel(i);
            }
        }

        public void StopReelVideos()
        {
        }

        public bool IsSpinStopFeatureEnabled()
        {
            return m_reelEngine.IsSpinStopFeatureEnabled();
        }
        public bool CanStop()
        {
            return m_reelEngine.CanStop();
        }

        public bool NeedStop()
        {
            return m_reelEngine.NeedStop();
        }

        public void DestroyExpandingWild()
        {
            if (m_expandingWild != null)
            {
                m_expandingWild.DestroyWildAnimation();
            }
        }

        #region Fields

        public PluginConfiguration Configuration { get; private set; }

        /// <summary>
        /// CreateIcons replaces this array; each reel keeps the instance it received in
        /// CreateReels, which LoadIconsConfig then fills.
        /// </summary>
        public Vector2D[] IconsOffsets
        {
            get { return m_iconsOffsets; }
            set { m_iconsOffsets = value; }
        }

        /// <summary>
        /// Returns the sounds of the first item whose IsAnticipation is true, or null when there
        /// are no items or none is active.
        /// </summary>
        public List<string> AnticipationSounds
        {
            get
            {
                if (m_anticipationMap.Count == 0)
                {
                    return null;
                }

                foreach (var item in m_anticipationMap)
                {
                    if (item.Value.IsAnticipation)
                    {
                        return item.Value.AnticipationSounds;
                    }
                }
                return null;
            }
        }

        public bool IsAnticipation
        {
            get { return isAnticipation; }
        }

        private bool IsAutoSpin;
        private uint AllLinesAnimationsCycles = 4;

        // winning lines drawing linesCache
        private readonly Dictionary<int, Line> m_linesCache = new Dictionary<int, Line>(15);

        private float m_lineWidth = 6.0f;

        // is line animation active?
        private bool m_linesActionActive = true;

        // are controls enabled?
        private bool m_controlsEnabled = true;

        #region Anticipation

        /// <summary>
        /// Replaced in Init by InitAnticipator; Dispose disposes the items and sets this to null.
        /// </summary>
        protected Dictionary<Int32, AnticipationItem> m_anticipationMap = new Dictionary<Int32, AnticipationItem>();
        #endregion Anticipation

        /// <summary>
        /// Cleared on every ClearLines.
        /// </summary>
        protected SortedDictionary<Int32, Int32> m_iconMap = new SortedDictionary<Int32, Int32>();

        // game controller
        protected SlotsGame m_game;

        // composed scene structure
        private SceneObject m_scene;

        // base slot view
        private SlotSceneObject m_slotSceneObject;

        // lines view
        private LinesSceneObject m_linesSceneObject;

        // video/animated icons view
        private AnimatedIconSceneObject m_animatedIcons;

        // reel objects
        protected ReelSceneObject[] m_reelsSceneObjects;

        private Effect m_videoConversionEffect;

        /// <summary>
        /// The initial instance is only used to call Create in Init, whose result replaces it.
        /// </summary>
        private ExpandingWild m_expandingWild = new ExpandingWild();

        // lines to be bet
        private Button[] m_lineButtons;
        // locked lines having no enough linebet
        private SceneObject[] m_lineButtonLocks;

        // regular icons
        protected Sprite[] m_icons;
        /// <summary>
        /// Identity map from displayed icon to drawn icon until SubstituteReelsIcon changes an
        /// entry.
        /// </summary>
        private int[] m_iconsMapping;
        /// <summary>
        /// Paytable ids by icon index; LoadIcons builds sprite file names from them.
        /// </summary>
        private int[] m_iconsTypes;
        private Vector2D[] m_iconsOffsets;

        // video icons
        protected VideoPlayer[] m_videos;

        private UInt32 m_scatterLineAnimationCycles;

        // line sprite
        private Sprite m_lineSprite;

        // number of played lines
        private int m_linesCount;

        // true if we need to show line buttons
        private bool m_showLineButtons;

        // m_slotArea used for place tooltips on the field
        private Rectangle m_slotArea;

        // Content Managerss for this pluggin
        private IContentManager m_contentManager;

        // Reel's Anicipation flag
        private List<Int32> m_configAnticipationIndexes;

        #region sound

        private bool isAnticipation;

        #endregion // sound

        /// <summary>
        /// Created in CreateReels; Spin, Stop, Update and the stop queries all need it.
        /// </summary>
        protected NewReelsEngine.ReelsEngine m_reelEngine;

        /// <summary>
        /// The running win animation. Update steps it and clears it when it is done; ClearLines
        /// ends it.
        /// </summary>
        private AbstractIntervalAction m_linesAnimation;

        // Action activator used on text tooltips over lines buttons
        private ActionActivator m_tooltipActivator;

        /// <summary>
        /// -1 means no touch is being tracked for a swipe.
        /// </summary>
        private long m_swipeTouchId = -1L;

        // activator for others actions
        private List<ActionActivator> m_activators;

        private SceneObject m_FreeSpinsBg;

        // Game subtype id
        private int _gameSubTypeId;

        // Indicates if gfx resource is initialized. We need one-off init for this resource.
        private bool _gfxLoaded = false;
        #endregion
    }

    #endregion class Slot
}
