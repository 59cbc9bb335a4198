/*
 * Base for feature animation components. On Load it caches the response wrapper, game scene, scene
 * builder, content manager and scene; when the environment is processed it caches the reel config
 * and icon renderer. Unload clears all these references before calling the base. Dispose disposes
 * the feature holder, if a subclass set one, and nulls it so a repeated Dispose does not dispose
 * it again. OnAnimStart and OnAnimDone are empty hooks for subclasses to override.
 */
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using Evtero;
using Evtero.Scene;
using Evtero.States;
using Evtero.SceneV2;
using ReelsEngine.BaseGame.Config;
using Evtero.Content;
using Plugin.VideoSlot;
using Plugin.Common.Minigame;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot
{
	class FeatureAnimComponent : EnvironmentComponent
    {
        protected SlotFeatureHolder _featureHolder;
        protected ResponseWrapper _responseWrapper;
        protected GraphicsSlotGame<BaseReelsGame> _gameScene;
        protected SceneObject _iconRendererObject;
        protected IReelsConfig _reelConfig;
        protected IContentManager _contentManager;
        protected SceneBuilder _sceneBuilder;
        protected SceneObject _scene;

        public override void ProcessEnvironment(MachineEnvironment environment) {
            _reelConfig = environment.ReelEngine.ReelConfig;
            // The explicit cast throws InvalidCastException if the environment's icon renderer is
            // not a SceneObject.
            _iconRendererObject = (SceneObject)environment.IconRenderObject;
        }

        public override void Load(LoadContext context) {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
            // Uses as, so _gameScene becomes null rather than throwing when the game scene is of
            // another type.
            _gameScene = context.GameScene as GraphicsSlotGame<BaseReelsGame>;
            _sceneBuilder = context.SceneBuilder;
            _contentManager = context.ContentManager;
            _scene = context.Scene;
        }

        public override void Unload(LoadContext context) {
            _responseWrapper = null;
            _gameScene = null;
            _iconRendererObject = null;
            _reelConfig = null;
            _contentManager = null;
            _sceneBuilder = null;
            _scene = null;
            base.Unload(context);
        }

        protected virtual void OnAnimStart(SceneObject holder) {
        }

        protected virtual void OnAnimDone(SceneObject holder) {
        }

        public override void Dispose() {
            if (_featureHolder != null) {
                _featureHolder.Dispose();
                _featureHolder = null;
            }
            base.Dispose();
        }
    }
}
