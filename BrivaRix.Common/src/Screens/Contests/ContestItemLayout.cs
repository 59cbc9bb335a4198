/*
 * Keeps an ordered list of child scene objects, lines them up left to right and sizes itself to
 * enclose the last one. Add, Insert and Remove update both the scene and the list. The layout is
 * recomputed on Initialize and whenever a caller calls Layout.
 */
namespace BrivaRix.Common.Screens.Contests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using Evtero;
    using Evtero.Content;
    using Evtero.Scene;

    using Slots.Common.Utils;

    using XLog;

    public class ContestItemLayout : CullingSceneObject
    {
        private static Logger Log = LogManager.Default.GetLogger(typeof (ContestItemLayout).Name);

        /// <summary>
        /// Holds the layout order. It can differ from the scene's child order, because Insert puts
        /// the child at an index only in this list.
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

        public ContestItemLayout(Game game, IContentManager contentManager) 
            : base(game, contentManager)
        {
            _childs = new List<SceneObject>();
        }

        /// <summary>
        /// Each child keeps its Y and gets an X equal to the sum of the widths before it. Widths
        /// 200 and 150 give X values of 0 and 200 and a layout width of 350. The height is the last
        /// child's Y plus its height.
        /// </summary>
        public void Layout()
        {
            Log.Info("Layout() start...");

            try
            {
                var position = Vector2D.Zero;

                foreach (var child in _childs)
                {
                    // Children already within 0.01 of their target X are not written again.
                    if (Math.Abs(child.Model.Position.X - position.X) > 0.01f)
                    {
                        child.Model.Position = new Vector2D(position.X, child.Model.Position.Y);
                    }

                    position.X += child.Model.Size.Width;
                }

                if (_childs.Count > 0)
                {
                    var child = _childs[_childs.Count - 1];
                    var newSize = new Size((int) child.Model.Position.X + child.Model.Size.Width, (int) child.Model.Position.Y + child.Model.Size.Height);
                    
                    if ((Model.Size.Width != newSize.Width) || (Model.Size.Height != newSize.Height))
                    {
                        Model.Size = newSize;
                    }
                }
                else
                {
                    if ((Model.Size.Width != Size.Empty.Width) || (Model.Size.Height != Size.Empty.Height))
                    {
                        Model.Size = Size.Empty;
                    }
                }
            }
            catch(Exception e)
            {
                Log.Fatal("Layout() exception", e);
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                // A failure is logged and breaks into an attached debugger, then is rethrown to
                // the caller.
                throw;
            }

            Log.Info("Layout() finish...");
        }

        /// <summary>
        /// Keeps _childs in step when a child leaves the scene by a path other than Remove.
        /// </summary>
        protected override void OnComponentRemoved(GameComponent component, ComponentRemoveMode mode)
        {
            base.OnComponentRemoved(component, mode);

            var child = component as SceneObject;

            if (child != null)
            {
                _childs.Remove(child);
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
            _childs.Insert(index, child);
        }
    }
}
