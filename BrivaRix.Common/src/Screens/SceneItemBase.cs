/*
 * Builds a scene object tree from a scene resource as soon as it is constructed. Subclasses then
 * initialize it once through Initialize, which runs the scene's initialization,
 * InitializeComponents and OnInitialized in that order, and release it through Dispose.
 */
using System;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Slots.Common;

namespace BrivaRix.Common.Screens
{
    public class SceneItemBase : IDisposable
    {
        protected SceneObject _sceneObject;
        public IContentManager ContentManager { get; private set; }
        protected SoundManager SoundManager = Static.SoundManager;

        /// <summary>
        /// The "root" object is built eagerly, so SceneObject is usable before Initialize. The
        /// builder is not kept.
        /// </summary>
        protected SceneItemBase(IContentManager contentManager, string scenePath)
        {
            ContentManager = contentManager;
           var sceneBuilder = new SceneBuilder(Static.Game, contentManager);
            var sceneResource = contentManager.Load<Evtero.SceneV2.Resource.SceneResource>(scenePath);
            _sceneObject = sceneBuilder.BuildSceneObject<SceneObject>("root", sceneResource);
        }

        public bool IsInitialized { get; private set; }

        public SceneObject SceneObject
        {
            get { return _sceneObject; }
        }

        /// <summary>
        /// IsInitialized is set last, so a call that throws leaves it false, and calls after a
        /// successful one return at once.
        /// </summary>
        public void Initialize()
        {
            if (IsInitialized)
                return;
            _sceneObject.Initialize();
            InitializeComponents();
            OnInitialized();
            IsInitialized = true;
        }

        protected virtual void InitializeComponents()
        {
        }

        protected virtual void OnInitialized()
        {
        }

        /// <summary>
        /// Disposes the scene object only if it has not already been disposed.
        /// </summary>
        public virtual void Dispose()
        {
            if (!_sceneObject.IsDisposed)
                _sceneObject.Dispose();
        }
    }
}
