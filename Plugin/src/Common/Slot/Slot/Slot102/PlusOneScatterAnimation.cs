/*
 * Animates copies of the scene item with id plus_one, flying from given positions to the footer's
 * indicator. Load wraps that item in a ReferenceFlyObject attached to the indicator, which draws
 * the single item once for each stored position. BuildStartAnimation must run before
 * BuildFlyAnimation, because it fills the start, current and target points the fly reads. The fly
 * moves every point along a curve while a shared interpolation reports progress. The stop plays
 * particles, resets the item's state and clears the points, so nothing is drawn.
 */
using System.Collections.Generic;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Scene;
using Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Slot.Slot102
{
    internal class PlusOneScatterAnimation
    {
        private readonly FooterComponent _footerComponent;
        private SceneObject _flyItem;
        private SceneObject _fsIndicator;
        private ReferenceFlyObject _referenceFlyObject;
        /// <summary>
        /// Reused by every fly sequence; its value handler is attached only while a fly sequence
        /// runs.
        /// </summary>
        private InterpolateAction<float> _interpolateAction;

        private Vector2D[] _positions;
        private Vector2D[] _from;
        private Vector2D _to;

        public PlusOneScatterAnimation(FooterComponent footerComponent)
        {
            _footerComponent = footerComponent;
        }

        public void Load(LoadContext context)
        {
            _flyItem = context.GameScene.FindById<SceneObject>("plus_one");
            _referenceFlyObject = new ReferenceFlyObject(context.Game, _flyItem);

            _fsIndicator = _footerComponent.Footer.Scene.FindById<SceneObject>("indicator");
            _fsIndicator.AddChild(_referenceFlyObject);
            // The fly copies are given the indicator's draw order.
            _referenceFlyObject.DrawOrder = _fsIndicator.DrawOrder;

            var flyDuration = _flyItem.FindStateDuration("fly");
            // The interpolation function ignores its endpoints and returns the progress t, so
            // OnInterpolateValueChange receives the raw fraction of the item's fly state duration.
            _interpolateAction = new InterpolateAction<float>
                                     {
                                         Duration = flyDuration,
                                         InterpolateFunction = (a, b, t) => t
                                     };
        }

        public AbstractIntervalAction BuildStartAnimation(List<Vector2D> positions)
        {
            // Two separate copies are kept: _from holds the start points, and _positions is
            // overwritten on every progress update during the fly.
            _from = positions.ToArray();
            _positions = positions.ToArray();
            // The target is the indicator's world position shifted by half its width and half its
            // height.
            _to = _fsIndicator.Model.WorldPosition + new Vector2D(0.5f * _fsIndicator.Model.Size.Width, 0.5f * _fsIndicator.Model.Size.Height);

            return new SequenceAction(new List<AbstractIntervalAction>
                                      {
                                          new FuncAction(() => _referenceFlyObject.UpdateReferences(_positions)),
                                          _flyItem.PostStateMachineEventAndWait("anim", 0)
                                      });
        }

        public AbstractIntervalAction BuildFlyAnimation()
        {
            return new SequenceAction(new List<AbstractIntervalAction>
            {
                new FuncAction(() => _flyItem.PostStateMachineEvent("fly")),
                new FuncAction(() => _interpolateAction.ValueChange += OnInterpolateValueChange),
                _interpolateAction,
                new FuncAction(() => _interpolateAction.ValueChange -= OnInterpolateValueChange)
            });
        }

        public AbstractIntervalAction BuildStopAnimation()
        {
            return new SequenceAction(new List<AbstractIntervalAction>
            {
                _flyItem.PostStateMachineEventAndWait("particles", 0),
                new FuncAction(() => _flyItem.PostStateMachineEvent("default")),
                new FuncAction(() => _referenceFlyObject.UpdateReferences(null))
            });
        }

        /// <summary>
        /// The horizontal offset grows linearly with progress and the vertical offset with its
        /// square, so the path curves. Example: a point from (0,0) toward (100,200) at t 0.5 gets
        /// (0.5, 0.25) as factors, giving (50, 50); at t 1 every point lands on _to.
        /// </summary>
        protected virtual void OnInterpolateValueChange(float interval)
        {
            for (var i = 0; i < _positions.Length; i++)
            {
                var dif = Vector2D.Subtract(_to, _from[i]);
                var interpolateVector = new Vector2D(interval, interval * interval);
                _positions[i] = _from[i] + Vector2D.Multiply(dif, interpolateVector);
            }
            _referenceFlyObject.UpdateReferences(_positions);
        }

        public class ReferenceFlyObject : SceneObject
        {
            private readonly SceneObject _origin;
            private Vector2D[] _references;

            public ReferenceFlyObject(Game game, SceneObject origin) : base(game)
            {
                // _origin is the wrapper node, not the item itself; the item sits at the wrapper's
                // origin because Wrap zeroes its position.
                _origin = Wrap(origin);
            }

            private ReferenceModelSceneObject Wrap(SceneObject obj)
            {
                var reference = new ReferenceModelSceneObject(Game);
                obj.SceneParent.AddChild(reference);
                obj.Model.Position = Vector2D.Zero;

                // At this point the wrapper's parent is the item's old parent, since the wrapper
                // was just added there.
                reference.SceneParent.RemoveChild(obj, ComponentRemoveMode.None);
                reference.DrawOrder = obj.DrawOrder;
                reference.AddChild(obj);

                return reference;
            }

            public void UpdateReferences(Vector2D[] references)
            {
                _references = references;
            }

            protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
            {
                if (_references == null)
                    return false;

                var interruptBatch = false;

                for (var i = 0; i < _references.Length; i++)
                {
                    var reference = _references[i];

                    var gameObject = _origin;
                    if (gameObject != null)
                    {
                        // Converts each stored world point into a position relative to this
                        // object's parent, then updates and draws the same node, giving one copy
                        // per point each frame.
                        gameObject.Model.Position = reference - SceneParent.Model.WorldPosition;
                        gameObject.Update(time, model, imageModel, null);
                        gameObject.Draw(time, manager);
                        interruptBatch |= gameObject.IsInterruptBatch;
                    }
                }

                // Returns true if any drawn copy reported that it interrupts the batch.
                return interruptBatch;
            }
        }
    }
}
