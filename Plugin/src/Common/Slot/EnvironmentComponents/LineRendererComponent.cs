/*
 * Creates a line scene object that uses the resource convention's line texture. It adds the object
 * under the holder node found by name in the slot scene and stores it on the environment, where
 * action plan builders read it as their line renderer.
 */
using Evtero;
using Evtero.Scene;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    internal class LineRendererComponent : EnvironmentComponent
    {
        #region Methods

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            var res = environment.SlotParams.ResourceConvention;
            var lineRenderObject = new LinesSceneObject(environment.Game, environment.ContentManager, res.LineTexture);
            environment.SlotScene.BFSearch<SceneObject>(res.LinesHolderName).AddChild(lineRenderObject);
            environment.LineRenderObject = lineRenderObject;
        }

        #endregion Methods
    }
}
