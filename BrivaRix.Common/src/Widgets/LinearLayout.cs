/*
 * Stacks its child scene objects one after another along a single axis and sizes itself to fit
 * them. The list _childs mirrors the scene children added and removed through this class's
 * methods, and its order is the stacking order. Positions are computed only by Layout, which runs
 * on Initialize and otherwise has to be called after the children change.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Content;
using Evtero.Scene;

namespace BrivaRix.Common.Widgets
{
    public class LinearLayout : SceneObject
    {
        private readonly Direction _direction;
        /// <summary>
        /// Stacking order; kept in step with the scene children by Add, Insert, Remove and
        /// RemoveAll.
        /// </summary>
        private readonly List<SceneObject> _childs;

        public int GetChildsCount()
        {
            return _childs.Count;
        }

        public Vector2D GetChildPosition(int i)
        {
            return _childs[i].Model.Position;
        }

        public Size GetChildSize(int i)
        {
            return _childs[i].Model.Size;
        }

        public enum Direction
        {
            Horizontal,
            Vertical
        }

        public LinearLayout(Game game, IContentManager contentManager, Direction direction) : base(game, contentManager)
        {
            _direction = direction;

            _childs = new List<SceneObject>();
        }

        /// <summary>
        /// Example: horizontal with children 100, 60 and 40 wide gives X positions 0, 100 and 160,
        /// and the layout becomes 200 wide.
        /// </summary>
        public void Layout()
        {
            var point = Vector2D.Zero;

            foreach (var child in _childs)
            {
                if (_direction == Direction.Horizontal)
                {
                    // Only the stacking coordinate is written, and the other keeps its value; the
                    // 0.01 tolerance skips the write when the child is already in place.
                    if (Math.Abs(child.Model.Position.X - point.X) > 0.01f)
                        child.Model.Position = new Vector2D(point.X, child.Model.Position.Y);
                    point.X += child.Model.Size.Width;
                }
                else
                {
                    if (Math.Abs(child.Model.Position.Y - point.Y) > 0.01f)
                        child.Model.Position = new Vector2D(child.Model.Position.X, point.Y);
                    point.Y += child.Model.Size.Height;
                }
            }

            if (_childs.Count > 0)
            {
                var lastChild = _childs[_childs.Count - 1];
                // Bounds come from the last child's far corner, so the cross-axis size is that
                // child's offset plus its extent, not the largest child's. Float positions are
                // truncated to int.
                var layoutBounds = new Size((int) lastChild.Model.Position.X + lastChild.Model.Size.Width, (int) lastChild.Model.Position.Y + lastChild.Model.Size.Height);
                if (Model.Size.Width != layoutBounds.Width || Model.Size.Height != layoutBounds.Height)
                    Model.Size = layoutBounds;
            }
            else if (Model.Size.Width != Size.Empty.Width || Model.Size.Height != Size.Empty.Height)
            {
                // With no children the layout collapses to Size.Empty.
                Model.Size = Size.Empty;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            Layout();
        }

        public void Add(SceneObject child)
        {
            AddChild(child);
            _childs.Add(child);
        }

        public void Remove(SceneObject child)
        {
            RemoveChild(child);
            _childs.Remove(child);
        }

        public void Insert(int index, SceneObject child)
        {
            AddChild(child);
            // The index follows List.Insert rules, from 0 to the current count.
            _childs.Insert(index, child);
        }

        public void RemoveAll(ComponentRemoveMode mode = ComponentRemoveMode.Deinitialize)
        {
            RemoveAllChildren(mode);
            _childs.Clear();
        }
    }
}
