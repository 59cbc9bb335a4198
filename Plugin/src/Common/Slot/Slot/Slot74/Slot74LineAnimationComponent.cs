/*
 * Plays the animation for one winning line: a flame travels across one star per reel and then
 * flies to the line's far end, while stars burst one by one on the winning icons. OnSlotStarted
 * must run before any animation is built. It moves the flame and its end marker directly under the
 * game scene and creates one star object per reel. CreateLineAnimation turns the winning line's
 * polyline into anchor points and returns a travel sequence running in parallel with an explosion
 * sequence. The sequences share the star list and the two marker objects. A spin request resets
 * every star to its default state.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.Content;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine.Lines;
using BrivaRix.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot74
{
    /// <summary>
    /// Line-win effect component; CreateLineAnimation returns the action that plays the effect for
    /// one line.
    /// </summary>
    public class Slot74LineAnimationComponent : EnvironmentComponent
    {
        /// <summary>
        /// One star object per reel, added in reel order, so _starSplash[reel] is the star for that
        /// reel; it stays empty until LoadStarSplash runs.
        /// </summary>
        private List<SceneObject> _starSplash = new List<SceneObject>();
        /// <summary>
        /// Flame object that travels star to star; after OnSlotStarted its parent is the game
        /// scene, so Model.Position is set in game-scene space.
        /// </summary>
        private SceneObject _linesFlame;
        /// <summary>
        /// Point the flame flies to last; it is reparented to the game scene along with the flame.
        /// </summary>
        private SceneObject _finalFlyingPosition;

        private string _defaultAnimState = "default";
        private string _starSplashAnim = "play";
        private string _linesFlameAnim = "anim";

        private string _linesFlameNodeName = "lines_flame";
        private string _starSplashScenePath = "slot/starsplash.object";
        private string _finalFlyingPositionNodeName = "final_flying_position";
        /// <summary>
        /// Duration of each flame hop, of the pause before the first star burst, and of the gap
        /// between bursts; both sequences use it, so changing it keeps them in step.
        /// </summary>
        private const int LINES_FLAME_DURATION = 200;

        private SceneObject _iconRendererObject;

        private IContentManager _contentManager;
        private SceneBuilder _sceneBuilder;
        private IReelsConfig _reelConfig;
        private GraphicsSlotGame<BaseReelsGame> _gameScene;
        private BaseReelsGame _reelsGame;
        private SceneObject _scene;

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // Reel count and symbol size come from this config and drive every star and grid
            // position below.
            _reelConfig = environment.ReelEngine.ReelConfig;
            _iconRendererObject = (SceneObject)environment.IconRenderObject;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
            _scene = context.Scene;
            _gameScene = context.GameScene as GraphicsSlotGame<BaseReelsGame>;
            _sceneBuilder = context.SceneBuilder;
            _contentManager = context.ContentManager;
        }

        public override void Initialize()
        {
            base.Initialize();
            if (_reelsGame != null && _reelsGame.GameLogic != null)
            {
                // Each new spin request resets the stars through OnSpin; Unload removes this
                // handler again.
                _reelsGame.GameLogic.MakeRequest.Entering += OnSpin;
            }
        }

        public override void Unload(LoadContext context)
        {
            // MakeRequest is also null-checked here because Unload may run when loading stopped
            // part way.
            if (_reelsGame != null && _reelsGame.GameLogic != null && _reelsGame.GameLogic.MakeRequest != null)
            {
                _reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
            }
            _scene = null;
            _sceneBuilder = null;
            _contentManager = null;
            _gameScene = null;

            _iconRendererObject = null;
            _reelConfig = null;
            _linesFlame = null;
            
            // The list is emptied and dropped, so OnSpin and CreateLineAnimation must not run
            // after Unload.
            if (_starSplash != null)
            {
                _starSplash.Clear();
            }
            _starSplash = null;

            
            base.Unload(context);
        }

        /// <summary>
        /// Returns every star to its default state so that stars which burst on the last win are
        /// hidden again before the next result.
        /// </summary>
        private void OnSpin()
        {
            foreach (var obj in _starSplash)
            {
                obj.PostStateMachineEventAsync(_defaultAnimState);
            }
        }

        public override void OnSlotStarted()
        {
            // The flame is detached from its original parent and added straight to the game scene,
            // so later positions are not offset by the parent's transform.
            _linesFlame = _gameScene.FindById<SceneObject>(_linesFlameNodeName);
            var parent = _linesFlame.Parent as SceneObject;
            if (parent != null)
            {
                parent.RemoveChild(_linesFlame);
                _gameScene.AddChild(_linesFlame);
            }

            _finalFlyingPosition = _gameScene.FindById<SceneObject>(_finalFlyingPositionNodeName);
            parent = _finalFlyingPosition.Parent as SceneObject;
            if (parent != null)
            {
                parent.RemoveChild(_finalFlyingPosition);
                _gameScene.AddChild(_finalFlyingPosition);
            }

            // Stars are built last, after the two markers sit in the game scene, so they are added
            // as later children of the game scene.
            LoadStarSplash();
        }

        /// <summary>
        /// Loads the star scene once and builds one instance per reel from it. With five reels the
        /// list holds five stars, indexed 0 to 4.
        /// </summary>
        private void LoadStarSplash()
        {
            SceneResource resource = _contentManager.Load<SceneResource>(_starSplashScenePath);
            for (int i = 0; i < _reelConfig.ReelCount; ++i)
            {
                SceneObject anObj = _sceneBuilder.BuildSceneObject<SceneObject>("root", resource);
                _gameScene.AddChild(anObj);
                _starSplash.Add(anObj);
            }
        }

        public static float GetLineActionDuration()
        {
            return 1200;
        }

        /// <summary>
        /// The result is a parallel pair. The travel sequence is the setup, then one hop per reel,
        /// then a hop to the end marker, for (ReelCount + 1) * 200 in total. The explosion sequence
        /// is a 200 delay plus 200 per winning icon. winIcons must not be empty, because
        /// winIcons[0].Reel picks the direction.
        /// </summary>
        public AbstractIntervalAction CreateLineAnimation(List<IconIndex> winIcons, ColoringLine winLine)
        {
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();

            // Setup runs when the action starts rather than now, so the positions use the scene
            // scale and layout at playback time.
            actions.Add(new FuncAction(() =>
            {
                SetStarsPositions(winIcons);
                List<Vector2D> winLinePoints = GetPolylinePoints(winLine);

                // A win starting on reel 0 is drawn left to right: the flame starts at the first
                // polyline point and ends at the last. Otherwise the endpoints are swapped and the
                // flame runs right to left.
                if (winIcons[0].Reel == 0)
                {
                    // Polyline points are in unscaled icon-grid units, so each axis is multiplied
                    // by the scene scale before it is added to the icon renderer's world position.
                    _linesFlame.Model.Position = _iconRendererObject.Model.WorldPosition +
                        new Vector2D(winLinePoints[0].X * _scene.Model.Scale.X, winLinePoints[0].Y * _scene.Model.Scale.Y);
                    _finalFlyingPosition.Model.Position = _iconRendererObject.Model.WorldPosition +
                        new Vector2D(winLinePoints[winLinePoints.Count - 1].X * _scene.Model.Scale.X,
                        winLinePoints[winLinePoints.Count - 1].Y * _scene.Model.Scale.Y);
                }
                else
                {
                    _linesFlame.Model.Position = _iconRendererObject.Model.WorldPosition +
                        new Vector2D(winLinePoints[winLinePoints.Count - 1].X * _scene.Model.Scale.X,
                        winLinePoints[winLinePoints.Count - 1].Y * _scene.Model.Scale.Y);
                    _finalFlyingPosition.Model.Position = _iconRendererObject.Model.WorldPosition +
                        new Vector2D(winLinePoints[0].X * _scene.Model.Scale.X, winLinePoints[0].Y * _scene.Model.Scale.Y);
                }
                // Reels with no winning icon still get a star, placed on the row the line crosses
                // in that reel, so the flame has a stop on every reel.
                for (int i = 0; i < _reelConfig.ReelCount; i++)
                {
                    if (!winIcons.Exists(icon => icon.Reel == i))
                    {
                        int line = GetNearestPosition(winLinePoints, i);
                        SetStarPosition(i, line);
                    }
                }

                _linesFlame.PostStateMachineEventAsync(_linesFlameAnim);
            }, true));

            // Hop order matches the direction chosen in the setup: reel 0 first for a
            // left-to-right line, the last reel first otherwise.
            if (winIcons[0].Reel == 0)
            {
                for (int i = 0; i < _reelConfig.ReelCount; i++)
                {
                    // Linear interpolation: at k = 0.5 between x = 100 and x = 300 the flame is at
                    // 200.
                    var action = new MoveToObject(_linesFlame, _starSplash[i])
                        .WithInterpolateFunction((a, b, k) => a + (b - a) * k)
                        .WithDuration(LINES_FLAME_DURATION);

                    actions.Add(action);
                }
            }
            else
            {
                for (int i = _reelConfig.ReelCount - 1; i >= 0; i--)
                {
                    var action = new MoveToObject(_linesFlame, _starSplash[i])
                        .WithInterpolateFunction((a, b, k) => a + (b - a) * k)
                        .WithDuration(LINES_FLAME_DURATION);

                    actions.Add(action);
                }
            }

            var finalAction = new MoveToObject(_linesFlame, _finalFlyingPosition)
                        .WithInterpolateFunction((a, b, k) => a + (b - a) * k)
                        .WithDuration(LINES_FLAME_DURATION);

            // When the flame reaches the end marker it goes back to its default state.
            finalAction.Done += () => { _linesFlame.PostStateMachineEventAsync(_defaultAnimState); };
            actions.Add(finalAction);


            // Both branches start together. With 5 reels and 3 winning icons, travel lasts 6 * 200
            // = 1200 and explosions last 200 + 3 * 200 = 800.
            return new ParallelAction(new SequenceAction(actions), MakeExplosionsAction(winIcons));
        }

        /// <summary>
        /// Entry k of winIcons (from 0) bursts at (k + 1) * 200, the moment the flame finishes its
        /// (k + 1)-th hop.
        /// </summary>
        private AbstractIntervalAction MakeExplosionsAction(List<IconIndex> winIcons)
        {
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();

            actions.Add(new FuncAction(() =>
            {
                // Repeats the star placement from the travel setup; both run at the start of the
                // same parallel action.
                SetStarsPositions(winIcons);
            }, true));
            actions.Add(ActionPlans.Delay(LINES_FLAME_DURATION));

            foreach (var icon in winIcons)
            {
                // The closure captures the loop variable icon, which in C# foreach is a fresh
                // variable per pass, so each burst targets its own reel.
                actions.Add(new FuncAction(() =>
                {
                    _starSplash[icon.Reel].PostStateMachineEventAsync(_starSplashAnim);
                }, true));
                actions.Add(ActionPlans.Delay(LINES_FLAME_DURATION));
            }

            return new SequenceAction(actions);
        }

        private void SetStarsPositions(List<IconIndex> winIcons)
        {
            foreach (IconIndex icon in winIcons)
            {
                SetStarPosition(icon.Reel, icon.Line);
            }
        }

        private void SetStarPosition(int reel, int line)
        {
            _starSplash[reel].Model.Position = _gameScene.TransformWorldToLocal(_iconRendererObject.Model.WorldPosition +
                new Vector2D((_reelConfig.SymbolSize.X * reel + _reelConfig.SymbolSize.X/2f) * _scene.Model.Scale.X,
                    (_reelConfig.SymbolSize.Y * line + _reelConfig.SymbolSize.Y/2f) * _scene.Model.Scale.Y));
        }

        private void SetStarPosition(int reel, Vector2D position)
        {
            if (position.X == 0)
            {
                position.X = _reelConfig.SymbolSize.X * reel;
            }
            _starSplash[reel].Model.Position = _gameScene.TransformWorldToLocal(_iconRendererObject.Model.WorldPosition +
                new Vector2D((position.X + _reelConfig.SymbolSize.X/2f) * _scene.Model.Scale.X,
                    (position.Y + _reelConfig.SymbolSize.Y/2f) * _scene.Model.Scale.Y));
        }

        /// <summary>
        /// Walks the line's vertices in pairs. When vertex i and i+1 lie within 2 * Width of each
        /// other on both axes, their midpoint is kept and i+1 is skipped. A vertex with no close
        /// follower adds nothing. With width 5, (0,0) and (4,6) give (2,3).
        /// </summary>
        private List<Vector2D> GetPolylinePoints(ColoringLine winLine)
        {
            List<Vector2D> results = new List<Vector2D>();
            float lineWidth = winLine.Line.Width;

            for (int i = 0; i < winLine.Line.Vertices.Length; i++)
            {
                // Stops at the last vertex because it has no follower to pair with.
                if (i + 1 >= winLine.Line.Vertices.Length)
                {
                    break;
                }
                if (CompareVertices(winLine.Line.Vertices[i].Position, winLine.Line.Vertices[i + 1].Position, lineWidth))
                {
                    results.Add(GetMiddlePosition(new List<Vector2D>() { winLine.Line.Vertices[i].Position, winLine.Line.Vertices[i + 1].Position }));
                    i++;
                }
            }
            // The midpoints may still come in close pairs, so they are merged once more.
            return OptimizeResults(results, lineWidth);
        }

        /// <summary>
        /// Merges each close neighbour pair into its midpoint and keeps unmatched points. The final
        /// point is always kept unless it was merged with the one before it.
        /// </summary>
        private List<Vector2D> OptimizeResults(List<Vector2D> points, float lineWidth)
        {
            List<Vector2D> results = new List<Vector2D>();
            for (int i = 0; i < points.Count; i++)
            {
                if (i + 1 >= points.Count)
                {
                    results.Add(points[i]);
                    break;
                }
                if (CompareVertices(points[i], points[i + 1], lineWidth))
                {
                    results.Add(GetMiddlePosition(new List<Vector2D>() { points[i], points[i + 1] }));
                    i++;
                }
                else
                {
                    results.Add(points[i]);
                }
            }
            return results;
        }

        /// <summary>
        /// Both axes must differ by at most twice the width, inclusive; with width 5, a gap of
        /// exactly 10 still counts as close.
        /// </summary>
        private bool CompareVertices(Vector2D first, Vector2D second, float lineWidth)
        {
            if (GetDifference(first.X, second.X) > lineWidth*2 || GetDifference(first.Y, second.Y) > lineWidth*2)
            {
                return false;
            }
            return true;
        }

        private float GetDifference(float first, float second)
        {
            if (first > second)
            {
                return first - second;
            }
            else
            {
                return second - first;
            }
        }

        /// <summary>
        /// Plain average of the given vectors; every call here passes exactly two.
        /// </summary>
        private Vector2D GetMiddlePosition(List<Vector2D> vectors)
        {
            float sumX = 0; 
            float sumY = 0; 
            foreach (Vector2D vector in vectors)
            {
                sumX += vector.X;
                sumY += vector.Y;
            }
            return new Vector2D(sumX / vectors.Count, sumY / vectors.Count);
        }

        /// <summary>
        /// Finds the first point from index 1 onward whose X lies strictly inside the reel's
        /// column. The truncated Y / SymbolSize.Y of that point is the row. If no point lies in the
        /// column, the first point is used. With symbol width 100, reel 2 spans (200, 300). Y = 190
        /// with height 80 gives row 2.
        /// </summary>
        private int GetNearestPosition(List<Vector2D> winLinePoints, int reel)
        {
            float minX = _reelConfig.SymbolSize.X * reel;
            float maxX = minX + _reelConfig.SymbolSize.X;
            int pointIndex = winLinePoints.FindIndex(1, (point) => point.X > minX && point.X < maxX);
            if (pointIndex == -1)
            {
                return (int)(winLinePoints[0].Y / _reelConfig.SymbolSize.Y);
            }
            return (int)(winLinePoints[pointIndex].Y / _reelConfig.SymbolSize.Y);
        }
    }
}
