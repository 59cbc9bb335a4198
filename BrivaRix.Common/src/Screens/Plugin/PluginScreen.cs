/*
 * Hosts a plug-in's scene inside a navigation view context and keeps the plug-in paused while any
 * modal screen, modal object or normal object is shown on top, resuming it when that call's close
 * task ends. Initialize supplies the plug-in and contest panel and attaches the plug-in scene
 * under this screen's own scene object. Back navigation is offered to the plug-in, then the
 * contest panel, then HandleBack, before the base handler.
 */
using System;
using System.Threading.Tasks;
using BrivaRix.Common.Screens.Contests;
using Evtero;
using Evtero.Scene;
using Plugin;
using Slots.Common.Navigation;

namespace BrivaRix.Common.Screens.Plugin
{
    public class PluginScreen : ViewContextImpl
    {
        private ContestPanel _contestPanel;
        private IPlugin _plugin;

        private readonly SceneObject _sceneObject;
        public override SceneObject SceneObject { get { return _sceneObject; } }

        /// <summary>
        /// When set, it takes every back press that the plug-in and contest panel decline, so
        /// OnNavigateBack returns true and the base handler is not reached.
        /// </summary>
        public Action HandleBack;
       
        public PluginScreen(IComponentManager componentManager)
            : base(componentManager)
        {
            _sceneObject = new SceneObject(Static.Game, null);
        }

        public void Initialize(IPlugin plugin, ContestPanel contestPanel)
        {
            _plugin = plugin;
            _contestPanel = contestPanel;

            // Until this runs, _plugin is null, so the show methods neither pause nor resume
            // anything and back navigation skips the plug-in.
            _sceneObject.AddChild(plugin.Scene);
        }

        public void Deinitialize()
        {
            // Removes every child, not only the plug-in scene; _plugin and _contestPanel are kept,
            // so later pause and back handling still reach them.
            _sceneObject.RemoveAllChildren();
        }

        public void TryPause()
        {
            if (_plugin != null)
            {
                _plugin.Pause(true);
                // One update with zero elapsed time refreshes the scene in its paused state
                // without advancing any timing.
                _plugin.Scene.Update(GameTime.Zero);
            }
        }

        public override async Task ShowModalScreen(IScreen screen, Task closeTask)
        {
            TryPause();

            // The resume in finally runs whether the base call completes, throws or is cancelled,
            // so an overlay that fails never leaves the plug-in paused.
            try
            {
                await base.ShowModalScreen(screen, closeTask);
            }
            finally
            {
                if (_plugin != null)
                    _plugin.Pause(false);
            }
        }

        public override async Task<T> ShowModal<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask, Action addedCallback = null, 
            float fade = 0.35F, Mode mode = Mode.Both) 
        {
            TryPause();

            try
            {
                return await base.ShowModal(sceneObjectHolder, closeTask, addedCallback, fade, mode);
            }
            finally
            {
                if (_plugin != null)
                    _plugin.Pause(false);
            }
        }

        public override async Task<T> ShowNormal<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask, Action addedCallback = null,
            float fade = 0.35F, Mode mode = Mode.Both)
        {
            TryPause();

            try
            {
                return await base.ShowNormal(sceneObjectHolder, closeTask, addedCallback, fade, mode);
            }
            finally
            {
                if (_plugin != null)
                    _plugin.Pause(false);
            }
        }

        /// <summary>
        /// Order matters: the plug-in goes first, then the contest panel, then HandleBack. The base
        /// handler runs only if none of them acts.
        /// </summary>
        public override bool OnNavigateBack()
        {
            if (_plugin != null && _plugin.OnNavigateBack())
                return true;

            if (_contestPanel != null && _contestPanel.OnNavigateBack())
                 return true;

            if (HandleBack != null)
            {
                HandleBack();
                return true;
            }

            return base.OnNavigateBack();
        }
    }
}
