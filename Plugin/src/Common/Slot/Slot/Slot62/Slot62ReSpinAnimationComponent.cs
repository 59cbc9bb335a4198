/*
 * Drives the re-spin visuals. A scene object with id "wild" is switched between the "wild" and
 * "empty" states as a re-spin series starts and ends, and a shine object is spawned over each
 * vertical run of special icons. Entering MakeRequest removes the shines of the previous spin, and
 * exiting Stopping toggles the overlay. When re-spins remain, Run finds the runs of special icons
 * that newly appeared since the last result, then builds and animates one shine per run.
 * _previousViewReels holds the last grid between spins and is cleared when a series ends, so the
 * first result of a series animates every special icon.
 */
using System;
using System.Collections.Generic;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.States;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.Slot.Slot62
{
    /// <summary>
    /// One run of special icons in a column: the column index, the first row and the number of
    /// stacked icons, which selects the shine resource.
    /// </summary>
    internal class AnimObjectData
    {
        public int Reel;
        public int Row;
        public int Size;
    }

    public class Slot62ReSpinAnimationComponent : EnvironmentComponent, IRunnerComponent
    {
        private List<SceneObject> _animatedObjects = new List<SceneObject>();
        private List<AnimObjectData> _animObjectsData = new List<AnimObjectData>();
        /// <summary>
        /// The grid of the previous result, stored as copies so that later changes to the response
        /// grid do not reach it.
        /// </summary>
        private List<List<int>> _previousViewReels = new List<List<int>>();
        private List<int> _specialIcons = new List<int> { 2, 3, 14, 15 };

        private SceneBuilder _sceneBuilder;
        private IReelsConfig _reelConfig;
        private SceneObject _iconRendererObject;
        private IContentManager _contentManager;

        private GraphicsSlotGame<BaseReelsGame> _gameScene;
        private ResponseWrapper _responseWrapper;
        private BaseReelsGame _reelsGame;
        private SceneObject _scene;
        private SceneObject _slotReSpinAnimation;
        /// <summary>
        /// Whether the overlay is currently in its re-spin state. It keeps the state events from
        /// being posted twice.
        /// </summary>
        private bool _isReSpinMode;

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _reelConfig = environment.ReelEngine.ReelConfig;
            _iconRendererObject = environment.IconRenderObject as SceneObject;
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
        }

        public override void Initialize()
        {
            base.Initialize();
            // This needs Load to have run, since it uses the game scene and the reels game stored
            // there.
            _slotReSpinAnimation = _gameScene.FindById<SceneObject>("wild");
            _reelsGame.GameLogic.MakeRequest.Entering += OnSpin;
            _reelsGame.GameLogic.Stopping.Exited += StoppingSpin;
        }

        public override void Unsubscribe()
        {
            if (_reelsGame != null && _reelsGame.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
                _reelsGame.GameLogic.Stopping.Exited -= StoppingSpin;
            }
            base.Unsubscribe();
        }

        public override void Unload(LoadContext context)
        {
            _scene = null;
            _reelsGame = null;
            _responseWrapper = null;
            _gameScene = null;
            _sceneBuilder = null;
            _contentManager = null;

            _reelConfig = null;
            _iconRendererObject = null;
            _slotReSpinAnimation = null;
            _animatedObjects.Clear();
            _animObjectsData.Clear();
            _previousViewReels.Clear();
            _specialIcons.Clear();
            base.Unload(context);
        }

        /// <summary>
        /// Restores the overlay when the slot opens on a result that still has re-spins, using the
        /// current result if there is one, otherwise the last saved one.
        /// </summary>
        public override void OnSlotStarted()
        {
            var lastSpinResult= _responseWrapper.SpinResult != null ? _responseWrapper.SpinResult : _responseWrapper.GameResponse.lastSpinResult;
            if (lastSpinResult.reSpinCount > 0 && _slotReSpinAnimation != null)
            {
                _slotReSpinAnimation.PostStateMachineEventAsync("wild");
                _isReSpinMode = true;
            }
        }

        private void OnSpin()
        {
            // The loop walks backwards, so removing items does not shift the ones still to visit.
            for (var i = _animatedObjects.Count; i > 0; i--)
            {
                _animatedObjects[i - 1].PostStateMachineEventAsync("default");
                _gameScene.RemoveChild(_animatedObjects[i - 1],  ComponentRemoveMode.DestroyAndSendEvent);
                _animatedObjects.Remove(_animatedObjects[i - 1]);
            }
        }

        private void StoppingSpin()
        {
            // The series has ended: hide the overlay and forget the stored grid, so the next
            // series animates all of its special icons.
            if (_responseWrapper.SpinResult.reSpinCount == 0 && _isReSpinMode)
            {
                _slotReSpinAnimation.PostStateMachineEventAsync("empty");
                _previousViewReels.Clear();
                _isReSpinMode = false;
            }
            if (_responseWrapper.SpinResult.reSpinCount > 0 && !_isReSpinMode)
            {
                _slotReSpinAnimation.PostStateMachineEventAsync("wild");
                _isReSpinMode = true;
            }
        }

        public void Run(Awaiter<bool> awaiter = null)
        {
            if (_responseWrapper == null)
                return;
            // Does nothing without a wrapper or when the result has no re-spins left.
            var lastSpinResult = _responseWrapper.SpinResult != null ? _responseWrapper.SpinResult : _responseWrapper.GameResponse.lastSpinResult;
            if (lastSpinResult.reSpinCount == 0)
                return;
            FindSpecialIcons(lastSpinResult.viewReels);
            BiuldSpecialObjects();
            for (var i = 0; i < _animatedObjects.Count; i++)
            {
                _animatedObjects[i].PostStateMachineEventAsync("anim");
            }
        }

        private void BiuldSpecialObjects()
        {
            for (var i = 0; i < _animObjectsData.Count; i++)
            {
                // The run length picks the resource; for example, a run of 3 loads
                // slot/shine3.object.
                var sceneResource = _contentManager.Load<SceneResource>(string.Format("slot/shine{0}.object", _animObjectsData[i].Size));
                var root = _sceneBuilder.BuildSceneObject<SceneObject>("root", sceneResource);
                if (root == null)
                    continue;
                _gameScene.AddChild(root);
                // Places the shine at the icon renderer's world position, offset by Reel whole
                // symbols across and Row whole symbols down and scaled by the scene scale, then
                // converts it to game-scene local coordinates. Example: a symbol of 100 by 80,
                // scale 1, Reel 2 and Row 1 give an offset of (200, 80).
                root.Model.Position = _gameScene.TransformWorldToLocal(_iconRendererObject.Model.WorldPosition + new Vector2D(_reelConfig.SymbolSize.X * _animObjectsData[i].Reel * _scene.Model.Scale.X, _reelConfig.SymbolSize.Y * _animObjectsData[i].Row * _scene.Model.Scale.Y));
                _animatedObjects.Add(root);
            }
        }

        /// <summary>
        /// Returns the grid with each special icon that is unchanged from the previous result
        /// replaced by -1, then stores a copy of the new grid. The first call after a clear returns
        /// the grid unchanged.
        /// </summary>
        private List<List<int>> GetNewAnimatedIcons(List<List<int>> viewReels)
        {
            var newReels = new List<List<int>>();

            if (_previousViewReels.Count == 0)
            {
                InitReelsList(viewReels, _previousViewReels);
                return viewReels;
            }
            InitReelsList(viewReels, newReels);
            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    // -1 is not a special icon, so these cells break runs in FindSpecialIcons.
                    if (viewReels[i][j] == _previousViewReels[i][j] &&_specialIcons.Contains(viewReels[i][j]) )
                        newReels[i][j] = -1;
                }
            }
            InitReelsList(viewReels, _previousViewReels);
            return newReels;
        }

        private void InitReelsList(List<List<int>> sourse, List<List<int>> dest)
        {
            dest.Clear();
            for (int i = 0; i < sourse.Count; i++)            
            {
                dest.Add(new List<int>(sourse[i]));
            }
        }

        /// <summary>
        /// Treats the outer list as rows and the inner lists as columns, and scans each column from
        /// top to bottom for contiguous runs of special icons. Indexing [0] needs at least one row.
        /// </summary>
        private void FindSpecialIcons(List<List<int>> viewReels)
        {
            if (viewReels == null)
                return;
            var animViewReels = GetNewAnimatedIcons(viewReels);
            _animatedObjects.Clear();
            _animObjectsData.Clear();
            var rowCount = animViewReels.Count;
            var reelCount = animViewReels[0].Count;

            for (int i = 0; i < reelCount; i++)
            {
                for (int j = 0; j < rowCount; j++)
                {
                    // size ends one too high when a run ends at a non-special row, and equals the
                    // run length when the run reaches the last row. Example with 4 rows and
                    // special icons on rows 1 and 2: k=1 and k=2 raise size to 3, k=3 is not
                    // special, so Size 3 - 1 = 2 is stored and j jumps to 3.
                    var size = 1;
                    if (_specialIcons.Contains(animViewReels[j][i]))
                    {
                        var row = j;
                        for (int k = j; k < rowCount; k++)
                        {
                            if (k == rowCount - 1 && _specialIcons.Contains(animViewReels[k][i]))
                            {
                                _animObjectsData.Add(new AnimObjectData { Reel = i, Row = row, Size = size});
                                // Setting j to k skips the rows already scanned, and the outer
                                // loop's increment then moves past the row that ended the run.
                                j = k;
                                break;
                            }
                            if (!_specialIcons.Contains(animViewReels[k][i]) && _specialIcons.Contains(animViewReels[k - 1][i]))
                            {
                                _animObjectsData.Add(new AnimObjectData { Reel = i, Row = row, Size = size - 1 });
                                j = k;
                                break;
                            }
                            size++;
                        }
                    }
                }
            }
        }
    }
}
