/*
 * Builds a scene file's "root" object as this object's child at construction. Initialize then runs
 * base setup, the component lookup and the post-init hook, in that order.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Slots.Common;

namespace BrivaRix.Common.Screens
{
    /// <summary>
    /// Scene-built object that wraps the "root" of a scene file and takes its size and draw order.
    /// </summary>
    public abstract class SceneItem : SceneObject
    {
        protected SceneObject _sceneObject;
        protected SoundManager SoundManager = Static.SoundManager;

        protected SceneItem(IContentManager contentManager, string scenePath)
            : base(Static.Game, contentManager)
        {
            var sceneBuilder = new SceneBuilder(Static.Game, contentManager);
            var sceneResource = contentManager.Load<Evtero.SceneV2.Resource.SceneResource>(scenePath);
            _sceneObject = sceneBuilder.BuildSceneObject<SceneObject>("root", sceneResource);
            AddChild(_sceneObject);
            // Size and draw order are read from the root only here, at construction.
            Model.Size = _sceneObject.Model.Size;

            DrawOrder = _sceneObject.DrawOrder;
        }

        public override void Initialize()
        {
            // Guards against running InitializeComponents and OnInitialized twice.
            if (IsInitialized)
                return;

            base.Initialize();
            // Subclasses look up their child objects here, after base initialization, so
            // OnInitialized can rely on those fields being set.
            InitializeComponents();
            OnInitialized();
        }

        protected virtual void InitializeComponents()
        {
        }

        /// <summary>
        /// Runs last, after all components are looked up.
        /// </summary>
        protected virtual void OnInitialized()
        {
        }
    }
}
