/*
 * Loads the icon scene resource, builds and initializes the icon scene object from it, and wraps
 * that object in a Slot93IconModel together with the sounds scene, the long icons and a name
 * convention built from the static and animated icon name patterns.
 */
namespace Plugin.Common.Slot.Slot.Slot93
{
    using Evtero.Scene;
    using Evtero.SceneV2.Resource;

    using Plugin.Common.Slot.EnvironmentComponents;

    using ReelsEngine;

    internal class Slot93IconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            // The icon scene must be built and initialized before the model that wraps it.
            var sceneRes = this._contentManager.Load<SceneResource>(this._slotParams.ResourceConvention.IconsSceneName);
            this._icons = this._sceneBuilder.BuildSceneObject<SceneObject>(this._slotParams.ResourceConvention.RootSceneObjectName, sceneRes);
            this.InitializeIcons();
            var nameConvention = new DefaultIconNameConvention(
                this._slotParams.ResourceConvention.StaticIconNamePattern, 
                this._slotParams.ResourceConvention.AnimIconNamePattern);

            // The configured animation name is passed as the only entry of the model's animation
            // name array.
            return
                new Slot93IconModel(
                    this._icons, 
                    this._scene, 
                    nameConvention, 
                    this._slotParams.LongIcons, 
                    this._slotParams.ResourceConvention.AnimationName);
        }
    }
}
