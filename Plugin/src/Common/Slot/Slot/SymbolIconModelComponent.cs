/*
 * Builds the icon model from the icons scene named in the resource convention. It loads that
 * scene, builds its root object into _icons and initialises the icons. It then creates a name
 * convention from the static and animated icon name patterns and hands it to IconModel.
 */
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2.Resource;

using Plugin.Common.Slot.EnvironmentComponents;

using ReelsEngine;

namespace Plugin.Common.Slot.Slot
{
    internal class SymbolIconModelComponent : DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            SceneResource scene = _contentManager.Load<SceneResource>(_slotParams.ResourceConvention.IconsSceneName);

            _icons = _sceneBuilder.BuildSceneObject<SceneObject>((FastString)_slotParams.ResourceConvention.RootSceneObjectName, scene);
            InitializeIcons();

            IIconNameConvention nameConvention = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern, _slotParams.ResourceConvention.AnimIconNamePattern);
            return IconModel(nameConvention);
        }

        /// <summary>
        /// Override point for subclasses; the default builds a SymbolIconModel with the
        /// super-symbol list and the convention's animation name.
        /// </summary>
        protected virtual IIconModel IconModel(IIconNameConvention nameConvention)
        {
            return new SymbolIconModel(_icons, _scene, nameConvention, _slotParams.SuperSymbols,
                                         (FastString)_slotParams.ResourceConvention.AnimationName);
        }
    }
}
