/*
 * After a winning spin outside free spins, finds square blocks of one special icon (ids 13–17) in
 * the view grid that touch a win line. It builds one animation object per block under the
 * "stack_anim_pos" node. Those objects get "play" or "stop" when the reel engine animates entities
 * whose drawable index lies outside 0..999. Run fills _bigIconsData and _animatedObjects, the
 * animation handlers look both up by the same index, and OnSpin disposes the objects when the next
 * request begins. Load must run before Initialize, which uses the game scene and reels game that
 * Load stores.
 */
using System;
using System.Collections.Generic;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.States;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot67
{
    /// <summary>
    /// One block of a special icon, where Size is its side length. FindBigIcons stores the block's
    /// row in Reel and its column in Line. IsAnimated marks a block whose object was sent "play"
    /// and not yet "stop".
    /// </summary>
    class BigIconData
    {
        public int Id;
        public int Size;
        public int Reel;
        public int Line;
        public bool IsAnimated;
    }
    class Slot67BigIconAnimationComponent : EnvironmentComponent, IRunnerComponent
    {
        protected SceneBuilder _sceneBuilder;
        protected IReelsConfig _reelConfig;
        protected SceneObject _iconRendererObject;
        protected IContentManager _contentManager;
        protected GraphicsSlotGame<BaseReelsGame> _gameScene;
        protected ResponseWrapper _responseWrapper;
        protected BaseReelsGame _reelsGame;
        protected SceneObject _scene;
        protected LoadContext _loadContext;
        protected Vector2D _iconSize;
        private Index _reelIndex;
        private Index _lineIndex;
        private Index _drawableIndex;

        protected SceneObject _bigIconAnimationPosition;

        /// <summary>
        /// Icon ids treated as big-icon candidates. Unload clears this list.
        /// </summary>
        protected List<int> _specialIcons = new List<int>{13, 14, 15, 16, 17};
        /// <summary>
        /// Read by the same index as _animatedObjects in the animation handlers, so entry i
        /// describes the block shown by _animatedObjects[i].
        /// </summary>
        private List<BigIconData> _bigIconsData = new List<BigIconData>();
        private List<SceneObject> _animatedObjects = new List<SceneObject>();
        /// <summary>
        /// Composite format string filled with the icon id and then the size twice, e.g. id 14 and
        /// size 3 give arguments 14, 3, 3.
        /// </summary>
        protected readonly string _scenePathPattern;

        public Slot67BigIconAnimationComponent(string scenePathPattern)
        {
            _scenePathPattern = scenePathPattern;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _reelConfig = environment.ReelEngine.ReelConfig;
            _iconRendererObject = (SceneObject)environment.IconRenderObject;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);

            _scene = context.Scene;
            _reelsGame = context.ReelsGame;
            _responseWrapper = context.ResponseWrapper;
            _gameScene = context.GameScene as GraphicsSlotGame<BaseReelsGame>;
            
            _sceneBuilder = context.SceneBuilder;
            _contentManager = context.ContentManager;

            _loadContext = context;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Parent node for every block object built in BuildSpecialObjects.
            _bigIconAnimationPosition = _gameScene.FindById<SceneObject>((FastString)"stack_anim_pos");
            
            // Old block objects are disposed as soon as a new spin request starts.
            _reelsGame.GameLogic.MakeRequest.Entering += OnSpin;

            if (_reelsGame.ReelEngine != null)
            {
                // Component indexes are resolved once so the handlers can read drawable index,
                // reel and line from each entity.
                _drawableIndex = _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.DrawableIndex);
                _reelIndex = _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.ReelIndex);
                _lineIndex = _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.LineIndex);
                _reelsGame.ReelEngine.AnimationStarted += OnBigAnimationStarted;
                _reelsGame.ReelEngine.AnimationStopped += OnBigAnimationStopped;
            }

            if (_loadContext != null)
            {
                // Symbol size supplies the per-cell offset used to position blocks.
                _iconSize = _loadContext.ReelsGame.ReelEngine.ReelConfig.SymbolSize;
            }
        }

        public override void Unsubscribe()
        {
            if(_reelsGame != null)
            {
                if (_reelsGame.ReelEngine != null)
                {
                    _reelsGame.ReelEngine.AnimationStarted -= OnBigAnimationStarted;
                    _reelsGame.ReelEngine.AnimationStopped -= OnBigAnimationStopped;
                }
                if(_reelsGame.GameLogic != null)
                {
                    _reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
                }
            }
            // Cleared so a repeated Unsubscribe skips detaching.
            _reelsGame = null;
            base.Unsubscribe();
        }

        public override void Unload(LoadContext context)
        {
            _scene = null;
            _responseWrapper = null;
            _gameScene = null;

            _sceneBuilder = null;
            _contentManager = null;
            _reelConfig = null;
            _iconRendererObject = null;

            _bigIconAnimationPosition = null;

            _animatedObjects.Clear();
            _specialIcons.Clear();

            _reelIndex = null;
            _lineIndex = null;
            _drawableIndex = null;
            
            base.Unload(context);
        }
        
        /// <summary>
        /// Marks the first not-yet-animated block whose ranges cover the entity's reel and line,
        /// and sends "play" to its object. Both bounds are inclusive: a block with Reel 1 and Size
        /// 3 matches values 1 through 4.
        /// </summary>
        private void OnBigAnimationStarted(Entity entity)
        {
            if (_animatedObjects.Count == 0)
            {
                return;
            }

            int drawableIndex = entity.Get<int>(_drawableIndex);

            // Entities with a drawable index from 0 to 999 are ignored. Negative values and values
            // of 1000 or more go on.
            if (drawableIndex >= 0 && drawableIndex < 1000)
            {
                return;
            }
            
            var reel = entity.Get<int>(_reelIndex);
            var line = entity.Get<int>(_lineIndex);
            int indexToAnimate = _bigIconsData.FindIndex(
                item => 
                !item.IsAnimated &&
                item.Reel <= reel && item.Reel + item.Size >= reel &&
                item.Line <= line && !(item.Line + item.Size < line)
                    );
            if (indexToAnimate < 0)
            {
                return;
            }
            _bigIconsData[indexToAnimate].IsAnimated = true;
            _animatedObjects[indexToAnimate].PostStateMachineEventAsync("play");
        }

        private void OnBigAnimationStopped(Entity entity)
        {
            if (_animatedObjects.Count == 0)
            {
                return;
            }
            int drawableIndex = entity.Get<int>(_drawableIndex);
            
            if (drawableIndex >= 0 && drawableIndex < 1000)
            {
                return;
            }

            // Stops the first block currently animated, whichever entity stopped.
            int indexToStop = _bigIconsData.FindIndex(item => item.IsAnimated);
            if (indexToStop < 0)
            {
                return;
            }
            _bigIconsData[indexToStop].IsAnimated = false;
            _animatedObjects[indexToStop].PostStateMachineEventAsync("stop");
        }

        protected virtual void OnSpin()
        {
            // Walks backwards so removals never shift the indexes still to visit, and disposes
            // each object as it leaves the parent. _bigIconsData stays as it is until the next
            // FindBigIcons.
            for (int i = _animatedObjects.Count; i > 0; i--)
            {
                _bigIconAnimationPosition.RemoveChild(_animatedObjects[i - 1], ComponentRemoveMode.Dispose);
                _animatedObjects.Remove(_animatedObjects[i - 1]);
            }
        }

        /// <summary>
        /// Does nothing before Load has set the response wrapper. It prefers the current SpinResult
        /// and falls back to the game response's lastSpinResult. Spins without win lines or with
        /// free spins build nothing.
        /// </summary>
        public virtual void Run(Awaiter<bool> awaiter = null)
        {
            if (_responseWrapper == null)
            {
                return;
            }
            var spinResult = _responseWrapper.SpinResult != null ? _responseWrapper.SpinResult : _responseWrapper.GameResponse.lastSpinResult;
            if (spinResult.winLines.Count == 0 || spinResult.freeSpins > 0)
            {
                return;
            }
            FindBigIcons(spinResult.viewReels, spinResult.winLines);
            BuildSpecialObjects(_bigIconsData, _animatedObjects);
        }

        protected virtual void BuildSpecialObjects(List<BigIconData> iconsData, List<SceneObject> animObjects)
        {
            // Loads one scene per block from the formatted path and builds its "root" object. A
            // block whose object is null gets no entry in animObjects.
            for (int i = 0; i < iconsData.Count; i++)
            {
                var scene = _contentManager.Load<SceneResource>(BuildScenePath(iconsData[i]));
                var icon = _sceneBuilder.BuildSceneObject<SceneObject>((FastString)"root", scene);

                if (icon != null)
                {
                    _bigIconAnimationPosition.AddChild(icon);
                    // Offset in cells: X is the block's Reel value times symbol width, Y is its
                    // Line value times symbol height.
                    icon.Model.Position = new Vector2D(_iconSize.X * iconsData[i].Reel, _iconSize.Y * iconsData[i].Line);
                    icon.Model.Scale *= new Vector2D(0.961f, 0.961f);

                    animObjects.Add(icon);
                }
            }
        }

        protected virtual string BuildScenePath(BigIconData data)
        {
            return string.Format(_scenePathPattern, data.Id, data.Size, data.Size);
        }

        /// <summary>
        /// Scans the grid column by column (viewReels[reel][line]). At each special icon not inside
        /// an already found block, it measures a block of that id. The block is kept only if it
        /// contains a position from some win line.
        /// </summary>
        protected virtual void FindBigIcons(List<List<int>> viewReels, List<WinLineResult> winLines)
        {
            if (viewReels == null)
            {
                return;
            }
            _animatedObjects.Clear();
            _bigIconsData.Clear();
            int reelCount = viewReels.Count;
            int lineCount = viewReels[0].Count;
            // Win line positions are decoded with the row count: with 3 rows, position 7 gives
            // icoReel 1 (7 % 3) and icoLine 2 (7 / 3).
            int multipleNumber = lineCount;
            for (int reel = 0; reel < reelCount; reel++ )
            {
                for (int line = 0; line < lineCount; line++)
                {
                    if(_specialIcons.Contains(viewReels[reel][line]))
                    {
                        bool hadBigIcon = false;
                        for (int i = 0; i < _bigIconsData.Count; i++)
                        {
                            // Skips cells inside a stored block, using inclusive ranges with the
                            // row compared against Reel and the column against Line.
                            if(_bigIconsData[i].Reel <= line && _bigIconsData[i].Reel + _bigIconsData[i].Size >= line && _bigIconsData[i].Line <= reel && _bigIconsData[i].Line + _bigIconsData[i].Size >= reel)
                            {
                                hadBigIcon = true;
                            }
                        }
                        if (!hadBigIcon)
                        {
                            BigIconData newIconData = new BigIconData();
                            newIconData.Id = viewReels[reel][line];
                            newIconData.Reel = line;
                            newIconData.Size = 1;
                            // Size is measured once, in the starting column, by counting matching
                            // cells below the start until the first mismatch. Later columns are
                            // checked only at the starting row.
                            bool printMaxReel = false;
                            for (int testColl = reel; testColl < reelCount; testColl++)
                            {
                                if (!printMaxReel)
                                {
                                    for (int testRow = line + 1; testRow < lineCount; testRow++ )
                                    {
                                        if(newIconData.Id == viewReels[testColl][testRow])
                                        {
                                            newIconData.Size++;
                                        }
                                        else
                                        {
                                            printMaxReel = true;
                                            newIconData.Line = testColl;
                                            break;
                                        }
                                    }
                                    printMaxReel = true;
                                    newIconData.Line = testColl;
                                }
                                if(newIconData.Id != viewReels[testColl][line])
                                {
                                    // Example: in a 5-column, 3-row grid with id 14 filling
                                    // columns 1–3 and rows 0–2, the scan from column 1, row 0 gets
                                    // Size 3. It meets a different id in column 4, sets Line = 4 -
                                    // 3 = 1 and resumes at column 4. If a block reaches the last
                                    // column, no mismatch occurs, so Line keeps the starting
                                    // column and the column index is not advanced.
                                    newIconData.Line = testColl - newIconData.Size;
                                    reel = testColl - 1;
                                    break;
                                }
                            }
                            // Skips the block's remaining rows in this column.
                            line += newIconData.Size - 1;
                            for (int i = 0; i < winLines.Count; i++)
                            {
                                for (int j = 0; j < winLines[i].icons.Count; j++)
                                {
                                    var icoReel = winLines[i].icons[j] % multipleNumber;
                                    var icoLine = winLines[i].icons[j] / multipleNumber;
                                    // The row range is inclusive at the top end and the column
                                    // range exclusive. Contains keeps a block from being added
                                    // again for a later win line.
                                    if(newIconData.Reel <= icoReel && newIconData.Reel+ newIconData.Size >= icoReel && newIconData.Line <= icoLine && newIconData.Line+ newIconData.Size > icoLine && !_bigIconsData.Contains(newIconData))
                                    {
                                        _bigIconsData.Add(newIconData);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
