using System.Collections.Generic;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Executor.Extensions;
using MinigameEngine.Infrastructure.Interface;

namespace MinigameEngine.Core.Components
{
	/// <summary>
	/// Builds a round's touch components: the buttons under the configured element (the whole
	/// round scene when none is named), in scene order, become one buttons component.
	/// </summary>
	public class TouchableFactory
	{
		private readonly SceneObject _scene;

		public TouchableFactory(SceneObject scene, IResourceManager resourceManager)
		{
			_scene = scene;
		}

		public IRoundComponent Create(ComponentConfiguration configuration)
		{
			var element = string.IsNullOrEmpty(configuration.ElementId)
				? _scene
				: _scene.FindByUniqueId(configuration.ElementId);
			var buttons = new List<AbstractButton>();
			if (element is AbstractButton)
			{
				buttons.Add((AbstractButton)element);
			}
			else if (element != null)
			{
				buttons.AddRange(element.FindByType<AbstractButton>());
			}

			return GetButtonComponent(buttons, configuration, _scene);
		}

		protected virtual IButtonsComponent GetButtonComponent(
			List<AbstractButton> buttons,
			ComponentConfiguration configuration,
			SceneObject rootScene)
		{
			return new ButtonsComponent(buttons, rootScene);
		}
	}
}
