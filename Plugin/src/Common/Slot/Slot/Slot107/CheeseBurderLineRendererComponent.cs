/*
 * After the base line renderer setup, fills a multi-engine environment's per-engine list of line
 * render objects. Every engine gets the environment's one LineRenderObject.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.MultiEngine;
using Plugin.Common.Slot.Slot;
using Evtero;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;


namespace Plugin.Common.Slot.Slot.Slot107
{
    internal class CheeseBurderLineRendererComponent : EnvironmentComponents.LineRendererComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            base.ProcessEnvironment(environment);

            IReelsLinesObject reelsLineObject = environment.LineRenderObject;

            // The cast throws InvalidCastException when the environment is not a multi-engine one.
            MultiEngineMachineEnvironment multiEngineMachineEnvironment = (MultiEngineMachineEnvironment)environment;

            // The list is rebuilt on each call. With EnginesCount 3, it holds the one reference
            // three times.
            multiEngineMachineEnvironment.MultiLinesRenderObjects = new List<IReelsLinesObject>();

            for (int i = 0; i < multiEngineMachineEnvironment.EnginesCount; i++)
            {
                multiEngineMachineEnvironment.MultiLinesRenderObjects.Add(reelsLineObject);
            }
        }
    }
}
