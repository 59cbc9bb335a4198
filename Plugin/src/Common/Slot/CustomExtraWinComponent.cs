/*
 * Shows a big or mega win popup based on the spin's winType. It sends a CustomExtraWin event
 * carrying the scene path, animation state and fade configured for that tier, then awaits the
 * awaiter.
 */
using ReelsEngine;
using Slots.Common;
using Plugin.Common.Slot.Events;

namespace Plugin.Common.Slot
{
	internal class CustomExtraWinComponent : BaseExtraWinComponent
	{
		/// <summary>
		/// Internal tiers derived from the server winType string.
		/// </summary>
		private enum WinType
		{
			BIG_WIN,
			MEGA_WIN,
			REGULAR_WIN
		}

		private readonly string _bigWinScenePath;
		private readonly string _bigWinStateAnim;
		private readonly string _megaWinScenePath;
		private readonly string _megaWinStateAnim;
		private readonly float _fade;

		public CustomExtraWinComponent(string bigWinScenePath, string bigWinStateAnim, string megaWinScenePath, string megaWinStateAnim, float fade = .5f)
		{
			_bigWinScenePath = bigWinScenePath;
			_bigWinStateAnim = bigWinStateAnim;
			_megaWinScenePath = megaWinScenePath;
			_megaWinStateAnim = megaWinStateAnim;
			_fade = fade;
		}

		public const string Name = "CustomExtraWinComponent";

		public override async void Run(Awaiter<bool> awaiter)
		{
			// Both features must be on; if either is off, no popup is shown, not even for a plain
			// big win.
			if (!_pluginFeatures.IsMegaWinEnabled || !_pluginFeatures.IsBigWinEnabled)
			{
				return;
			}
			WinType winType;
			// MEGA_WIN, BIGWIN_AND_DUST and EPIC_WIN count as mega; BIGWIN and FREE_XP_BIG_WIN
			// count as big. Anything else, including null, is regular and shows nothing.
			switch (_responseWrapper.SpinGameResponse.winType)
			{
				case "MEGA_WIN":
				case "BIGWIN_AND_DUST":
				case "EPIC_WIN":
					winType = WinType.MEGA_WIN;
					break;
				case "BIGWIN":
				case "FREE_XP_BIG_WIN":
					winType = WinType.BIG_WIN;
					break;
				default:
					winType = WinType.REGULAR_WIN;
					break;
			}
			if (winType != WinType.REGULAR_WIN)
			{
				// Leaves a marker that FiveOAKFeatureComponent.IsWegaBigWinGained reads to skip
				// the five-of-a-kind popup.
				CommunicationComponentsManager.SendMessage(Name, new BaseSlotComponentMessage());
				awaiter.AddRef();
				MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>();
				if (winType == WinType.MEGA_WIN)
				{
					// Only the mega tier passes the spin's winAmount along.
					MachineEnvironment.EventAggregator.SendMessage(new ExtraWinEvents.CustomExtraWin(awaiter, _megaWinScenePath, _megaWinStateAnim, _fade, _responseWrapper.SpinGameResponse.spinResult.winAmount));
				}
				else
				{
					MachineEnvironment.EventAggregator.SendMessage(new ExtraWinEvents.CustomExtraWin(awaiter, _bigWinScenePath, _bigWinStateAnim, _fade));
				}
				await awaiter;
			}
		}
	}
}
