/*
 * Loads the features scene in Load and attaches it to the game scene in Initialize, so Load must
 * run first or a null child is added.
 */
using Evtero;
using Evtero.Scene;
using Plugin.Common.Minigame;
using Plugin.Common.Slot.Components;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysFeaturesComponent : SlotComponent
    {
        private const string ROOT_NODE = "root";
        private SceneObject _scene;
        private SceneObject _gameScene;

        public override void Load(LoadContext context)
        {
            _gameScene = context.GameScene;
            _scene = SceneHelper.LoadScene(context.ContentManager, context.Game, WildMonkeysConstants.FEATURES_SCENE_NAME, ROOT_NODE);
        }

        public override void Initialize()
        {
            _gameScene.AddChild(_scene);
        }
    }
}
