/*
 * Creates an IconsSceneObject for the reels and places it at the position of the slot start holder
 * found inside the icons holder. It then stores it through the abstract ReelsIconsObject property
 * and attaches it under the abstract ReelsIconsHolder, so subclasses choose which environment
 * field and which scene holder receive it.
 */
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    abstract class BaseRenderObjectComponent : EnvironmentComponent
    {
        protected IResourceNameConvention _resourceConvention;
        protected abstract IReelsIconsObject ReelsIconsObject { get; set; }
        protected abstract SceneObject ReelsIconsHolder { get; }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // Assigned here rather than in Load; subclass ReelsIconsHolder getters read it, so it
            // has to be set before ReelsIconsHolder is read below.
            _resourceConvention = environment.SlotParams.ResourceConvention;
            var iconsHolder = environment.SlotScene.BFSearch<SceneObject>(_resourceConvention.IconsHolderName);
            var iconsSceneObject = CreateIconSceneObject(environment.Game);
            iconsSceneObject.Model.Position = iconsHolder.BFSearch<SceneObject>(_resourceConvention.SlotStartHolderName).Model.Position;
            ReelsIconsObject = iconsSceneObject;
            ReelsIconsHolder.AddChild(iconsSceneObject);
        }

        protected IconsSceneObject CreateIconSceneObject(Evtero.Game game)
        {
            return new IconsSceneObject(game);
        }
    }
}
