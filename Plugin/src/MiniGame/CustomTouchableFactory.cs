/*
 * Gives RoundOld's touchable factory a button component builder that returns ButtonsComponentOld,
 * so every button or touch component it creates for a round gets that component type.
 */
using System.Collections.Generic;
using MinigameEngine.Core.Components;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Interface;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace Plugin.MiniGame
{
    internal class CustomTouchableFactory : TouchableFactory
    {
        public CustomTouchableFactory(SceneObject scene, IResourceManager resourceManager)
			: base(scene, resourceManager) { }

        protected override IButtonsComponent GetButtonComponent(
            List<AbstractButton> buttons, 
            ComponentConfiguration configuration,
            SceneObject rootScene)
        {
            return new ButtonsComponentOld(buttons, configuration, rootScene);
        }
    }
}
