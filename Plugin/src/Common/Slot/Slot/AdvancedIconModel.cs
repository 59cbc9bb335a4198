/*
 * Extends DefaultIconModel with one extra animation container for every reel cell. Each container
 * wraps a scene built from the resource named by nameConvention.GetName(23, true). It is added
 * under the icons object, and its actions are collected with the resource convention's animation
 * name.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Entities;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Events;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using Evtero.SceneV2;

namespace Plugin.Common.Slot.Slot
{
    /// <summary>
    /// Adavanced icon model
    ///- Create animation container for wild icon with index 122
    /// </summary>
    public class AdvancedIconModel : DefaultIconModel
    {
        public AdvancedIconModel(SceneObject icons,  SceneObject soundsScene, SceneResource sceneResource, SceneBuilder sceneBuilder, IIconNameConvention nameConvention, IGraphicsSlotParams slotParams)
           : base(icons, soundsScene, nameConvention, slotParams.LongIcons, new FastString(slotParams.ResourceConvention.AnimationName))
        {
            var animationName = slotParams.ResourceConvention.AnimationName;
            
            for (var column = 0; column < slotParams.SlotColumns; column++)
                for (var row = 0; row < slotParams.SlotRows; row++)
                {
                    // Cells are numbered column-major. For example, with 3 rows, column 2 row 1
                    // gives 1 + 2*3 = 7, stored under key 129.
                    var iconIndex = row + column * slotParams.SlotRows;

                    var sceneObjectResource = sceneResource.Find(nameConvention.GetName(23, true));
                    var scene = sceneBuilder.BuildSceneObject<SceneObject>(sceneObjectResource, sceneResource);

                    // If the build returns null, that cell gets no container and no entry in
                    // animIcons.
                    if (scene != null)
                    {
                        var animationContainer = new ReferenceModelSceneObject(scene.Game);
                        animationContainer.AddChild(scene);
                        icons.AddChild(animationContainer);

                        CollectActions(animationContainer, new FastString(animationName));

                        animIcons.Add(iconIndex + 122, animationContainer);
                    }
                }
        }
    }
}
