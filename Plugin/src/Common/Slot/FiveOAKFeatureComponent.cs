/*
 * Base for five-of-a-kind popups. Run calls RunInternal only when the subclass's IsRun holds.
 * IsWegaBigWinGained checks whether the mega, big or custom extra-win component already left a
 * marker in CommunicationComponentsManager. For that check to work, those components must run
 * earlier in the same spin.
 */
using ReelsEngine;
using Slots.Common.Plugin;

namespace Plugin.Common.Slot
{
	public abstract class FiveOAKFeatureComponent : BaseExtraWinComponent
	{
		public const string Name = "FiveOAKFeatureComponent";

		public override void Load(Slot.LoadContext context)
		{
			base.Load(context);
			_pluginFeatures = context.PluginFeatures;
			_responseWrapper = context.ResponseWrapper;
		}

		public override void Run(Awaiter<bool> awaiter)
		{
			if (IsRun)
			{
				RunInternal(awaiter);
			}
		}

		protected abstract void RunInternal(Awaiter awaiter);
		protected abstract bool IsRun { get; }

		protected bool IsWegaBigWinGained
		{
			get
			{
				// The ?? chain yields the first marker found, so any one of the three makes this
				// true.
				return (CommunicationComponentsManager.GetMessage("MegaWinComponent") ??
				       CommunicationComponentsManager.GetMessage(BigWinComponent.Name) ??
				       CommunicationComponentsManager.GetMessage(CustomExtraWinComponent.Name)) != null;
			}
		}
	}
}
