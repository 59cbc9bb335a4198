/*
 * Aims the base render-object setup at the animated icon layer: the created icons object is stored
 * as the environment's AnimIconRenderObject and attached under the AnimIconHolderName object.
 */
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    class AnimRenderObjectComponent : BaseRenderObjectComponent
    {
        protected override IReelsIconsObject ReelsIconsObject
        {
            get { return MachineEnvironment.AnimIconRenderObject; }
            set { MachineEnvironment.AnimIconRenderObject = value; }
        }

        protected override SceneObject ReelsIconsHolder
        {
            // _resourceConvention is assigned only inside the base ProcessEnvironment, so this
            // getter works only once that assignment has run.
            get { return MachineEnvironment.SlotScene.BFSearch<SceneObject>(_resourceConvention.AnimIconHolderName); }
        }
    }
}
