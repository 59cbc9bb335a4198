/*
 * Three variants decide when the five-of-a-kind popup appears. The regular variant needs no free
 * spins, the free-spin variant needs free spins left, and the multiplier variant swaps line count
 * for the bet multiplier in the win threshold. All three need the feature enabled and no bigger
 * win already shown.
 */
using System.Linq;
using ReelsEngine;
using Slots.Common.Plugin.Model;
using Plugin.Common.Slot.Events;

namespace Plugin.Common.Slot
{
	public class FiveOAKRegularSpinComponent : FiveOAKFeatureComponent
	{
		protected override bool IsRun
		{
			get
			{
				// Requires both freeSpins and freeSpinsAmount to be zero, so spins inside or
				// starting a free-spin round fall to other variants.
				return _pluginFeatures.IsFiveOfKindEnabled &&
				       !IsWegaBigWinGained &&
				       _responseWrapper.SpinResult.freeSpins == 0 &&
				       _responseWrapper.SpinResult.freeSpinsAmount == 0 &&
				       IsFiveOfKinde(_responseWrapper.SpinResult);
			}
		}

		protected virtual bool IsFiveOfKinde(SpinResult spinResult)
		{
			// Win must reach twice the total line bet and include a five-icon line that is neither
			// scatter nor bonus. For example, bet 10 on 20 lines needs 400.
			return spinResult.winAmount >= spinResult.bet.value * spinResult.linesCount * 2 && spinResult.winLines.Any(line => line.icons.Count == 5 && !line.scatter && !line.bonus);
		}

		protected override void RunInternal(Awaiter awaiter)
		{
			// A null awaiter is allowed; a fresh Awaiter is sent instead, so no caller waits on
			// the popup.
			if (awaiter != null) awaiter.AddRef();
			CommunicationComponentsManager.SendMessage(Name, new BaseSlotComponentMessage());
			MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>();
			MachineEnvironment.EventAggregator.SendMessage(new ExtraWinEvents.FiveOfKinde(awaiter ?? new Awaiter()));
		}
	}

	public class FiveOAKFreeSpinComponent : FiveOAKRegularSpinComponent
	{
		protected override bool IsRun
		{
			get
			{
				// Unlike the regular variant, freeSpinsAmount is not checked here.
				return _pluginFeatures.IsFiveOfKindEnabled &&
				       !IsWegaBigWinGained &&
				       _responseWrapper.SpinResult.freeSpins > 0 &&
				       IsFiveOfKinde(_responseWrapper.SpinResult);
			}
		}
	}

	public class FiveOAKMultiplierSpinComponent : FiveOAKRegularSpinComponent
	{
		protected override bool IsFiveOfKinde(SpinResult spinResult)
		{
			// Threshold uses the bet multiplier: bet 10 times multiplier 3 times 2 needs 60.
			return spinResult.winAmount >= spinResult.bet.value * spinResult.betMultiplier.value * 2 && spinResult.winLines.Any(line => line.icons.Count == 5 && !line.scatter && !line.bonus);
		}
	}
}
