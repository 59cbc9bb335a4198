/*
 * Fills the environment's anticipator activator list for this slot with composite activators. Each
 * one drives a video and a scene animation object per reel column, found by name in the slot scene
 * and attached to the tickable object.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.EnvironmentComponents;
using Evtero;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot62
{
    internal class Slot62AnticipatorsActivatorComponent : AnticipatorsActivatorComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // With one base entry and two additional ones, the list holds three activators: index
            // 0 comes from the first group, and indexes 1 and 2 from the second.
            environment.AnticipatorActivator = CreateAnticipatorActivator(_slotScene, _tickable, new List<int> { 0 }, new List<int> { 3, 15 }, _slotColumns);
        }

        private IList<IReelAnimationActivator> CreateAnticipatorActivator(SceneObject scene, TickableObject tickable, List<int> anticipationIcons, List<int> additionalAnticipationIcons, int slotColumns)
        {
            var activators = new List<IReelAnimationActivator>();
            for (var i = 0; i < anticipationIcons.Count; i++)
            {
                var videoAnims = new SceneObject[slotColumns];
                var sceneAnims = new SceneObject[slotColumns];
                for (var j = 0; j < slotColumns; j++)
                {
                    // The name uses the fixed index 0, not the list value, so the list only sets
                    // how many activators this loop builds. The second loop uses index 3 in the
                    // same way.
                    videoAnims[j] = scene.BFSearch<SceneObject>(string.Format("reel_{0}_anticipation_{1}_video", j, 0));
                    sceneAnims[j] = scene.BFSearch<SceneObject>(string.Format("reel_{0}_anticipation_{1}", j, 0));
                    tickable.AddChild(videoAnims[j]);
                    tickable.AddChild(sceneAnims[j]);
                }
                activators.Add(new CompositeReelAnimationActivator(new AnticipatorActivator(videoAnims), new AnticipatorActivator(sceneAnims)));
            }
            for (var i = 0; i < additionalAnticipationIcons.Count; i++)
            {
                var videoAnims = new SceneObject[slotColumns];
                var sceneAnims = new SceneObject[slotColumns];
                for (var j = 0; j < slotColumns; j++)
                {
                    videoAnims[j] = scene.BFSearch<SceneObject>(string.Format("reel_{0}_anticipation_{1}_video", j, 3));
                    sceneAnims[j] = scene.BFSearch<SceneObject>(string.Format("reel_{0}_anticipation_{1}", j, 3));
                    tickable.AddChild(videoAnims[j]);
                    tickable.AddChild(sceneAnims[j]);
                }
                // Each activator pairs the video objects with the scene objects of the same
                // columns, so an activator call reaches both sets for a reel.
                activators.Add(new CompositeReelAnimationActivator(new AnticipatorActivator(videoAnims), new AnticipatorActivator(sceneAnims)));
            }
            return activators;
        }
    }
}
