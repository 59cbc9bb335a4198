/*
 * Base for components that run after a spin: Load caches the plugin features and response wrapper
 * from the load context for Run, which does nothing unless overridden.
 */
using ReelsEngine;
using Slots.Common.Plugin;
using Plugin.Common.Slot.Components;

namespace Plugin.Common.Slot
{
	public abstract class BaseExtraWinComponent : SlotComponent, IRunnerComponent
	{
		protected PluginFeatures _pluginFeatures;
		protected ResponseWrapper _responseWrapper;

		public override void Load(Slot.LoadContext context)
		{
			_pluginFeatures = context.PluginFeatures;
			_responseWrapper = context.ResponseWrapper;
		}

		public virtual void Run(Awaiter<bool> awaiter)
		{
		}
	}
}
