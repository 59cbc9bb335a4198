/*
 * Shows a rescue popup when the FreeFall state machine enters respin recovery with a collapsing
 * response, then resumes the machine once the popup's awaiter completes. Load must run before
 * Subscribe, because the handler is attached to the state machine fetched in Load.
 */
using System.Collections.Generic;
using System.Linq;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Events;
using static Plugin.Common.Slot.Events.SlotEvents;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using ReelsEngine;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot57
{
	internal class RespinRecoveryPopupComponent : SlotComponent
	{
		private FreeFallGameStateMachine<SpinResponse> _gameStateMachine;
		public override void Load(LoadContext context)
		{
			_gameStateMachine = context.GameEnvironment.GetGameStateMachine<FreeFallGameStateMachine<SpinResponse>>();
		}

		public override void Subscribe()
		{
			base.Subscribe();

			_gameStateMachine.RespinRecovery.ParamedEntering += (current, previous) => OnRespinRecovery(current);
		}

		protected virtual async void OnRespinRecovery(SpinResponse response)
		{
			// For a non-collapsing response, no popup is shown and Resume is not called here.
			if (!response.IsCollapsing)
				return;


			var awaiter = new Awaiter();

			string headline;
			string[] messages = new string[3];
			string[] buttonText = { "Play" };

			// Previously collapsed icon positions are gathered into one extra Line. That line is
			// appended to the recovery transition's current WinLines.
			var coll = _gameStateMachine.InitToRespinRecovery.CurrentResponse.PreviousCollapsedIcons;
			var states = response.ProgressiveStates;

			if (coll != null && coll.Count > 0)
			{
				var collapsed = coll.Select(p => p.positionOnReel);
				var line = new Line
				{
					IconsIndexes = new List<int>(collapsed),
				};
				_gameStateMachine.InitToRespinRecovery.CurrentResponse.WinLines.Add(line);
			}

			// A value of -1 means no active state was found. An entry with isActive overrides one
			// with active when both exist. Id 1 selects the free-fall text, and any other value,
			// -1 included, selects the free-spins text. A null list falls back to the free-fall
			// text.
			int activeState = -1;
			if (states != null)
			{
				var _state = states.FirstOrDefault(p => p.active);
				var _activestate = states.FirstOrDefault(p => p.isActive);
				if (_state != null)
				{
					activeState = _state.id;
				}
				if (_activestate != null)
				{
					activeState = _activestate.id;
				}

				if (activeState == 1)
				{
					headline = "Free Fall Rescue!";
					messages[0] = @"Oops! Your spin ended while the reels were free falling.";
				}
				else
				{
					headline = "Free Spins Bonus Rescue!";
					messages[0] = @"Oops! Your Free Spins Bonus ended unexpectedly.";
				}
			}
			else
			{
				headline = "Free Fall Rescue!";
				messages[0] = @"Oops! Your spin ended while the reels were free falling.";
			}
		
			messages[1] = @"Your previous wins have already been added to your balance.";
			messages[2] = @"Click PLAY to continue your spin.";

			// The reference is added before the popup message is sent. Resume runs only after the
			// await returns.
			awaiter.AddRef();
			MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>();
			MachineEnvironment.EventAggregator.SendMessage(
				new SlotEvents.ShowGenericPopup(awaiter, headline, messages, buttonText));
			

			await awaiter;

			_gameStateMachine.Resume();
		}
	}
}
