/*
 * Hosts a slot scene in a navigation view context, locking an optional SceneObjectLocker while a
 * modal screen, modal object or normal object is shown and releasing it once that call's close
 * task ends. Back navigation is answered only by handlers registered through
 * RegisterNavigationBack. Disposal clears those registrations and drops the locker.
 */
using System;
using System.Threading.Tasks;
using Evtero;
using Evtero.Scene;
using Plugin.Common;
using Slots.Common.Navigation;

namespace BrivaRix.Common.Screens.Slot
{
    public class SlotScreen : ViewContextImpl
    {
        /// <summary>
        /// Lock and Release are paired per show call, with Release reading this property when the
        /// call finishes; assigning a different locker while content is shown releases that one
        /// instead of the one that was locked.
        /// </summary>
        public SceneObjectLocker SceneObjectLocker { get; set; }

        public SlotScreen(IComponentManager componentManager)
            : base(componentManager)
        {
            _scene = new SceneObject(Static.Game, null);
            _navigationBackSupportCollection = new NavigationBackSupportCollection();
        }

        private readonly SceneObject _scene;
        public override SceneObject SceneObject { get { return _scene; } }

        private readonly NavigationBackSupportCollection _navigationBackSupportCollection;

        public void TryPause()
        {
            if (SceneObjectLocker != null)
                SceneObjectLocker.Lock();
        }
        
        public override async Task ShowModalScreen(IScreen screen, Task closeTask)
        {
            try
            {
                // Locking sits inside the try, so Release still runs in finally even if Lock
                // throws.
                TryPause();

                await base.ShowModalScreen(screen, closeTask);
            }
            finally
            {
                if (SceneObjectLocker != null)
                    SceneObjectLocker.Release();
            }
        }

        public override async Task<T> ShowModal<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask, Action addedCallback = null,
            float fade = 0.35f, Mode mode = Mode.Both)
        {
            try
            {
                TryPause();
                
                return await base.ShowModal(sceneObjectHolder, closeTask, addedCallback, fade, mode);
            }
            finally
            {
                if (SceneObjectLocker != null)
                    SceneObjectLocker.Release();
            }
        }

        public override async Task<T> ShowNormal<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask, Action addedCallback = null,
            float fade = 0.35f, Mode mode = Mode.Both)
        {
            try
            {
                TryPause();

                return await base.ShowNormal(sceneObjectHolder, closeTask, addedCallback, fade, mode);
            }
            finally
            {
                if (SceneObjectLocker != null)
                    SceneObjectLocker.Release();
            }
        }

        private void ForceUpdate(ISceneObjectHolder sceneObjectHolder, Action addedCallback)
        {
            sceneObjectHolder.SceneObject.Model.Scale = Vector2D.Zero;
            sceneObjectHolder.SceneObject.Update(GameTime.Zero);

            if (addedCallback != null)
                addedCallback();
        }

        public void RegisterNavigationBack(INavigationBackSupport obj)
        {
            _navigationBackSupportCollection.Register(obj);
        }

        public void UnRegisterNavigationBack(INavigationBackSupport obj)
        {
            _navigationBackSupportCollection.UnRegister(obj);
        }

        /// <summary>
        /// The base handler is never consulted; with no registered handlers the result depends only
        /// on the empty collection.
        /// </summary>
        public override bool OnNavigateBack()
        {
            return _navigationBackSupportCollection.OnNavigateBack();
        }

        protected override void Dispose(bool disposing)
        {
            // Base disposal runs before the registrations and locker are dropped.
            base.Dispose(disposing);

            if (disposing)
            {
                _navigationBackSupportCollection.Clear();
                // A show call still awaiting its close task after disposal finds the locker null
                // and skips Release.
                SceneObjectLocker = null;
            }
        }
    }
}
