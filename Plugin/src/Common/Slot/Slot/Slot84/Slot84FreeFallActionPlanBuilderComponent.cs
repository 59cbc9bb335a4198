/*
 * Creates the Slot84 free-fall action plan builder. OnGameSceneLoaded looks up the "random_voice"
 * object. ProcessEnvironment passes that object, the max voice index and the NWays flag into the
 * builder, along with the environment's engine, lines, renderers and activators. The anim0/anim1
 * names and the delays 200 and 0 are fixed here. Unload clears the voice reference.
 */
using BrivaRix.Common.Utils;
using Evtero.Scene;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine;
using Evtero;
using Evtero.Actions;

namespace Plugin.Common.Slot.Slot.Slot84
{
    internal class Slot84FreeFallActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private readonly bool _isNWays;
        private readonly int _maxRandomVoiceIndex;
        private SceneObject _randomVoice;

        public Slot84FreeFallActionPlanBuilderComponent(int maxRandomVoiceIndex, bool isNWays = false)
        {
            _maxRandomVoiceIndex = maxRandomVoiceIndex;
            _isNWays = isNWays;
        }

        public override void OnGameSceneLoaded(SceneObject scene)
        {
            _randomVoice = scene.FindById<SceneObject>(new FastString("random_voice"));
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // The as cast gives null if the environment's engine is not a FreeFallReelsEngine.
            var engine = environment.ReelEngine as FreeFallReelsEngine;
            // The voice reference is read at this moment. If this runs before OnGameSceneLoaded,
            // the builder receives null and plays no voice.
            environment.AbstractActionPlanBuilder = new Slot84FreeFallActionPlanBuilder(engine, environment.LineModel,
                environment.LineRenderObject, environment.AnimIconRenderObject, new FastString("anim0"),
                new FastString("anim1"), 200,
                0, environment.AnticipatorActivator, environment.WildActivator, environment.FeatureActivator, _graphicsSlotParams.WildIcons,
                _graphicsSlotParams.WildEnumerator, _isNWays, _randomVoice, _maxRandomVoiceIndex);
        }

        public override void Unload(LoadContext context)
        {
            _randomVoice = null;
            base.Unload(context);
        }
    }
}
