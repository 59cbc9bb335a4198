/*
 * Splits a loaded scene into separate views for a scroll list. The constructor initializes the
 * scene, then moves each top-level child out of the root into its own new wrapper, which copies
 * the child's draw order. Views exposes the wrappers and ItemSize the root's model size. Dispose
 * releases the root first and then each wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Content;
using Evtero.MVC;
using Evtero.Scene;

namespace BrivaRix.Common.Screens
{
    public class ScrollSceneItem : SceneItemBase, IScrollItem
    {
        protected List<SceneObject> _wrappedDetachedSceneObjects;

        protected ScrollSceneItem(IContentManager contentManager, string scenePath) : base(contentManager, scenePath)
        {
            Initialize();
            PrepareChildren();            
        }

        void PrepareChildren()
        {
            _wrappedDetachedSceneObjects = new List<SceneObject>(_sceneObject.Components.All.Count);
            // The snapshot from ToArray is needed because RemoveChild changes the collection being
            // walked.
            foreach (SceneObject child in _sceneObject.Components.All.ToArray())
            {
                _sceneObject.RemoveChild(child, ComponentRemoveMode.AttachedToTheWorld);
                var wrapper = new SceneObject(child.Game, child.ContentManager);
                wrapper.DrawOrder = child.DrawOrder;
                wrapper.AddChild(child);
                _wrappedDetachedSceneObjects.Add(wrapper);
            }
        }        

        #region Implementation of IScrollItem

        public IReadOnlyList<SceneObject> Views
        {
            get { return _wrappedDetachedSceneObjects; }
        }

        public Size ItemSize
        {
            get { return _sceneObject.Model.Size; }
        }

        #endregion

        /// <summary>
        /// The wrappers are no longer children of the root, so they need their own Dispose calls.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            foreach (var component in _wrappedDetachedSceneObjects)
                component.Dispose();
        }
    }
}
