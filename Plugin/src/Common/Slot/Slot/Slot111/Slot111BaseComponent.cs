/*
 * Shared base for Slot111 runner components: it gathers engine, icon, config, response and scene
 * references and exposes hooks for subclasses. References arrive in ProcessEnvironment and Load.
 * Initialize and Subscribe then read _reelsGame, so Load has to run before them. Each finished
 * request is forwarded from EndMakeRequest to the virtual OnEndMakeRequest. A single lazily
 * created ActionActivator is shared by subclasses and stopped on Unload.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;

using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot111
{
    internal class Slot111BaseComponent: EnvironmentComponent, IRunnerComponent
    {
        protected BaseReelsGame _reelsGame;
        protected Engine _engine;
        protected IIconModel _iconModel;
        protected ResponseWrapper _responseWrapper;
        protected ActionActivator _actionActivator;
        protected GraphicsSlotGame<BaseReelsGame> _gameScene;
        protected SceneGenerator _sceneGenerator;
        protected IReelsConfig _reelConfig;
        protected SceneObject _iconRendererObject;
        protected SceneObject _animationHolder;
        protected Index _drawableIndex;

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _engine = environment.ReelEngine.EntitiesEngine;
            _iconModel = environment.IconModel;
            _reelConfig = environment.ReelEngine.ReelConfig;
            _iconRendererObject = environment.IconRenderObject as SceneObject;
        }
        
        public override void OnGameSceneLoaded(SceneObject scene)
        {
            base.OnGameSceneLoaded(scene);
            // Resolved by id each time a game scene loads, replacing any earlier reference.
            _animationHolder = scene.FindById<SceneObject>("animation_placeholder");
        }

        public override void Initialize()
        {
            base.Initialize();
            // Requires Load to have set _reelsGame first, otherwise this dereferences null.
            _drawableIndex = _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _reelsGame.EndMakeRequest += OnEndMakeRequest;
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            // The guard lets Unsubscribe run even when Load never set _reelsGame.
            if (_reelsGame != null)
            {
                _reelsGame.EndMakeRequest -= OnEndMakeRequest;
            }
        }

        public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
            _responseWrapper = context.ResponseWrapper;
            _gameScene = context.GameScene as GraphicsSlotGame<BaseReelsGame>;
            _sceneGenerator = new SceneGenerator(context.SceneBuilder, context.ContentManager);
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);
            // Stopping and clearing the shared activator means the next GetActionActivator call
            // after a reload builds a fresh one.
            if (_actionActivator != null)
            {
                _actionActivator.Stop();
                _actionActivator = null;
            }
        }

        protected virtual void OnEndMakeRequest() { }

        /// <summary>
        /// Returns one activator per load. The first call creates it, with the given action or
        /// without one. Later calls with a non-null action swap its action in place, and calls with
        /// null return it unchanged.
        /// </summary>
        protected ActionActivator GetActionActivator(AbstractAction action = null)
        {
            if (_actionActivator == null)
            {
                _actionActivator = action == null
                    ? new ActionActivator(_gameScene.Game)
                    : new ActionActivator(_gameScene.Game, action);
            }
            else if (action != null)
            {
                _actionActivator.Action = action;
            }
            return _actionActivator;
        }

        /// <summary>
        ///     Получение результата
        /// </summary>
        /// <returns>SpinResult - полученный на сервере результат</returns>
        protected SpinResult GetSpinResult()
        {
            // Prefers the result of the current request and uses the game response's last spin
            // result only when no current one is set.
            return _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;
        }

        /// <summary>
        /// The default does nothing and ignores the awaiter; subclasses override it.
        /// </summary>
        public virtual void Run(Awaiter<bool> awaiter = null) { }
    }
}
