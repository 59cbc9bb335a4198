/*
 * Gives the base render-object component the environment's icon render object to read and write.
 * It finds the icon holder by a breadth-first search of the slot scene for the name given by the
 * resource convention.
 */
using ReelsEngine.ReelsSceneObjects;
using Evtero;
using Evtero.Scene;


namespace Plugin.Common.Slot.EnvironmentComponents
{
    internal class IconRenderObjectComponent : BaseRenderObjectComponent
    {
        #region Properties

        protected override IReelsIconsObject ReelsIconsObject
        {
            get
            {
                return MachineEnvironment.IconRenderObject;
            }
            set
            {
                MachineEnvironment.IconRenderObject = value;
            }
        }

        protected override SceneObject ReelsIconsHolder
        {
            get
            {
                // The search runs again on every read; the result is not cached.
                return MachineEnvironment.SlotScene.BFSearch<SceneObject>(_resourceConvention.IconsHolderName);
            }
        }

        #endregion Properties
    }
}
