/*
 * Builds the icons scene from the configured resource, prepares the icons and creates the Slot67
 * icon model with a name convention made from the static and animated icon patterns.
 */
using System.Collections.Generic;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot67
{
    class Slot67IconModelComponent : Plugin.Common.Slot.EnvironmentComponents.DefaultIconModelComponent
    {
        protected override IIconModel CreateIconModel()
        {
            var res = _contentManager.Load<SceneResource>(_slotParams.ResourceConvention.IconsSceneName);
            _icons = _sceneBuilder.BuildSceneObject<SceneObject>(_slotParams.ResourceConvention.RootSceneObjectName, res);
            InitializeIcons();
            IIconNameConvention convention = new DefaultIconNameConvention(
                _slotParams.ResourceConvention.StaticIconNamePattern,
                _slotParams.ResourceConvention.AnimIconNamePattern);
            return new Slot67IconModel(_icons, _scene, convention, _slotParams.SuperSymbols,
                _slotParams.SlotRows, new List<int>{0}, _sceneBuilder, new Evtero.FastString[] { _slotParams.ResourceConvention.AnimationName });
        }
    }
}
